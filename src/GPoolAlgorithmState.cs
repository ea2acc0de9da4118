using System;
using PimsGOxlp;
using PimsGOSolvers;
using System.IO;

// ----------------------------------------------------------------------------
// GPoolAlgorithmState class: Algorithm state parameters for the 
// deterministic global optimization algorithm.
// The properties are listed and described under the "Strings" class, defined
// in xlp project.
namespace PimsGOalgorithm
{
    public class GPoolAlgorithmState
    {
        public enum eGPoolAlgCompletionStatus
        {
            NormBelowTolerance, EmptyCandidateList, ExceedPassIterations,
            PassesInterrupted, GapWithinTolerance, AsymptoticCRObjectiveVal, NonOptimal
        };

        /// <summary>Values of AlgorithmHalt: Run is the normal state, Halt stops the algorithm.</summary>
        public enum eGPoolAlgHalt { Run = 0, Halt = 1 };

        /// <summary>
        /// A run counts as not optimal until some completion status is stored.
        /// </summary>
        private eGPoolAlgCompletionStatus completionStatus = eGPoolAlgCompletionStatus.NonOptimal;
        private int nBoundMinMaxPassesComplete = 0; //number of passes alg through domain
        private int nCurrBoundMinMaxPass = 0; //pass number of currently solved domain
        private int idxCurrVarInBoundUpdateList = 0; //for current pass, how many vars have been updated
        private double optimGapAbs = 0; //diff between curr CR and NLP objs
        private double optimGapRelPct = 0; //diff between curr CR and NLP objs, pct
        private int lpSolverStatus = 0; //solver code for last lp solve
        private string lpSolverMessage;
        private int lpSolutionStatus = 0; //last lp solver output code
        private string lpSolutionStatusString; //last lp solver output interpreted
        /// <summary>
        /// Relaxation values start at +1e+30 and the NLP value at -1e+30 so that the first real
        /// result replaces them and gaps start out large rather than zero.
        /// </summary>
        private double cnvxRlxObjectiveValue = 1e+30; //last convex relaxation objective value
        private double prevcnvxRlxObjValue = 1e+30; //second last convex relaxation objective value
        private double prevSuccCRObjValue = 1e+30; //previous successful (solver_solved) convex relaxation objective value
        private double cnvxRlxMinimizedObjectiveValue = -1e+30; //convex relaxation row min upper bnd
        private double frstCRObjectiveVal = 1e+30; //obj val of first CR of pass - to compare with row min upper bnd
        private double nlpObjectiveVal = -1e+30; //current best nlp objective value
        private int nlpSolutionStatus = 0; //status code for last NLP solver run
        private string nlpSolutionStatusString; //status string for last NLP solver run
        private double passBndDeltaNorm; //norm of the change in bounds over this pass
        /// <summary>
        /// Only 0 and 1 are written here; any nonzero value is left to the caller to interpret.
        /// </summary>
        private int algorithmHaltStatus = (int)eGPoolAlgHalt.Run; //set to 1 when the algorithm shoud stop rearching
        private bool solveCRafterpass = false; //true if CR is to be solved after pass completion
        private bool solveNLPafterpass = false; //true if NLP is to be solved after pass completion
        private int cntResolveCR = 0; //passes since CR was last re-solved; reset to 0 when a re-solve is scheduled
        private int cntResolveNLP = 0; //how many time NLP has been re-solved
        private int cntsolveNLP = 0; //how many time NLP has been solved
        private bool algInitialized = false;
        private bool betterNLPsolution = false; //set to true if new NLP solution better than existing solution
        private int numPassBndUpdLPsInitial; //total number of vars scheduled to be updated for this pass
        private int numPassBndUpdLPsRevised; //actual number var where lo lower <= up
        private int bndUpdLPCurr; //current number of var where updates have been done
        private int totBndUpdLPsSolved; //accumulated bndUpdLPs solved over all passes
        private int currActiveCRRowCnt; //how many rows currently active
        private int currActiveRLTrowCnt; //how many RLT rows currently active
        private int currActiveCErowCnt; //how many CE rows currently active
        private int severeErrReloadCnt; //how many times gpool has lost lp due to severe error

