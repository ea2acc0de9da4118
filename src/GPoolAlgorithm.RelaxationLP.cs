using System;
using System.Collections;
using System.IO;

using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Loading of the convex relaxation LP, and switching RLT rows (with the envelope rows of the
    /// W variables they use) out of and back into it.
    ///
    /// A row is switched off by an <see cref="EqnTypeEdit"/> to the non-binding type and switched
    /// back by restoring that same edit. Rows dropped for bound-update LPs only are held in
    /// rltDeactivatorObjectList; rows dropped from the base relaxation are held in
    /// RLTrowInfo.BaseEqnTypeEdit (ActiveCR false) and W.CEEditList (W.Active false).
    /// </summary>
    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        // Duals within this of zero count as inactive, as in ReEvaluateRLTActivity.
        private const double RLT_ZERO_DUAL_TOL = 1e-9;

        /// <summary>
        /// Loads the convex relaxation into the LP solver, unless the caller supplied the data
        /// manager, and creates the LP updater. Every RLT row and envelope row is marked as in the
        /// LP. The objective variable bounds are left to the caller. A failure is reported through
        /// AlgorithmState.AlgorithmHalt.
        /// </summary>
        protected void FirstLoadInitializeConvexRelaxationLP()
        {
            AlgorithmState.AlgorithmHalt = (int)GPoolAlgorithmState.eGPoolAlgHalt.Run;
            AlgorithmState.SevereErrLPReloadCnt = 0;
            try
            {
                if (crLPdataMgr == null)
                    crLPdataMgr = ConvexRlxStructures.CnvxRlxXpressDataMgr;
                if (crLPdataMgr == null)
                    crLPdataMgr = NewConvexRelaxationLPDataMgr();
                ConvexRlxStructures.CnvxRlxXpressDataMgr = crLPdataMgr;
                crLPdataMgr.XpressToXnlpAdapter.XpressProblemPtr = crLPdataMgr.XpressWrapper.ProblemPtr;
                lpUpdater = new XpressLPUpdater(crLPdataMgr.XpressWrapper);
            }
            catch (Exception e)
            {
                logStream.WriteLine(Strings.LoadLPFailure + " " + e.Message);
                AlgorithmState.AlgorithmHalt = (int)GPoolAlgorithmState.eGPoolAlgHalt.Halt;
                return;
            }
            rltDeactivatorObjectList = new ArrayList();
            if (candVarActiveRLTList == null)
                candVarActiveRLTList = new Hashtable();

            foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
            {
                info.ActiveCR = true;
                info.ActiveBndUpd = false;
                info.ReActivateCR = false;
                info.DeActivateCR = false;
                info.BaseEqnTypeEdit = null;
            }
            foreach (WVariable w in ConvexRlxStructures.WVariableList)
            {
                w.Active = true;
                w.CEEditList = null;
            }
            ResetRefCountWvarsFromRLTConstraints();
            AlgorithmState.CurrentActiveRLTrowCount = ConvexRlxStructures.RLTRowInfoList.Count;
            AlgorithmState.CurrentActiveCErowCount = 0;
        }

        /// <summary>
        /// Rebuilds the convex relaxation LP after a solver failure. The model already holds every
        /// applied bound, coefficient, RHS and dropped row type, because each edit writes to it
        /// before it reaches the LP, so a plain reload restores the LP with a zero objective.
        /// </summary>
        public void LoadInitializeConvexRelaxationLP()
        {
            if (crLPdataMgr == null || lpUpdater == null)
            {
                FirstLoadInitializeConvexRelaxationLP();
                return;
            }
            AlgorithmState.SevereErrLPReloadCnt++;
            try
            {
                crLPdataMgr.DestroyMgr();
                crLPdataMgr = NewConvexRelaxationLPDataMgr();
                ConvexRlxStructures.CnvxRlxXpressDataMgr = crLPdataMgr;
                crLPdataMgr.XpressToXnlpAdapter.XpressProblemPtr = crLPdataMgr.XpressWrapper.ProblemPtr;
                lpUpdater.XpressWrap = crLPdataMgr.XpressWrapper;
                // The pass iteration limit set by BoundUpdatePass is lost with the old problem.
                XpressLibWrapper.XPRSsetintcontrol(crLPdataMgr.XpressWrapper.ProblemPtr, XPRS_LPITERLIMIT,
                    Math.Max(10, AlgorithmState.CurrentActiveCRRowCount * 2));
            }
            catch (Exception e)
            {
                logStream.WriteLine(Strings.LoadLPFailure + " " + e.Message);
                AlgorithmState.AlgorithmHalt = (int)GPoolAlgorithmState.eGPoolAlgHalt.Halt;
            }
        }

        /// <summary>
        /// Drops from the LP, for the bound-update LPs only, the RLT rows of the base relaxation
        /// marked inactive for bound updates (ActiveBndUpd false, not priority, type allowed by the
        /// drop options), and, unless RLTDroppingCEstrategy is 0, the envelope rows of RLT W
        /// variables no remaining row uses. The drops go to rltDeactivatorObjectList.
        /// </summary>
        protected void ApplyActiveBoundUpdateRLTConstraintSetToCR()
        {
            GPoolAlgBoundUpdControl bndCtl = AlgorithmControl.AlgBoundUpdateControls;
            if (!(bndCtl.DropInactiveNRLT || bndCtl.DropInactiveLRLT))
                return;
            if (rltDeactivatorObjectList == null)
                rltDeactivatorObjectList = new ArrayList();
            // Earlier drops are restored first, so each edit below records the row's own type.
            ReactivateDroppedBoundUpdateRLTConstraints();

            Hashtable keptWvars = new Hashtable();
            int rltDropped = 0;
            int rltKept = 0;
            foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
            {
                // Rows out of the base relaxation are already out of the LP.
                if (!info.ActiveCR)
                    continue;
                bool droppable = info.RLTType == ConvexRlxStructures.RLTRowType.rltOrigNonlinear
                    ? bndCtl.DropInactiveNRLT : bndCtl.DropInactiveLRLT;
                if (droppable && !info.ActiveBndUpd && !info.PriorityActive)
                {
                    rltDeactivatorObjectList.Add(NewRowDeactivation(info.RLTRow));
                    rltDropped++;
                }
                else
                {
                    rltKept++;
                    foreach (WVariable w in info.WVarDependencyList)
                        keptWvars[w] = w;
                }
            }
            if (bndCtl.RLTDroppingCEstrategy != 0)
            {
                foreach (WVariable w in ConvexRlxStructures.WVariableList)
                {
                    if (w.FromOriginalNLP || !w.Active || keptWvars.ContainsKey(w))
                        continue;
                    foreach (IXLPEquation row in w.ConvexEnvelopeRowList)
                        rltDeactivatorObjectList.Add(NewRowDeactivation(row));
                }
            }
            if (rltDeactivatorObjectList.Count > 0)
                lpUpdater.BatchUpdateEquationType(rltDeactivatorObjectList);
            AlgorithmState.CurrentActiveCRRowCount -= rltDeactivatorObjectList.Count;

            logStream.WriteLine(Strings.ActiveRLTConstraintSet);
            logStream.WriteLine("  " + Strings.RLTRowsDropped + " = " + rltDropped);
            logStream.WriteLine("  " + Strings.NumberConvexEnvelopeConstraintsDropped + " = " + (rltDeactivatorObjectList.Count - rltDropped));
            logStream.WriteLine("  " + Strings.NumCRActiveRLTBoundUpdate + " = " + rltKept);
            logStream.WriteLine();
        }

        /// <summary>
        /// Switches every non-priority RLT row out of the base relaxation, then, when
        /// CRselectiveCEdeactivation is set, the envelope rows of RLT W variables no active row
        /// uses. SuccessiveRLTReactivation brings back the rows the solution violates.
        /// </summary>
        protected void DeactivateFullRLTConstraintSet()
        {
            logStream.WriteLine();
            logStream.WriteLine(Strings.DeactivatingALLNonpriorityRLTConstraints);
            // Bound-update drops are undone first, so no second edit is built on a dropped row.
            ReactivateDroppedBoundUpdateRLTConstraints();

            ArrayList edits = new ArrayList();
            int rltDropped = 0;
            foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
            {
                if (info.PriorityActive)
                {
                    if (info.BaseEqnTypeEdit != null)
                    {
                        info.BaseEqnTypeEdit.SetToRestoreType();
                        edits.Add(info.BaseEqnTypeEdit);
                        info.BaseEqnTypeEdit = null;
                        AlgorithmState.CurrentActiveCRRowCount++;
                    }
                    info.ActiveCR = true;
                    continue;
                }
                if (info.BaseEqnTypeEdit == null)
                {
                    info.BaseEqnTypeEdit = NewRowDeactivation(info.RLTRow);
                    edits.Add(info.BaseEqnTypeEdit);
                    AlgorithmState.CurrentActiveCRRowCount--;
                    rltDropped++;
                }
                info.ActiveCR = false;
                info.ActiveBndUpd = false;
                info.ReActivateCR = false;
                info.DeActivateCR = false;
            }
            if (edits.Count > 0)
                lpUpdater.BatchUpdateEquationType(edits);

            ResetRefCountWvarsFromRLTConstraints();
            int ceDropped = DeactivateUnreferencedWvarEnvelopes();
            AlgorithmState.CurrentActiveRLTrowCount = CountActiveCRRLTRows();
            AlgorithmState.CurrentActiveCErowCount = 0;

            logStream.WriteLine("  " + Strings.NumberRLTConstraintsDropped + " = " + rltDropped);
            logStream.WriteLine("  " + Strings.NumberRLTWvarConvexEnvelopeConstraintsDropped + " = " + ceDropped);
            logStream.WriteLine("  " + Strings.TotalNumberConstraintsDropped + " = " + (rltDropped + ceDropped));
            logStream.WriteLine();
            DumpRLTStatus2();
        }

        /// <summary>
        /// After a solve of the relaxation with RLT rows switched off, switches back the rows the
        /// solution violates and solves again, up to PostCRInactiveRLTAnalysisRepeat times, until
        /// no row is violated or the objective changes by no more than RelativeDeltaSuccCRObjValTol.
        /// W variables without envelope rows are tested at their true product value.
        /// </summary>
        protected void SuccessiveRLTReactivation()
        {
            logStream.WriteLine();
            logStream.WriteLine(Strings.SuccessiveRLTReactivation);
            int totalReactivated = 0;
            int totalReDeactivated = 0;
            if (LastBaseSolveOptimal())
                AlgorithmState.PreviousSuccConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;

            for (int islv = 1; islv <= AlgorithmControl.PostCRInactiveRLTAnalysisRepeat; islv++)
            {
                if (AlgorithmState.AlgorithmHalt != (int)GPoolAlgorithmState.eGPoolAlgHalt.Run || !LastBaseSolveOptimal())
                    break;
                foreach (WVariable w in ConvexRlxStructures.WVariableList)
                    if (!w.Active)
                        w.SetWVariableValue();

                ArrayList reactivated = new ArrayList();
                ArrayList edits = new ArrayList();
                foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
                {
                    if (info.ActiveCR || info.BaseEqnTypeEdit == null || !RLTRowViolated(info))
                        continue;
                    info.BaseEqnTypeEdit.SetToRestoreType();
                    edits.Add(info.BaseEqnTypeEdit);
                    info.BaseEqnTypeEdit = null;
                    info.ActiveCR = true;
                    info.ReActivateCR = false;
                    reactivated.Add(info);
                    if (AlgorithmControl.LogRLTDropping)
                        logStream.WriteLine("  " + Strings.ViolatedRLTSetToActive + " = " + info.RLTRow.Name);
                }
                if (edits.Count == 0)
                {
                    logStream.WriteLine("  " + Strings.NoRLTConstraintsReactivated);
                    break;
                }
                lpUpdater.BatchUpdateEquationType(edits);
                AlgorithmState.CurrentActiveCRRowCount += edits.Count;
                AlgorithmState.CurrentActiveRLTrowCount += edits.Count;
                totalReactivated += edits.Count;
                int ceCount = AlgorithmState.CurrentActiveCErowCount;
                ResetRefCountWvarsFromRLTConstraints();
                logStream.WriteLine("  " + Strings.NumAddRLTConstraintsReactivated + " = " + edits.Count);
                logStream.WriteLine("  " + Strings.NumAddRLTWvarConvexEnvConstraintsReactivated + " = " + (AlgorithmState.CurrentActiveCErowCount - ceCount));

                SolveBaseConvexRelaxation(islv);
                if (!LastBaseSolveOptimal())
                    break;

                // Rows whose dual is zero can be switched off again without changing the optimum:
                // strategy 1 takes those reactivated in this round, any other nonzero value all.
                if (AlgorithmControl.CRSuccRLTReDeactivationStrategy != 0)
                {
                    ArrayList reEdits = new ArrayList();
                    ArrayList candidates = AlgorithmControl.CRSuccRLTReDeactivationStrategy == 1
                        ? reactivated : ConvexRlxStructures.RLTRowInfoList;
                    foreach (ConvexRlxStructures.RLTrowInfo info in candidates)
                    {
                        if (!info.ActiveCR || info.PriorityActive || Math.Abs(info.RLTRow.DualValue) > RLT_ZERO_DUAL_TOL)
                            continue;
                        info.BaseEqnTypeEdit = NewRowDeactivation(info.RLTRow);
                        reEdits.Add(info.BaseEqnTypeEdit);
                        info.ActiveCR = false;
                    }
                    if (reEdits.Count > 0)
                        lpUpdater.BatchUpdateEquationType(reEdits);
                    AlgorithmState.CurrentActiveCRRowCount -= reEdits.Count;
                    AlgorithmState.CurrentActiveRLTrowCount -= reEdits.Count;
                    ResetRefCountWvarsFromRLTConstraints();
                    int ceDropped = DeactivateUnreferencedWvarEnvelopes();
                    totalReDeactivated += reEdits.Count + ceDropped;
                    logStream.WriteLine("  " + Strings.NumAddRLTConstraintsReDeactivated + " = " + reEdits.Count);
                    logStream.WriteLine("  " + Strings.NumAddRLTWvarConvexEnvConstraintsReDeactivated + " = " + ceDropped);
                }

                double delta = AlgorithmState.RelativeDeltaSuccCRObjectiveValue;
                AlgorithmState.PreviousSuccConvexRlxObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;
                logStream.WriteLine("  " + Strings.ChangeInSuccessiveCRObjVal + " = " + delta);
                if (delta <= AlgorithmControl.RelativeDeltaSuccCRObjValTol)
                {
                    logStream.WriteLine("  " + Strings.NoFurtherImprovementInSuccessiveCRObjVal);
                    break;
                }
            }

            AlgorithmState.CurrentActiveRLTrowCount = CountActiveCRRLTRows();
            logStream.WriteLine("  " + Strings.TotalNumAddConstraintsReactivated + " = " + totalReactivated);
            logStream.WriteLine("  " + Strings.TotalNumAddConstraintsReDeactivated + " = " + totalReDeactivated);
            logStream.WriteLine("  " + Strings.NumActiveRLT + " = " + AlgorithmState.CurrentActiveRLTrowCount);
            logStream.WriteLine("  " + Strings.FinalNumConstraints + " = " + AlgorithmState.CurrentActiveCRRowCount);
            logStream.WriteLine();
            DumpRLTStatus2();
        }

        /// <summary>
        /// Recounts, for every W variable, the RLT rows of the base relaxation that use it, and
        /// switches back the envelope rows of W variables that are used again. Nothing is
        /// switched off here.
        /// </summary>
        protected void ResetRefCountWvarsFromRLTConstraints()
        {
            foreach (WVariable w in ConvexRlxStructures.WVariableList)
                w.RefCntRLT = 0;
            foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
                if (info.ActiveCR)
                    foreach (WVariable w in info.WVarDependencyList)
                        w.RefCntRLT++;

            ArrayList edits = new ArrayList();
            foreach (WVariable w in ConvexRlxStructures.WVariableList)
            {
                if (w.Active || w.RefCntRLT == 0)
                    continue;
                if (w.CEEditList != null)
                    foreach (EqnTypeEdit edit in w.CEEditList)
                    {
                        edit.SetToRestoreType();
                        edits.Add(edit);
                    }
                w.CEEditList = null;
                w.Active = true;
            }
            if (edits.Count > 0)
                lpUpdater.BatchUpdateEquationType(edits);
            AlgorithmState.CurrentActiveCRRowCount += edits.Count;
            AlgorithmState.CurrentActiveCErowCount += edits.Count;

            if (ConvexRlxStructures.GenerationControls.SummaryLevel >= 3)
                foreach (WVariable w in ConvexRlxStructures.WVariableList)
                {
                    if (w.FromOriginalNLP && !w.Active)
                        logStream.WriteLine("  " + Strings.OrgNLPWVarNotActive + " = " + w.Name);
                    else if (!w.Active)
                        logStream.WriteLine("  " + Strings.WVarNotActive + " = " + w.Name);
                    else if (!w.FromOriginalNLP && w.RefCntRLT == 0)
                        logStream.WriteLine("  " + Strings.WVarActiveWithZeroRef + " = " + w.Name);
                }
        }

        /// <summary>
        /// Keeps the RLT rows built up by earlier successive reactivations in the base relaxation,
        /// recounts the W references for that set and makes the envelope rows agree with it.
        /// </summary>
        protected void CumulativeResetRefCountWvarsFromRLTConstraints()
        {
            // Bound-update drops are undone first, so no second edit is built on a dropped row.
            ReactivateDroppedBoundUpdateRLTConstraints();
            ResetRefCountWvarsFromRLTConstraints();
            DeactivateUnreferencedWvarEnvelopes();
            AlgorithmState.CurrentActiveRLTrowCount = CountActiveCRRLTRows();
        }

        /// <summary>
        /// When CRselectiveCEdeactivation is set, switches off the envelope rows of every active
        /// RLT W variable no active RLT row uses, keeping the edits in W.CEEditList. W variables of
        /// the original problem keep theirs. Returns the number of rows switched off.
        /// </summary>
        private int DeactivateUnreferencedWvarEnvelopes()
        {
            if (!AlgorithmControl.CRselectiveCEdeactivation)
                return 0;
            ArrayList edits = new ArrayList();
            foreach (WVariable w in ConvexRlxStructures.WVariableList)
            {
                if (w.FromOriginalNLP || !w.Active || w.RefCntRLT > 0)
                    continue;
                w.CEEditList = new ArrayList();
                foreach (IXLPEquation row in w.ConvexEnvelopeRowList)
                    w.CEEditList.Add(NewRowDeactivation(row));
                edits.AddRange(w.CEEditList);
                w.Active = false;
            }
            if (edits.Count > 0)
                lpUpdater.BatchUpdateEquationType(edits);
            AlgorithmState.CurrentActiveCRRowCount -= edits.Count;
            return edits.Count;
        }

        /// <summary>
        /// Tests an RLT row that is out of the LP against the current variable values, with the
        /// row's type before it was switched off. The tolerance is LPBoundViolationTol, scaled by
        /// 1 + |rhs| unless RLTviolationTestStrict.
        /// </summary>
        private bool RLTRowViolated(ConvexRlxStructures.RLTrowInfo info)
        {
            IXLPMatrix m = ConvexRlxStructures.ConvexRelaxationXNLP.IMatrix;
            double activity = 0;
            for (IXLPNonZero nz = m.RowFrstNonZeroObject(info.RLTRow); nz != null; nz = m.RowNextNonZeroObject())
                activity += nz.Coefficient * nz.VariablePtr.Value;
            double rhs = info.RLTRow.Rhs;
            double tol = AlgorithmControl.LPBoundViolationTol;
            if (!AlgorithmControl.RLTviolationTestStrict)
                tol *= 1 + Math.Abs(rhs);
            switch (info.BaseEqnTypeEdit.OrigEqnType)
            {
                case (short)EqnInfo.qETLessThanUpperBoundConstraint:
                    return activity > rhs + tol;
                case (short)EqnInfo.qETGreaterThanLowerBoundConstraint:
                    return activity < rhs - tol;
                case (short)EqnInfo.qETEquality:
                    return Math.Abs(activity - rhs) > tol;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns an edit that has switched the row to the non-binding type in the model; the
        /// caller sends it to the LP.
        /// </summary>
        private EqnTypeEdit NewRowDeactivation(IXLPEquation row)
        {
            EqnTypeEdit edit = new EqnTypeEdit(row, (short)EqnInfo.qETSimpleBoundConstraint);
            if (AlgorithmControl.LogRLTDropping)
                edit.LogEdit(logStream);
            return edit;
        }

        private int CountActiveCRRLTRows()
        {
            int n = 0;
            foreach (ConvexRlxStructures.RLTrowInfo info in ConvexRlxStructures.RLTRowInfoList)
                if (info.ActiveCR)
                    n++;
            return n;
        }

        private bool LastBaseSolveOptimal()
        {
            return AlgorithmState.LastLPSolverStatus == 0 && AlgorithmState.LastLPSolutionStatus == XPRDLL.XPRS_LP_OPTIMAL;
        }

        /// <summary>
        /// A new LP data manager loaded from the convex relaxation model; the problem name, and so
        /// the solver's default file names, is LPModelFileStem in WorkingDir.
        /// </summary>
        private XnlpXpressDataMgr NewConvexRelaxationLPDataMgr()
        {
            string problemName = AlgorithmControl.LPModelFileStem;
            if (!string.IsNullOrEmpty(AlgorithmControl.WorkingDir))
                problemName = Path.Combine(AlgorithmControl.WorkingDir, problemName);
            return new XnlpXpressDataMgr(ConvexRlxStructures.ConvexRelaxationXNLP, xpressControlCfg, problemName);
        }
    }
}
