/*
 * Follows one bound of a single variable, lower or upper as chosen by BoundType. It keeps initial,
 * previous and current copies, so update terms read currBoundVal and can step back one update or
 * reset.
 */
using PimsGOxlp;
using PimsGOalgorithm;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for VarBndTypePair.
	/// </summary>
	public class VarBndTypePair
	{
		public IXLPVariable XLPVar;
		public BoundUpdateType BoundType;
		public double initBoundVal;
		public double prevBoundVal;
		public double currBoundVal;

		public VarBndTypePair( IXLPVariable xlpVar, BoundUpdateType bndType )
		{
			XLPVar = xlpVar;
			BoundType = bndType;
			initBoundVal = BoundType == BoundUpdateType.BoundLower ? XLPVar.BoundLower : XLPVar.BoundUpper;
			prevBoundVal = initBoundVal;
			currBoundVal = initBoundVal;
		}
		public void UpdateBoundValue()
		{
			prevBoundVal = currBoundVal;
			// Re-reads the live bound and keeps the replaced current value, so UndoUpdate reverts
			// only the latest refresh.
			currBoundVal = BoundType == BoundUpdateType.BoundLower ? XLPVar.BoundLower : XLPVar.BoundUpper;
		}
		public void UndoUpdate()
		{
			currBoundVal = prevBoundVal;
		}
		public void RestoreInitial()
		{
			// The value being discarded becomes prev, so a following UndoUpdate returns to it.
			prevBoundVal = currBoundVal;
			currBoundVal = initBoundVal;
		}
	}
}