        public GPoolAlgorithmState()
        {
            // The UI culture is set to match the thread's formatting culture, so localized report
            // strings follow the same culture as the numbers. This changes the whole calling
            // thread, not just this object.
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                    System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        public eGPoolAlgCompletionStatus AlgCompletionStatus
        {
            get { return completionStatus; }
            set { completionStatus = value; }
        }

        public int BoundMinMaxPassesCompleted
        {
            get { return nBoundMinMaxPassesComplete; }
            set { nBoundMinMaxPassesComplete = value; }
        }

        public int CurrentBoundMinMaxPass
        {
            get { return nCurrBoundMinMaxPass; }
            set { nCurrBoundMinMaxPass = value; }
        }

        public int CurrIdxVarInBoundUpdateList
        {
            get { return idxCurrVarInBoundUpdateList; }
            set { idxCurrVarInBoundUpdateList = value; }
        }

        public double OptimalityGapAbs
        {
            get
            {
                // The stored value is overwritten on every read, so a value given to the setter
                // never survives the next get. The gap is clamped at zero: a relaxation objective
                // below the NLP objective reads as no gap. With the initial values (1e+30 and
                // -1e+30) the gap reads as 2e+30 until both solves have run.
                optimGapAbs = Math.Max(0.0, cnvxRlxObjectiveValue - nlpObjectiveVal);
                return optimGapAbs;
            }
            set { optimGapAbs = value; }
        }

        public double OptimalityGapRelPct
        {
            get
            {
                // The 0.001 keeps the division finite when the NLP objective is zero. Example: gap
                // 5, NLP objective 200 gives 5*100/200.001, about 2.5 pct; NLP objective 0 and gap
                // 5 gives 500000 pct. Like the absolute gap, a set value is replaced on the next
                // read.
                optimGapRelPct = OptimalityGapAbs * 100.0 / (Math.Abs(nlpObjectiveVal) + 0.001);
                return optimGapRelPct;
            }
            set { optimGapRelPct = value; }
        }

        public int LastLPSolverStatus
        {
            get { return lpSolverStatus; }
            set { lpSolverStatus = value; }
        }

        public string LastLPSolverMessage
        {
            get { return lpSolverMessage; }
            set { lpSolverMessage = value; }
        }

        public int LastLPSolutionStatus
        {
            get { return lpSolutionStatus; }
            set { lpSolutionStatus = value; }
        }

        public string LastLPSolutionStatusString
        {
            get { return lpSolutionStatusString; }
            set { lpSolutionStatusString = value; }
        }

        public double ConvexRlxObjectiveValue
        {
            get { return cnvxRlxObjectiveValue; }
            set { cnvxRlxObjectiveValue = value; }
        }

        public double PreviousConvexRlxObjectiveValue
        {
            get { return prevcnvxRlxObjValue; }
            set { prevcnvxRlxObjValue = value; }
        }

        public double RelativeDeltaConvexRlxObjectiveValue
        {
            // Percent change of the last relaxation objective against the one before it, scaled by
            // the current value, with 0.00001 guarding a zero objective. Example: 102 now and 100
            // before gives 2*100/102.00001, about 1.96 pct. While either value still holds its
            // 1e+30 start the result is huge or meaningless.
            get { return (Math.Abs(cnvxRlxObjectiveValue - prevcnvxRlxObjValue) * 100.0 / (Math.Abs(cnvxRlxObjectiveValue) + 0.00001)); }
        }

        public double PreviousSuccConvexRlxObjectiveValue
        {
            get { return prevSuccCRObjValue; }
            set { prevSuccCRObjValue = value; }
        }

        public double RelativeDeltaSuccCRObjectiveValue
        {
            // Same formula as the previous delta, but measured against the last relaxation that
            // the solver reported as solved, so failed solves do not reset the comparison.
            get { return (Math.Abs(cnvxRlxObjectiveValue - prevSuccCRObjValue) * 100.0 / (Math.Abs(cnvxRlxObjectiveValue) + 0.00001)); }
        }

        public double ConvexRlxMinObjectiveValue
        {
            get { return cnvxRlxMinimizedObjectiveValue; }
            set { cnvxRlxMinimizedObjectiveValue = value; }
        }

        public double FirstCRObjectiveValue
        {
            get { return frstCRObjectiveVal; }
            set { frstCRObjectiveVal = value; }
        }

        public double NLPObjectiveValue
        {
            get { return nlpObjectiveVal; }
            set
            {
                nlpObjectiveVal = value;
            }
        }

        public int LastNLPSolutionStatus
        {
            get { return nlpSolutionStatus; }
            set { nlpSolutionStatus = value; }
        }

        public string LastNLPSolutionStatusString
        {
            get { return nlpSolutionStatusString; }
            set { nlpSolutionStatusString = value; }
        }

        public double LastPassBoundDeltaNorm
        {
            get { return passBndDeltaNorm; }
            set { passBndDeltaNorm = value; }
        }

        public int AlgorithmHalt
        {
            set { algorithmHaltStatus = value; }
            // The setter comes first here, which has no effect on behavior.
            get { return algorithmHaltStatus; }
        }

        public bool SolvingCnvxRlxAfterThisPass
        {
            get { return solveCRafterpass; }
            set { solveCRafterpass = value; }
        }

        public bool SolvingNLPAfterThisPass
        {
            get { return solveNLPafterpass; }
            set { solveNLPafterpass = value; }
        }

        public int CnvxRlxReSolveCounter
        {
            get { return cntResolveCR; }
            set { cntResolveCR = value; }
        }

        public int NLPReSolveCounter
        {
            get { return cntResolveNLP; }
            set { cntResolveNLP = value; }
        }

        public int NLPSolveCounter
        {
            get { return cntsolveNLP; }
            set { cntsolveNLP = value; }
        }

        public bool AlgorithmInitialized
        {
            get { return algInitialized; }
            set { algInitialized = value; }
        }

        public bool NLPSolutionImproved
        {
            get { return betterNLPsolution; }
            set { betterNLPsolution = value; }
        }

        public int BndUpdLPsInitial
        {
            get { return numPassBndUpdLPsInitial; }
            set { numPassBndUpdLPsInitial = value; }
        }

        public int BndUpdLPsRevised
        {
            get { return numPassBndUpdLPsRevised; }
            set { numPassBndUpdLPsRevised = value; }
        }

        public int BndUpdLPCurrent
        {
            get { return bndUpdLPCurr; }
            set { bndUpdLPCurr = value; }
        }

        /// <summary>
        /// Read-only, derived from the initial, revised and current counts; it is recomputed on
        /// every read and never stored.
        /// </summary>
        public int BndUpdPctLPsCompleted
        {
            get
            {
                // Variables dropped from the schedule (initial minus revised) count as already
                // done, so progress can reach 100 without solving every scheduled LP. Example: 40
                // initial, 30 revised, 15 done gives (15+10)*100/40 = 62 by integer division. With
                // no scheduled variables the pass counts as complete.
                if (numPassBndUpdLPsInitial > 0)
                    return ((bndUpdLPCurr +
                           (numPassBndUpdLPsInitial - numPassBndUpdLPsRevised)) * 100 / numPassBndUpdLPsInitial);
                else
                    return 100;
            }
        }

        public int TotalBndUpdLPsSolved
        {
            get { return totBndUpdLPsSolved; }
            set { totBndUpdLPsSolved = value; }
        }

        public int CurrentActiveCRRowCount
        {
            get { return currActiveCRRowCnt; }
            set { currActiveCRRowCnt = value; }
        }

        public int CurrentActiveRLTrowCount
        {
            get { return currActiveRLTrowCnt; }
            set { currActiveRLTrowCnt = value; }
        }

        public int CurrentActiveCErowCount
        {
            get { return currActiveCErowCnt; }
            set { currActiveCErowCnt = value; }
        }

        public int SevereErrLPReloadCnt
        {
            get { return severeErrReloadCnt; }
            set { severeErrReloadCnt = value; }
        }

        //***** utilities routines *****


        public void Display(StreamWriter os)
        {
            os.WriteLine();
            os.WriteLine(Strings.AlgStatus);
            os.WriteLine();
            os.WriteLine(" " + String.Format(Strings.BoundMinMaxPassesCompleted, BoundMinMaxPassesCompleted));
            os.WriteLine(" " + String.Format(Strings.LastPassBoundDeltaNorm, LastPassBoundDeltaNorm));
            os.WriteLine(" " + String.Format(Strings.CurrentBoundMinMaxPass, CurrentBoundMinMaxPass));
            os.WriteLine(" " + String.Format(Strings.FirstCRObjectiveValue, FirstCRObjectiveValue));
            os.WriteLine(" " + String.Format(Strings.ConvexRlxObjectiveValue, ConvexRlxObjectiveValue));
            os.WriteLine(" " + String.Format(Strings.NLPObjectiveValue, NLPObjectiveValue));
            os.WriteLine(" " + String.Format(Strings.OptimalityGapAbs, OptimalityGapAbs));
            os.WriteLine(" " + String.Format(Strings.OptimalityGapRelPct, OptimalityGapRelPct));
            os.WriteLine(" " + String.Format(Strings.CurrIdxVarInBoundUpdateList, CurrIdxVarInBoundUpdateList));
            os.WriteLine(" " + String.Format(Strings.LastNLPSolutionStatus, LastNLPSolutionStatus));
            // The status string may be null if no NLP run has set it; String.Format prints null as
            // empty text.
            os.WriteLine(" " + String.Format(Strings.LastNLPSolutionStatusString, LastNLPSolutionStatusString));
            os.WriteLine(" " + String.Format(Strings.NLPReSolveCounter, NLPReSolveCounter));
            os.WriteLine(" " + String.Format(Strings.NLPSolveCounter, NLPSolveCounter));
            os.WriteLine(" " + String.Format(Strings.NLPSolutionImproved, NLPSolutionImproved));
            os.WriteLine(" " + String.Format(Strings.TotalBndUpdLPsSolved, TotalBndUpdLPsSolved));
            os.WriteLine(" " + String.Format(Strings.CurrentActiveCRRowCount, CurrentActiveCRRowCount));
            os.WriteLine();
        }
    }
}
