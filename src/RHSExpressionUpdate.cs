using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for RHSExpressionUpdate.
	/// </summary>
	public class RHSExpressionUpdate : ExpressionUpdateBase
	{
		/// <summary>
		/// Sets the target equation's right-hand side to the value of an expression tree.
		/// </summary>
		public RHSExpressionUpdate(IUpdateTerm rootExpr, IXLPEquation targetRow)
			: base(rootExpr)
		{
			targElemType = MatrixElementType.RowRHS;
			targetXLPEqn = targetRow;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			// Index of target RHS is just target equation's index in
			// problem manager objects
			lpMatrixStructIdx = targetXLPEqn.Index;
		}

		protected override void SetTargetValue()
		{
			if (!Active) return;

			// Evaluation does the RHS update!!!

			termValue = rootExpression.Evaluate();
			// Only active updates change the target; inactive ones leave both termValue and Rhs as
			// they were.
			targetXLPEqn.Rhs = termValue;
		}

		public override IMatrixEdit GetEditObject()
		{
			return new EqnRHSEdit(targetXLPEqn);
		}

	}
}
