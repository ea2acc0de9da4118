using System;
using System.Collections;
using System.IO;
using PimsGOxlp;
using PimsGOSolvers;


namespace PimsGOalgorithm
{
    /// <summary>
    /// GPoolAlgorithm controls the generalized pooling algorithm,
    /// including any invocations of one or more solvers.
    /// </summary>
    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        /// <summary>
        /// Prepares data and candidate lists that serve as input to the bound tightening procedures.
        /// This method is meant to serve all situations for updating these candidate lists, for all
        /// alternative strategies that are available.  It also performs some pre-screening.
        /// that preliminarily vet the candidate lists prior to actual invocation of the bound tightening services.
        /// </summary>
        public void ReviseCandidateBoundUpdateList()
        {
            //-------
            // First check to see if the Original mode list is to be used - this doesn't involve any filtering or screening
            //-------
            if (AlgorithmControl.AlgBoundUpdateControls.OriginalModeCandidateList)
            {
                // In this mode every unpinched candidate is taken, with no size cap, no threshold
                // and no sorting. The active list is rebuilt from scratch so that entries from an
                // earlier pass do not carry over.
                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched) //don't add variables pinched by a linear program
                    {
                        // Names starting with "_BLS" are left out unless
                        // IncludeMRLTVarsAsCandidates is set. The same test is repeated in every
                        // branch below, so all selection strategies draw from the same pool.
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            // The per-pass flags are reset from the candidate's standing flags
                            // each time it is selected. A branch may later clear one side for this
                            // pass only, without losing the standing setting.
                            cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                            cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;
                            AlgBoundUpdData.ActiveBoundUpdCandidateList.Add(cand);
                        }
                    }
                }
                //If quality algorithm bounds being updated in association with pooling algorithm update candidates, then
                //those -qs- bounds need to be included in the candidate list
                if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
                    AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList)
                {
                    //Now, add the incident flow variables to the candidate list when the quality specification option 
                    //has been selected.
                    AddQalgIncidentFlowVarCandidates();
                }
                //now make sure that the related candidate data lists are set to remain consistent
                ReviseActiveScreeningLists();

                // Returning here skips the size computation and the log dump. The original mode is
                // therefore not limited by MaxCandidateVarListSizePct.
                return;
            }

            //-------------------------------
            // Compute the current candidate list max size for this execution
            //-------------------------------
            if (AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct == 0 ||
                AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct == 100)
            {
                // A percentage of 0 is treated the same as 100, meaning no limit. Without this, 0
                // would give a cap of zero and every capped loop below would select nothing.
                AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize = AlgBoundUpdData.MasterBoundUpdCandidateList.Count;
            }
            else
            {
                // This uses integer arithmetic, so the result truncates toward zero. For example,
                // 250 candidates at 30% gives 250 * 30 / 100 = 75, and 7 candidates at 50% gives
                // 3. A small master list with a small percentage can therefore round down to a cap
                // of 0, which leaves every capped selection empty. Multiplying before dividing
                // keeps percentages below 100 from collapsing to 0 for the whole list.
                AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize = AlgBoundUpdData.MasterBoundUpdCandidateList.Count *
                                                                       AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct / 100;
            }

            //-------
            //Now check to see if we follow the standard (current) mode or the new methodology
            //-------
            if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
                GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eObjContribution &&
                (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == false))
            {
                logStream.WriteLine(Strings.RowBasedObjectiveContributionSummary);
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                // The sort basis has to be set before the Sort call below. Sort orders entries by
                // whichever criterion was last chosen here, so leaving it out would sort by a
                // stale basis.
                AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eRowObjContrFactor);
                //screen candidates by RowPricingWeights; and add to revision working list.
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched) //don't add variables pinched by a linear program
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            if (!BoundRangeThresholdExclude(cand))
                            {
                                cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                                cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;
                                AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                            }
                        }
                    }
                }
                //sort the collection; then reverse list to get decreasing order of criteria
                AlgBoundUpdData.MasterRevisionWorkingList.Sort();
                // Sort gives ascending order, so Reverse turns it into descending order. Highest
                // weights come first, and the capped selection below keeps the best entries.
                AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
                logStream.WriteLine();
                logStream.WriteLine(Strings.AfterSortingDescending);
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    logStream.WriteLine(entry.XNLPVar.Name + " = " + entry.RowPricingWeight);
                }
                logStream.WriteLine();

                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                //select the bound candidates with which to operate, based upon the criteria and size of the candidate list.
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    // The size check comes before the threshold test. Once the cap is reached,
                    // lower-ranked entries are never examined, even if they would pass.
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;
                    // The threshold is inclusive here. An entry whose weight equals
                    // ObjContributionCriterionThreshold is selected.
                    if (entry.RowPricingWeight >= AlgorithmControl.AlgBoundUpdateControls.ObjContributionCriterionThreshold)
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);

                    }
                }
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
                     GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eBoundGradient &&
                     (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == false))
            {
                //note that we have already computed BoundGradient Factor when the candidate list was set up.
                //so, just copy over master candidate list and sort
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                // This sorts by the combined gradient factor. The per-side factors are only used
                // afterwards, to switch off a side for this pass.
                AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eCombBndGradFactor);

                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    // This branch checks the pinch and range tests before the name filter. Because
                    // the conditions are combined with AND, the set selected is the same as in the
                    // other branches.
                    if (!cand.CandidatePinched && !BoundRangeThresholdExclude(cand))
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !(cand.XNLPVar.Name.StartsWith("_BLS")))
                        {
                            //every candidate gets updated in each pass
                            cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                            cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;

                            AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                        }
                    }
                }

                //for debugging, logging purposes only
                if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                {
                    logStream.WriteLine(Strings.OriginalCombinedBoundGradientFactors);
                    foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                    {
                        // This inner level test repeats the enclosing one and is always true at
                        // this point.
                        if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                            logStream.WriteLine(entry.XNLPVar.Name + Strings.LoUpComb + " = " +
                                                entry.LowerBndGradFactor + " " + entry.UpperBndGradFactor + " " + entry.CombinedBndGradFactor);
                    }
                }

                //sort the list by the combined value for bound gradient factors; then reverse the list for
                //decreasing order of criteria and loop to make selection.
                AlgBoundUpdData.MasterRevisionWorkingList.Sort();
                // This gives descending order by the combined factor, so the strongest gradients
                // fill the capped list first.
                AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
                if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.AfterSortingDescending);
                    foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                    {
                        if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                            logStream.WriteLine(entry.XNLPVar.Name + Strings.LoUpComb + " = " +
                                                entry.LowerBndGradFactor + " " +
                                                entry.UpperBndGradFactor + " " + entry.CombinedBndGradFactor);
                    }
                    logStream.WriteLine();
                }

                //select the bound candidates with which to operate, based upon the criteria and size of the candidate list.
                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;

                    // The combined threshold is strict here, unlike the inclusive tests used for
                    // the other criteria. A factor exactly equal to the threshold is not selected.
                    if (entry.CombinedBndGradFactor > AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold)
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                        //update bound to this only if its corresponding gradient was high enough
                        if (entry.UpperBndGradFactor <=
                            AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold)
                        {
                            // The candidate stays selected, but this pass skips a side whose own
                            // gradient does not exceed the threshold. For example, with a
                            // threshold of 0.1, an upper factor of 0.05 and a lower factor of 0.3,
                            // only the lower bound is tightened this pass.
                            entry.UpdateBoundUpCurrPass = false;
                        }
                        if (entry.LowerBndGradFactor <=
                            AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold)
                        {
                            // Only the per-pass flag is cleared. UpdateBoundLo is left as it is,
                            // so the next pass starts from the standing setting again.
                            entry.UpdateBoundLoCurrPass = false;
                        }
                        if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                            logStream.WriteLine(string.Format(Strings.RevisedCandVarInfo, entry.XNLPVar.Name,
                                          entry.UpdateBoundLoCurrPass + "," + entry.UpdateBoundUpCurrPass));
                    }
                }
                if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 &&
                    AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
                    logStream.WriteLine();
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
                    GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLT &&
                    (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == false))
            {
                // No sort basis is set and no sort is done in this branch. Candidates keep the
                // master list order, so when the cap applies it keeps the earliest eligible
                // entries.
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched && !BoundRangeThresholdExclude(cand))
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            //every candidate gets updated in each pass
                            cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                            cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;

                            AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                        }
                    }
                }

                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                //Loop through the master candidate list;  Scan for candidates that participate in a var in the 
                // candVarActiveRLTList Hashtable (these vars are active in RLT constraints); the hashtables were
                // established during ReEvaluateRLTActivity().
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;

                    // An indexer lookup on a Hashtable returns null for a missing key. Only
                    // variables recorded as active in RLT constraints pass this test. The table
                    // has to be filled before this runs, or nothing is selected.
                    if (candVarActiveRLTList[entry.XNLPVar] != null)
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                        if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                            logStream.WriteLine(string.Format(Strings.RevisedRLTParticipantCandVar, entry.XNLPVar.Name));
                    }
                }
                if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 &&
                    AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
                    logStream.WriteLine();
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
        GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLTandCE &&
        (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == false))
            {
                // The selection below matches the eVarsInActiveRLT branch. Apart from the log
                // message, it draws from the same table.
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched && !BoundRangeThresholdExclude(cand))
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            //every candidate gets updated in each pass
                            cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                            cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;

                            AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                        }
                    }
                }

                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                //Loop through the master candidate list;  Scan for candidates that participate in a var in the 
                // candVarActiveRLTList Hashtable (these are "active" RLT variables).
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;
                    if (candVarActiveRLTList[entry.XNLPVar] != null)
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                        if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
                            logStream.WriteLine(string.Format(Strings.AddedActiveRLTCandVar, entry.XNLPVar.Name));
                    }
                }
                if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 &&
                    AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
                    logStream.WriteLine();
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
                    GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eLargestBndReduction &&
                    (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == false))
            {
                logStream.WriteLine(Strings.LargestBoundReductionSummary);
                // On the first pass the reduction factors from earlier passes are not yet
                // available. Every eligible candidate is added, with no cap and no threshold.
                if (AlgorithmState.CurrentBoundMinMaxPass == 1)
                {
                    //For the first pass, we go by the original list of candidates
                    logStream.WriteLine(Strings.FirstPass);
                    AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                    foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                    {
                        if (!cand.CandidatePinched) //don't add variables pinched by a linear program
                        {
                            if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                            {
                                if (!BoundRangeThresholdExclude(cand))
                                {
                                    cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                                    cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;
                                    AlgBoundUpdData.AddToActiveCandidateList(cand);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //for tray outs, etc., are pure re-iterations where we start by looking at
                    //the most productive candidates from the backup list.
                    foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                    {
                        // This logs the factors for all master candidates, including pinched and
                        // excluded ones, before any filtering.
                        logStream.WriteLine(string.Format(Strings.BoundREdFactor, cand.XNLPVar.Name, cand.RelativeBoundReductionFactor.ToString()));
                    }
                    logStream.WriteLine();
                    AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                    // The sort basis switches to the bound reduction factor so the working list
                    // ranks by how much each bound shrank.
                    AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eBndRedFactor);
                    foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                    {
                        if (!cand.CandidatePinched)
                        {
                            if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                            {
                                if (!BoundRangeThresholdExclude(cand))
                                {
                                    cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                                    cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;
                                    AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                                }
                            }
                        }
                    }
                    logStream.WriteLine(Strings.OriginalList);
                    foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                    {
                        logStream.WriteLine(entry.XNLPVar.Name + " = " + entry.RelativeBoundReductionFactor);
                    }

                    AlgBoundUpdData.MasterRevisionWorkingList.Sort();
                    AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.AfterSortingDescending);
                    foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                    {
                        logStream.WriteLine(entry.XNLPVar.Name + " = " + entry.RelativeBoundReductionFactor);
                    }
                    logStream.WriteLine();
                    AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                    //Actually select the best candidates at this point, based upon
                    // relative bound reduction values to get the actual active candidate list.
                    foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                    {
                        if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count ==
                            AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                            break;
                        // The threshold is inclusive. Together with the cap, this keeps the
                        // top-ranked entries whose reduction factor is at least
                        // LargestBndReductionCriterionThreshold.
                        if (entry.RelativeBoundReductionFactor >=
                            AlgorithmControl.AlgBoundUpdateControls.LargestBndReductionCriterionThreshold)
                        {
                            AlgBoundUpdData.AddToActiveCandidateList(entry);
                        }
                    }
                }
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.CombineUpdateSelectionCriteria == true)
            {
                //Here we implement the strategy in which we select candidates that pass each criterion independently, without
                //consideration of full priority order for successive criteria.
                logStream.WriteLine(Strings.CombinedCriteriaStrategy);
                // Both lists are cleared up front because this strategy fills the active list in
                // two stages. The second stage depends on what the first one added.
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();

                //Put the master list in the standard (MaxRevisionWorkingList) collection
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched) //don't add variables pinched by a linear program
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            if (!BoundRangeThresholdExclude(cand))
                            {
                                cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                                cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;
                                AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                            }
                        }
                    }
                }
                //------------
                //select the range/domain candidates (those with the highest object function relevance); 
                //up to the max size of the candidate list.
                //------------
                logStream.WriteLine(Strings.RowBasedObjectiveContributionSummary);
                // The first stage ranks by objective contribution and fills the list up to the
                // cap.
                AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eRowObjContrFactor);
                AlgBoundUpdData.MasterRevisionWorkingList.Sort();
                AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
                logStream.WriteLine();
                logStream.WriteLine(Strings.AfterSortingDescending);
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    logStream.WriteLine(entry.XNLPVar.Name + " = " + entry.RowPricingWeight);
                }
                logStream.WriteLine();

                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;
                    //add to list only if its pi row val meets threshold.
                    if (entry.RowPricingWeight >=
                        AlgorithmControl.AlgBoundUpdateControls.ObjContributionCriterionThreshold)
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                    }
                }
                //-------------
                // fill remaining candidate list with those with the largest bound reduction possibility.
                //-------------
                logStream.WriteLine(Strings.LargestBoundReductionSummary);
                // When the first stage has already reached the cap, the second loop below breaks
                // on its first check, so nothing more is added.
                if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                    logStream.WriteLine(Strings.ActiveListSizeMax);
                if (AlgorithmState.CurrentBoundMinMaxPass == 1)
                {
                    logStream.WriteLine(Strings.NoAdditions);
                }

                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    logStream.WriteLine(string.Format(Strings.BoundREdFactor, cand.XNLPVar.Name, cand.RelativeBoundReductionFactor.ToString()));
                }
                logStream.WriteLine();
                // The same working list is re-sorted in place by the reduction factor. The first
                // stage's order is not needed after this point, because its choices are already in
                // the active list.
                AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eBndRedFactor);
                AlgBoundUpdData.MasterRevisionWorkingList.Sort();
                AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
                logStream.WriteLine();
                logStream.WriteLine(Strings.AfterSortingDescending);
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    logStream.WriteLine(entry.XNLPVar.Name + " = " + entry.RelativeBoundReductionFactor);
                }
                logStream.WriteLine();

                //Actually select additional bound candidates with which to operate, based upon the second criteria
                //(none on the first pass, which has no reduction factors yet)
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgorithmState.CurrentBoundMinMaxPass == 1 ||
                        AlgBoundUpdData.ActiveBoundUpdCandidateList.Count ==
                        AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;
                    // The Contains check stops an entry chosen in the first stage from being added
                    // a second time. Without it, duplicates would count toward the cap and appear
                    // twice in the screening lists.
                    if ((!AlgBoundUpdData.ActiveBoundUpdCandidateList.Contains(entry)) &&
                        (entry.RelativeBoundReductionFactor >=
                         AlgorithmControl.AlgBoundUpdateControls.LargestBndReductionCriterionThreshold))
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                    }
                }
            }
            else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority ==
                 GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eQSPGVarsOnly)
            {
                //Select for tightening only quality spec bound vars.
                AlgBoundUpdData.MasterRevisionWorkingList.Clear();
                foreach (BoundUpdateCandidateVarEntry cand in AlgBoundUpdData.MasterBoundUpdCandidateList)
                {
                    if (!cand.CandidatePinched && !BoundRangeThresholdExclude(cand))
                    {
                        if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cand.XNLPVar.Name.StartsWith("_BLS"))
                        {
                            //every candidate gets updated in each pass
                            cand.UpdateBoundLoCurrPass = cand.UpdateBoundLo;
                            cand.UpdateBoundUpCurrPass = cand.UpdateBoundUp;

                            AlgBoundUpdData.MasterRevisionWorkingList.Add(cand);
                        }
                    }
                }

                AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
                //Loop through the master candidate list and scan for candidates that have "QSPG" as part of their names.
                foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.MasterRevisionWorkingList)
                {
                    if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
                        break;
                    // This selection goes by the name prefix "QSPG" only. No sort and no threshold
                    // apply, and the cap is on the master list order.
                    if (entry.XNLPVar.Name.StartsWith("QSPG"))
                    {
                        AlgBoundUpdData.AddToActiveCandidateList(entry);
                    }
                }

            }
            //--------------
            //Now add further candidates based upon user preferences - namely new quality spec bound selections
            //--------------
            if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
                AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList)
            {
                //Now, add the incident flow variables to the candidate list when the quality specification option 
                //has been selected.
                AddQalgIncidentFlowVarCandidates();
            }

            //---------
            // Write the candidate list to the log file.
            //----------
            DumpActiveCandidateList();
            // The screening lists are rebuilt last, so they match the final active list. That
            // includes any incident flow candidates added just above.
            ReviseActiveScreeningLists();
        }

        /// <summary>
        /// Writes the Active Candidate List to the log file
        /// </summary>
        protected void DumpActiveCandidateList()
        {
            logStream.WriteLine(string.Format(Strings.ActiveCandidateListSize, AlgBoundUpdData.ActiveBoundUpdCandidateList.Count));
            foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.ActiveBoundUpdCandidateList)
            {
                logStream.WriteLine(entry.XNLPVar.Name);
            }
            logStream.WriteLine();
        }

        /// <summary>
        /// Maintains consistency in the data structures used for the candidate screening passes
        /// (when active).  This candidate screening availablity is handled differently from the 
        /// candidate bound update selection handled in the method above.
        /// </summary>
        protected void ReviseActiveScreeningLists()
        {
            // All four active screening lists are rebuilt from scratch. Each one holds the active
            // candidates that also appear in its master counterpart, so entries dropped from the
            // active list drop out here too.
            AlgBoundUpdData.ActiveAllCandidateScreenList.Clear();
            AlgBoundUpdData.ActivePURCiCandidateScreenList.Clear();
            AlgBoundUpdData.ActiveSELLiCandidateScreenList.Clear();
            AlgBoundUpdData.ActiveSxxxiCandidateScreenList.Clear();

            foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.ActiveBoundUpdCandidateList)
            {
                if (AlgBoundUpdData.MasterAllCandidateScreenList.Contains(entry))
                {
                    AlgBoundUpdData.ActiveAllCandidateScreenList.Add(entry);
                }
                if (AlgBoundUpdData.MasterPURCiCandidateScreenList.Contains(entry))
                {
                    AlgBoundUpdData.ActivePURCiCandidateScreenList.Add(entry);
                }
                if (AlgBoundUpdData.MasterSELLiCandidateScreenList.Contains(entry))
                {
                    AlgBoundUpdData.ActiveSELLiCandidateScreenList.Add(entry);
                }
                if (AlgBoundUpdData.MasterSxxxiCandidateScreenList.Contains(entry))
                {
                    AlgBoundUpdData.ActiveSxxxiCandidateScreenList.Add(entry);
                }
            }
            //if this control is set to false, then we do not use the W-var bound update (screening) methodology.
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenWvar)
            {
                //Now, select the origWvar/RLTwvar screens that correspond to the vars in the other
                //active lists.
                AlgBoundUpdData.ActiveOrigWvarScreenList.Clear();
                AlgBoundUpdData.ActiveRLTWvarScreenList.Clear();
                // These hold the variables of the current nonlinear term and are reassigned for
                // each W-variable before they are compared.
                IXLPVariable xVar = null;
                IXLPVariable qVar = null;
                IXLPVariable qFree = null;
                // There are separate running positions into the original and the RLT master
                // W-variable screen lists. These lists are indexed in the order that WVariableList
                // splits into FromOriginalNLP and other entries. Each position moves forward for
                // every W-variable of its kind, whether or not that W-variable is included, which
                // keeps the indices aligned.
                int kOrigWVars = 0, kRLTWVars = 0;
                bool include;
                for (int k = 0; k < ConvexRlxStructures.WVariableList.Count; k++)
                {
                    include = false;
                    //Use appropriate member names for the screenlist bound data item - tiers of nonlinearities.
                    WVariable wVar = (WVariable)ConvexRlxStructures.WVariableList[k];
                    if (wVar is TrilinearityWVariable)
                    {
                        // Trilinear terms have three variables, and any one of them found among
                        // the active screening candidates is enough to include the term.
                        qVar = ((UniqueTrilinearity)wVar.SourceNonlinearTerm).QPosVar;
                        qFree = ((UniqueTrilinearity)wVar.SourceNonlinearTerm).QFreeVar;
                        xVar = ((UniqueTrilinearity)wVar.SourceNonlinearTerm).XVar;
                        foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.ActiveAllCandidateScreenList)
                        {
                            // This compares references, not names, so a match needs the same
                            // variable object that the candidate holds.
                            if (entry.XNLPVar == qVar || entry.XNLPVar == xVar || entry.XNLPVar == qFree)
                            {
                                include = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (wVar is BilinearityWVariable)
                        {
                            qVar = ((UniqueBilinearity)wVar.SourceNonlinearTerm).QVar;
                            xVar = ((UniqueBilinearity)wVar.SourceNonlinearTerm).XVar;
                        }
                        else if (wVar is XQQTrilinearityWVariable)
                        {
                            qVar = ((UniqueXQQTrilinearity)wVar.SourceNonlinearTerm).QVar;
                            xVar = ((UniqueXQQTrilinearity)wVar.SourceNonlinearTerm).XVar;
                        }
                        foreach (BoundUpdateCandidateVarEntry entry in AlgBoundUpdData.ActiveAllCandidateScreenList)
                        {
                            if (entry.XNLPVar == qVar || entry.XNLPVar == xVar)
                            {
                                include = true;
                                break;
                            }
                        }
                    }
                    if (wVar.FromOriginalNLP)
                    {
                        if (include)
                        {
                            AlgBoundUpdData.ActiveOrigWvarScreenList.Add(AlgBoundUpdData.MasterOrigWvarScreenList[kOrigWVars]);
                        }
                        // The counter moves forward even when the term is not included. Moving it
                        // only on inclusion would shift every later index onto the wrong screen
                        // entry.
                        kOrigWVars++;
                    }
                    else
                    {
                        if (include == true)
                            AlgBoundUpdData.ActiveRLTWvarScreenList.Add(AlgBoundUpdData.MasterRLTWvarScreenList[kRLTWVars]);
                        kRLTWVars++;
                    }
                }
            }
        }

        /// <summary>
        /// Assume that there was a short or more extensive sequence of Bound Update routines to date;
        /// so RLT constraints may have been deactivated (i.e., the slack variables are added and we are waiting until
        /// the slack values are -0- until they are finally dropped).  Since the bound revision has been
        /// exhausted at this point, we must reactivate these constraints back into the active constraint set
        /// before we repeat any and all bound updates.
        /// </summary>
        protected void ReactivateDroppedBoundUpdateRLTConstraints()
        {
            // Constraints are only ever dropped when one of these options is set, so there is
            // nothing to restore otherwise.
            if (!(AlgorithmControl.AlgBoundUpdateControls.DropInactiveNRLT || AlgorithmControl.AlgBoundUpdateControls.DropInactiveLRLT))
                return;

            if (rltDeactivatorObjectList == null)
                return;
            if (rltDeactivatorObjectList.Count == 0)
                return;

            foreach (EqnTypeEdit entry in rltDeactivatorObjectList)
            {
                // Each edit is switched to its restore form before it is sent, so the same edit
                // object that dropped the row now puts its original type back.
                entry.SetToRestoreType();
                lpUpdater.UpdateEquationType(entry);
            }
            // The active row count grows by one for each restored row. This assumes each stored
            // edit stands for exactly one row that was dropped.
            AlgorithmState.CurrentActiveCRRowCount = AlgorithmState.CurrentActiveCRRowCount + rltDeactivatorObjectList.Count;
            // The list is cleared after the restore, so a second call before new drops does
            // nothing and does not count rows twice.
            rltDeactivatorObjectList.Clear();  //throw them away - we don't need these anymore.
        }

        /// <summary>
        /// Prepares the active RLT constraint set for the next Bound Update (and associated trayout) sequence.
        /// </summary>
        protected void ReviseActiveRLTConstraintSet()
        {
            //If this is true, then it is desirable to refresh the active RLT constraints used for bound updates.
            //This is generally desirable before the update sequence, since it is likely that the primal/dual LP solutions
            //have changed since the last sequence involving bound updates.
            if (!AlgorithmControl.PerformInactiveRLTAnalysisAfterEachBndUpdate && AlgorithmControl.AlgBoundUpdateControls.RefreshActiveRLTConstraintSetBndUpd)
            {
                // This resets every row's bound-update activity flag before the re-evaluation
                // below, so activity decided under earlier LP solutions does not carry over. It is
                // skipped when the analysis already runs after each bound update.
                foreach (ConvexRlxStructures.RLTrowInfo rltRow in ConvexRlxStructures.RLTRowInfoList)
                {
                    rltRow.ActiveBndUpd = false;
                }
            }

            //Next, we re-evaluate whether or not the RLT constraints should be added back
            //into the core active set of constraints, assuming that the user desires this feature.
            //This method sets these designations in the Row Info List.
            ReEvaluateRLTActivity();
            // This has to follow ReEvaluateRLTActivity, because it applies the designations that
            // call has just written into the row info list.
            ApplyActiveBoundUpdateRLTConstraintSetToCR();
        }
    }

}
