/*
 * Shared state for updaters that recompute one matrix term from variable bounds. The input and the
 * term are each kept in initial, previous and current versions, so subclasses can subtract the
 * previous term before adding the new one, undo one step, or return to the start. Derived classes
 * supply update, undo, restore, index lookup and edit creation. The base class only stores the
 * data, the active flag and the solver index.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for MatrixValueUpdateBase.
	/// </summary>
	public abstract class MatrixValueUpdateBase : IMatrixValueUpdate
	{
		/// <summary>
		/// Holds -1 until LocateLPIndex or the setter assigns an index.
		/// </summary>
		protected int lpMatrixStructIdx = -1;
		/// <summary>
		/// Updaters start active; the nonzero subclasses here set their term to zero whenever this
		/// flag is false.
		/// </summary>
		protected bool updaterActive = true;
		protected BoundUpdateType typeOfBoundUpdate;
		protected double inputInitValue;
		protected double inputPrevValue;
		protected double inputValue;
		protected double termInitValue;
		protected double termPrevValue;
		protected double termValue;
        protected IXLPVariable sourceXLPVar;
        protected IXLPEquation targetXLPEqn;
        protected IXLPVariable targetXLPVar;
		protected MatrixElementType targElemType;

        public MatrixValueUpdateBase()
		{
        }

        public abstract void UpdateWithValue();
        public abstract void UndoUpdate();
        public abstract void RestoreInitialValues();
        public abstract void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb);
        public abstract IMatrixEdit GetEditObject();

		public double InputInitialValue
		{
			get
			{
				return inputInitValue;
			}
			set
			{
				inputInitValue = value;
			}
		}
		
        public double InputPreviousValue 
        {
            get
            {
                return inputPrevValue;
            }
        }

		public double InputValue
		{
			get
			{
				return inputValue;
			}
		}

		public double TermInitialValue
		{
			get
			{
				return termInitValue;
			}
		}

        public double TermPreviousValue
        {
            get
            {
                return termPrevValue;
            }
        }

        public double TermValue 
        {
            get
            {
                return termValue;
            }
        }

        public IXLPVariable UpdateSourceXLPVariable
        {
            get
            {
                return sourceXLPVar;
            }
        }

        public IXLPEquation UpdateTargetXLPEquation
        {
            get
            {
                return targetXLPEqn;
            }
        }

        public IXLPVariable UpdateTargetXLPVariable
        {
            get
            {
                return targetXLPVar;
            }
        }

        public MatrixElementType TargetElementType
        {
            get
            {
                return targElemType;
            }
        }

		public int LPMatrixStructureIndex
		{
			get
			{
				return lpMatrixStructIdx;
			}
			set
			{
				lpMatrixStructIdx = value;
			}
		}

		public bool Active
		{
			get
			{
				return updaterActive;
			}
			set
			{
				updaterActive = value;
			}
		}

		/// <summary>
		/// Single-bound updaters return the bound type fixed at construction and ignore the
		/// variable passed in; the multi-variable and log-only subclasses override this.
		/// </summary>
		public virtual BoundUpdateType UpdatedBoundType(IXLPVariable inputVarSelector)
		{
			//the bound type functions to be updated here are the same as the original ones.
			return typeOfBoundUpdate;
		}
		/// <summary>
		/// Clears only the current term; the previous term and the target coefficient keep their
		/// values.
		/// </summary>
		public void ZeroTermValue()
		{
			 termValue = 0;
		}
	}
}
