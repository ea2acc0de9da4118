/*
 * Keeps a target equation's right-hand side equal to a fixed coefficient times either the upper or
 * lower bound of one source variable, passed through GPoolPreprocess.BoundedValue. The constructor
 * writes the starting RHS. UpdateWithValue rereads the bound and rewrites the RHS. UndoUpdate
 * steps back once, and RestoreInitialValues returns to the construction-time values.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for RHSValueBoundUpdate.
	/// </summary>
	public class RHSValueBoundUpdate : MatrixValueUpdateBase
	{
		protected double baseRhsTerm;

		public RHSValueBoundUpdate(BoundUpdateType bndUpdType, IXLPVariable boundSrcVar,
			double baseRhs, IXLPEquation targetRow)
		{
			typeOfBoundUpdate = bndUpdType;

			// The bound type chosen here also decides which bound UpdateWithValue reads later.
			inputInitValue = (bndUpdType == BoundUpdateType.BoundUpper ?
									boundSrcVar.BoundUpper : boundSrcVar.BoundLower);
			inputPrevValue = inputInitValue;
			inputValue = inputInitValue;

			baseRhsTerm = baseRhs;
			// For example, a baseRhs of 2.5 and a bound of 40 give 100, which BoundedValue then
			// processes.
			termInitValue = GPoolPreprocess.BoundedValue(baseRhsTerm*inputInitValue);
			termPrevValue = termInitValue;
			termValue = termInitValue;

			sourceXLPVar = boundSrcVar;
			targetXLPEqn = targetRow;
			targElemType = MatrixElementType.RowRHS;

			// Writing the RHS here makes the equation match termValue before any update.
			targetXLPEqn.Rhs = termValue;
		}

		public override void UpdateWithValue()
		{
			// Set up previous values
			inputPrevValue = inputValue;
			inputValue = (typeOfBoundUpdate == BoundUpdateType.BoundUpper ?
				sourceXLPVar.BoundUpper : sourceXLPVar.BoundLower);
			termPrevValue = termValue;

			termValue = GPoolPreprocess.BoundedValue(baseRhsTerm*inputValue);
			targetXLPEqn.Rhs = termValue;
		}

		public override void UndoUpdate()
		{
			// Only one step is kept, so a second undo with no update in between restores the same
			// previous values.
			inputValue = inputPrevValue;

			termValue = termPrevValue;
			targetXLPEqn.Rhs = termValue;
		}

		public override void RestoreInitialValues()
		{
			inputValue = inputInitValue;

			termValue = termInitValue;
			targetXLPEqn.Rhs = termValue;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			// Index of target cell within structure/matrix is just target equation's index
			lpMatrixStructIdx = targetXLPEqn.Index;
		}

		public override IMatrixEdit GetEditObject()
		{
			return new EqnRHSEdit(targetXLPEqn);
		}

	}
}
