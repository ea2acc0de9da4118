using System;
using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for RHSMultiVarProdValueBoundUpdate.
	/// </summary>
	public class RHSMultiVarProdValueBoundUpdate : MultiVarProdValueBoundUpdate
	{
		/// <summary>
		/// Sets the right-hand side to the base value times the current bound of each dependent
		/// variable.
		/// </summary>
		public RHSMultiVarProdValueBoundUpdate(double baseRhs, IXLPEquation targetRow)
			: base(baseRhs)
		{
			// Calculation model parameters
			targElemType = MatrixElementType.RowRHS;
			targetXLPEqn = targetRow;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			// Index of target RHS location within XLP database is
			// just index of target equation
			lpMatrixStructIdx = targetXLPEqn.Index;
		}

		protected override void SetTargetValue()
		{
			if (!Active) return;

			termValue = BaseTermVal;
			foreach (VarBndTypePair vbTyp in VarDependencyList)
			{
				// An empty dependency list leaves the RHS equal to the base value; a zero bound
				// makes it zero.
				termValue *= vbTyp.currBoundVal;
			}
			targetXLPEqn.Rhs = termValue;
		}

		public override IMatrixEdit GetEditObject()
		{
			return new EqnRHSEdit(targetXLPEqn);
		}

	}
}
