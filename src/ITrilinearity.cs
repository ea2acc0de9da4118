/*
 * Declares two trilinear term shapes, each naming its variables by index and name.
 */
using PimsGOxlp;
namespace PimsGOalgorithm
{
    public interface ITrilinearity
    {

        int XVarIndex { get; set; }
        string XVarName { get; set; }

        int QFreeVarIndex { get; set; }
        string QFreeVarName { get; set; }
        IXLPVariable QFreeVar { get; set; }

        int QPosVarIndex { get; set; }
        string QPosVarName { get; set; }
        IXLPVariable QPosVar { get; set; }

    }// end of interface ITrilinearity
    /// <summary>
    /// Unlike ITrilinearity, this holds variable objects for both X and Q and has one Q rather than
    /// a free and a positive Q.
    /// </summary>
    public interface IXQQTrilinearity
    {
        int XVarIndex { get; set; }
        string XVarName { get; set; }
        IXLPVariable XVar { get; set; }

        int QVarIndex { get; set; }
        string QVarName { get; set; }
        IXLPVariable QVar { get; set; }

    }//end of interface IXQQTrilinearity
}
