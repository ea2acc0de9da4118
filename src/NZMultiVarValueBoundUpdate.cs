/*
 * Sets one nonzero coefficient's term to a base value times an expression of a dependency
 * variable's bounds. It uses the update, undo and restore flow of its base class, and
 * LocateLPIndex and GetEditObject both work on the same target nonzero.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for NZMultiVarValueBoundUpdate.
	/// </summary>
	public class NZMultiVarValueBoundUpdate : MultiVarProdValueBoundUpdate
	{
		protected IXLPNonZero targetXLPNonZero;
		protected BoundUpdateTermExpr updateExpr;

        public NZMultiVarValueBoundUpdate(double baseNZCoeff, BoundUpdateTermExpr uExpr, IXLPNonZero targetNZ)
            : base(baseNZCoeff)
		{
			targElemType = MatrixElementType.NLTermCoeff;
            targetXLPNonZero = targetNZ;
			this.updateExpr = uExpr;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			lpMatrixStructIdx = targetXLPNonZero.SolverPatternIndex;
		}

		protected override void SetTargetValue()
		{
			double valueFactor = 0.0;
			if (!Active)
			{
				termValue = 0.0;
			}
			else
			{
                // Only a single dependency feeds the expression. With no pairs, or with several,
                // valueFactor stays 0, so even an active term is 0.
                if (VarDependencyList.Count == 1)
                {
                    VarBndTypePair bndDepPair = (VarBndTypePair)VarDependencyList[0];
                    if (bndDepPair.BoundType == BoundUpdateType.BoundLower)
                    {
                        valueFactor = updateExpr.Evaluate(new double[] { bndDepPair.XLPVar.BoundLower });
                    }
                    else if (bndDepPair.BoundType == BoundUpdateType.BoundUpper)
                    {
                        valueFactor = updateExpr.Evaluate(new double[] { bndDepPair.XLPVar.BoundUpper });
                    }
                    else
                    {
                        // Any other bound type, such as BoundBoth, passes both bounds to the
                        // expression, lower first.
                        valueFactor = updateExpr.Evaluate(new double[] { bndDepPair.XLPVar.BoundLower, bndDepPair.XLPVar.BoundUpper });
                    }
                }
                // For example, a base of 3 and an expression result of 4 give a term of 12.
                termValue = BaseTermVal * valueFactor;
			}
            targetXLPNonZero.Coefficient -= termPrevValue;
            targetXLPNonZero.Coefficient += termValue;
		}

        public override IMatrixEdit GetEditObject()
		{
			return new MatrixCoefEdit(targetXLPNonZero);
		}
	}
}
