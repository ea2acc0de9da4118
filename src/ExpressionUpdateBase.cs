using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for ExpressionUpdateBase.
	/// </summary>
	public abstract class ExpressionUpdateBase : MatrixValueUpdateBase
	{
        #region Data Members here
        protected IUpdateTerm rootExpression; //the expression that is being updated
		#endregion Data Members here

		#region Interface Implementation here
        //constructor: takes the root expression that is to be updated
        public ExpressionUpdateBase(IUpdateTerm rootExpr)
        {
            rootExpression = rootExpr;
        }
		#endregion Interface Implementation here

        #region Virtual Method Implementation goes here
        protected abstract void SetTargetValue();
		#endregion Virtual Method Implementation goes here

		#region Base Class Implementation Goes Here
        /// <summary>
        /// The previous value is saved before the bounds are refreshed, so it holds the term value
        /// from before this update. SetTargetValue must run last, because it depends on the updated
        /// bounds.
        /// </summary>
        public override void UpdateWithValue()
        {
			//best available bounds first
			termPrevValue = termValue;
            rootExpression.UpdateBoundValues();
            SetTargetValue();
        }
        public override void UndoUpdate()
        {
            // UndoUpdate does not touch termPrevValue.
            rootExpression.UndoUpdate();
            SetTargetValue();
        }
        public override void RestoreInitialValues()
        {
            rootExpression.RestoreInitial();
			// Restoring to the initial values clears the previous value to 0 rather than to any
			// earlier term value.
			termPrevValue = 0;
            SetTargetValue();
        }
        //implement abstract method
        public override BoundUpdateType UpdatedBoundType(IXLPVariable inputVarSelector)
        {
            //default: always type both
            return BoundUpdateType.BoundBoth;

        }




        #endregion Base Class Implementation Goes Here

	}
}
