/*
 * Describes a pair of variables, X and Q, each given by index, name and XLP variable object.
 */
using PimsGOxlp;
namespace PimsGOalgorithm
{
    public interface IBilinearity
    {
        int XVarIndex { get; set; }
        string XVarName { get; set; }
        IXLPVariable XVar { get; set; }

        int QVarIndex { get; set; }
        string QVarName { get; set; }
        IXLPVariable QVar { get; set; }
    }// end of interface IBilinearity
}
