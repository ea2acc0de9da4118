/*
 * Declares what an algorithm object exposes: a log stream, control settings, a progress monitor,
 * the working nonlinear problem, and the convex relaxation LP data and structures. State, bound
 * update data and nonlinear data are get-only. Its steps cover setup, building and revising
 * candidate bound update lists, and solving the nonlinear problem and the base relaxation. They
 * also run bound update passes that minimize and maximize over the relaxation, and apply updated
 * bounds either for one candidate entry or as a batch.
 */
using PimsGOSolvers;
using PimsGOxlp;
using System.IO;

namespace PimsGOalgorithm
{
    public interface IGPoolAlgorithm
    {
        StreamWriter LogStream { get; set; }
        GPoolAlgorithmControl AlgorithmControl { get; set; }
        IAlgProgressStatus AlgorithmProgressMonitor { get; set; }

        IXLPMgr WorkingNLPProblem { get; set; }
        XnlpXpressDataMgr CnvxRlxLPDataMgr { get; set; }
        ConvexRlxStructures ConvexRlxStructures { get; set; }
        GPoolAlgorithmState AlgorithmState { get; }
        GPoolAlgBoundUpdData AlgBoundUpdData { get; }
        GPoolAlgNLPData AlgNLPData { get; }
        bool InitialCR { get; set; }

        void InitializeGPoolAlgorithm();
        void CreateMasterCandidateBoundUpdateList();
        void CreateInitialCandidateBoundUpdateList();
        void ReviseCandidateBoundUpdateList();
        void LoadInitializeConvexRelaxationLP();
        void UpdateNLPInitialPointAndBounds();
        void UpdateNLPWithBestStartingPointAndBounds();
        void SolveCurrentNonlinearProblem();
        void UpdateAndSolveNonlinearProblem();
        void SolveBaseConvexRelaxation(int islv);
        void ResetBoundUpdatePass();
        void BoundUpdatePass();
        int StepCandidateVariable();
        void MultiPassAlgorithm();
        void ConfigureNextBoundUpdateCnvxRlx();
        void SolveCRBoundUpdateMinimizing();
        void SolveCRBoundUpdateMaximizing();
        void IncrementallyApplyUpdatedBoundsToCnvxRlx(BoundUpdateCandidateVarEntry cVar);
        void BatchApplyUpdatedBoundsToCnvxRlx();
        void FinalizeAlgorithm();

    }// end of interface IGPoolAlgorithm
}
