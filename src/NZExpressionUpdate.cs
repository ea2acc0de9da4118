/*
 * Drives one nonzero coefficient from an expression tree. SetTargetValue evaluates the root
 * expression, or uses zero when the updater is inactive, then removes the previous term from the
 * coefficient and adds the new one.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for NZExpressionUpdate.
	/// </summary>
	public class NZExpressionUpdate : ExpressionUpdateBase
	{
        protected IXLPNonZero targetXLPNonZero;

        public NZExpressionUpdate(IUpdateTerm rootExpr, IXLPNonZero targetNZ)
            : base (rootExpr)
		{
			this.targElemType = MatrixElementType.NLTermCoeff;
            targetXLPNonZero = targetNZ;
            // The expression is evaluated once here, so its inputs must already hold their
            // starting values when the updater is built.
            termInitValue = rootExpr.Evaluate();
            termPrevValue = 0;
            termValue = termInitValue;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			lpMatrixStructIdx = targetXLPNonZero.SolverPatternIndex;
		}

		protected override void SetTargetValue()
		{
			if (!Active)
			{
				termValue = 0.0;
			}
			else
			{
                termValue = rootExpression.Evaluate();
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
