/*
 * Declares a transformer that holds an original and a transformed problem and runs a
 * transformation suite. Four int settings cover substitution and decomposition kinds, alongside a
 * trace level and a log stream.
 */
using PimsGOxlp;
using System.IO;

namespace PimsGOalgorithm
{
    public interface IGPoolTransformer
    {
        IXLPMgr OriginalXNLPProblem { get; set; }
        IXLPMgr TransformedXNLPProblem { get; set; }
        int PerformRBALSubstitutions { get; set; }
        int PerformGeneralLinearSubstitutions { get; set; }
        int PerformMultiBilinearRowDecomp { get; set; }
        int PerformNLSubstitutions { get; set; }
        int TraceLevel { get; set; }
        void InitializeTargetXNLP();
        void PerformTransformationSuite(bool bInitialCR);
        void DumpTransformedOriginalProblem();
        StreamWriter LogStream { get; set; }
    }// end of Interface IGPoolTransformer
}
