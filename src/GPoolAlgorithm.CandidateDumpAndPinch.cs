/*
 * Reports on bound-update candidates, runs a pinch test of the convex relaxation around the best
 * NLP point, derives a time limit for bound-update LP solves, and sets the starting relaxation
 * objective. All output goes to the shared logStream, and all changes to the LP go through
 * lpUpdater. ConvexRlxStructures supplies the variable map and the lookup tables that link a
 * relaxation variable to its W variables and its matrix coefficient updates.
 * PinchCheckCRatNLPSolution first narrows bounds and refreshes the dependent rows, then solves,
 * then restores the earlier bounds and repeats the same refresh. The solve falls between these two
 * halves.
 */
using System;
using System.Collections;
using System.Linq;
using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOalgorithm {
    public partial class GPoolAlgorithm : IGPoolAlgorithm {

        /// <summary>
        /// Writes the report for the bound min/max pass just completed. It reads each entry's
        /// current, last and delta values for both bounds from
        /// AlgBoundUpdData.ActiveBoundUpdCandidateList and does not change them.
        /// </summary>
        public void DumpBoundUpdateCandidateVarList() {
            logStream.WriteLine();

            logStream.WriteLine(Strings.BoundUpdatePassSummary + algState.BoundMinMaxPassesCompleted.ToString());
            logStream.WriteLine();

            logStream.WriteLine(string.Format(Strings.NormBoundUpdateDeltas, EvaluatePassBoundDeltaSum()));
            logStream.WriteLine();

            logStream.WriteLine(" " + Strings.CandidatesNonzeroBoundDelta);
            logStream.WriteLine();

            // These counters count candidates, not bounds. A candidate whose lower and upper
            // bounds both moved adds one to each counter.
            var loBndUpds = 0;
            var upBndUpds = 0;
            var totalCands = AlgBoundUpdData.ActiveBoundUpdCandidateList.Count;
            var printedCands = false;

            //Dump of candidates with nonzero bound updates

            foreach (BoundUpdateCandidateVarEntry bucvEntry in AlgBoundUpdData.ActiveBoundUpdCandidateList) {
                // Only candidates with at least one nonzero delta are printed in this section.
                // Unchanged candidates show up only in the full list written at higher summary
                // levels.
                if (bucvEntry.BoundLoDelta != 0 || bucvEntry.BoundUpDelta != 0) {
                    printedCands = true;
                    logStream.WriteLine(" " + bucvEntry.ToString());

                    if (bucvEntry.BoundLoDelta != 0) {
                        logStream.WriteLine(" * " +
                                            string.Format(Strings.LastPassLowerBoundUpdate, bucvEntry.BoundLoCurr,
                                                bucvEntry.BoundLoLast, bucvEntry.BoundLoDelta));
                        loBndUpds++;
                    }

                    if (bucvEntry.BoundUpDelta != 0) {
                        logStream.WriteLine(" * " +
                                            string.Format(Strings.LastPassUpperBoundUpdate, bucvEntry.BoundUpCurr,
                                                bucvEntry.BoundUpLast, bucvEntry.BoundUpDelta));
                        upBndUpds++;
                    }

                    logStream.WriteLine();
                }
            }

            // When the list is empty or every delta is zero, a single message replaces the
            // statistics line. This also keeps the division below from running with a zero count.
            if (!printedCands) {
                logStream.WriteLine(" " + Strings.NoBoundsUpdated);
            }
            else {
                // Integer percentages truncate. For example, 2 of 3 gives 66. totalCands is nonzero
                // here because at least one candidate was printed.
                int loPercent = loBndUpds * 100 / totalCands;
                int upPercent = upBndUpds * 100 / totalCands;
                logStream.WriteLine(string.Format(Strings.UpdatedBoundStats, loBndUpds.ToString(), totalCands.ToString(),
                    loPercent.ToString(), upBndUpds.ToString(), totalCands.ToString(), upPercent.ToString()));
            }

            //Entire candidate list (for debugging only)?

            if (ConvexRlxStructures.GenerationControls.SummaryLevel > 0) {
                logStream.WriteLine();
                logStream.WriteLine(" " + Strings.EntireBoundUpdateListSummary);
                logStream.WriteLine();

                // In the full list every bound is printed. A changed bound is marked with " * ",
                // and an unchanged one gets three spaces so the columns stay aligned.
                foreach (BoundUpdateCandidateVarEntry bucvEntry in AlgBoundUpdData.ActiveBoundUpdCandidateList) {
                    logStream.WriteLine(" " + bucvEntry.ToString());

                    if (bucvEntry.BoundLoDelta != 0) {
                        logStream.WriteLine(" * " +
                                            string.Format(Strings.LastPassLowerBoundUpdate, bucvEntry.BoundLoCurr,
                                                bucvEntry.BoundLoLast, bucvEntry.BoundLoDelta));
                    }
                    else {
                        logStream.WriteLine("   " +
                                            string.Format(Strings.LastPassLowerBoundUpdate, bucvEntry.BoundLoCurr,
                                                bucvEntry.BoundLoLast, bucvEntry.BoundLoDelta));
                    }

                    if (bucvEntry.BoundUpDelta != 0) {
                        logStream.WriteLine(" * " +
                                            string.Format(Strings.LastPassUpperBoundUpdate, bucvEntry.BoundUpCurr,
                                                bucvEntry.BoundUpLast, bucvEntry.BoundUpDelta));
                    }
                    else {
                        logStream.WriteLine("   " +
                                            string.Format(Strings.LastPassUpperBoundUpdate, bucvEntry.BoundUpCurr,
                                                bucvEntry.BoundUpLast, bucvEntry.BoundUpDelta));
                    }

                    logStream.WriteLine();
                }
            }

            // Writes the current bounds in a fixed-column BOUNDS layout. The type field is padded
            // to 22 characters, the variable name to 16, then come two spaces and the value in
            // exponent notation.
            if (ConvexRlxStructures.GenerationControls.SummaryLevel > 0) {
                logStream.WriteLine();

                logStream.WriteLine(Strings.XMPSBoundsSectionUpdatedBounds);
                logStream.WriteLine();

                logStream.WriteLine(Strings.BOUNDS);

                var lineBuilder = new System.Text.StringBuilder();

                foreach (BoundUpdateCandidateVarEntry bucvEntry in AlgBoundUpdData.ActiveBoundUpdCandidateList) {
                    // A pinched candidate is written as a single fixed line that uses its upper
                    // bound. Any other candidate gets an UP line followed by a LO line.
                    if (bucvEntry.CandidatePinched) {
                        // The same builder is reused for every line, so it is cleared before each
                        // value is formatted.
                        lineBuilder.Remove(0, lineBuilder.Length);

                        // Negative values use E5 instead of E6 so the minus sign does not widen
                        // the field. For example, -1.23456E+002 and 1.234567E+002 are both 13
                        // characters.
                        if (bucvEntry.BoundUpCurr < 0)
                            lineBuilder.AppendFormat("{0}{1}  {2:E5}", " FX BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundUpCurr);
                        else
                            lineBuilder.AppendFormat("{0}{1}  {2:E6}", " FX BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundUpCurr);

                        logStream.WriteLine(lineBuilder);
                    }
                    else {
                        lineBuilder.Remove(0, lineBuilder.Length);

                        if (bucvEntry.BoundUpCurr < 0)
                            lineBuilder.AppendFormat("{0}{1}  {2:E5}", " UP BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundUpCurr);
                        else
                            lineBuilder.AppendFormat("{0}{1}  {2:E6}", " UP BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundUpCurr);

                        logStream.WriteLine(lineBuilder);

                        lineBuilder.Remove(0, lineBuilder.Length);

                        if (bucvEntry.BoundLoCurr < 0)
                            lineBuilder.AppendFormat("{0}{1}  {2:E5}", " LO BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundLoCurr);
                        else
                            lineBuilder.AppendFormat("{0}{1}  {2:E6}", " LO BND1".PadRight(22),
                                bucvEntry.XNLPVar.Name.PadRight(16), bucvEntry.BoundLoCurr);

                        logStream.WriteLine(lineBuilder);
                    }
                }

                logStream.WriteLine();
                logStream.WriteLine();

                logStream.WriteLine(Strings.XMPSInitialSectionUpdatedValues);
                logStream.WriteLine();

                logStream.WriteLine(Strings.INITIAL);

                // Writes the INITIAL section. For each working NLP variable it looks up the
                // relaxation variable at that variable's Index in VarMapOrigToCnvxRlx and prints
                // that variable's name and current Value.
                foreach (IXLPVariable xVar in WorkingNLPProblem.IVariableCollection) {
                    lineBuilder.Remove(0, lineBuilder.Length);
                    var crVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[xVar.Index];


                    if (crVar.Value < 0)
                        lineBuilder.AppendFormat("{0}{1}  {2:E5}", " ".PadRight(22), crVar.Name.PadRight(16),
                            crVar.Value);
                    else
                        lineBuilder.AppendFormat("{0}{1}  {2:E6}", " ".PadRight(22), crVar.Name.PadRight(16),
                            crVar.Value);

                    logStream.WriteLine(lineBuilder);
                }

                logStream.WriteLine();
            }
        }

        /// <summary>
        /// Destroys the convex-relaxation LP data manager, then flushes the log so any buffered
        /// report text is written out.
        /// </summary>
        public void FinalizeAlgorithm() {
            crLPdataMgr.DestroyMgr();
            logStream.Flush();
        }

        protected void ApplyUpdatedBoundToConvexRelaxation(IXLPVariable varToUpd) {
        }

        /// <summary>
        /// Fixes each mapped relaxation variable to a narrow box around the best NLP point, solves
        /// the relaxation once, and then puts the bounds back. Before and after the solve, each
        /// variable's W-variable facet checks and coefficient updates are rerun, so the matrix
        /// follows the bounds in effect at that moment.
        /// </summary>
        protected void PinchCheckCRatNLPSolution() {
            logStream.WriteLine();
            logStream.WriteLine(Strings.PerformNLPSolutionPinchCheck);
            logStream.WriteLine("  " + string.Format(Strings.NLPSolutionObjValue, AlgorithmState.NLPObjectiveValue));
            logStream.WriteLine();

            //Iterate through variables of original NLP, pinching on NLP values

            IXLPVariable crlpVar;

            var objValueFound = false;
            // Every edit made in the first loop is kept here so the restore loop can undo exactly
            // those variables.
            var varBoundInfoList = new ArrayList(ConvexRlxStructures.VarMapOrigToCnvxRlx.Length);

            //Locate corresponding CR variable

            var colIndx = -1;
            // The loop starts at index 1, so entry 0 of the map is never visited.
            for (var i = 1; i < ConvexRlxStructures.VarMapOrigToCnvxRlx.Length; i++) {
                crlpVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[i];

                // Only the first variable whose name starts with "_ObjVal" is skipped. It does not
                // use up a column index, so the variables after it still line up with the NLP
                // arrays.
                if (!objValueFound && crlpVar.Name.StartsWith("_ObjVal")) {
                    objValueFound = true;
                    continue;
                }

                if (ConvexRlxStructures.GenerationControls.PerformMultiBlTermRowsReduction &&
                    (crlpVar.Name.StartsWith("_BLS") || crlpVar.Name.StartsWith("_TLS"))) continue;

                // colIndx counts only the variables that were not skipped. It indexes
                // BestInitialPtArray, BestLowerBoundsArray and BestUpperBoundsArray in the same
                // order.
                colIndx++;
                crlpVar.Value = AlgNLPData.BestInitialPtArray[colIndx];

                //Generate VarBoundEdit object for update in CR of CR

                var boundEdit = new VarBoundEdit(crlpVar, 0);
                // The edit is recorded before its new bounds are filled in. The restore loop later
                // relies on this recorded edit.
                varBoundInfoList.Add(boundEdit);

                //Update local bounds in CR instance

                boundEdit.NewBoundLower = Math.Max(AlgNLPData.BestLowerBoundsArray[colIndx],
                    crlpVar.Value - (Math.Abs(crlpVar.Value) + 0.01) * 0.001);
                // The box half-width is (|v| + 0.01) * 0.001, clipped to the best bounds. For v =
                // 5 the half-width is 0.00501, giving [4.99499, 5.00501]. For v = 0 the box is
                // [-0.00001, 0.00001].
                boundEdit.NewBoundUpper = Math.Min(AlgNLPData.BestUpperBoundsArray[colIndx],
                    crlpVar.Value + (Math.Abs(crlpVar.Value) + 0.01) * 0.001);

                logStream.WriteLine(crlpVar.Name + "(" + crlpVar.Value + ") [" + crlpVar.BoundLower + ", " +
                                    crlpVar.BoundUpper + "]");
                lpUpdater.UpdateBound(boundEdit);

                // W variables tied to this variable re-check their facet conditions against the
                // narrowed bounds.
                var wVarList = (ArrayList) ConvexRlxStructures.VariableToWVarListTable[crlpVar];
                if (wVarList != null) {
                    foreach (WVariable wVar in wVarList) {
                        wVar.CheckFacetConditions(logStream);
                    }
                }

                var coefUpdateList = (ArrayList) ConvexRlxStructures.VariableToMatrixUpdateTable[crlpVar];

                if (coefUpdateList != null) {
                    //Step 1: Determine which coefficients should be inactive prior to review of candidates

                    foreach (IMatrixValueUpdate coefUpdate in coefUpdateList) {
                        // The inactive pass runs first. An entry updated here whose Active flag
                        // becomes true is then also handled by the second loop, because that loop
                        // tests Active afresh.
                        if (!coefUpdate.Active) coefUpdate.UpdateWithValue();
                    }

                    //Step 2: Review list and perform DvAct edits

                    foreach (IMatrixValueUpdate coefUpdate in coefUpdateList) {
                        // Only active entries produce an edit object that is applied to the LP.
                        // Inactive ones are updated in place without any edit being applied.
                        if (coefUpdate.Active) {
                            coefUpdate.UpdateWithValue();
                            var coefEdit = coefUpdate.GetEditObject();
                            if (AlgorithmControl.LogBoundUpdateMatrixEdits) coefEdit.LogEdit(logStream);
                            coefEdit.ApplyEdit(lpUpdater);
                        }
                    }
                }
            }

            //Solve convex relaxation and restore previous settings

            XpressLibWrapper.XPRSwriteprob(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, "PinchCR", "lp");
            // The relaxation objective from before the pinch is saved as the previous value before
            // SolveBaseConvexRelaxation runs.
            AlgorithmState.PreviousConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;

            // When the RLT option is on, the full RLT constraint set is deactivated before the
            // solve and reactivated step by step afterwards. Otherwise the base relaxation is
            // solved as it stands.
            if (AlgorithmControl.PerformInactiveRLTAnalysisAfterEachBndUpdate) {
                DeactivateFullRLTConstraintSet();
                SolveBaseConvexRelaxation(0);
                SuccessiveRLTReactivation();
            }
            else {
                SolveBaseConvexRelaxation(0);
            }

            //Restore variables bounds and states

            foreach (VarBoundEdit vbe in varBoundInfoList) {
                // RestorePrevious resets the recorded edit to its earlier bounds, and that edit is
                // sent back to the LP before the dependent rows are refreshed.
                vbe.RestorePrevious();
                lpUpdater.UpdateBound(vbe);

                // The same two-step refresh as above runs again, keyed on the edit's variable, so
                // the W facets and coefficients match the restored bounds.
                var wVarList = (ArrayList) ConvexRlxStructures.VariableToWVarListTable[vbe.XNLPVariable];
                if (wVarList != null) {
                    foreach (WVariable wVar in wVarList) {
                        wVar.CheckFacetConditions(logStream);
                    }
                }

                var coefUpdateList = (ArrayList) ConvexRlxStructures.VariableToMatrixUpdateTable[vbe.XNLPVariable];

                if (coefUpdateList != null) {
                    //Step 1: Determine which coefficients should be inactive prior to review of candidates

                    foreach (IMatrixValueUpdate coefUpdate in coefUpdateList) {
                        if (!coefUpdate.Active) coefUpdate.UpdateWithValue();
                    }

                    //Step 2: Review list and perform DvAct edits

                    foreach (IMatrixValueUpdate coefUpdate in coefUpdateList) {
                        if (coefUpdate.Active) {
                            coefUpdate.UpdateWithValue();
                            var coefEdit = coefUpdate.GetEditObject();
                            if (AlgorithmControl.LogBoundUpdateMatrixEdits) coefEdit.LogEdit(logStream);
                            coefEdit.ApplyEdit(lpUpdater);
                        }
                    }
                }
            }

            logStream.WriteLine();
            logStream.WriteLine(Strings.PinchTestComplete);
            logStream.WriteLine();
        }

        /// <summary>
        /// The list must hold boxed doubles, because entries are cast to double. Sort reorders the
        /// caller's list in place. Each loop pass drops the largest remaining time and takes the
        /// mean and sample deviation of the times left. The limit is the larger of mean + 4*sd and
        /// 4*mean. The loop stops once this limit exceeds the dropped time. The loop needs at least
        /// 11 entries, so the sample denominator is at least 9.
        /// </summary>
        public int EvalBndUpdMaxLPTime(ArrayList tList) {
            // The limit starts at MAX_BNDUPD_LPTIME and the mean and deviation at 0. These stay as
            // they are when the list holds 10 or fewer times, so the result is then MAX_BNDUPD_LPTIME.
            double sum, mean = 0.0, stdDev = 0.0, limit = MAX_BNDUPD_LPTIME;
            tList.Sort();

            int listSize = tList.Count;

            // Example with ten 1.0 values, one 2.0 and one 50.0. With 11 values the mean is about
            // 1.09, sd about 0.30 and the limit about 4.36, which is not above 50. With 10 values
            // the mean is 1, sd is 0 and the limit is 4, which is above 2, so the loop breaks.
            // Outliers logged: 1. Returned: 10.
            while (listSize > 10) {
                listSize--;
                sum = 0.0;
                for (var i = 0; i < listSize; i++) sum += (double) tList[i];
                mean = sum / listSize;
                sum = 0.0;
                for (var i = 0; i < listSize; i++) sum += ((double) tList[i] - mean) * ((double) tList[i] - mean);
                stdDev = Math.Sqrt(sum / (listSize - 1));

                limit = Math.Max(mean + 4.0 * stdDev, 4.0 * mean);

                if (limit > (double) tList[listSize]) break;
            }

            logStream.WriteLine("*** " + string.Format(Strings.CPUAlgInvoked, algState.BoundMinMaxPassesCompleted));
            // Logs the first LP_SAMPLE_SIZE sorted entries, or all of them when the list is shorter.
            logStream.WriteLine("    " + Strings.SortedCandList
                                + ": " + string.Join(",", tList.GetRange(0, Math.Min(LP_SAMPLE_SIZE, tList.Count)).ToArray()));

            // Entries after tList[listSize] are the outliers trimmed above; with 10 or fewer times
            // nothing is trimmed.
            logStream.WriteLine("    " + Strings.Outliers + ": " + Math.Max(0, tList.Count - 1 - listSize));
            logStream.WriteLine("    " + Strings.Mean + "    : " + mean);
            logStream.WriteLine("    " + Strings.StdDev + " : " + stdDev);
            logStream.WriteLine("    " + Strings.Limit + "   : " + limit);

            // The limit is rounded up and raised to at least 10, and the returned value is
            // computed the same way. For example, a limit of 23.2 gives 24, and 4 gives 10.
            logStream.WriteLine("    " + Strings.MAXTIME + " : " + (int) Math.Max(10.0, Math.Ceiling(limit)));
            return (int) Math.Max(10.0, Math.Ceiling(limit));
        }

        /// <summary>
        /// Gives objective coefficient 1.0 to every relaxation variable whose name starts with "B",
        /// except those starting with "BVBL" or "BWBL". If none match, the relaxation's
        /// ObjectiveVar gets coefficient 1.0 instead.
        /// </summary>
        protected void InitialCrObjectiveUpdate() {
            var objVariableFound = false;
            var crlp = ConvexRlxStructures.ConvexRelaxationXNLP;

            //Check for linearization variables

            foreach (IXLPVariable crVar in crlp.IVariableCollection) {
                if (crVar.Name.StartsWith("B") && !crVar.Name.StartsWith("BVBL") && !crVar.Name.StartsWith("BWBL")) {
                    ObjCoefEdit objCoeffEdit = new ObjCoefEdit(crVar, 1.0);
                    lpUpdater.UpdateObjCoef(objCoeffEdit);
                    objVariableFound = true;
                }
            }

            //Apply default objective function if no objective variables found

            if (!objVariableFound) {
                var objVar = cnvxRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;
                var objCoefEdit = new ObjCoefEdit(objVar, 1.0);
                lpUpdater.UpdateObjCoef(objCoefEdit);
            }
        }

        #region Internal classes

        /// <summary>
        /// Holds one double for the lower bound and one for the upper bound.
        /// </summary>
        private class BndGradEntry {
            public double gradLoBnd;
            public double gradUpBnd;
        }

        #endregion
    }
}
