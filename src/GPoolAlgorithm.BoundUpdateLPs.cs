/*
 * Tightens the lower and upper bounds of candidate variables in the convex relaxation by solving
 * linear programmes through the Xpress library, either one candidate at a time or as a group
 * screen. StepCandidateVariable takes the current entry of the active candidate list and sets its
 * objective coefficient to one. It then minimises and maximises the LP, clamps each optimum into
 * the existing bounds and loosens it by a relaxation factor before tightening, clears the
 * objective, and pushes the new bounds into the relaxation according to the matrix update mode.
 * UpdateScreeningMinMax solves one minimisation and one maximisation over sums of many candidates
 * and clears the per-direction pass flag of any candidate already at its bound, so fewer single
 * LPs are needed. When a single-variable solve call fails, ReloadConvexRelaxtionBoundUpdateLP
 * rebuilds the LP before the step returns, and all three share the Xpress problem handle, the LP
 * updater, AlgorithmState counters and the log stream.
 */
using System;
using System.Collections;
using System.Linq;


using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        /// <summary>
        /// Processes the candidate at the 1-based position
        /// AlgorithmState.CurrIdxVarInBoundUpdateList, so that index must lie between 1 and the
        /// list's count. Returns 0 when the candidate was skipped or handled, 1 when a solve call
        /// failed and the LP was reloaded, and -1 when the reload count is above 5 or an exception
        /// is caught. LastLPSolverStatus and LastLPSolutionStatus are left set for the caller to
        /// inspect.
        /// </summary>
        public int StepCandidateVariable()
        {
            // Updates the info (pinched, includeInPass, bound etc) that gets used for the candidate variable currently being worked on for 
            //  analysis to determine whether bounds can be updated (for screening or lb/ub)
            BoundUpdateCandidateVarEntry v = (BoundUpdateCandidateVarEntry)AlgBoundUpdData.ActiveBoundUpdCandidateList[AlgorithmState.CurrIdxVarInBoundUpdateList - 1];
            // Reset before any solve, so a skipped or completed candidate leaves 0; only a failing
            // solve call overwrites it with the Xpress return code.
            AlgorithmState.LastLPSolverStatus = 0;      // Default value

            // Message that we can't tighten bounds on this variable because it has been pinched (UB = LB)
            if (v.CandidatePinched)
            {
                v.BoundLoCurr = v.BoundLoCurr;
                v.BoundUpCurr = v.BoundUpCurr;
                logStream.WriteLine(String.Format(Strings.CandVarPinched, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name, v.BoundUpCurr));
            }
            else if (!v.IncludeInPass)        // 20080103
            {
                v.BoundLoCurr = v.BoundLoCurr;
                v.BoundUpCurr = v.BoundUpCurr;
                // Excluded candidates are only logged, like pinched ones; no LP is solved and the
                // method falls through to return 0.
                logStream.WriteLine(String.Format(Strings.CandVarExcludedFromPass, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name));
            }
            else
            {
                try
                {
                    // The first LP_SAMPLE_SIZE optimal single-variable solves record their
                    // durations. Once that many exist and the limit still equals its default
                    // MAX_BNDUPD_LPTIME, EvalBndUpdMaxLPTime derives a limit from the samples; the
                    // test on the default keeps this from running on every step unless the derived
                    // value equals the default.
                    if (singleBndUpdLPcounter >= LP_SAMPLE_SIZE && singleBndUpdLPmaxTime == MAX_BNDUPD_LPTIME)
                    {    // 20080419
                        singleBndUpdLPmaxTime = EvalBndUpdMaxLPTime(singleBndUpdDuration);
                    }
                    // The current limit is applied before every candidate and passed to the
                    // XPRS_MAXTIME control as its negative.
                    XpressLibWrapper.XPRSsetintcontrol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_MAXTIME, -singleBndUpdLPmaxTime);    // 20080419

                    // When neither direction is requested there is nothing to solve, the objective
                    // is left untouched and no matrix update status is set.
                    if (v.UpdateBoundUpCurrPass || v.UpdateBoundLoCurrPass)
                    {
                        // Coefficient 1 on the candidate makes the objective follow that variable,
                        // so minimising and maximising the same LP give its lowest and highest
                        // value over the relaxation. The coefficient is removed by
                        // ClearObjectiveCoefficients after both solves.
                        ObjCoefEdit objCoefEdit = new ObjCoefEdit(v.XNLPVar, 1);
                        lpUpdater.UpdateObjCoef(objCoefEdit);
                        int xpStatus;
                        DateTime startTime;
                        DateTime stopTime;
                        Double elapsedTime;
                        string method;
                        string errorString;
                        string solverStatusString;
                        double currObjValue;
                        double deltaBound;
                        // Update LoCurr using minimization for all candidate variables except variables that have a lower bound of zero
                        if (v.UpdateBoundLoCurrPass && v.BoundLoCurr != 0)
                        {      // NOTE: LoBnds = 0 could exist and not be zero
                            logStream.WriteLine(String.Format(Strings.MinCandVar, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name));
                            CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(String.Format(Strings.MinCandVar, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name));
                            // Maps the configured bound-update algorithm to the Xpress flag:
                            // primal to 'p', dual to 'd', anything else to 'b'.
                            if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal)
                                method = "p";
                            else if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual)
                                method = "d";
                            else
                                method = "b";
                            // Counts every LP attempted, whether or not it ends optimal; the
                            // wall-clock times taken around the call feed the duration samples.
                            AlgorithmState.BndUpdLPCurrent++;
                            startTime = DateTime.Now;
                            // The return value reports whether the call itself worked and is
                            // separate from the LP status read below.
                            xpStatus = XpressLibWrapper.XPRSminim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, method);
                            stopTime = DateTime.Now;
                            elapsedTime = ((stopTime.Ticks - startTime.Ticks) / (double)TICKS_PER_SEC);
                            // A nonzero return means the solve call failed, as opposed to ending
                            // with a non-optimal status, so the solver message is stored in
                            // AlgorithmState for the caller.
                            if (xpStatus != 0)
                            {
                                errorString = XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                                AlgorithmState.LastLPSolverStatus = xpStatus;
                                AlgorithmState.LastLPSolverMessage = errorString;
                                logStream.WriteLine();
                                logStream.WriteLine(string.Format(Strings.MinBoundUpdateError, errorString));
                                logStream.WriteLine();
                                // SevereErrLPReloadCnt is compared here and reset to zero after
                                // each successful call below. Above 5 the step gives up with -1;
                                // otherwise the LP is rebuilt and 1 is returned before any bound
                                // of this candidate is changed.
                                if (AlgorithmState.SevereErrLPReloadCnt > 5)
                                {
                                    logStream.WriteLine();
                                    logStream.WriteLine(Strings.SevereLPError);
                                    logStream.WriteLine();
                                    return -1;
                                }
                                else
                                {
                                    ReloadConvexRelaxtionBoundUpdateLP();
                                    return 1;
                                }
                            }
                            AlgorithmState.SevereErrLPReloadCnt = 0;
                            int minLPstatus;
                            // The LP status is stored both globally and on the entry, so later
                            // code can see how each direction ended.
                            XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out minLPstatus);
                            AlgorithmState.LastLPSolutionStatus = minLPstatus;
                            v.LPStatusBoundLo = minLPstatus;
                            switch (minLPstatus)
                            {
                                // Only an infeasible LP writes the problem out in LP format; every
                                // non-optimal outcome leaves the lower bound as it was.
                                case XPRDLL.XPRS_LP_INFEAS:
                                    solverStatusString = "Infeasible";
                                    XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                                    break;
                                case XPRDLL.XPRS_LP_UNBOUNDED:
                                    solverStatusString = "Unbounded";
                                    break;
                                case 8161:
                                    solverStatusString = "Iteration Limit";
                                    break;
                                case XPRDLL.XPRS_LP_UNFINISHED:
                                    solverStatusString = "Unfinished";
                                    // Finish now before extracting solution to reduce wasted time
                                    XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                                    break;
                                case XPRDLL.XPRS_LP_CUTOFF:
                                    solverStatusString = "Cutoff";
                                    break;
                                case XPRDLL.XPRS_LP_OPTIMAL:
                                    // The optimum of the minimisation is the candidate's proposed
                                    // new lower bound.
                                    currObjValue = CnvxRlxLPDataMgr.XpressWrapper.CurrentObjValue;           // Optimal objective value of the LP
                                    // Only optimal solves are sampled for timing, and only until
                                    // LP_SAMPLE_SIZE samples exist.
                                    if (singleBndUpdLPcounter < LP_SAMPLE_SIZE)
                                    {       // 20080419
                                        singleBndUpdDuration.Add(elapsedTime);
                                        singleBndUpdLPcounter++;
                                    }
                                    CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolution();
                                    // The optimum is clamped into [BoundLoCurr, BoundUpCurr]
                                    // before use. Example: bounds [2, 10] and an optimum of 1.9
                                    // give deltaBound 0.1; this is logged as severe only above
                                    // LPBoundViolationTol, and the optimum is replaced by 2 either
                                    // way, so the lower bound never moves down.
                                    deltaBound = v.BoundLoCurr - currObjValue;

                                    if (deltaBound > 0)
                                    {     // 20080101 - 
                                        if (deltaBound > AlgorithmControl.LPBoundViolationTol)
                                        {
                                            logStream.WriteLine(string.Format(Strings.SevereErrorOptLowerBound, v.XNLPVar.Name));
                                            logStream.WriteLine("  ... " + string.Format(Strings.CurrLoBnd, v.BoundLoCurr.ToString(), currObjValue.ToString(), deltaBound.ToString()));
                                        }
                                        currObjValue = v.BoundLoCurr;
                                    }
                                    // An optimum above the current upper bound is pulled back to
                                    // it, so the resulting lower bound stays at or below
                                    // BoundUpCurr.
                                    deltaBound = currObjValue - v.BoundUpCurr;
                                    if (deltaBound > 0)
                                    {     // 20080101 - 
                                        if (deltaBound > AlgorithmControl.LPBoundViolationTol)
                                        {
                                            logStream.WriteLine(String.Format(Strings.SevereErrorOptLowerBoundGreaterCurrentUpperBound, v.XNLPVar.Name));
                                            logStream.WriteLine("  ... " + string.Format(Strings.CurrLoBnd, v.BoundUpCurr.ToString(), currObjValue.ToString(), deltaBound.ToString()));
                                        }
                                        currObjValue = v.BoundUpCurr;
                                    }
                                    // The relaxation factor is subtracted so the tightened bound
                                    // stays slightly loose, and Math.Max prevents loosening.
                                    // Example: bounds [2, 10], optimum 3.5 and factor 0.01 give
                                    // max(2, 3.49) = 3.49; an optimum of 2.005 gives max(2, 1.995)
                                    // = 2, unchanged.
                                    v.BoundLoCurr = Math.Max(v.BoundLoCurr, (currObjValue - AlgorithmControl.LPBoundUpdateObjRelaxFactor));
                                    logStream.WriteLine(v.XNLPVar.Name + " - Minimizing LP Optimal = " + currObjValue + " Delta BoundLo = " + v.BoundLoDelta);

                                    // Runs only after PutSolution has copied this LP's solution
                                    // back into the model variables.
                                    ExcludeCandidateVarsWithBndUpdLPActiveBounds();      // Part of BndUpdateMinLP update: xUpper + xLower = 0.0  

                                    solverStatusString = "Optimal";
                                    break;
                                default:
                                    solverStatusString = "Other non-optimal status: " + minLPstatus.ToString();
                                    break;
                            }

                            // Non-optimal outcomes, including the post-solved unfinished case,
                            // keep the old lower bound and only record and log the status string.
                            if (minLPstatus != XPRDLL.XPRS_LP_OPTIMAL)
                            {   // Start of 'not' optimal branch
                                AlgorithmState.LastLPSolutionStatusString = solverStatusString;
                                v.BoundLoCurr = v.BoundLoCurr;
                                logStream.WriteLine(String.Format(Strings.NonoptimalSolverCompletionStatus, solverStatusString));
                                logStream.WriteLine(String.Format(Strings.MinBoundUpdateLP, solverStatusString));
                                logStream.WriteLine();
                            }
                        }
                        else
                        {
                            v.BoundLoCurr = v.BoundLoCurr;
                        }

                        // Update UpCurr using maximization for all candidate variables except variables that have an upper bound of infinity, have been violated below (infeasible problem),
                        // are pinched, or are excluded from the pass
                        if (v.UpdateBoundUpCurrPass && !v.CandidatePinched)
                        {
                            // The maximisation reuses the LP and objective coefficient of the
                            // minimisation, with the same algorithm choice, timing and error
                            // handling.
                            logStream.WriteLine(String.Format(Strings.MaxCandVar, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name));
                            CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(String.Format(Strings.MaxCandVar, AlgorithmState.CurrIdxVarInBoundUpdateList.ToString(), v.XNLPVar.Name));
                            if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal)
                                method = "p";
                            else if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual)
                                method = "d";
                            else
                                method = "b";
                            AlgorithmState.BndUpdLPCurrent++;
                            startTime = DateTime.Now;
                            xpStatus = XpressLibWrapper.XPRSmaxim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, method);
                            stopTime = DateTime.Now;
                            elapsedTime = ((stopTime.Ticks - startTime.Ticks) / (double)TICKS_PER_SEC);
                            if (xpStatus != 0)
                            {
                                errorString = XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                                AlgorithmState.LastLPSolverStatus = xpStatus;
                                AlgorithmState.LastLPSolverMessage = errorString;
                                logStream.WriteLine();
                                logStream.WriteLine(string.Format(Strings.MaxBoundUpdateLPSolveError, errorString));
                                logStream.WriteLine();

                                // Same give-up rule as the minimisation. A failure here comes
                                // after the lower bound may already have been tightened, and that
                                // new value stays on the entry.
                                if (AlgorithmState.SevereErrLPReloadCnt > 5)
                                {
                                    logStream.WriteLine();
                                    logStream.WriteLine(Strings.MaxBoundUpdateError);
                                    logStream.WriteLine();
                                    return -1;
                                }
                                else
                                {
                                    ReloadConvexRelaxtionBoundUpdateLP();
                                    return 1;
                                }
                            }
                            AlgorithmState.SevereErrLPReloadCnt = 0;
                            int maxLPstatus;
                            XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out maxLPstatus);
                            AlgorithmState.LastLPSolutionStatus = maxLPstatus;
                            v.LPStatusBoundUp = maxLPstatus;
                            switch (maxLPstatus)
                            {
                                case XPRDLL.XPRS_LP_INFEAS:
                                    solverStatusString = "Infeasible";
                                    XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                                    break;
                                case XPRDLL.XPRS_LP_UNBOUNDED:
                                    solverStatusString = "Unbounded";
                                    break;
                                case 8161:
                                    solverStatusString = "Iteration Limit";
                                    break;
                                case XPRDLL.XPRS_LP_UNFINISHED:
                                    solverStatusString = "Unfinished";
                                    // Finish now before extracting solution to reduce wasted time
                                    XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                                    break;
                                case XPRDLL.XPRS_LP_CUTOFF:
                                    solverStatusString = "Cutoff";
                                    break;
                                case XPRDLL.XPRS_LP_OPTIMAL:
                                    // The optimum of the maximisation is the candidate's proposed
                                    // new upper bound.
                                    currObjValue = CnvxRlxLPDataMgr.XpressWrapper.CurrentObjValue;           // Optimal objective value of the LP
                                    if (singleBndUpdLPcounter < LP_SAMPLE_SIZE)
                                    {       // 20080419
                                        singleBndUpdDuration.Add(elapsedTime);
                                        singleBndUpdLPcounter++;
                                    }
                                    CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolution();
                                    // Mirror of the lower-bound clamp: an optimum above
                                    // BoundUpCurr is replaced by it, so the upper bound never
                                    // rises, and one below BoundLoCurr is raised to it.
                                    deltaBound = currObjValue - v.BoundUpCurr;
                                    if (deltaBound > 0)
                                    {     // 20080101 - 
                                        if (deltaBound > AlgorithmControl.LPBoundViolationTol)
                                        {
                                            logStream.WriteLine(String.Format(Strings.SevereErrorOptUpperBound, v.XNLPVar.Name));
                                            logStream.WriteLine("  ... " + string.Format(Strings.CurrUpBnd, v.BoundUpCurr.ToString(), currObjValue.ToString(), deltaBound.ToString()));
                                        }
                                        currObjValue = v.BoundUpCurr;
                                    }
                                    deltaBound = v.BoundLoCurr - currObjValue;
                                    if (deltaBound > 0)
                                    {     // 20080101 - 
                                        if (deltaBound > AlgorithmControl.LPBoundViolationTol)
                                        {
                                            logStream.WriteLine(String.Format(Strings.SevereErrorOptUpperBoundVar, v.XNLPVar.Name));
                                            logStream.WriteLine("  ... " + string.Format(Strings.CurrLoBnd, v.BoundLoCurr.ToString(), currObjValue.ToString(), deltaBound.ToString()));
                                        }
                                        currObjValue = v.BoundLoCurr;
                                    }
                                    // The factor is added before Math.Min. Example: bounds [2,
                                    // 10], optimum 8 and factor 0.01 give min(10, 8.01) = 8.01; an
                                    // optimum of 9.995 gives min(10, 10.005) = 10, unchanged. The
                                    // clamp above uses BoundLoCurr as already tightened by the
                                    // minimisation.
                                    v.BoundUpCurr = Math.Min(v.BoundUpCurr, (currObjValue + AlgorithmControl.LPBoundUpdateObjRelaxFactor));
                                    logStream.WriteLine(string.Format(Strings.MaxLPOpt, v.XNLPVar.Name, currObjValue.ToString(), v.BoundUpDelta.ToString()));

                                    // As after the minimisation, this runs once PutSolution has
                                    // stored the maximising solution.
                                    ExcludeCandidateVarsWithBndUpdLPActiveBounds();      // Part of BndUpdateMinLP update: xUpper + xLower = 0.0  

                                    solverStatusString = "Optimal";
                                    break;
                                default:
                                    solverStatusString = "Other non-optimal status: " + maxLPstatus.ToString();
                                    break;
                            }

                            if (maxLPstatus != XPRDLL.XPRS_LP_OPTIMAL)
                            {   // Start of 'not' optimal branch
                                // A non-optimal maximisation keeps the old upper bound and only
                                // records and logs the status.
                                AlgorithmState.LastLPSolutionStatusString = solverStatusString;
                                v.BoundUpCurr = v.BoundUpCurr;
                                logStream.WriteLine(String.Format(Strings.NonoptimalSolverCompletionStatus, solverStatusString));
                                logStream.WriteLine(String.Format(Strings.MaxBoundUpdateLPStatus, solverStatusString));
                                logStream.WriteLine();
                            }
                        }
                        else
                        {
                            v.BoundUpCurr = v.BoundUpCurr;
                        }

                        // A positive delta in either direction marks the entry UpdatePending;
                        // otherwise it is marked UpdateNotRequired.
                        if (v.BoundLoDelta > 0 || v.BoundUpDelta > 0)
                        {
                            v.MatrixUpdateStatus = BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending;
                        }
                        else
                        {
                            v.MatrixUpdateStatus = BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdateNotRequired;
                        }

                        // Restore the base LP objective coefficents
                        lpUpdater.ClearObjectiveCoefficients();

                        // Incorporate this candidate variable's bounds into the Convex Relaxation at the appropriate level of detail
                        if (AlgorithmControl.CRMatrixUpdateMode == GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)
                        {     // 20080102 - Restructure to new incremental and convergence implementations
                            // Incremental mode applies this entry through
                            // IncrementallyApplyUpdatedBoundsToCnvxRlx and IncrementalBndsOnly
                            // through the bounds-only variant. Any other mode leaves the
                            // relaxation unchanged here, with only MatrixUpdateStatus recording
                            // the change.
                            IncrementallyApplyUpdatedBoundsToCnvxRlx(v);
                        }
                        else if (AlgorithmControl.CRMatrixUpdateMode == GPoolAlgorithmControl.eCRMatrixUpdateMode.IncrementalBndsOnly)
                        {
                            IncrementallyApplyUpdatedBoundsOnlyToCnvxRlx(v);
                        }
                    }
                    else
                    {
                        v.BoundLoCurr = v.BoundLoCurr;
                        v.BoundUpCurr = v.BoundUpCurr;
                    }
                }
                catch (Exception e)
                {
                    // Any exception during the solves is logged with the candidate's name and
                    // turned into the -1 return.
                    logStream.WriteLine(String.Format(Strings.StepCandVar, v.XNLPVar.Name, e.Message));
                    return -1;
                }
            }                            // End of check for pinched, include and those requiring bounds updates
            return 0;
        }  // End of StepCandidateVariable()

        /// <summary>
        /// Rebuilds the bound-update LP after a failed solve call. The relaxation is reloaded and
        /// initialised, the active bound-update RLT constraint set is applied, and the coefficient
        /// of the relaxation's objective variable is set to 0 so that variable does not add to the
        /// min/max objectives set afterwards.
        /// </summary>
        protected void ReloadConvexRelaxtionBoundUpdateLP()
        {
            LoadInitializeConvexRelaxationLP();        // Reloads convex relaxation, then adds the previously updated variable bounds.
            ApplyActiveBoundUpdateRLTConstraintSetToCR();

            IXLPVariable boundObjVar = cnvxRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;
            ObjCoefEdit objCoefEdit = new ObjCoefEdit(boundObjVar, 0);
            lpUpdater.UpdateObjCoef(objCoefEdit);
        }  // End of ReloadConvexRelaxtionBoundUpdateLP();

        /// <summary>
        /// Group screening over ObjTermList: one LP minimises the sum of the lower-bound candidates
        /// and one maximises the sum of the upper-bound candidates. A candidate found at its
        /// current bound in the matching solution has that direction's pass flag cleared and
        /// BndUpdLPsRevised decremented, so StepCandidateVariable later skips that direction.
        /// Solver failures and exceptions are logged and never propagated.
        /// </summary>
        protected void UpdateScreeningMinMax(ArrayList ObjTermList)
        {
            // An empty list still advances BndUpdLPCurrent by 2, the two LPs this method would
            // otherwise count.
            if (ObjTermList.Count == 0)
            {
                AlgorithmState.BndUpdLPCurrent += 2;
                return;
            }

            AlgorithmState.LastLPSolverStatus = 0;      // Default value

            try
            {

                // Create instance of the objCoefEdit class specifically for subproblem modification
                ArrayList objCoefEditList = new ArrayList(ObjTermList.Count);

                // Create the list of objective function edits only for those variables marked for analysis
                foreach (BoundUpdateCandidateVarEntry v in ObjTermList)
                {
                    // Only included, unpinched candidates get an edit, in list order; both index
                    // walks below depend on repeating exactly this filter.
                    if (v.IncludeInPass && !v.CandidatePinched)
                    {
                        objCoefEditList.Add(new ObjCoefEdit(v.XNLPVar, 1));
                    }
                }

                if (objCoefEditList.Count == 0)
                {
                    return;
                }

                // Load the appropriate candidate variables for lower bound min updates.  
                // Note that this skips and leaves in auxiliary and non-candidate variables (e.g., reactions)
                int minListIdx = -1;
                bool minLPneeded = false;
                foreach (BoundUpdateCandidateVarEntry v in ObjTermList)
                {
                    if (v.IncludeInPass && !v.CandidatePinched)
                    {
                        // minListIdx moves only for entries that passed the same filter as when the
                        // list was built. It therefore points at this entry's own edit.
                        minListIdx++;
                        if (v.UpdateBoundLoCurrPass)
                        {     
                            ((ObjCoefEdit)objCoefEditList[minListIdx]).NewObjCoeff = 1; // Only load candidate variables for lower bound analysis
                            // One lower-bound candidate is enough to run the minimisation.
                            minLPneeded = true;
                        }
                        else
                        {
                            ((ObjCoefEdit)objCoefEditList[minListIdx]).NewObjCoeff = 0; // Clear candidate variable, from earlier analysis, since don't need lower bound analysis
                        }
                    }
                }

                // Return if don't have lower bound candidates to check
                if (!minLPneeded)
                {
                    // Returning here also skips the maximisation screening, even if some
                    // candidates still want upper-bound analysis.
                    return;
                }

                // With coefficient 1 on each lower-bound candidate and 0 on the other edited ones,
                // the objective becomes the sum of the lower-bound candidates.
                lpUpdater.BatchUpdateObjCoef(objCoefEditList);

                int xpStatus;        // Return code of the Xpress solve call
                string method;

                /* Min Update */

                if (ConvexRlxStructures.GenerationControls.SummaryLevel >= (int)LogMgr.LoggingSummaryLevel.SummarizeFull)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateScreeningMinimizingSUMCandVars);
                    foreach (ObjCoefEdit objEdit in objCoefEditList)
                    {
                        if (objEdit.NewObjCoeff == 1)
                        {
                            logStream.WriteLine("    " + objEdit.XNLPVariable.Name);
                        }
                    }
                    logStream.WriteLine();
                }

                if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal)
                    method = "p";
                else if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual)
                    method = "d";
                else
                    method = "b";

                // The screening LPs are counted but not timed, so they never feed the single-LP
                // duration samples.
                AlgorithmState.BndUpdLPCurrent++;
                xpStatus = XpressLibWrapper.XPRSminim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, method);

                if (xpStatus != 0)
                {
                    string errorString = XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                    AlgorithmState.LastLPSolverStatus = xpStatus;
                    AlgorithmState.LastLPSolverMessage = errorString;
                    logStream.WriteLine();
                    logStream.WriteLine(string.Format(Strings.MinSumVariableBoundUpdate, errorString));
                    logStream.WriteLine();
                    // On a failed call every edit is reset to 0 and the method returns, so no
                    // flags change and the maximisation is not attempted.
                    foreach (ObjCoefEdit mod in objCoefEditList)
                        mod.NewObjCoeff = 0;
                    lpUpdater.BatchUpdateObjCoef(objCoefEditList);
                    return;
                }
                else
                {
                    int minLPstatus;
                    XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out minLPstatus);
                    AlgorithmState.LastLPSolutionStatus = minLPstatus;

                    // A non-optimal minimisation only logs; the pass flags are kept and the method
                    // goes on to the maximisation.
                    if (minLPstatus != XPRDLL.XPRS_LP_OPTIMAL)
                    {
                        string solverStatusString;
                        switch (minLPstatus)
                        {
                            case XPRDLL.XPRS_LP_INFEAS:
                                solverStatusString = "Infeasible";
                                XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                                break;
                            case XPRDLL.XPRS_LP_UNBOUNDED:
                                solverStatusString = "Unbounded";
                                break;
                            case 8161:
                                solverStatusString = "Iteration Limit";
                                break;
                            case XPRDLL.XPRS_LP_UNFINISHED:
                                solverStatusString = "Unfinished";
                                                                         // Finish now before extracting solution to reduce wasted time
                                XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                                break;
                            case XPRDLL.XPRS_LP_CUTOFF:
                                solverStatusString = "Cutoff";
                                break;
                            default:
                                solverStatusString = "Other non-optimal status: " + minLPstatus.ToString();
                                break;
                        }  // End of non-Optimal switch

                        AlgorithmState.LastLPSolutionStatusString = solverStatusString;
                        logStream.WriteLine(String.Format(Strings.NonoptimalSolverCompletionStatus, solverStatusString));
                        logStream.WriteLine(String.Format(Strings.MinSumBoundUpdate, solverStatusString));
                        logStream.WriteLine();
                    }
                    else
                    {
                        // Only the values are copied back; they are read through XNLPVar.Value
                        // below.
                        CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolutionValuesOnly();
                        int dropCount = 0;
                        foreach (BoundUpdateCandidateVarEntry v in ObjTermList)
                        {
                            // Every entry with UpdateBoundLoCurrPass set is tested, whether or not
                            // it received an edit.
                            if (v.UpdateBoundLoCurrPass)
                            {
                                // A candidate's own minimum is no higher than its value in any
                                // feasible point, so a candidate at its lower bound here cannot
                                // have that bound raised by more than the tolerance. Example:
                                // BoundLoCurr 2, value 2.0000005 and tolerance 1e-6 give 5e-7, so
                                // its single minimisation is dropped.
                                double sumMinLPviol = v.XNLPVar.Value - v.BoundLoCurr;
                                if (sumMinLPviol <= AlgorithmControl.LPBoundViolationTol)
                                {
                                    v.UpdateBoundLoCurrPass = false;
                                    // Each dropped direction lowers the count of planned
                                    // bound-update LPs by one.
                                    AlgorithmState.BndUpdLPsRevised--;
                                    dropCount++;
                                    logStream.WriteLine(string.Format(Strings.GroupMinScreeningDroppedCandFromAnalysis, v.XNLPVar.Name));
                                }
                            }
                        }
                        // The drop count is logged even when it is zero.
                        logStream.WriteLine(string.Format(Strings.GroupMinScreeningDroppedCandVars, dropCount));
                        logStream.WriteLine();
                    }
                }

                /* Max Update */

                int maxListIdx = -1;

                // Reuses the same edit list, with the same filter and order, so maxListIdx matches
                // the edits built above.
                foreach (BoundUpdateCandidateVarEntry v in ObjTermList)
                {
                    if (v.IncludeInPass && !v.CandidatePinched)
                    {
                        maxListIdx++;

                        // Upper-bound candidates get coefficient 1 unless BoundUpper equals
                        // exactly 1e20. Every other edit is set to 0, overwriting the coefficients
                        // left by the minimisation.
                        if (v.UpdateBoundUpCurrPass &&
                            v.XNLPVar.BoundUpper != 1e20)
                        {     // First and Last aux vars have upper bound of INFINITY, and can't be updated when upp bnd = inf
                            ((ObjCoefEdit)objCoefEditList[maxListIdx]).NewObjCoeff = 1;
                        }
                        else
                        {
                            ((ObjCoefEdit)objCoefEditList[maxListIdx]).NewObjCoeff = 0; // Clear candidate variable, from earlier analysis, since don't need upper bound analysis
                        }
                    }
                }

                // Unlike the minimisation, the maximisation is solved even when no edit has
                // coefficient 1.
                lpUpdater.BatchUpdateObjCoef(objCoefEditList);

                /* Max Screening Problem and Solve */

                if (ConvexRlxStructures.GenerationControls.SummaryLevel >= (int)LogMgr.LoggingSummaryLevel.SummarizeFull)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateScreeningMaxSUMVars);
                    foreach (ObjCoefEdit objEdit in objCoefEditList)
                    {
                        if (objEdit.NewObjCoeff == 1)
                        {
                            logStream.WriteLine("    " + objEdit.XNLPVariable.Name);
                        }
                    }
                    logStream.WriteLine();
                }

                if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal)
                    method = "p";
                else if (AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual)
                    method = "d";
                else
                    method = "b";

                AlgorithmState.BndUpdLPCurrent++;
                xpStatus = XpressLibWrapper.XPRSmaxim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, method);

                // Same failure handling as the minimisation: coefficients are reset and no flags
                // change.
                if (xpStatus != 0)
                {
                    string errorString = XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                    AlgorithmState.LastLPSolverStatus = xpStatus;
                    AlgorithmState.LastLPSolverMessage = errorString;

                    logStream.WriteLine();
                    logStream.WriteLine(string.Format(Strings.MaxBoundUpdateLPSolveError, errorString));
                    logStream.WriteLine();
                    foreach (ObjCoefEdit mod in objCoefEditList)
                        mod.NewObjCoeff = 0;
                    lpUpdater.BatchUpdateObjCoef(objCoefEditList);
                    return;
                }

                int maxLPstatus;
                XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out maxLPstatus);
                AlgorithmState.LastLPSolutionStatus = maxLPstatus;

                // A non-optimal maximisation only logs, and no upper-bound flag is cleared.
                if (maxLPstatus != XPRDLL.XPRS_LP_OPTIMAL)
                {     // Start of 'not' optimal branch
                    string solverStatusString;
                    switch (maxLPstatus)
                    {
                        case XPRDLL.XPRS_LP_INFEAS:
                            solverStatusString = "Infeasible";
                            XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                            break;
                        case XPRDLL.XPRS_LP_UNBOUNDED:
                            solverStatusString = "Unbounded";
                            break;
                        case 8161:
                            solverStatusString = "Iteration Limit";
                            break;
                        case XPRDLL.XPRS_LP_UNFINISHED:
                            solverStatusString = "Unfinished";
                                                                    // Finish now before extracting solution to reduce wasted time
                            XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                            break;
                        case XPRDLL.XPRS_LP_CUTOFF:
                            solverStatusString = "Cutoff";
                            break;
                        default:
                            solverStatusString = "Other non-optimal status: " + maxLPstatus.ToString();
                            break;
                    }

                    AlgorithmState.LastLPSolutionStatusString = solverStatusString;
                    logStream.WriteLine(String.Format(Strings.NonoptimalSolverCompletionStatus, solverStatusString));
                    logStream.WriteLine(String.Format(Strings.MaxBoundUpdateLPStatus, solverStatusString));
                    logStream.WriteLine();
                }     // End of non-Optimal branch
                else
                {
                    CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolutionValuesOnly();
                    int dropCount = 0;
                    foreach (BoundUpdateCandidateVarEntry v in ObjTermList)
                    {
                        if (v.UpdateBoundUpCurrPass)
                        {
                            // A candidate's own maximum is no lower than its value here, so a
                            // candidate at BoundUpCurr cannot have that bound lowered by more than
                            // the tolerance. Example: BoundUpCurr 10, value 9.9999995 and
                            // tolerance 1e-6 give 5e-7, so its single maximisation is dropped.
                            double sumMaxLPviol = v.BoundUpCurr - v.XNLPVar.Value;
                            if (sumMaxLPviol <= AlgorithmControl.LPBoundViolationTol)
                            {
                                v.UpdateBoundUpCurrPass = false;
                                AlgorithmState.BndUpdLPsRevised--;
                                dropCount++;
                                logStream.WriteLine(string.Format(Strings.GroupMaxScreeningDropCand, v.XNLPVar.Name));
                            }
                        }
                    }
                    logStream.WriteLine(string.Format(Strings.GroupMaximizationScreening, dropCount));
                    logStream.WriteLine();
                }

                // Both passes end by zeroing every edited coefficient, so no coefficient set here
                // stays in the objective for StepCandidateVariable.
                foreach (ObjCoefEdit mod in objCoefEditList)
                {
                    mod.NewObjCoeff = 0;
                }
                lpUpdater.BatchUpdateObjCoef(objCoefEditList);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown; callers see only the log and the
                // AlgorithmState fields set before the failure.
                logStream.WriteLine(String.Format(Strings.UpdateScreeningMinMaxFailed, e.Message));
            }
        } // End of UpdateScreeningMinMax()
    } // End class
} // End namespace
