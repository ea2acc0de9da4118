/*
 * Keeps one nonzero matrix coefficient tied to one bound of a source variable: the term it
 * contributes is a fixed base coefficient times that bound. Each update, undo or restore subtracts
 * the term last added from the coefficient and adds the new term, so the coefficient's other
 * contributions stay untouched. LocateLPIndex copies the nonzero's solver pattern index.
 * GetEditObject wraps the same nonzero so the change can be applied and logged.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for LinNonZeroCoeffBoundUpdate.
	/// </summary>
	public class LinNonZeroCoeffBoundUpdate : MatrixValueUpdateBase
	{
		protected Double baseNZCoeffTerm;
        protected IXLPNonZero targetXLPNonZero;

		public LinNonZeroCoeffBoundUpdate(BoundUpdateType bndUpdType, IXLPVariable boundSrcVar, double baseCoeffTerm, IXLPNonZero targetNZ) 
		{
            typeOfBoundUpdate = bndUpdType;
            inputInitValue = (bndUpdType == BoundUpdateType.BoundUpper) ? boundSrcVar.BoundUpper : boundSrcVar.BoundLower;
            inputPrevValue = inputInitValue;
            inputValue = inputInitValue;
			this.baseNZCoeffTerm = baseCoeffTerm;
			this.termInitValue = baseNZCoeffTerm * inputInitValue;
            // The first UpdateWithValue copies termInitValue into this field and so subtracts it
            // from the coefficient before adding the new term.
            termPrevValue = 0.0;
            termValue = this.termInitValue;
            sourceXLPVar = boundSrcVar;
            targetXLPNonZero = targetNZ;
            this.targElemType = MatrixElementType.NonZeroCoeff;
		}

		public override void UpdateWithValue()
		{
            inputPrevValue = inputValue;
            inputValue = (typeOfBoundUpdate == BoundUpdateType.BoundUpper) ? sourceXLPVar.BoundUpper : sourceXLPVar.BoundLower;
            termPrevValue = termValue;
            termValue = baseNZCoeffTerm * inputValue;
            UpdateNonZeroCoefficient();
		}

        public override void UndoUpdate()
        {
            inputValue = inputPrevValue;
            // Swapping leaves the undone term in termPrevValue, so the coefficient drops it and
            // regains the earlier term; for example, with base 2 and the bound moving from 5 to 8,
            // undo applies -16 then +10.
            double swapTerm = termValue;
            termValue = termPrevValue;
            termPrevValue = swapTerm;
            UpdateNonZeroCoefficient();
        }

		public override void RestoreInitialValues()
		{
            inputValue = inputInitValue;
            double swapTerm = termValue;
            termValue = termInitValue;
            termPrevValue = swapTerm;
            UpdateNonZeroCoefficient();
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
			lpMatrixStructIdx = targetXLPNonZero.SolverPatternIndex;
		}

        protected void UpdateNonZeroCoefficient()
        {
            // An inactive updater's term becomes zero, so the coefficient loses the last added
            // term and gains nothing.
            if (!Active)
            {
                termValue = 0.0;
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
