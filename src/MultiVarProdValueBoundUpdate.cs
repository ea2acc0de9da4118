/*
 * Base class for updaters whose term depends on bounds of several variables, each registered with
 * the bound type it reads. Update, undo and restore first move each dependency pair's stored
 * bound, then call SetTargetValue. Subclasses use SetTargetValue to recompute the term and write
 * it into their target.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for MultiVarProdValueBoundUpdate.
	/// </summary>
	public abstract class MultiVarProdValueBoundUpdate : MatrixValueUpdateBase
	{
		protected System.Collections.ArrayList VarDependencyList;
		protected Double BaseTermVal;

        public MultiVarProdValueBoundUpdate(double baseTermVal)
        {
            VarDependencyList = new System.Collections.ArrayList();
            this.BaseTermVal = baseTermVal;
        }

		public override BoundUpdateType UpdatedBoundType(IXLPVariable inputVarSelector)
		{
			foreach (VarBndTypePair item in VarDependencyList)
			{
                if (item.XLPVar == inputVarSelector)
                {
                    return item.BoundType;
                }
			}
			// A variable that is not in the list gets BoundNone; if a variable was added twice,
			// the first pair registered wins.
			return BoundUpdateType.BoundNone;
		}

		public void AddBoundDependency(BoundUpdateType bndUpdType, IXLPVariable xlpVar)
		{
			VarDependencyList.Add(new VarBndTypePair(xlpVar, bndUpdType));
		}

		protected abstract void SetTargetValue();

		public override void UpdateWithValue()
		{
			foreach (VarBndTypePair bndDepPair in VarDependencyList)
			{
				bndDepPair.UpdateBoundValue();
			}
			termPrevValue = termValue;
			SetTargetValue();
		}

		public override void UndoUpdate()
		{
			foreach (VarBndTypePair bndDepPair in VarDependencyList)
			{
				bndDepPair.UndoUpdate();
			}
			SetTargetValue();
		}

		public override void RestoreInitialValues()
		{
			foreach (VarBndTypePair bndDepPair in VarDependencyList)
			{
				bndDepPair.RestoreInitial();
			}
			// With the previous term at zero, SetTargetValue subtracts nothing before adding the
			// recomputed term.
			termPrevValue = 0.0;
			SetTargetValue();
		}
	}
}
