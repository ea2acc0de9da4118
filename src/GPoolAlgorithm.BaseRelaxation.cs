namespace PimsGOalgorithm
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;
    using PimsGOxlp;
    using PimsGOSolvers;

    /// <summary>
    /// Algetic implementation of global bound propagation algorithm - organized to implement PGO_I algorithm format.
    /// </summary>
    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        /// <summary>
        /// This function will solve the base convex relaxation of the algorithm with upper and lower bounds then
        /// check for lower bound improvements for the current pass using the objective function evaluation as the
        /// criterion for improvement.
        /// </summary>
        /// <param name="islv">If this is a successive relaxation solution within a bound update pass, islv is the 
        /// count of the succession - otherwise it is zero indicating initial solution for the current pass.</param>
        /// <exception cref="Exception">if any operation fails.</exception>
        public void SolveBaseConvexRelaxation(int islv)
        {
            // Post a progress status message if the responsible object has been supplied.
            if (algProgress != null)
            {
                // Zero marks the first solve of a pass, so the succession message is shown only
                // for repeat solves within one pass.
                if (islv > 0)
                {
                    algProgress.SetStatusMessage(string.Format(Strings.SolvingBaseConvexRelaxationSuccession,
                                                                     islv,
                                                                     AlgorithmControl.PostCRInactiveRLTAnalysisRepeat));
                }
                else
                {
                    algProgress.SetStatusMessage(Strings.SolvingBaseConvexRelaxation);
                }

                algProgress.UpdateStatusDisplay();
            }

            // Reactivate any dropped RLT constraints so that invocations of controlled specific
            // RLT constraint activity do not accumulate.
            ReactivateDroppedBoundUpdateRLTConstraints();

            int xpStatus;
            string solveMethod;
            int maxIter;

            // set objective sense and objective function
            // Set the objective function for lower bounding (i.e.maximize the surrogate variable).
            if (!InitialCR)
            {
                // A coefficient of 1.0 on the objective variable makes the maximization below push
                // that surrogate up. ResetBoundUpdatePass sets it back to 0.0 between passes, so
                // the two must stay paired.
                IXLPVariable objFcnVar = this.cnvxRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;
                ObjCoefEdit lpUpdate = new ObjCoefEdit(objFcnVar, 1.0);
                lpUpdater.UpdateObjCoef(lpUpdate);
            }
            else
            {
                // Reset all objective coefficients to zero.
                InitialCrObjectiveUpdate();
            }

            // Update the objective function lower bound on the user variable if appropriate.
            if (AlgorithmControl.InitialNLPObjBound
                    > AlgorithmState.NLPObjectiveValue)
            {
                AlgorithmState.NLPObjectiveValue = AlgorithmControl.InitialNLPObjBound;
                AlgNLPData.NLPObjBound = AlgorithmState.NLPObjectiveValue;
                this.ApplyUpdatedObjectiveVarLoBound(AlgNLPData.NLPObjBound);
            }

            // Set the solution method for the LP optimization.
            // The limit grows with model size but never drops below 100. For example, 40 equations
            // gives Math.Max(100, 200) = 200 and 12 equations gives 100.
            maxIter = Math.Max(100, 5 * this.ConvexRlxStructures.ConvexRelaxationXNLP.NumEquations);

            // These three integer controls are set on every call, so the maximization and the
            // optional minimization below both run with the same limits.
            XpressLibWrapper.XPRSsetintcontrol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_MAXTIME, 0);
            XpressLibWrapper.XPRSsetintcontrol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XPRS_LPITERLIMIT, maxIter);
            XpressLibWrapper.XPRSsetintcontrol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, 8044, 1);

            // Any value other than 1 or 2, including 0 or out-of-range settings, falls through to
            // the "b" method.
            if (AlgorithmControl.LPAlgorithmBaseCR == (int)PimsLpMatrix.eSltnAlg.Primal)
            {
                solveMethod = "p";
            }
            else if (AlgorithmControl.LPAlgorithmBaseCR == (int)PimsLpMatrix.eSltnAlg.Dual)
            {
                solveMethod = "d";
            }
            else
            {
                solveMethod = "b";
            }

            // Solve the LP - Log the status of the call.
            logStream.WriteLine(Strings.SovlingBaseConvexRelaxationProblem);

            // The return code reports only whether the call itself failed. Whether the LP reached
            // an optimum is read separately from the integer attribute below, and only when this
            // call returned zero.
            xpStatus = PimsGOSolvers.XpressLibWrapper.XPRSmaxim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, solveMethod);

            if (xpStatus != 0)
            {
                // Log message on general LP Xpress solver call failure.
                string xpMessg = PimsGOSolvers.XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                // On a call failure the solution status, the status string and the stored
                // objective value are left from the previous solve, so callers must check
                // LastLPSolverStatus before trusting them.
                AlgorithmState.LastLPSolverStatus = xpStatus;
                AlgorithmState.LastLPSolverMessage = xpMessg;

                logStream.WriteLine();
                logStream.WriteLine(string.Format(Strings.SevereXpressLPSolveError, xpMessg));
                logStream.WriteLine();
            }
            else
            {
                // Retrieve the status on the optimization of the LP.
                AlgorithmState.LastLPSolverStatus = 0;
                AlgorithmState.LastLPSolverMessage = "Normal Completion";

                int solnStatus;
                PimsGOSolvers.XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out solnStatus);
                AlgorithmState.LastLPSolutionStatus = solnStatus;
                string messg;

                // Only the optimal case copies the LP solution into the XNLP data and updates
                // ConvexRlxObjectiveValue. Every other status leaves the variable values and
                // objective value from an earlier solve in place.
                switch (solnStatus)
                {
                    case XPRDLL.XPRS_LP_INFEAS:
                        messg = "Infeasible";
                        // For infeasible and unbounded results the problem is written out so the
                        // failing model can be inspected. The solve itself is not retried.
                        PimsGOSolvers.XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                        break;
                    case XPRDLL.XPRS_LP_UNBOUNDED:
                        messg = "Unbounded";
                        PimsGOSolvers.XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                        break;
                    case 8161:
                        // This case corresponds to IsIterationLimitReached in OsiClpSolverInterface
                        messg = "Iteration Limit";
                        break;
                    case XPRDLL.XPRS_LP_UNFINISHED:
                        messg = "Unfinished";
                        // Unfinished is the only non-optimal status that gets a postsolve before
                        // the method continues.
                        PimsGOSolvers.XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                        break;
                    case XPRDLL.XPRS_LP_CUTOFF:
                        // This case corresponds to IsAbandoned in OsiClpSolverInterface
                        messg = "Cutoff";
                        break;

                    case XPRDLL.XPRS_LP_OPTIMAL:
                        messg = "LP Optimal";
                        // The optimal branch sets its own status string here, because the
                        // non-optimal block below is skipped when the status is 1.
                        AlgorithmState.LastLPSolutionStatusString = messg;

                        // Get the solution and statistics from the LP.
                        // Put the solution column values in the XNLP runtime data.
                        CnvxRlxLPDataMgr.XpressToXnlpAdapter.XpressProblemPtr = CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr;
                        // The adapter's problem pointer is assigned immediately before
                        // PutSolution, so the values are always taken from this wrapper's problem.
                        CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolution();

                        // Output the solution to a print file
                        PimsGOSolvers.XpressLibWrapper.XPRSwriteprtsol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "");

                        // Only the maximization result feeds ConvexRlxObjectiveValue. The
                        // minimization below changes only ConvexRlxMinObjectiveValue.
                        AlgorithmState.ConvexRlxObjectiveValue
                            = CnvxRlxLPDataMgr.XpressWrapper.CurrentObjValue;

                        // Display the objective value.
                        logStream.WriteLine();
                        logStream.WriteLine(
                                Strings.ConvexRelaxationLPSolution
                                + AlgorithmState.BoundMinMaxPassesCompleted);
                        logStream.WriteLine(
                            string.Format(Strings.LPObjectiveValue,
                                          AlgorithmState.ConvexRlxObjectiveValue));
                        logStream.WriteLine();

                        // The comparison tables are written only at summary level 3 or higher and
                        // only after an optimal maximization, because they read the variable
                        // values just stored by PutSolution.
                        if (this.ConvexRlxStructures.GenerationControls.SummaryLevel
                                >= 3)
                        {
                            // Create a table comparing the values of the standard NLP variables
                            // and the variables in these collections, once an NLP point is kept.
                            if (AlgNLPData.BestInitialPtArray != null)
                                this.WriteCRcompareNLPtable();

                            // Produce a list of w variables ordered by deviation.
                            this.WriteWVarComparisonTable();
                        }

                        break;
                    default:
                        messg = "Other non-optimal status: " + solnStatus.ToString();
                        break;
                }

                // A non-optimal status string overwrites the one from any earlier solve, so
                // LastLPSolutionStatusString always describes this maximization until the
                // minimization runs.
                if (solnStatus != XPRDLL.XPRS_LP_OPTIMAL)
                {
                    AlgorithmState.LastLPSolutionStatusString = messg;
                    logStream.WriteLine();
                    logStream.WriteLine(
                        string.Format(Strings.ConvexRelaxationLPMaximize, messg));
                    logStream.WriteLine();
                }
            }

            // Check for minimization case to get bounds for w variables in RLT constraints
            if (AlgorithmControl.SolveMinCaseBaseCR)
            {
                logStream.WriteLine(Strings.SolvingBaseConvexRelaxationProblemMinimizing);
                // The minimization reuses the solve method and iteration controls chosen for the
                // maximization. Its status and message overwrite the maximization's values in
                // AlgorithmState.
                xpStatus = XpressLibWrapper.XPRSminim(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, solveMethod);

                if (xpStatus != 0)
                {
                    // Log message on general LP Xpress solver call failure.
                    string xpMessg = XpressLibWrapper.csXPRSgetlasterror(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                    AlgorithmState.LastLPSolverStatus = xpStatus;
                    AlgorithmState.LastLPSolverMessage = xpMessg;

                    logStream.WriteLine();
                    logStream.WriteLine(string.Format(Strings.SevereXpressLPSolveError, xpMessg));
                    logStream.WriteLine();
                }
                else
                {
                    // Retrieve the status on the optimization of the LP.
                    AlgorithmState.LastLPSolverStatus = 0;
                    AlgorithmState.LastLPSolverMessage = "Normal Completion";

                    int solnStatus;
                    PimsGOSolvers.XpressLibWrapper.XPRSgetintattrib(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out solnStatus);
                    AlgorithmState.LastLPSolutionStatus = solnStatus;
                    string messg;

                    switch (solnStatus)
                    {
                        case XPRDLL.XPRS_LP_INFEAS:
                            messg = "Infeasible";
                            PimsGOSolvers.XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                            break;
                        case XPRDLL.XPRS_LP_UNBOUNDED:
                            messg = "Unbounded";
                            PimsGOSolvers.XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "", "lp");
                            break;
                        case 8161:
                            // This case corresponds to IsIterationLimitReached in OsiClpSolverInterface
                            messg = "Iteration Limit";
                            break;
                        case XPRDLL.XPRS_LP_UNFINISHED:
                            messg = "Unfinished";
                            PimsGOSolvers.XpressLibWrapper.XPRSpostsolve(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr);
                            break;
                        case XPRDLL.XPRS_LP_CUTOFF:
                            // This case corresponds to IsAbandoned in OsiClpSolverInterface
                            messg = "Cutoff";
                            break;
                        case XPRDLL.XPRS_LP_OPTIMAL:
                            messg = "LP Optimal";
                            AlgorithmState.LastLPSolutionStatusString = messg;

                            // Get the objective function value
                            double objValue = CnvxRlxLPDataMgr.XpressWrapper.CurrentObjValue;

                            // Display the objective value.
                            logStream.WriteLine();
                            logStream.WriteLine(string.Format(Strings.MinimizingLPObjValue, objValue));
                            logStream.WriteLine();

                            // Update bound on Objective variable
                            // The relaxation factor is subtracted before the minimum is compared,
                            // and Math.Max keeps the stored bound from ever decreasing. For
                            // example, with a stored value of 10, objValue 12 and factor 0.5, the
                            // result is 11.5 and the bound is raised. With objValue 10.3 the
                            // result is 9.8, Math.Max keeps 10, and nothing is applied.
                            objValue = Math.Max(AlgorithmState.ConvexRlxMinObjectiveValue, objValue - AlgorithmControl.LPBoundUpdateObjRelaxFactor);
                            // The lower bound is pushed to the LP only on a strict increase, which
                            // avoids a matrix update when nothing changed.
                            if (objValue > AlgorithmState.ConvexRlxMinObjectiveValue)
                            {
                                AlgorithmState.ConvexRlxMinObjectiveValue = objValue;
                                this.ApplyUpdatedObjectiveVarLoBound(AlgorithmState.ConvexRlxMinObjectiveValue);
                            }
                            break;

                        default:
                            messg = "Other non-optimal status: " + solnStatus.ToString();
                            break;
                    }

                    if (solnStatus != XPRDLL.XPRS_LP_OPTIMAL)
                    {
                        AlgorithmState.LastLPSolutionStatusString = messg;
                        logStream.WriteLine();
                        logStream.WriteLine(string.Format(Strings.ConvexRelaxationLPMinimize, messg));
                        logStream.WriteLine();
                    }
                }
            }

            // Check if the initial nonlinear solve was attempted but did not find a feasible
            // solution, but we do have an initial nonlinear lower bound provided that we can
            // add back into the objective.
            if (AlgorithmControl.InitialNLPObjBound > AlgorithmState.NLPObjectiveValue)
            {
                AlgorithmState.NLPObjectiveValue = AlgorithmControl.InitialNLPObjBound;
                AlgNLPData.NLPObjBound = AlgorithmState.NLPObjectiveValue;
                this.ApplyUpdatedObjectiveVarLoBound(AlgNLPData.NLPObjBound);
            }

            if (algProgress != null)
            {
                algProgress.UpdateStatusDisplay();
            }
        }

        /// <summary>
        /// Writes a file containing the current convex relaxation solution for testing purposes.
        /// </summary>
        /// <param name="includeBounds">If <c>true</c>, include variable bounds in the output.
        /// </param>
        protected void WriteConvexRelaxationSolution(bool includeBounds)
        {
            FileStream fStream = null;
            StreamWriter writer = null;
            // The pass number is zero-padded to three digits, so a stem "m" on pass 7 gives
            // "m_Basis.007". Passes of 1000 or more keep all their digits.
            string outputName = AlgorithmControl.LPModelFileStem + "_Basis."
                                + this.AlgorithmState.CurrentBoundMinMaxPass.ToString().PadLeft(3, '0');

            try
            {
                // If creation fails, the failure is logged and execution continues into the write
                // block, where any exception is also caught and logged.
                fStream = new FileStream(outputName, FileMode.Create);
                writer = new StreamWriter(fStream);
            }
            catch (Exception ex)
            {
                logStream.WriteLine(string.Format(Strings.FailureCreatingCRNLPFile, outputName, ex.Message));
            }

            try
            {
                writer.WriteLine(Strings.XlpNameValueTitle);
                writer.WriteLine("---------------    -----------------");

                StringBuilder buf = new StringBuilder();
                // The loop starts at index 1, so entry 0 of the map is never written.
                for (int i = 1; i < this.ConvexRlxStructures.VarMapOrigToCnvxRlx.Length; i++)
                {
                    IXLPVariable var = this.ConvexRlxStructures.VarMapOrigToCnvxRlx[i];

                    // Variables whose names start with "_ObjVal" are left out of the listing.
                    if (!var.Name.StartsWith("_ObjVal"))
                    {
                        // The builder is cleared and reused for each line instead of being
                        // reallocated.
                        buf.Remove(0, buf.Length);

                        // Negative values get one fewer decimal than non-negative ones, so the
                        // minus sign does not widen the column and the value fields stay aligned.
                        if (var.Value < 0.0)
                        {
                            buf.AppendFormat(
                                "{0}    {1:E9}",
                                var.Name.PadRight(15),
                                var.Value);
                        }
                        else
                        {
                            buf.AppendFormat(
                                "{0}    {1:E10}",
                                var.Name.PadRight(15),
                                var.Value);
                        }

                        if (includeBounds)
                        {
                            buf.AppendFormat("    {0:E10}    {1:E10}", var.BoundLower, var.BoundUpper);
                        }

                        writer.WriteLine(buf);
                    }
                }
            }
            catch (Exception ex)
            {
                logStream.WriteLine(
                    string.Format(
                        Strings.FailureWritingCRNLPFile,
                        outputName,
                        ex.Message));
            }

            // Both objects are closed here, outside the try blocks, so they are released even when
            // writing failed.
            if (writer != null)
            {
                writer.Close();
            }

            if (fStream != null)
            {
                fStream.Close();
            }
        }

        /// <summary>
        /// Creates a table comparing the values of the standard NLP variables
        /// and the variables in the original NLP alone.
        /// </summary>
        protected void WriteCRcompareNLPtable()
        {
            logStream.WriteLine(Strings.NLPConvexRelaxationComparisonTitle);
            logStream.WriteLine("---------------------------------------------------------------");
            logStream.WriteLine();
            logStream.WriteLine(Strings.XLPNameColumnsTitle);
            logStream.WriteLine("---------------    -----------------    -----------------    -----------------    -----------------");

            // idx starts at -1 and is incremented before use. That keeps it in step with the name
            // list, since the three arrays are indexed by position in
            // OriginalNLPVnameSubListArray.
            int idx = -1;

            foreach (string name in this.AlgNLPData.OriginalNLPVnameSubListArray)
            {
                idx++;
                IXLPVariable var = this.ConvexRlxStructures.ConvexRelaxationXNLP.IVariableCollection
                                    .VarNameLookup(name);

                logStream.WriteLine(
                    string.Format(
                        "{0}    {1:E10}    {2:E10}    {3:E10}    {4:E10}",
                        name.PadRight(15),
                        AlgNLPData.BestInitialPtArray[idx],
                        var.Value, // Convex relaxation solution
                        AlgNLPData.BestLowerBoundsArray[idx],
                        AlgNLPData.BestUpperBoundsArray[idx]));
            }

            logStream.WriteLine();
        }

        /// <summary>
        /// Creates a table comparing the values of the RLT w variables as solved in the convex
        /// relaxation with the true values as computed from the RLT variable definitions.
        /// </summary>
        protected void WriteWVarComparisonTable()
        {
            logStream.WriteLine(Strings.ConvexRelaxationTitle);
            logStream.WriteLine("-------------------------------------------------------------------");
            logStream.WriteLine();
            logStream.WriteLine(Strings.WVartitle);
            logStream.WriteLine("------------------------------    -----------------    -----------------    -----------------");

            // The list is allocated once and cleared on later calls, so repeated table writes
            // reuse the same storage.
            if (wCompareList == null)
            {
                wCompareList = new ArrayList(this.ConvexRlxStructures.WVariableList.Count);
            }
            else
            {
                wCompareList.Clear();
            }

            foreach (WVariable wVar in this.ConvexRlxStructures.WVariableList)
            {
                wCompareList.Add(wVar);
            }

            // Sort followed by Reverse gives the reverse of WVariable's own ordering. The break
            // below relies on that ordering putting every zero deviation after all non-zero ones.
            wCompareList.Sort();
            wCompareList.Reverse();

            for (int i = 0; i < wCompareList.Count; i++)
            {
                WVariable wVar = (WVariable)wCompareList[i];
                double deviation = wVar.RelativeAbsDeviation;
                // Printing stops at the first exact zero deviation, so w variables whose relaxed
                // value matches their defining term are never listed.
                if (deviation == 0.0)
                {
                    break;
                }

                logStream.WriteLine(
                    string.Format(
                        "{0}    {1:E10}    {2:E10}    {3:E10}",
                        wVar.XNLPVariable.Name.PadRight(30),
                        wVar.XNLPVariable.Value, // Convex relaxation solution
                        wVar.EvaluateTerm(), // True value based upon defining term.
                        deviation));
            }

            logStream.WriteLine();
        }

        /// <summary>
        /// Resets a previously completed bound multi-resolution pass for a new pass.
        /// </summary>
        public void ResetBoundUpdatePass()
        {
            // The upper bound is applied from the last convex relaxation objective before the
            // objective coefficient is cleared for the new pass.
            if (AlgorithmControl.ApplyCRObjUpperBnd)
            {
                this.ApplyUpdatedObjectiveVarUpBound(this.AlgorithmState.ConvexRlxObjectiveValue, true);
            }

            // Reset Objective Function Coefficients
            IXLPVariable objFcnVar = this.cnvxRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;
            // This clears the coefficient of 1.0 set by SolveBaseConvexRelaxation, so bound-update
            // LPs in the new pass do not carry the surrogate objective.
            ObjCoefEdit lpChange = new ObjCoefEdit(objFcnVar, 0.0);
            lpUpdater.UpdateObjCoef(lpChange);

            // Update the objective function lower bound on the user variable if appropriate.
            if (AlgorithmControl.InitialNLPObjBound
                    > AlgorithmState.NLPObjectiveValue)
            {
                AlgorithmState.NLPObjectiveValue = AlgorithmControl.InitialNLPObjBound;
                AlgNLPData.NLPObjBound = AlgorithmState.NLPObjectiveValue;
                this.ApplyUpdatedObjectiveVarLoBound(AlgNLPData.NLPObjBound);
            }

            // Reset the index into the active bound update candidate list.
            AlgorithmState.CurrIdxVarInBoundUpdateList = 0;

            // Increment the pass counter.
            AlgorithmState.CurrentBoundMinMaxPass++;

            // Increment the reSolve counter and check to see if the convex relaxation,
            // the original nonlinear problem or both should be resolved after the bound
            // update candidate variable bounds are updated to the current if-better values.
            AlgorithmState.CnvxRlxReSolveCounter++;
            // Both counters are incremented before they are compared, so a frequency of 0 or less
            // never matches and never schedules a re-solve.
            AlgorithmState.NLPReSolveCounter++;

            // The comparison is an exact equality followed by a reset to 0. For example, a
            // frequency of 3 schedules a re-solve on every third pass.
            if (AlgorithmState.CnvxRlxReSolveCounter
                == AlgorithmControl.ConvexRlxReSolveUpdatePassFrequency)
            {
                AlgorithmState.SolvingCnvxRlxAfterThisPass = true;

                // Reset the counter for convex relaxation solves after completion of bound update passes.
                AlgorithmState.CnvxRlxReSolveCounter = 0;
            }

            if (AlgorithmState.NLPReSolveCounter
                == AlgorithmControl.NLPReSolveUpdatePassFrequency)
            {
                AlgorithmState.SolvingNLPAfterThisPass = true;

                // Reset the counter for nonlinear solves after completion of bound update passes.
                AlgorithmState.NLPReSolveCounter = 0;
            }

            // Echo Algorithm State and Control Sepcifications to Log File
            logStream.WriteLine("Resetting for Bound Update Pass #"
                                + AlgorithmState.CurrentBoundMinMaxPass + " ...");
            AlgorithmState.Display(this.logStream);
            AlgorithmControl.Display(this.logStream);

            // Rebuild the active RLT constraint set as required in accordance with the
            // provided controls.
            this.ReviseActiveRLTConstraintSet();

            // Recreate the bound update candidate list for the first pass, or revise the list for
            // the second and subsequent passes; eLargestBndReduction has its first pass in the revision.
            if (AlgorithmState.CurrentBoundMinMaxPass == 1 && (AlgorithmControl.AlgBoundUpdateControls.OriginalModeCandidateList
                || AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority != GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eLargestBndReduction))
            {
                this.CreateInitialCandidateBoundUpdateList();
            }
            else
            {
                this.ReviseCandidateBoundUpdateList();
            }

            // Post an informational message on the current pass.
            if (algProgress != null)
            {
                algProgress.SetStatusMessage(
                    "Performing Bound Update Pass #"
                    + (AlgorithmState.BoundMinMaxPassesCompleted + 1)
                    + " Current candidate list size - "
                    + AlgBoundUpdData.ActiveBoundUpdCandidateList.Count.ToString()
                    + " variables");
                algProgress.UpdateStatusDisplay();
            }

            // Set an initial overall algorithm status.
            AlgorithmState.AlgCompletionStatus = GPoolAlgorithmState.eGPoolAlgCompletionStatus.NonOptimal;

            // Trigger a reset of the convergence progress status with respect to bound updating.
            if (algProgress != null)
            {
                algProgress.ResetBndUpdProgress();
            }
        }

        /// <summary>
        /// Updates the algorithm state after a variable bound update pass has completed either successfully, or upon
        /// termination after achievement of library passes, optimality gap, time, hang-up limit, or convergence
        /// after an asymptotic approach to a limiting convex relaxation solution.
        /// </summary>
        protected void PostBoundUpdatePass()
        {
            try
            {
                DateTime startTime = System.DateTime.Now;

                 // Update bounds on quality measures if requested.
                 if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates)
                 {
                     this.UpdateQualityBndsFromTableau();
                 }

                // Finish off the incrementally updated constraint matrix and RHS vector if
                // required to maintain the full incremental result.
                if (AlgorithmControl.CRMatrixUpdateMode == GPoolAlgorithmControl.eCRMatrixUpdateMode.Batch
                        || AlgorithmControl.CRMatrixUpdateMode == GPoolAlgorithmControl.eCRMatrixUpdateMode.IncrementalBndsOnly)
                {
                    // In Batch and IncrementalBndsOnly modes the bounds gathered during the pass
                    // are pushed to the convex relaxation here. This has to happen before the norm
                    // below and any re-solve that reads them.
                    this.BatchApplyUpdatedBoundsToCnvxRlx();
                }

                // Update the last pass deltaL and deltaU norms and total RLT characterization tableau
                // constraints revised.
                this.algState.BoundMinMaxPassesCompleted++;
                AlgorithmState.LastPassBoundDeltaNorm = this.EvaluatePassBoundDeltaSum();
                AlgorithmState.TotalBndUpdLPsSolved += AlgorithmState.BndUpdLPsRevised;

                // Output our updated algorithm state to assist the user in understanding how
                // the algorithm is progressing.
                this.logStream.WriteLine();
                this.logStream.WriteLine(Strings.PostPassAlgorithmTitle);
                AlgorithmState.Display(this.logStream);

                // Dump the current set of candidate variables to the variable dump file if
                // requested with level 2 or greater.
                DumpBoundUpdateCandidateVarList();

                // Check if we can terminate on extremely small deltaL norm
                if (AlgorithmState.LastPassBoundDeltaNorm <= AlgorithmControl.MultiPassStopTolerance)
                {
                    // Force convex relaxation and nonlinear solves for this point.
                    AlgorithmState.AlgCompletionStatus
                            = GPoolAlgorithmState.eGPoolAlgCompletionStatus.NormBelowTolerance;
                    AlgorithmState.SolvingCnvxRlxAfterThisPass = true;
                    AlgorithmState.SolvingNLPAfterThisPass = true;
                }

                // Setup to cover the NLP resolution tolerance.
                if (AlgorithmState.LastPassBoundDeltaNorm <= AlgorithmControl.NLPResolveTolerance)
                {
                    AlgorithmState.SolvingNLPAfterThisPass = true;
                }

                AlgorithmState.PreviousConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;

                DateTime endTimeCR, endTimeNLP;
                bool resolveStatisticsAndCandidateList = false;

                // This branch runs only when no nonlinear re-solve is pending. The NLP branch
                // below solves the relaxation itself, so the relaxation is never solved twice in
                // one pass.
                if (AlgorithmState.SolvingCnvxRlxAfterThisPass
                        && !AlgorithmState.SolvingNLPAfterThisPass)
                {
                    AlgorithmState.PreviousConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;

                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        startTime = System.DateTime.Now;
                    }

                    // In this mode the objective upper bound goes back to the first relaxation
                    // objective, and RLT constraints are deactivated or reweighted before the
                    // solve. The successive reactivation that follows then builds from that
                    // reduced set.
                    if (AlgorithmControl.PerformInactiveRLTAnalysisAfterEachBndUpdate)
                    {
                        if (AlgorithmControl.ApplyCRObjUpperBnd)
                        {
                            this.ApplyUpdatedObjectiveVarUpBound(AlgorithmState.FirstCRObjectiveValue, false);
                        }

                        if (AlgorithmControl.CRPartialDeactivationStrategy == 0)
                        {
                            this.DeactivateFullRLTConstraintSet();
                        }
                        else
                        {
                            this.CumulativeResetRefCountWvarsFromRLTConstraints();
                        }

                        // Solve the base convex relaxation and measure the effect on the current
                        // w-variable error characterization.
                        this.SolveBaseConvexRelaxation(0);

                        // Conduct succesive RLT constraint drop and reactivation.
                        this.SuccessiveRLTReactivation();
                    }
                    else
                    {
                        // Reset Weights Based on Active RLT Constraint Set Here.
                        this.ResetRefCountWvarsFromRLTConstraints();
                        // Solve the convex relaxation and measure the effect on the current
                        // w-variable error characterization.
                        this.SolveBaseConvexRelaxation(0);
                    }

                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        endTimeCR = System.DateTime.Now;
                        // One DateTime tick is 100 ns, so dividing by 10,000,000 gives seconds.
                        // For example, 25,000,000 ticks is 2.5 s.
                        this.lastCRSolveDuration = (endTimeCR.Ticks - startTime.Ticks) / (double)TICKS_PER_SEC;
                    }

                    AlgorithmState.SolvingCnvxRlxAfterThisPass = false;

                    // Compute the w deviations measures and update candidate var list.
                    resolveStatisticsAndCandidateList = true;

                    // Check for an optimality gap termination - if the gap is less than the set
                    // tolerance, we will declare success and quit.
                    if (AlgorithmState.OptimalityGapRelPct
                            <= AlgorithmControl.OptimalityGapStopTolerance)
                    {
                        AlgorithmState.AlgCompletionStatus = GPoolAlgorithmState.
                            eGPoolAlgCompletionStatus.GapWithinTolerance;
                        return;
                    }

                    // Check for too Little an Improvement in Convex Relaxation Solution After
                    // the Configured Number of Initial Passes
                    if (AlgorithmState.CurrentBoundMinMaxPass
                            > AlgorithmControl.NumPassBeforeCRObjDeltaCheck
                        && AlgorithmState.RelativeDeltaConvexRlxObjectiveValue
                            <= AlgorithmControl.RelativeDeltaCRObjValTol)
                    {
                        AlgorithmState.AlgCompletionStatus
                            = GPoolAlgorithmState.eGPoolAlgCompletionStatus.AsymptoticCRObjectiveVal;
                    }
                }

                if (AlgorithmState.SolvingNLPAfterThisPass)
                {
                    AlgorithmState.PreviousConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;
                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        startTime = System.DateTime.Now;
                    }

                    if (AlgorithmControl.PerformInactiveRLTAnalysisAfterEachBndUpdate)
                    {
                        if (AlgorithmControl.ApplyCRObjUpperBnd)
                        {
                            this.ApplyUpdatedObjectiveVarUpBound(AlgorithmState.FirstCRObjectiveValue, false);
                        }

                        if (AlgorithmControl.CRPartialDeactivationStrategy == 0)
                        {
                            this.DeactivateFullRLTConstraintSet();
                        }
                        else
                        {
                            this.CumulativeResetRefCountWvarsFromRLTConstraints();
                        }

                        // Solve the base convex relaxation and measure the effect on the current
                        // w-variable error characterization.
                        this.SolveBaseConvexRelaxation(0);

                        // Conduct succesive RLT constraint drop and reactivation.
                        this.SuccessiveRLTReactivation();
                    }
                    else
                    {
                        // Reset Weights Based on Active RLT Constraint Set Here.
                        this.ResetRefCountWvarsFromRLTConstraints();

                        // Solve the convex relaxation and measure the effect on the current
                        // w-variable error characterization.
                        this.SolveBaseConvexRelaxation(0);
                    }

                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        endTimeCR = System.DateTime.Now;
                        this.lastCRSolveDuration = (endTimeCR.Ticks - startTime.Ticks) / (double)TICKS_PER_SEC;
                    }

                    // Compute the w deviations measures and update candidate var list.
                    AlgorithmState.SolvingCnvxRlxAfterThisPass = false;
                    resolveStatisticsAndCandidateList = true;

                    // Check for an optimality gap termination, if the gap is less than the set
                    // tolerance, we will declare success and quit.
                    if (AlgorithmState.OptimalityGapRelPct
                            <= AlgorithmControl.OptimalityGapStopTolerance)
                    {
                        AlgorithmState.AlgCompletionStatus = GPoolAlgorithmState.
                            eGPoolAlgCompletionStatus.GapWithinTolerance;
                        // The graph is refreshed before this early return, because the refresh
                        // after the nonlinear solve is skipped.
                        if (algProgress != null)
                        {
                            algProgress.RefreshProgressGraph();
                        }

                        return;
                    }

                    // check for too little improvement in obj fcn after the configured number of
                    // passes
                    if (AlgorithmState.CurrentBoundMinMaxPass
                            > AlgorithmControl.NumPassBeforeCRObjDeltaCheck
                        && AlgorithmState.RelativeDeltaConvexRlxObjectiveValue
                            <= AlgorithmControl.RelativeDeltaCRObjValTol)
                    {
                        AlgorithmState.AlgCompletionStatus
                            = GPoolAlgorithmState.eGPoolAlgCompletionStatus.AsymptoticCRObjectiveVal;
                    }

                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        startTime = System.DateTime.Now;
                    }

                    // Attempt a solution of the nonlinear problem given the best lower bound
                    // found thus far.
                    this.UpdateAndSolveNonlinearProblem();
                    AlgorithmState.SolvingNLPAfterThisPass = false;

                    if (AlgorithmControl.TimingsLevel > 0)
                    {
                        endTimeNLP = System.DateTime.Now;
                        this.lastNLPSolveDuration = (endTimeNLP.Ticks - startTime.Ticks) / (double)TICKS_PER_SEC;
                    }

                    if (algProgress != null)
                    {
                        algProgress.RefreshProgressGraph();
                    }

                    // The gap is checked again because the nonlinear solve can close it by
                    // improving the reference solution.
                    if (AlgorithmState.OptimalityGapRelPct
                            <= AlgorithmControl.OptimalityGapStopTolerance)
                    {
                        AlgorithmState.AlgCompletionStatus = GPoolAlgorithmState.
                            eGPoolAlgCompletionStatus.GapWithinTolerance;

                        // Return immediately if we have retrived a reference solution
                        // with the desired proximity to the lower bound.
                        return;
                    }
                }

                // Update the candidate variable list after determining novel infeasible extreme
                // directions if necessary.
                if (resolveStatisticsAndCandidateList)
                {
                    // Recompute candidate variable prices.
                    this.RecomputeCandidatePrices();

                    // Recompute RLT Activity
                    this.ReEvaluateRLTActivity();

                    // Recompute candidate RLT violation activity.
                    if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority
                        == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLT)
                    {
                        this.RecomputeCandidateRLTActivity();
                    }
                    else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority
                        == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLTandCE)
                    {
                        this.RecomputeCandidateRLTandCEActivity();
                    }
                    else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority
                        == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eBoundGradient)
                    {
                        this.RecomputeCandidateGradients();
                    }
                }

                this.logStream.WriteLine(
                    string.Format(
                        Strings.BoundUpdatePassLPCountSummary,
                        AlgorithmState.BndUpdLPsInitial,
                        AlgorithmState.BndUpdLPsRevised,
                        AlgorithmState.BndUpdLPsInitial - AlgorithmState.BndUpdLPsRevised));

                this.logStream.WriteLine();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that keeps only the original
                // message, with the pass context added.
                throw new Exception(string.Format(Strings.FailurePostBoundUpdatePass, ex.Message));
            }
        }

        /// <summary>
        /// This method developed to manage Active Bound Update constraint definitions.
        /// </summary>
        protected void ReEvaluateRLTActivity()
        {
            this.DumpRLTStatus();
            foreach (ConvexRlxStructures.RLTrowInfo info in this.ConvexRlxStructures.RLTRowInfoList)
            {
                // Supports differential treatment of active and bound update RLT constraints.
                if (!info.ActiveCR && AlgorithmControl.AlgBoundUpdateControls.RefreshActiveRLTConstraintSetBndUpd)
                {
                    info.ActiveBndUpd = false;
                    continue;
                }

                // Provide default keeping of all nonlinear constraints (if implemented by the user).
                if (info.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear
                    && !AlgorithmControl.AlgBoundUpdateControls.DropInactiveNRLT)
                {
                    info.ActiveBndUpd = true;
                    continue;
                }

                // A row with a non-zero dual is switched on. This step never switches a row off,
                // so apart from the first rule the activity set only grows.
                if (!info.ActiveBndUpd && Math.Abs(info.RLTRow.DualValue) > RLT_ZERO_DUAL_TOL)
                {
                    info.ActiveBndUpd = true;
                }
            }
        }

        /// <summary>
        /// Recompute  candidate price weights for candidate variables.
        /// </summary>
        protected void RecomputeCandidatePrices()
        {
            IXLPMatrix m = this.ConvexRlxStructures.ConvexRelaxationXNLP.IMatrix;
            foreach (BoundUpdateCandidateVarEntry entry
                        in this.AlgBoundUpdData.MasterBoundUpdCandidateList)
            {
                // The weight is reset to 0.0 before summing, so values from earlier passes never
                // accumulate.
                entry.RowPricingWeight = 0.0;  // Initialize weighting measure
                IXLPNonZero nonZero = m.ColFrstNonZeroObject(entry.XNLPVar);

                while (nonZero != null)
                {
                    // The weight is the sum over the column's non-zeros of |coefficient × row
                    // dual|. For example, coefficients 2 and -3 with duals 0.5 and 0.1 give 1.0 +
                    // 0.3 = 1.3. A column with no non-zeros keeps a weight of 0.
                    entry.RowPricingWeight
                        += Math.Abs(nonZero.Coefficient * nonZero.EquationPtr.DualValue);

                    nonZero = m.ColNextNonZeroObject();
                }
            }
        }
    }
}
