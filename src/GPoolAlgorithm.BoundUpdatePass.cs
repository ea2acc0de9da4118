/*
 * Runs one bound-update pass of the global algorithm and computes the per-variable data that
 * steers it. RecomputeCandidateGradients reads LP duals of bilinear envelope rows, RLT rows and
 * trilinear rows into a shared table, varBndGradientTable, keyed by variable. It then copies the
 * totals onto each master candidate. RecomputeCandidateRLTActivity and its CE variant build
 * candVarActiveRLTList, a set of the variables that appear in binding rows.
 * UpdateQualityBndsFromTableau pushes quality bound changes into the LP through lpUpdater and
 * matrix-edit objects, and BoundUpdatePass caps LP iterations, counts the planned LPs, runs
 * screening stages, then steps through candidates one at a time.
 */
using System;
using System.Collections;
using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public partial class GPoolAlgorithm
    {
        // Xpress LP iteration limit control
        private const int XPRS_LPITERLIMIT = 8007;

        /// <summary>
        /// For each variable touched by a bilinear, RLT or trilinear row, builds two sums that
        /// weight each row's dual by a distance between a partner variable's value and one of its
        /// bounds, then copies the sums onto the master candidate list. It reads duals and values
        /// from the last relaxation solve. Entries persist between calls and are only zeroed, so a
        /// variable that drops out keeps a zero entry.
        /// </summary>
        protected void RecomputeCandidateGradients()
        {
            // The table is created on the first call and kept for every later pass.
            if (varBndGradientTable == null)
                varBndGradientTable = new Hashtable();
            
            BndGradEntry entry = null;

            // Dump existing values, leave entries in place
            foreach (BndGradEntry modEntry in varBndGradientTable.Values)
            {
                // Zeroing rather than clearing keeps every earlier key, so their candidates pick
                // up zero factors in the final copy.
                modEntry.gradLoBnd = 0;
                modEntry.gradUpBnd = 0;
            }

            // Step through current W variables
            foreach (WVariable W in ConvexRlxStructures.WVariableList)
            {
                // Only bilinear W variables are handled in this loop; their envelope rows are read
                // by position 0 to 3, so each such W must carry at least four rows.
                if (W is BilinearityWVariable)
                {
                    // Each product term is X times Q; the X entry is weighted by Q's distances to
                    // its bounds and the Q entry by X's.
                    UniqueBilinearity bilin = (UniqueBilinearity)W.SourceNonlinearTerm;

                    // Contributions to X
                    entry = (BndGradEntry)varBndGradientTable[bilin.XVar];
                    // Get-or-create keeps one entry per variable even when it appears in several
                    // terms, so contributions from all terms accumulate in it.
                    if (entry == null)
                    {
                        entry = new BndGradEntry();
                        varBndGradientTable.Add(bilin.XVar, entry);
                    }

                    // Lower bound on Q and X
                    IXLPEquation row = (IXLPEquation)W.ConvexEnvelopeRowList[0];
                    // Rows 0 and 2 feed X's lower-bound sum: with Q in [0,10] at value 4 and duals
                    // 0.5 on row 0 and 0.2 on row 2, this adds 4*0.5 and then 6*0.2, for 3.2 in
                    // total.
                    entry.gradLoBnd +=
                        (bilin.QVar.Value - bilin.QVar.BoundLower) *
                        row.DualValue;

                    // Lower bound on Q and X
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[2];
                    entry.gradLoBnd +=
                        (bilin.QVar.BoundUpper - bilin.QVar.Value) *
                        row.DualValue;

                    // Upper bound on Q and X
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[1];
                    // Rows 1 and 3 feed the upper-bound sum, with distances measured the other way
                    // round, so their terms carry the opposite sign to the lower-bound ones; the
                    // total is made positive with Math.Abs at the end.
                    entry.gradUpBnd +=
                        (bilin.QVar.Value - bilin.QVar.BoundUpper) *
                        row.DualValue;

                    // Upper bound on Q and X
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[3];
                    entry.gradUpBnd +=
                        (bilin.QVar.BoundLower - bilin.QVar.Value) *
                        row.DualValue;

                    // Contributions to Q
                    entry = (BndGradEntry)varBndGradientTable[bilin.QVar];
                    if (entry == null)
                    {
                        entry = new BndGradEntry();
                        varBndGradientTable.Add(bilin.QVar, entry);
                    }

                    // Lower bound on Q and X
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[0];
                    // For Q the pairing differs: rows 0 and 3 feed the lower sum and rows 1 and 2
                    // the upper sum, each weighted by X's distances.
                    entry.gradLoBnd +=
                        (bilin.XVar.Value - bilin.XVar.BoundLower) *
                        row.DualValue;

                    // Lower bound on Q and X - other
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[3];
                    entry.gradLoBnd +=
                        (bilin.XVar.BoundUpper - bilin.XVar.Value) *
                        row.DualValue;

                    // Upper bound on Q and X
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[1];
                    entry.gradUpBnd +=
                        (bilin.XVar.Value - bilin.XVar.BoundUpper) *
                        row.DualValue;

                    // Upper bound on Q and X - other
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[2];
                    entry.gradUpBnd +=
                        (bilin.XVar.BoundLower - bilin.XVar.Value) *
                        row.DualValue;
                }
            }

            // Step through RLT constraints
            foreach (ConvexRlxStructures.RLTrowInfo rltRowInfo in ConvexRlxStructures.RLTRowInfoList)
            {
                // The RLT row's own dual weights the slack of the original row it was built from.
                double dual = rltRowInfo.RLTRow.DualValue;
                // Rows with a zero dual contribute nothing and are skipped, so they also create no
                // table entry.
                if (dual != 0)
                {
                    // The entry belongs to the variable that the original row was multiplied by.
                    entry = (BndGradEntry)varBndGradientTable[rltRowInfo.QVarMult];
                    if (entry == null)
                    {
                        entry = new BndGradEntry();
                        varBndGradientTable.Add(rltRowInfo.QVarMult, entry);
                    }

                    IXLPMatrix mtx = ConvexRlxStructures.OrigNLPStructures.XNLPSourceProblem.IMatrix;
                    // rowSlack is the original row's activity minus its right-hand side at the
                    // relaxation solution: with row 2x + 3y, rhs 10, x = 1 and y = 2 it becomes
                    // -10 + 2 + 6 = -2.
                    double rowSlack = -rltRowInfo.OrigRowRhs;
                    IXLPNonZero xnlpNonzero = mtx.RowFrstNonZeroObject(rltRowInfo.OrigRow);
                    while (xnlpNonzero != null)
                    {
                        // Original-problem variables are mapped by index to their relaxation
                        // copies, so the values come from the relaxation solve.
                        IXLPVariable var = ConvexRlxStructures.VarMapOrigToCnvxRlx[xnlpNonzero.VariablePtr.Index];
                        rowSlack += xnlpNonzero.Coefficient * var.Value;

                        // RowNextNonZeroObject takes no row argument, so the walk position is held
                        // by the matrix between calls; the loop ends when it returns null.
                        xnlpNonzero = mtx.RowNextNonZeroObject();
                    }

                    // An original nonlinear row also holds a bilinear term, which is added as its
                    // coefficient times the value of that term's W variable.
                    if (rltRowInfo.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear)
                    {
                        UniqueBilinearity ub = rltRowInfo.NLBilinearity.UniqueParent.RelatedUniqueBilinearity;
                        IXLPVariable wVar = ub.TermWVariable.XNLPVariable;
                        rowSlack += rltRowInfo.NLBilinearity.Coefficient * wVar.Value;
                    }

                    // Adjust for factor flipping sign on constraint
                    rowSlack *= rltRowInfo.OrigCoefFact;

                    // MultByQBndLo picks which sum gets the term, and the lower sum takes the
                    // negated slack: with rowSlack -2 and dual 0.5, gradLoBnd gains 1, or else
                    // gradUpBnd gains -1.
                    if (rltRowInfo.MultByQBndLo)
                        entry.gradLoBnd += (-rowSlack) * dual;
                    else
                        entry.gradUpBnd += rowSlack * dual;
                }
            }

            // TriQ Expansion of Loz Relax
            UniqueXQQTrilinearity triQ;
            // A second pass over the W list handles trilinear X*Q*Q terms; only the Q variable
            // gets an entry here, and envelope rows 0 to 3 are read by position.
            foreach (WVariable W in ConvexRlxStructures.WVariableList)
            {
                if (W is XQQTrilinearityWVariable)
                {
                    IXLPEquation row;
                    triQ = (UniqueXQQTrilinearity)W.SourceNonlinearTerm;

                    // Q Var Gradients
                    entry = (BndGradEntry)varBndGradientTable[triQ.QVar];
                    if (entry == null)
                    {
                        entry = new BndGradEntry();
                        varBndGradientTable.Add(triQ.QVar, entry);
                    }

                    // Midpoint of Q's range, used by row 1 in both parts: bounds 2 and 8 give 5.
                    double QMiddle = (triQ.QVar.BoundLower + triQ.QVar.BoundUpper) / 2;

                    // EQ PART 1
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[0];
                    // Each trilinear term mixes X's value with the inner bilinear W value; row 0
                    // uses Q's lower bound.
                    entry.gradLoBnd += ((-2) * triQ.QVar.BoundLower * triQ.XVar.Value + 2 * triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;

                    row = (IXLPEquation)W.ConvexEnvelopeRowList[1];
                    // Rows 1 and 3 are added both here and in part 2 below. As in the bilinear
                    // code above, part 2's rows (1, 2, 3, which hold Q's upper bound) feed gradUpBnd.
                    entry.gradLoBnd += ((-QMiddle) * triQ.XVar.Value + triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;

                    row = (IXLPEquation)W.ConvexEnvelopeRowList[3];
                    entry.gradLoBnd += (triQ.QVar.BoundUpper * triQ.XVar.Value - triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;

                    // EQ PART 2
                    row = (IXLPEquation)W.ConvexEnvelopeRowList[1];
                    entry.gradUpBnd += ((-QMiddle) * triQ.XVar.Value + triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;

                    row = (IXLPEquation)W.ConvexEnvelopeRowList[2];
                    // Row 2 uses Q's upper bound: with that bound at 8, X at 1 and the inner W at
                    // 3, the weight is -16 + 6 = -10 before the dual.
                    entry.gradUpBnd += ((-2) * triQ.QVar.BoundUpper * triQ.XVar.Value + 2 * triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;

                    row = (IXLPEquation)W.ConvexEnvelopeRowList[3];
                    entry.gradUpBnd += (triQ.QVar.BoundUpper * triQ.XVar.Value - triQ.InnerUniqueBilinearTerm.TermWVariable.XNLPVariable.Value) * row.DualValue;
                }
            }

            // The upper sum is made nonnegative, and any sum below 1e-13 is set to zero, including
            // a negative lower sum, so both factors end up zero or positive.
            foreach (BndGradEntry tmpEntry in varBndGradientTable.Values)
            {
                tmpEntry.gradUpBnd = Math.Abs(tmpEntry.gradUpBnd);
                if (tmpEntry.gradLoBnd < 1e-13)
                    tmpEntry.gradLoBnd = 0;
                if (tmpEntry.gradUpBnd < 1e-13)
                    tmpEntry.gradUpBnd = 0;
            }

            // The summary is written only when SummaryLevel is above 1.
            if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
            {
                logStream.WriteLine("*** Updateable Bound Gradient Factor Summary - Pass #" + AlgorithmState.CurrentBoundMinMaxPass);
                logStream.WriteLine();

                // Reset before MoveNext puts the enumerator before the first entry. It is reset
                // again below so the table can be read a second time.
                IDictionaryEnumerator enu = varBndGradientTable.GetEnumerator();
                enu.Reset();
                while (enu.MoveNext())
                {
                    entry = (BndGradEntry)enu.Value;

                    logStream.Write("  " + string.Format(Strings.VarLobndgradUpbndgrad, ((IXLPVariable)enu.Key).Name, entry.gradLoBnd, entry.gradUpBnd));

                    // Lower is checked before upper, so a variable with both bounds active is
                    // reported as lower-bound active.
                    if (CRVarLowerBoundActive((IXLPVariable)enu.Key))
                        logStream.WriteLine(" " + Strings.LowerBoundActive);
                    else if (CRVarUpperBoundActive((IXLPVariable)enu.Key))
                        logStream.WriteLine(" " + Strings.UpperBoundActive);
                    else
                        logStream.WriteLine();
                }

                logStream.WriteLine();
                logStream.WriteLine(Strings.VariablesNonzeroGradientNoActiveBound);
                logStream.WriteLine();
                enu.Reset();
                // noneFound starts true and turns false on any hit. When it stays true nothing
                // was printed, and the "none found" line is written.
                bool noneFound = true;
                while (enu.MoveNext())
                {
                    entry = (BndGradEntry)enu.Value;
                    
                    IXLPVariable v = (IXLPVariable)enu.Key;
                    // Lists variables with a positive gradient whose matching bound is not active
                    // in the relaxation; a variable can print twice, once for each bound.
                    if ((entry.gradUpBnd > 0) && (!CRVarUpperBoundActive(v)))
                    {
                        logStream.WriteLine(" " + string.Format(Strings.UpperBndGrad, v.Name, entry.gradUpBnd,
                            v.Value, v.BoundUpper));
                        noneFound = false;
                    }
                    if ((entry.gradLoBnd > 0) && (!CRVarLowerBoundActive(v)))
                    {
                        logStream.WriteLine(" " + string.Format(Strings.LowerBndGrad, v.Name, entry.gradLoBnd,
                            v.Value, v.BoundLower));
                        noneFound = false;
                    }
                }
                if (noneFound)
                    logStream.WriteLine("... " + Strings.NoneFound + " ...");
                logStream.WriteLine();
            }

            // Every master candidate is zeroed first, so a variable missing from the table ends
            // with factors of zero rather than values from a previous pass.
            foreach (BoundUpdateCandidateVarEntry tmpCand in AlgBoundUpdData.MasterBoundUpdCandidateList)
            {
                tmpCand.UpperBndGradFactor = 0;
                tmpCand.LowerBndGradFactor = 0;

                entry = (BndGradEntry)varBndGradientTable[tmpCand.XNLPVar];
                if (entry != null)
                {
                    tmpCand.UpperBndGradFactor += entry.gradUpBnd;
                    tmpCand.LowerBndGradFactor += entry.gradLoBnd;
                }
            }
        }


        /// <summary>
        /// Collects into candVarActiveRLTList every variable appearing in an RLT row flagged
        /// ActiveBndUpd: the multiplier variable, each variable of the original row mapped into the
        /// relaxation, and for nonlinear rows the bilinear term's X variable. The hashtable is used
        /// as a set, with the variable as both key and value.
        /// </summary>
        protected void RecomputeCandidateRLTActivity()
        { 
            // The set persists between passes; it is cleared only when the refresh control is on,
            // otherwise it keeps earlier variables and grows.
            if (candVarActiveRLTList == null)
                candVarActiveRLTList = new Hashtable();
            else if (AlgorithmControl.AlgBoundUpdateControls.RefreshActiveRLTVarCandListEachPass)
                candVarActiveRLTList.Clear();

            // Step through RLT constraints and identify all variables
            // that participate in a binding constraint
            foreach (ConvexRlxStructures.RLTrowInfo rltRowInfo in ConvexRlxStructures.RLTRowInfoList)
            {
                if (rltRowInfo.ActiveBndUpd == true)
                {
                    // Indexer assignment rather than Add, so a variable seen in several rows is
                    // stored once and a duplicate key raises no exception.
                    candVarActiveRLTList[rltRowInfo.QVarMult] = rltRowInfo.QVarMult;
                    IXLPMatrix mtx = ConvexRlxStructures.OrigNLPStructures.XNLPSourceProblem.IMatrix;
                    IXLPNonZero xnlpNonzero = mtx.RowFrstNonZeroObject(rltRowInfo.OrigRow);
                    while (xnlpNonzero != null)
                    {
                        IXLPVariable var = ConvexRlxStructures.VarMapOrigToCnvxRlx[xnlpNonzero.VariablePtr.Index];
                        candVarActiveRLTList[var] = var;

                        xnlpNonzero = mtx.RowNextNonZeroObject();
                    }

                    if (rltRowInfo.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear)
                    {
                        UniqueBilinearity ub = rltRowInfo.NLBilinearity.UniqueParent.RelatedUniqueBilinearity;
                        candVarActiveRLTList[ub.XVar] = ub.XVar;
                    }
                }
            }

            // The list is logged only when SummaryLevel is above 1.
            if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
            {
                logStream.WriteLine("*** " + string.Format(Strings.ActiveRLTParticipantVariableSummary, AlgorithmState.CurrentBoundMinMaxPass));
                logStream.WriteLine("    " + string.Format(Strings.ListSize,candVarActiveRLTList.Count));
                logStream.WriteLine();
                foreach (IXLPVariable v in candVarActiveRLTList.Keys)
                    logStream.WriteLine(" ... " + v.Name);
                logStream.WriteLine();
            }
        }
        /// <summary>
        /// Runs RecomputeCandidateRLTActivity first, so its clear-or-keep rule and its log output
        /// also apply here. It then adds the X and Q variables of each active W variable that has
        /// at least one non-equality envelope row with a nonzero dual.
        /// </summary>
        protected void RecomputeCandidateRLTandCEActivity()
        {
            // SummaryLevel is saved and put back after the call, so any change made to it during
            // the RLT step does not carry into the logging below.
            int tmpLevel = ConvexRlxStructures.GenerationControls.SummaryLevel;
            RecomputeCandidateRLTActivity();
            ConvexRlxStructures.GenerationControls.SummaryLevel = tmpLevel;

                    foreach (WVariable W in ConvexRlxStructures.WVariableList)
                    {
                        if (W.Active)
                        {
                            foreach (IXLPEquation row in W.ConvexEnvelopeRowList)
                            {
                                // Equality rows are ignored; a nonzero dual on an inequality row
                                // marks the envelope as binding.
                                if (row.EqnType != eXLPRowType.eEqualTo &&
                                    row.DualValue != 0)
                                {
                                    IXLPVariable QVar = null;
                                    IXLPVariable XVar = null;

                                    if (W is BilinearityWVariable)
                                    {
                                        QVar = ((UniqueBilinearity)W.SourceNonlinearTerm).QVar;
                                        XVar = ((UniqueBilinearity)W.SourceNonlinearTerm).XVar;

                                    }
                                    else if (W is XQQTrilinearityWVariable)
                                    {
                                        QVar = ((UniqueXQQTrilinearity)W.SourceNonlinearTerm).QVar;
                                        XVar = ((UniqueXQQTrilinearity)W.SourceNonlinearTerm).XVar;
                                    }

                                    // W variables of any other kind leave QVar null, and the break
                                    // stops scanning that W's rows without adding anything.
                                    if (QVar == null)
                                        break;

                                    candVarActiveRLTList[QVar] = QVar;
                                    candVarActiveRLTList[XVar] = XVar;
                                    // One binding row is enough, so the break leaves this W's row
                                    // loop once its two variables are added.
                                    break;
                                }    
                            }    
                        }
                    }

            if (ConvexRlxStructures.GenerationControls.SummaryLevel > 1)
            {
                logStream.WriteLine("*** " + string.Format(Strings.ActiveRLTCEParticipantVariableSummary,AlgorithmState.CurrentBoundMinMaxPass));
                logStream.WriteLine("    " + string.Format(Strings.ListSize, candVarActiveRLTList.Count));
                logStream.WriteLine();
                foreach (IXLPVariable v in candVarActiveRLTList.Keys)
                    logStream.WriteLine(" ... " + v.Name);
                logStream.WriteLine();
            }
        }
        /// <summary>
        /// At SummaryLevel 3 or above, lists each RLT row as dropped, active or inactive, and
        /// counts the active rows of each type.
        /// </summary>
        protected void DumpRLTStatus()
        {
            if (ConvexRlxStructures.GenerationControls.SummaryLevel < 3)
                return;

            logStream.WriteLine(Strings.RLTActivitySummary);
            logStream.WriteLine();
            int collateralLinearCount = 0;
            int origNonlinearCount = 0;

            foreach (ConvexRlxStructures.RLTrowInfo rltRowInfo in ConvexRlxStructures.RLTRowInfoList)
            {
                // Rows with ActiveCR false are listed as dropped without looking at the dual and
                // are not counted.
                if (rltRowInfo.ActiveCR == false)
                {
                    logStream.WriteLine("  " + rltRowInfo.RLTRow.Name + " " + Strings.CRDropped);
                }
                else
                {
                    double dual = rltRowInfo.RLTRow.DualValue;
                    // Duals within 1e-09 of zero count as inactive, so a dual of 5e-10 is reported
                    // as inactive and is not counted.
                    if (System.Math.Abs(dual) < 1e-09)
                        dual = 0;

                    logStream.Write("  " + rltRowInfo.RLTRow.Name + " ");
                    if (rltRowInfo.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear)
                    {
                        logStream.Write(Strings.TypeOrigNonlinear);
                        if (dual != 0)
                        {
                            // The unrounded RLTRow.DualValue is printed, not dual.
                            logStream.WriteLine(string.Format(Strings.ActiveConstraint, rltRowInfo.RLTRow.DualValue));
                            origNonlinearCount++;
                        }
                        else
                            logStream.WriteLine(Strings.Inactive);
                    }
                    else
                    {
                        logStream.Write(Strings.TypeCollateralLinear);
                        if (dual != 0)
                        {
                            logStream.WriteLine(string.Format(Strings.ActiveConstraint, rltRowInfo.RLTRow.DualValue));
                            collateralLinearCount++;
                        }
                        else
                            logStream.WriteLine(Strings.Inactive);
                    }
                }
            }

            logStream.WriteLine();
            // The counts are written with the original nonlinear count first and the collateral
            // linear count second.
            logStream.WriteLine("  " + string.Format(Strings.ActiveCount,origNonlinearCount,collateralLinearCount));
            logStream.WriteLine();
        }
        /// <summary>
        /// Reports the ActiveCR flag, not the dual. origNonlinearCount counts original rows and
        /// collateralLinearCount counts collateral linear rows, the same as in DumpRLTStatus.
        /// </summary>
        protected void DumpRLTStatus2()
        {
            // Uses the same level gate as DumpRLTStatus, so below 3 nothing is written.
            if (ConvexRlxStructures.GenerationControls.SummaryLevel < 3)
                return;

            logStream.WriteLine(Strings.RLTDeactivationReactivationSummary);
            logStream.WriteLine();
            int collateralLinearCount = 0;
            int origNonlinearCount = 0;

            foreach (ConvexRlxStructures.RLTrowInfo rltRowInfo in ConvexRlxStructures.RLTRowInfoList)
            {
                logStream.Write("  " + rltRowInfo.RLTRow.Name + " ");
                if (rltRowInfo.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear)
                {
                    logStream.Write(Strings.TypeOrigNonlinear);
                    if (rltRowInfo.ActiveCR == true)
                    {
                        logStream.WriteLine(Strings.ActiveConstraint);
                        origNonlinearCount++;
                    }
                    else
                        logStream.WriteLine(Strings.Inactive);
                }
                else
                {
                    logStream.Write(Strings.TypeCollateralLinear);
                    if (rltRowInfo.ActiveCR == true)
                    {
                        logStream.WriteLine(Strings.ActiveConstraint);
                        collateralLinearCount++;
                    }
                    else
                        logStream.WriteLine(Strings.Inactive);
                }
            }

            logStream.WriteLine();
            logStream.WriteLine("  " + string.Format(Strings.ActiveCount, origNonlinearCount, collateralLinearCount));
            logStream.WriteLine();
        }

        /// <summary>
        /// Re-evaluates the quality bounds and marks which tableau candidates need a matrix update.
        /// It applies bound, facet and matrix edits through lpUpdater for those candidates, then
        /// logs each entry and the overall update counts.
        /// </summary>
        protected void UpdateQualityBndsFromTableau()
        {
            AlgBoundUpdData.ReEvaluatePIMSQualityBounds();
            // Reset updated bound values
            foreach (BoundUpdateCandidateVarEntry tmpEntry in AlgBoundUpdData.QualTableauBndUpdList)
            {
                // Each entry's current bounds are reset from the variable's present bounds before
                // the deltas are examined below.
                tmpEntry.ResetBoundUpCurr(tmpEntry.XNLPVar.BoundUpper);
                tmpEntry.ResetBoundLoCurr(tmpEntry.XNLPVar.BoundLower);
            }

            // i walks QualBndWillUpdateArray in step with QualVarList, so the two must have the
            // same order and at least the same length.
            int i = 0;
            foreach (IXLPVariable v in AlgBoundUpdData.QualVarList)
            {
                // A flagged variable whose lower bound meets or passes its upper bound, such as 5
                // and 5, has its flag cleared.
                if ((AlgBoundUpdData.QualBndWillUpdateArray[i] > 0) &&
                    (v.BoundLower >= v.BoundUpper))
                {
                    // Don't allow update if new constraints fall outside
                    // regional bounds - we don't know how to handle this.
                    AlgBoundUpdData.QualBndWillUpdateArray[i] = 0; 
                }
                i++;
            }
                

            foreach (BoundUpdateCandidateVarEntry tmpEntry in AlgBoundUpdData.QualTableauBndUpdList)
            {
                // Entries that are already pending skip the delta test and are applied regardless;
                // others become pending only if a bound moved by a positive delta.
                if (tmpEntry.MatrixUpdateStatus != BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending)
                {
                    if ((tmpEntry.BoundLoDelta > 0) || (tmpEntry.BoundUpDelta > 0))
                        tmpEntry.MatrixUpdateStatus = BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending;
                    else
                    {
                        tmpEntry.MatrixUpdateStatus = BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdateNotRequired;
                        continue; // Bounds weren't updated; no need for this
                    }
                }

                // The entry is marked as applied before its edits run.
                tmpEntry.MatrixUpdateStatus = BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdateApplied;
                logStream.WriteLine(string.Format(Strings.BatchApplyingUpdatedBounds, tmpEntry.XNLPVar.Name));
                // The both-bound, upper-only and lower-only cases set the variable's bounds and
                // pass 0, 1 or -1 to VarBoundEdit; a pending entry with no qualifying bound flag
                // changes no bound here but still gets facet and matrix edits.
                if (tmpEntry.UpdateBoundUp && tmpEntry.BoundUpDelta > 0)
                {
                    if (tmpEntry.UpdateBoundLo && tmpEntry.BoundLoDelta > 0)
                    {
                        tmpEntry.XNLPVar.BoundLower = tmpEntry.BoundLoCurr;
                        tmpEntry.XNLPVar.BoundUpper = tmpEntry.BoundUpCurr;
                        VarBoundEdit vbe = new VarBoundEdit(tmpEntry.XNLPVar, 0);
                        lpUpdater.UpdateBound(vbe);
                    }
                    else
                    {
                        tmpEntry.XNLPVar.BoundUpper = tmpEntry.BoundUpCurr;
                        VarBoundEdit vbe = new VarBoundEdit(tmpEntry.XNLPVar, 1);
                        lpUpdater.UpdateBound(vbe);
                    }
                }
                else if (tmpEntry.UpdateBoundLo && tmpEntry.BoundLoDelta > 0)
                {
                    tmpEntry.XNLPVar.BoundLower = tmpEntry.BoundLoCurr;
                    VarBoundEdit vbe = new VarBoundEdit(tmpEntry.XNLPVar, -1);
                    lpUpdater.UpdateBound(vbe);
                }

                // Facet Edits
                ArrayList wVarList = (ArrayList)ConvexRlxStructures.VariableToWVarListTable[tmpEntry.XNLPVar];
                // Every W variable built on this variable rechecks its facet conditions against
                // the new bounds.
                if (wVarList != null)
                    foreach (WVariable w in wVarList)
                        w.CheckFacetConditions(logStream);

                // Matrix Edits
                ArrayList matrixUpdateList = (ArrayList)ConvexRlxStructures.VariableToMatrixUpdateTable[tmpEntry.XNLPVar];
                // Inactive updates only refresh their values. Active ones are refreshed again,
                // turned into edit objects and applied to the LP, and they are logged when
                // LogBoundUpdateMatrixEdits is set.
                if (matrixUpdateList != null)
                {
                    // Update internal values
                    foreach (IMatrixValueUpdate valUpdate in matrixUpdateList)
                        if (valUpdate.Active == false)
                            valUpdate.UpdateWithValue(); // may already have been updated
                    // Force changes
                    foreach (IMatrixValueUpdate valUpdate in matrixUpdateList)
                        if (valUpdate.Active == true)
                        {
                            valUpdate.UpdateWithValue(); // may already have been updated
                            IMatrixEdit med = valUpdate.GetEditObject();
                            if (AlgorithmControl.LogBoundUpdateMatrixEdits)
                                med.LogEdit(logStream);
                            med.ApplyEdit(lpUpdater);
                        }
                }
            }

            int countLoBndUpdate = 0;
            int countUpBndUpdate = 0;
            int qualEntryCount = AlgBoundUpdData.QualTableauBndUpdList.Count;

            logStream.WriteLine();
            logStream.WriteLine(" "+Strings.QualityBoundUpdateFromTablueaSummary);
            logStream.WriteLine();
            foreach (BoundUpdateCandidateVarEntry tmpEntry in AlgBoundUpdData.QualTableauBndUpdList)
            {
                logStream.WriteLine(" " + tmpEntry.ToString());

                // Entries with a positive lower delta are starred and counted, and the same is
                // done for upper deltas below.
                if (tmpEntry.BoundLoDelta > 0)
                {
                    logStream.WriteLine(" * " + string.Format(Strings.LastPassLowerBoundUpdate, tmpEntry.BoundLoCurr, tmpEntry.BoundLoLast, tmpEntry.BoundLoDelta));
                    countLoBndUpdate += 1;
                }
                else
                    logStream.WriteLine("   " + string.Format(Strings.LastPassLowerBoundUpdate, tmpEntry.BoundLoCurr, tmpEntry.BoundLoLast, tmpEntry.BoundLoDelta));

                if (tmpEntry.BoundUpDelta > 0)
                {
                    logStream.WriteLine(" * " + string.Format(Strings.LastPassUpperBoundUpdate, tmpEntry.BoundUpCurr, tmpEntry.BoundUpLast, tmpEntry.BoundUpDelta));
                    countUpBndUpdate += 1;
                }
                else
                    logStream.WriteLine("   " + string.Format(Strings.LastPassUpperBoundUpdate, tmpEntry.BoundUpCurr, tmpEntry.BoundUpLast, tmpEntry.BoundUpDelta));

                logStream.WriteLine();
            }
            // The percentage uses truncating integer division and gives 0 when the list is empty:
            // 3 updates out of 7 entries give 300 / 7 = 42.
            int pctLB = qualEntryCount > 0 ? countLoBndUpdate * 100 / qualEntryCount : 0;
            int pctUB = qualEntryCount > 0 ? countUpBndUpdate * 100 / qualEntryCount : 0;

            logStream.WriteLine(string.Format(Strings.UpdatedBoundStats,
                countLoBndUpdate,qualEntryCount,pctLB,
                countUpBndUpdate,qualEntryCount,pctUB));
            logStream.WriteLine();
        }

        // Used to prepare global algorithm state variables before
        // starting each pass.
        public void BoundUpdateLPsInitialCount()
        {
            // Counts one LP for each bound a candidate will update this pass, two for each enabled
            // screening group and four for W-variable screening: 5 candidates with both bounds,
            // plus ScreenAll and Wvar, give 10 + 2 + 4 = 16.
            int count = 0;

            foreach (BoundUpdateCandidateVarEntry baseCand in
                AlgBoundUpdData.ActiveBoundUpdCandidateList)
            {
                if (baseCand.UpdateBoundLoCurrPass)
                    count++;
                if (baseCand.UpdateBoundUpCurrPass)
                    count++;
            }

            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenAll)
                count += 2;
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenPURC)
                count += 2;
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSELL)
                count += 2;
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSxxx)
                count += 2;
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenWvar)
                count += (4); // to handle original and RLT wvar constraints

            // The initial and revised counts start equal; both appear in the per-candidate
            // progress message.
            AlgorithmState.BndUpdLPsInitial = count;
            AlgorithmState.BndUpdLPsRevised = count;
        }
        /// <summary>
        /// Runs a whole bound-update pass. It resets the last-solver status, caps LP iterations,
        /// counts the LPs and runs the screening stages. It then steps through candidates until the
        /// list is done, the algorithm halts or an LP fails, and finishes with PostBoundUpdatePass
        /// and optional timing output.
        /// </summary>
        public void BoundUpdatePass()
        {
            try
            {
                // Status starts at zero, so the candidate loop below stops early only on a failure
                // reported during this pass.
                AlgorithmState.LastLPSolverStatus = 0;
                AlgorithmState.LastLPSolverMessage = "Normal Completion";
                AlgorithmState.LastLPSolutionStatusString = "LP Optimal";

                DateTime dt0;
                DateTime dt1;
                double duration;

                // Prepare for bound pass
                int itlimit = Math.Max(10,AlgorithmState.CurrentActiveCRRowCount * 2);
                // The limit is twice the active relaxation row count, with a floor of 10: 3 rows
                // give 10, and 40 rows give 80.
                XpressLibWrapper.XPRSsetintcontrol(CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XPRS_LPITERLIMIT, itlimit);
                dt0 = System.DateTime.Now;

                //Load last successful solution based on bound updates
                if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates)
                    foreach (BoundUpdateCandidateVarEntry tmpEntry in AlgBoundUpdData.QualTableauBndUpdList)
                    {
                        tmpEntry.BoundUpCurr = tmpEntry.BoundUpCurr;
                        tmpEntry.BoundLoCurr = tmpEntry.BoundLoCurr;
                    }


                // Reset count and set variables used to estimate running time
                BoundUpdateLPsInitialCount();

                if (algProgress != null)
                    algProgress.SetStatusMessage("Current Pass #" + AlgorithmState.CurrentBoundMinMaxPass +
                        " Candidate Vars (" + AlgBoundUpdData.ActiveBoundUpdCandidateList.Count +
                        ") Number of LPs (" + AlgorithmState.BndUpdLPsInitial + ") ... Screening LPs");

                // Reset Progress Indicator
                if (algProgress != null)
                {
                    // Progress is tracked on a 0 to 100 scale and is fed by BndUpdPctLPsCompleted
                    // after screening and after each candidate.
                    algProgress.SetMaxBndUpdProgress(100);
                    algProgress.ResetBndUpdProgress();
                }

                ExcludeCandidateVarsWithBaseCRActiveBounds();

                // The LP counter restarts at zero for this pass.
                AlgorithmState.BndUpdLPCurrent = 0;

                // Single iteration limit estimation
                singleBndUpdLPcounter = 0;
                // Per-LP timing state is reset each pass: the counter goes to zero, the maximum
                // time goes to MAX_BNDUPD_LPTIME, and the duration list is emptied.
                singleBndUpdLPmaxTime = MAX_BNDUPD_LPTIME;
                if (singleBndUpdDuration.Count > 0)
                    singleBndUpdDuration.RemoveRange(0, singleBndUpdDuration.Count);

                // Stage #1 - Run a few screening times for lower and upper bound updates
                //            across each category.
                if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenAll)
                {
                    logStream.WriteLine();
                    logStream.WriteLine (Strings.UpdateScreeningMinMax);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActiveALLCandidateScreeningRun);
                    // Each screening group runs only when its control is set; these are the same
                    // controls that added LPs to the count.
                    UpdateScreeningMinMax(AlgBoundUpdData.ActiveAllCandidateScreenList);
                }

                if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenPURC)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdatePURCVars);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActivePURCCandidateScreeningRun);
                    UpdateScreeningMinMax(AlgBoundUpdData.ActivePURCiCandidateScreenList);

                }

                if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSELL)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateSELLVars);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActiveSELLCandidateScreeningRun);
                    UpdateScreeningMinMax(AlgBoundUpdData.ActiveSELLiCandidateScreenList);

                }

                if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSxxx)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateSxxxVars);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActiveSxxxCandidateScreeningRun);
                    UpdateScreeningMinMax(AlgBoundUpdData.ActiveSxxxiCandidateScreenList);

                }

                if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenWvar)
                {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateScreeningWVarInCR);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActiveOrgWVarScreeningRun);
                    // W-variable screening runs two lists, original and then RLT, which matches
                    // the four LPs counted for it.
                    UpdateScreeningMinMaxWvars(AlgBoundUpdData.ActiveOrigWvarScreenList);

                    logStream.WriteLine();
                    logStream.WriteLine(Strings.UpdateScreeningRLTWVarCr);
                    CnvxRlxLPDataMgr.XpressWrapper.MessageToLogFile(Strings.ActiveRLTWVarScreeningRun);
                    UpdateScreeningMinMaxWvars(AlgBoundUpdData.ActiveRLTWvarScreenList);
                }

                // Update progress display with percent completed
                if (algProgress != null)
                    algProgress.SetBndUpdProgressValue(AlgorithmState.BndUpdPctLPsCompleted);

                // Part 2 - Run a LP for each candidate variable
                int iCandCount = AlgBoundUpdData.ActiveBoundUpdCandidateList.Count;
                
                // The index is not reset in this method, so the loop continues from its current
                // value; each iteration advances it by one before stepping that candidate.
                while (algState.CurrIdxVarInBoundUpdateList < iCandCount)
                {
                    // Update progress indicators for bounds update pass.
                    AlgorithmState.CurrIdxVarInBoundUpdateList++;

                    if (algProgress != null)
                    {
                        algProgress.SetStatusMessage("Current Pass #" + algState.CurrentBoundMinMaxPass +
                            " ... Bound Candidate (" + AlgorithmState.CurrIdxVarInBoundUpdateList
                            + "/" + iCandCount + ") ... LP ("
                            + AlgorithmState.BndUpdLPCurrent + "/"
                            + AlgorithmState.BndUpdLPsRevised + "/"
                            + AlgorithmState.BndUpdLPsInitial + ")");
                    }

                    // Perform update
                    StepCandidateVariable();// trap is handled in function

                    if (algProgress != null) // updated with each update or screen call
                        algProgress.SetBndUpdProgressValue(AlgorithmState.BndUpdPctLPsCompleted);

                    // The loop stops early when the algorithm leaves the Run state or the last LP
                    // reported a nonzero status; PostBoundUpdatePass still runs afterwards.
                    if (AlgorithmState.AlgorithmHalt != (int)GPoolAlgorithmState.eGPoolAlgHalt.Run ||
                        AlgorithmState.LastLPSolverStatus != 0)
                        break;
                }

                PostBoundUpdatePass();
                if (algProgress != null)
                    algProgress.SetBndUpdProgressComplete();

                // Pass timing summary
                if (AlgorithmControl.TimingsLevel > 0)
                {
                    dt1 = System.DateTime.Now;
                    // Timing and the cumulative totals are updated only when TimingsLevel is above
                    // 0; the duration is the tick difference divided by TICKS_PER_SEC.
                    duration = (dt1.Ticks - dt0.Ticks) / (double)TICKS_PER_SEC;
                    lastSingelBndUpdSolveDuration = duration;
                    totalAlgPassDuration += duration;
                    totalAlgorithmDuration += duration;
                    totalCRSolveDuration += lastCRSolveDuration;
                    totalNLPSolveDuration += lastNLPSolveDuration;

                    logStream.WriteLine();
                    logStream.WriteLine("-- " + Strings.TimeForBoundPass, 
                        algState.CurrentBoundMinMaxPass.ToString(), duration);
                    logStream.WriteLine("-- " + Strings.TimePassConvexRelaxation, lastCRSolveDuration);
                    logStream.WriteLine("-- " + Strings.TimePassNLPSolution, lastNLPSolveDuration);
                    logStream.WriteLine();
                    logStream.WriteLine ("-- " + Strings.TotalCumulativePassTime, totalAlgPassDuration);
                    logStream.WriteLine("-- " + Strings.TotalCumulativeCRTime, totalCRSolveDuration);
                    logStream.WriteLine("-- " + Strings.TotalCumulativeNLPTime, totalNLPSolveDuration);
                    logStream.WriteLine("-- " + Strings.TotalCumulativeAlgTime, totalAlgorithmDuration);
                    logStream.WriteLine();
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a new Exception whose message is built only from the
                // original message.
                throw new Exception(string.Format(Strings.FailureBoundUpdatePass, e.Message));
            }
        }
    }
}
