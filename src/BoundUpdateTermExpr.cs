/*
 * Evaluates one bound-update term from one or two input values, with the arithmetic chosen by the
 * expression type given at construction. Callers pass the values by position, and the type decides
 * how many are read.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for BoundUpdateTermexpr.
	/// </summary>
	public class BoundUpdateTermExpr
	{
		#region Data Members here
        protected BoundUpdateExprType exprType; //expression types
		#endregion Data Members here

		#region Interface Implementation here
        public BoundUpdateTermExpr(BoundUpdateExprType etype)
        {
            exprType = etype;
        }
		#endregion Interface Implementation here

        #region Virtual Method Implementation goes here
		#endregion Virtual Method Implementation goes here

		#region Base Class Implementation Goes Here
		//get/set methods
        public BoundUpdateExprType ExpressionType //gets expression type
        {
            get{return exprType;}
        }
        //evaluation methods
        public double Evaluate(params double[] inVals)
        {
            double retVal = 0;
            // constant, or sum/prod expression
            switch (exprType)
            {
                case BoundUpdateExprType.SquareBound: //value is variable[index] squared
                    retVal = inVals[0]*inVals[0];
                    break;
                // MeanBound and SquareMeanBound share the averaging step, and the square case then
                // squares the mean. For example, inputs 2 and 6 give 4 for MeanBound and 16 for
                // SquareMeanBound.
                case BoundUpdateExprType.MeanBound:
                case BoundUpdateExprType.SquareMeanBound: //value is 0.5*(boundlo[index] + boundup[index])
                    retVal = (inVals[0] + inVals[1])/2.0;
                    if (exprType == BoundUpdateExprType.SquareMeanBound) retVal *= retVal;
                    break;
                // This case and SumBound read two inputs, so passing fewer values throws
                // IndexOutOfRangeException.
                case BoundUpdateExprType.ProdBound:
                    retVal = inVals[0]*inVals[1];
                    break;
                case BoundUpdateExprType.SumBound:
                    retVal = inVals[0] + inVals[1];
                    break;
                default:
                    // Every other type returns the first input unchanged, so at least one value
                    // must be passed.
                    retVal = inVals[0]; //(case MultConstant and ConstantVal)
                    break;
            }

			return retVal;
		}
        #endregion Base Class Implementation goes Here
	}
}
