using System;
using System.Collections.Generic;

using static PimsGOxlp.PimsGOcommonMethods;
using static PimsGOxlp.XLP_Common;
using PimsGOxlp;

namespace PimsGOalgorithm {
	/// <summary>Algorithm for solving quadratically constrained NLP problems to global optimality.</summary>
	// =====================================================================================================
	public partial class GPoolAlgorithm : IGPoolAlgorithm {

		// ==================================================================
		public void CreateMasterCandidateBoundUpdateList() {
			if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates) {
				// Mark the quality tableau variables and enter them in the master list
				for (int qtIdx = 0; qtIdx < AlgBoundUpdData.QualTableauBndUpdList.Count; qtIdx++) {
					BoundUpdateCandidateVarEntry qtEntry = (BoundUpdateCandidateVarEntry)AlgBoundUpdData.QualTableauBndUpdList[qtIdx];
					// A negative Active marks a quality tableau variable and records its list
					// position for the lookup in the third loop. Index 0 yields -1, so no entry
					// reads as inactive (Active == 0).
					qtEntry.XNLPVar.Active = -qtIdx - 1;
					AlgBoundUpdData.AddToMasterCandidateList(qtEntry);
				}
			}
			// With multi-bilinear row reduction off, M-RLT variables are never candidates. The
			// "_BLS" name filters in CreateInitialCandidateBoundUpdateList depend on this flag.
			if (!ConvexRlxStructures.GenerationControls.PerformMultiBlTermRowsReduction)
				AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates = false;
			// Create the bound update list using the EQ and INEQ Collector info
			foreach (IXLPVariable varIt in ConvexRlxStructures.EQCollectorColCandidateTable.Keys) {
				// The collector tables are keyed by variables of the original problem. Bounds and
				// status are read from the matching convex relaxation variable, found through the
				// original Index.
				IXLPVariable candVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[varIt.Index];
				// Inactive, fixed and zero-width variables have no bound left to tighten.
				if (candVar.Active == 0 || candVar.Status == XSolver.eXStatus.eFixed || candVar.BoundUpper == candVar.BoundLower)
					continue;
				// This candidate endures
				BoundUpdateCandidateVarEntry newBoundUpdEntry = NewMasterCandidateBoundUpdateEntry(candVar);
				NewMasterCandidateScreenEntry(newBoundUpdEntry);
				if (AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize >= 0 && AlgBoundUpdData.MasterBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
					break;
			}  // End foreach @varIt
			// Stop once the cap is reached, so the later loops cannot add more entries. A negative
			// MaxCandidateVarListSize means no cap. The Count != 0 test keeps a cap of 0 from
			// stopping them; the W-variable screen lists and the log follow either way.
			foreach (IXLPVariable varIt in ConvexRlxStructures.INEQCollectorColCandidateTable.Keys) {
				if (AlgBoundUpdData.MasterBoundUpdCandidateList.Count != 0 && AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize >= 0 && AlgBoundUpdData.MasterBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
					break;
				// A variable in both collector tables was already taken by the equality loop, so
				// it is skipped here to avoid a duplicate master entry.
				if (ConvexRlxStructures.EQCollectorColCandidateTable.ContainsKey(varIt))
					continue;
				IXLPVariable candVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[varIt.Index];
				if (candVar.Active == 0 || candVar.Status == XSolver.eXStatus.eFixed || candVar.BoundUpper == candVar.BoundLower)
					continue;
				// This candidate endures
				BoundUpdateCandidateVarEntry newBoundUpdEntry = NewMasterCandidateBoundUpdateEntry(candVar);
				NewMasterCandidateScreenEntry(newBoundUpdEntry);
				if (AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize >= 0 && AlgBoundUpdData.MasterBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
					break;
			}  // End foreach @varIt

			// Now bring in the others
			foreach (IXLPVariable varIt in WorkingNLPProblem.IVariableCollection) {
				if (AlgBoundUpdData.MasterBoundUpdCandidateList.Count != 0 && AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize >= 0 && AlgBoundUpdData.MasterBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
					break;
				// This loop indexes the collector tables directly and treats a null result as
				// absent. Variables already in either table were handled by the first two loops
				// and must not be added twice.
				if (ConvexRlxStructures.EQCollectorColCandidateTable[varIt] != null || ConvexRlxStructures.INEQCollectorColCandidateTable[varIt] != null)
					continue;
				if (varIt.Status == XSolver.eXStatus.eFixed) {
					logStream.WriteLine(Strings.FixedVarDropped, varIt.Name);
					continue;
				}
				// The objective variable never becomes a bound update candidate.
				if (varIt == WorkingNLPProblem.ObjectiveVar) {
					logStream.WriteLine(Strings.ObjVarDropped, varIt.Name);
					continue;
				} 
				IXLPVariable candVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[varIt.Index];
				if (candVar.Active == 0)
					continue;
				if (candVar.Status == XSolver.eXStatus.eFixed) {
					logStream.WriteLine(Strings.CRFixedVarDropped, varIt.Name);
					continue;
				}
				if (candVar.BoundUpper == candVar.BoundLower) {
					logStream.WriteLine(Strings.EqualBoundVarDropped, varIt.Name);
					continue;
				}
				// This candidate endures
				BoundUpdateCandidateVarEntry newBoundUpdEntry;
				if (candVar.Active < 0) {	// This is an M-RLT variable; stored in Quality Tableau BoundUpdates List
					// Active was set to -qtIdx - 1 when the quality tableau list was built, so
					// -Active - 1 gives back that list index. Setting it to 1 afterwards stops a
					// later pass from treating the variable as a tableau entry again.
					newBoundUpdEntry = (BoundUpdateCandidateVarEntry)AlgBoundUpdData.QualTableauBndUpdList[-candVar.Active - 1];
					candVar.Active = 1;
				} else  	// Otherwise, create new master list entry
					newBoundUpdEntry = NewMasterCandidateBoundUpdateEntry(candVar);
				NewMasterCandidateScreenEntry(newBoundUpdEntry);
				if (AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize >= 0 && AlgBoundUpdData.MasterBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
					break;
			}  // End foreach @varIt
			if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenWvar) {
				foreach (WVariable wVarIt in ConvexRlxStructures.WVariableList) {
					// Every W variable is screened on both bounds, and the current-pass flags
					// start equal to the permanent ones. The screen lists are not capped by
					// MaxCandidateVarListSize.
					BoundUpdateCandidateVarEntry wVarEntry = new BoundUpdateCandidateVarEntry(wVarIt.XNLPVariable);
					wVarEntry.UpdateBoundUp = true;
					wVarEntry.UpdateBoundLo = true;
					wVarEntry.UpdateBoundUpCurrPass = wVarEntry.UpdateBoundUp;
					wVarEntry.UpdateBoundLoCurrPass = wVarEntry.UpdateBoundLo;
					if (wVarIt.FromOriginalNLP)
						AlgBoundUpdData.MasterOrigWvarScreenList.Add(wVarEntry);
					else
						AlgBoundUpdData.MasterRLTWvarScreenList.Add(wVarEntry);
				}  // End foreach @wVarIt
			}  // End if UpdatePassScreenWvar
			// MaxCandidateVarListSize is overwritten here. After this it counts active candidates,
			// not master entries. Integer division truncates, so 150 entries at 33 pct gives 49. A
			// small list with a small pct can give 0, and then the active lists built from it stay
			// empty.
			if (AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct == 0 || AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct == 100)
				AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize = AlgBoundUpdData.MasterBoundUpdCandidateList.Count;
			else
				AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize = (AlgBoundUpdData.MasterBoundUpdCandidateList.Count * AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSizePct / 100);

			logStream.WriteLine();
			logStream.WriteLine(Strings.MasterBoundUpdateList);
			logStream.WriteLine();
			foreach (BoundUpdateCandidateVarEntry cvIt in AlgBoundUpdData.MasterBoundUpdCandidateList)
				logStream.WriteLine(" ... " + cvIt.XNLPVar.Name);
			logStream.WriteLine();
		}  // CreateMasterCandidateBoundUpdateList

		// ==================================================================
		public void CreateInitialCandidateBoundUpdateList() {
			// In original mode the master lists are copied with only the "_BLS" filter applied.
			// There is no pinched, range, sort or cap test. The method returns early and skips
			// ReviseActiveScreeningLists.
			if (AlgorithmControl.AlgBoundUpdateControls.OriginalModeCandidateList) {
				// Select original twice-squared objective and defining constraint variable-participants
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
				}  // End foreach var entry in MasterBoundUpdCandidateList
				// Bring in quality algorithm incident-flow variables
				if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
					AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList) {
					AddQalgIncidentFlowVarCandidates();
				}
				// Now create the screening candidate lists
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterAllCandidateScreenList) {
					if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
						AlgBoundUpdData.ActiveAllCandidateScreenList.Add(cvEntry);
				}  // End foreach var entry in MasterAllCandidateScreenList
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterPURCiCandidateScreenList)
					AlgBoundUpdData.ActivePURCiCandidateScreenList.Add(cvEntry);
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterSELLiCandidateScreenList)
					AlgBoundUpdData.ActiveSELLiCandidateScreenList.Add(cvEntry);
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterSxxxiCandidateScreenList)
					AlgBoundUpdData.ActiveSxxxiCandidateScreenList.Add(cvEntry);
				if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenWvar) {
					foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterOrigWvarScreenList)
						AlgBoundUpdData.ActiveOrigWvarScreenList.Add(cvEntry);
					foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRLTWvarScreenList)
						AlgBoundUpdData.ActiveRLTWvarScreenList.Add(cvEntry);
				}
				return;
			} else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eObjContribution) {
				// Results are active in AlgBoundUpdData.MasterBoundUpdCandidateList
				RecomputeCandidatePrices();
				// The sort basis must be set before Sort so entries compare on the row objective
				// contribution factor.
				AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eRowObjContrFactor);
				// First copy the master list
				AlgBoundUpdData.MasterRevisionWorkingList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (!cvEntry.CandidatePinched && !BoundRangeThresholdExclude(cvEntry)) {
						if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
							AlgBoundUpdData.MasterRevisionWorkingList.Add(cvEntry);
					}
				}
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1) {
					logStream.WriteLine(Strings.OriginalRowObjContrFactors);
					foreach (BoundUpdateCandidateVarEntry testEnt in AlgBoundUpdData.MasterRevisionWorkingList)
						logStream.WriteLine(testEnt.XNLPVar.Name + " = " + testEnt.RowPricingWeight);
				}
				// Sort is ascending, and Reverse makes it descending. The cap below then keeps the
				// largest contributors.
				AlgBoundUpdData.MasterRevisionWorkingList.Sort();
				AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1) {
					logStream.WriteLine();
					logStream.WriteLine(Strings.AfterSortingDescending);
					foreach (BoundUpdateCandidateVarEntry testEnt in AlgBoundUpdData.MasterRevisionWorkingList)
						logStream.WriteLine(testEnt.XNLPVar.Name + " = " + testEnt.RowPricingWeight);
					logStream.WriteLine();
				}
				AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRevisionWorkingList) {
					// The cap test uses ==, and a negative cap is never reached, so every entry
					// that passes is taken. Entries below the threshold are skipped without
					// stopping the scan.
					if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
						break;
					// The test is >= here, while the gradient branch uses a strict >.
					if (cvEntry.RowPricingWeight >= AlgorithmControl.AlgBoundUpdateControls.ObjContributionCriterionThreshold)
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
				}  // End foreach var entry in MasterRevisionWorkingList
				// Bring in quality algorithm incident-flow variables
				if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
					AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList) {
					AddQalgIncidentFlowVarCandidates();
				}
			} else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eBoundGradient) {
				RecomputeCandidateGradients();
				// The sort then compares CombinedBndGradFactor, so the cap keeps the largest
				// combined gradients.
				AlgBoundUpdData.SetMasterListSortBasis(BoundUpdateCandidateVarEntry.eCandSortBasis.eCombBndGradFactor);
				// First copy the master list
				AlgBoundUpdData.MasterRevisionWorkingList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (!cvEntry.CandidatePinched && !BoundRangeThresholdExclude(cvEntry)) {
						if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
							AlgBoundUpdData.MasterRevisionWorkingList.Add(cvEntry);
					}
				}
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1) {
					logStream.WriteLine(Strings.OriginalCombinedBoundGradientFactors);
					foreach (BoundUpdateCandidateVarEntry testEnt in AlgBoundUpdData.MasterRevisionWorkingList)
						logStream.WriteLine(testEnt.XNLPVar.Name + Strings.LoUpComb + " = " + testEnt.LowerBndGradFactor + " " + testEnt.UpperBndGradFactor + " " + testEnt.CombinedBndGradFactor);
				}
				AlgBoundUpdData.MasterRevisionWorkingList.Sort();
				AlgBoundUpdData.MasterRevisionWorkingList.Reverse();
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1) {
					logStream.WriteLine();
					logStream.WriteLine(Strings.AfterSortingDescending);
					foreach (BoundUpdateCandidateVarEntry testEnt in AlgBoundUpdData.MasterRevisionWorkingList)
						logStream.WriteLine(testEnt.XNLPVar.Name + Strings.LoUpComb + " = " + testEnt.LowerBndGradFactor + " " + testEnt.UpperBndGradFactor + " " + testEnt.CombinedBndGradFactor);
					logStream.WriteLine();
				}
				AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRevisionWorkingList) {
					if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
						break;
					// An entry is taken when its combined gradient passes. Each side whose own
					// gradient fails the threshold is switched off for this pass only. The
					// permanent UpdateBoundLo and UpdateBoundUp flags are left as they were.
					if (cvEntry.CombinedBndGradFactor > AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold) {
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
						if (cvEntry.UpperBndGradFactor <= AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold)
							cvEntry.UpdateBoundUpCurrPass = false;
						if (cvEntry.LowerBndGradFactor <= AlgorithmControl.AlgBoundUpdateControls.BoundGradientCriterionThreshold)
							cvEntry.UpdateBoundLoCurrPass = false;
						if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
							logStream.WriteLine(string.Format(Strings.CandVarInfo, cvEntry.XNLPVar.Name, cvEntry.UpdateBoundLoCurrPass.ToString(), cvEntry.UpdateBoundUpCurrPass.ToString()));
					}
				}  // End foreach var entry in MasterRevisionWorkingList
				// Bring in quality algorithm incident-flow variables
				if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
					AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList) {
					AddQalgIncidentFlowVarCandidates();
				}
			} else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLT) {
				// Results are active in AlgBoundUpdData.MasterBoundUpdCandidateList
				RecomputeCandidateRLTActivity();
				// First copy the master list
				AlgBoundUpdData.MasterRevisionWorkingList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (!cvEntry.CandidatePinched && !BoundRangeThresholdExclude(cvEntry)) {
						if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
							AlgBoundUpdData.MasterRevisionWorkingList.Add(cvEntry);
					}
				} // End foreach var entry in AlgBoundUpdData.MasterBoundUpdCandidateList
				// Then create the candidate list from the variables in active RLT rows
				AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRevisionWorkingList) {
					if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
						break;
					// candVarActiveRLTList is indexed by variable, and a null result means the
					// variable is in no active row. Unlike the other branches, this list is not
					// sorted, so the cap keeps master list order.
					if (candVarActiveRLTList[cvEntry.XNLPVar] != null) {
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
						if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
							logStream.WriteLine(string.Format(Strings.ActiveRLTCandVar, cvEntry.XNLPVar.Name));
					}
				}  // End foreach var entry in AlgBoundUpdData.MasterRevisionWorkingList
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 && AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
					logStream.WriteLine();
			} else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLTandCE) {
				// Results are active in AlgBoundUpdData.MasterBoundUpdCandidateList
				RecomputeCandidateRLTandCEActivity();
				// First copy the master list
				AlgBoundUpdData.MasterRevisionWorkingList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (!cvEntry.CandidatePinched && !BoundRangeThresholdExclude(cvEntry)) {
						if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
							AlgBoundUpdData.MasterRevisionWorkingList.Add(cvEntry);
					}
				} // End foreach var entry in AlgBoundUpdData.MasterBoundUpdCandidateList
				// Then create the candidate list from the variables in active RLT rows
				AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRevisionWorkingList) {
					if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
						break;
					// This uses the same active list as the RLT branch. It is expected to have
					// been filled by RecomputeCandidateRLTandCEActivity.
					if (candVarActiveRLTList[cvEntry.XNLPVar] != null) {
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
						if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
							logStream.WriteLine(string.Format(Strings.CEParticipantCandVar, cvEntry.XNLPVar.Name));
					}
				}  // End foreach var entry in AlgBoundUpdData.MasterRevisionWorkingList
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 && AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
					logStream.WriteLine();
			} else if (AlgorithmControl.AlgBoundUpdateControls.FilterCriterionPriority == GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eQSPGVarsOnly) {
				// First copy the master list
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
					if (!cvEntry.CandidatePinched && !BoundRangeThresholdExclude(cvEntry)) {
						if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS"))
							AlgBoundUpdData.MasterRevisionWorkingList.Add(cvEntry);
					}
				} // End foreach var entry in AlgBoundUpdData.MasterBoundUpdCandidateList
				// Then create the candidate list from the QSPG variables
				AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
				foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterRevisionWorkingList) {
					if (AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == AlgorithmControl.AlgBoundUpdateControls.MaxCandidateVarListSize)
						break;
					// Only entries whose names start with "QSPG" are kept, in master list order.
					if (cvEntry.XNLPVar.Name.StartsWith("QSPG")) {
						AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
						if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
							logStream.WriteLine(string.Format(Strings.QSPGCandVar, cvEntry.XNLPVar.Name));
					}
				}  // End foreach var entry in AlgBoundUpdData.MasterRevisionWorkingList
				if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1 && AlgBoundUpdData.ActiveBoundUpdCandidateList.Count > 0)
					logStream.WriteLine();
			}  // End if FilterCriterionPriority
			// Now that we have chosen our candidates, compute the associated screening lists
			ReviseActiveScreeningLists();
		}  // CreateInitialCandidateBoundUpdateList
		
		// ==================================================================
		protected bool BoundRangeThresholdExclude(BoundUpdateCandidateVarEntry candVarEntry) {
			// Returns true if candidate is to be excluded from the boundupdate list because range limiting
			if (candVarEntry.CurrentBoundRangeRelativePct < AlgorithmControl.AlgBoundUpdateControls.MinBoundRangeCriterionThreshold) {
				// The log records the variable, its relative range pct and the threshold. An entry
				// exactly at the threshold is kept.
				logStream.WriteLine(string.Format(Strings.ExcludeFromBoundUpdateList, candVarEntry.XNLPVar.Name, candVarEntry.CurrentBoundRangeRelativePct, AlgorithmControl.AlgBoundUpdateControls.MinBoundRangeCriterionThreshold));
				return true;
			}
			return false;
		}  // BoundRangeThresholdExclude

		// ==================================================================
		protected void AddQalgIncidentFlowVarCandidates() {
			// Incident-flow entries are added after the cap was applied, so the active list can
			// end up longer than MaxCandidateVarListSize.
			foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.ActiveIncidentFlowCandList)
				AlgBoundUpdData.AddToActiveCandidateList(cvEntry);
		}  // AddQalgIncidentFlowVarCandidates

		// ======================================================================
		protected void ReviseWithFullCandidateBoundUpdateList() {
			// Create the candidate list from every unpinched master list entry
			AlgBoundUpdData.ActiveBoundUpdCandidateList.Clear();
			foreach (BoundUpdateCandidateVarEntry cvEntry in AlgBoundUpdData.MasterBoundUpdCandidateList) {
				// Unlike the filtered branches, this list skips the bound range threshold test.
				// There is no cap.
				if (!cvEntry.CandidatePinched) {
					if (AlgorithmControl.AlgBoundUpdateControls.IncludeMRLTVarsAsCandidates || !cvEntry.XNLPVar.Name.StartsWith("_BLS")) {
						// The current-pass flags are reset from the permanent ones, which undoes
						// any one-pass switch-offs made by the gradient filter.
						cvEntry.UpdateBoundLoCurrPass = cvEntry.UpdateBoundLo;
						cvEntry.UpdateBoundUpCurrPass = cvEntry.UpdateBoundUp;
						AlgBoundUpdData.ActiveBoundUpdCandidateList.Add(cvEntry);
					}
				}
			} // End foreach var entry in AlgBoundUpdData.MasterBoundUpdCandidateList
			// Bring in quality algorithm incident-flow variables
			if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates &&
				AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList)
				AddQalgIncidentFlowVarCandidates();
			// The screening lists follow the final list, also when it is empty
			ReviseActiveScreeningLists();
		}  // ReviseWithFullCandidateBoundUpdateList
	}  // End PimsGOalgorithm GPoolAlgorithm
}  // End namespace PimsGOalgorithm
