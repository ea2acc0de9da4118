/*
 * Tightens and screens the variable bounds of a convex relaxation LP over repeated passes.
 * MultiPassAlgorithm drives the passes: it calls ResetBoundUpdatePass and BoundUpdatePass, checks
 * for halt and interrupt requests, and stops on a completion status or the pass limit. The
 * screening methods compare each candidate's current LP value with its current bounds, within
 * LPBoundViolationTol. Where a value sits on a bound, they clear that side's per-pass update flag
 * and decrement the shared BndUpdLPsRevised counter. The apply methods copy tightened bounds onto
 * the relaxation variables, send bound edits through lpUpdater, recheck linked WVariables and
 * regenerate matrix edits from VariableToMatrixUpdateTable. The incremental and batch paths that
 * also edit the matrix mark an entry UpdateApplied, so the same pending update is not repeated.
 */
using System;
using System.Diagnostics;
using System.Collections;

using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Implement Global Pooling Algorithm - Public Interface
    /// </summary>

    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        /// <summary>
        /// Solve MinSum and MaxSum convex relaxations to screen variables from
        /// bound update sets - also requires the persistent convexRlxStructures.
        /// </summary>
        protected void UpdateScreeningMinMaxWvars( ArrayList ObjTermList )
        {
            // An empty term list skips both LP solves but still advances BndUpdLPCurrent by two. A
            // full run makes the same two increments, one before XPRSminim and one before
            // XPRSmaxim, so the solve counter stays in step whichever path is taken.
            if ( ObjTermList.Count == 0 )
            {
                AlgorithmState.BndUpdLPCurrent += 2;
                return;
            }

            // Cleared before the solves, so LastLPSolverStatus reads 0 afterwards unless one of
            // the two solve calls below returns a nonzero code.
            AlgorithmState.LastLPSolverStatus = 0;
            try
            {
                // Create set up structures to update objective coefficients with 1's
                ArrayList coefUpdateList = new ArrayList( ObjTermList.Count );

                int xpStatus = 0;

                // Each candidate in ObjTermList gets objective coefficient 1.0, so the objective
                // becomes the plain sum of those variables. The same edit objects are kept in
                // coefUpdateList and later set back to 0.0 to undo the change.
                foreach ( BoundUpdateCandidateVarEntry cVar in ObjTermList )
                {
                    // Create coefficient update
                    ObjCoefEdit objCoefUpdate = new ObjCoefEdit( cVar.XNLPVar, 1.0 );
                    coefUpdateList.Add( objCoefUpdate );
                }

                // The edits are sent together before the minimize solve and stay in force through
                // the maximize solve, which optimizes the same summed objective in the other
                // direction.
                lpUpdater.BatchUpdateObjCoef( coefUpdateList );

                // Log the variables with coefficient 1.
                if ( ConvexRlxStructures.GenerationControls.SummaryLevel >= 3 )
                {
                    logStream.WriteLine();
                    logStream.WriteLine( Strings.UpdateScreeningMinWvarVars );
                    // Every entry still holds 1.0 here, so the filter lists all summed variables;
                    // the same listing is repeated before the maximize solve.
                    foreach ( ObjCoefEdit objCoefUpdate in coefUpdateList )
                        if ( objCoefUpdate.NewObjCoeff == 1.0 )
                            logStream.WriteLine( "    " + objCoefUpdate.XNLPVariable.Name );
                    logStream.WriteLine();
                }

                // Solve LP XPRSminim
                string flags;
                // The solve flags come from LPAlgorithmBoundUpdates. Primal maps to "p", Dual maps
                // to "d", and any other setting falls through to "b".
                if ( AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal )
                    flags = "p";
                else
                    if ( AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual )
                        flags = "d";
                else
                    flags = "b";

                // The counter is incremented before the call, so a solve that fails or ends
                // non-optimally still advances BndUpdLPCurrent.
                AlgorithmState.BndUpdLPCurrent++;
                xpStatus = XpressLibWrapper.XPRSminim(
                CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr,
                flags
                );

                // A nonzero return is a solver failure, not a solution status; the error text is
                // saved, the coefficients are reset to 0.0 and the method returns without running
                // the maximize solve.
                if ( xpStatus != 0 )
                {
                    string error = XpressLibWrapper.csXPRSgetlasterror( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr );
                    AlgorithmState.LastLPSolverStatus = xpStatus;
                    AlgorithmState.LastLPSolverMessage = error;
                    logStream.WriteLine();
                    logStream.WriteLine( string.Format(
                    Strings.MinSumVariableBoundUpdate,
                    error ) );
                    logStream.WriteLine();
                    // This reset mirrors the one at the end of the method. Without it, the 1.0
                    // coefficients would stay in the relaxation objective after this early return.
                    foreach ( ObjCoefEdit objCoefUpdate in coefUpdateList )
                        objCoefUpdate.NewObjCoeff = 0.0;
                    lpUpdater.BatchUpdateObjCoef( coefUpdateList );
                    return;
                }
                else
                {
                    // No error - check completion status.
                    int statusSolution = 0;
                    // A zero return only means the call ran. The actual outcome is read from the
                    // LPSTATUS integer attribute and stored in LastLPSolutionStatus.
                    XpressLibWrapper.XPRSgetintattrib(
                    CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out statusSolution );
                    AlgorithmState.LastLPSolutionStatus = statusSolution;

                    // A non-optimal outcome only records and logs a status label. No candidate is
                    // screened, and control continues to the maximize solve.
                    if ( statusSolution != XPRDLL.XPRS_LP_OPTIMAL )
                    {
                        string status;
                        // Each recognised status gets a readable label. Two of them also act on
                        // the problem: it is written out with the "lp" flags when infeasible, and
                        // XPRSpostsolve is called when unfinished. Unrecognised codes keep their
                        // number in the label.
                        switch ( statusSolution )
                        {
                        case XPRDLL.XPRS_LP_INFEAS:
                            status = "Infeasible";
                            XpressLibWrapper.XPRSwriteprob( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr,
                            "", "lp" );
                            break;

                        case XPRDLL.XPRS_LP_UNBOUNDED:
                            status = "Unbounded";
                            break;

                        case 8161:
                            status = "Iteration Limit";
                            break;

                        case XPRDLL.XPRS_LP_UNFINISHED:
                            status = "Unfinished";
                            XpressLibWrapper.XPRSpostsolve( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr );
                            break;

                        case XPRDLL.XPRS_LP_CUTOFF:
                            status = "Cutoff";
                            break;

                        default:
                            status = "Other non-optimal status: " + statusSolution.ToString();
                            break;
                        }

                        AlgorithmState.LastLPSolutionStatusString = status;
                        logStream.WriteLine( string.Format(
                        Strings.NonoptimalSolverCompletionStatus,
                        status ) );

                        logStream.WriteLine( string.Format(
                        Strings.MinSumBoundUpdate,
                        status ) );
                        logStream.WriteLine();
                    }
                    else
                    {
                        // Process successful LP solution for bound update screening       
                        CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolutionValuesOnly();

                        int nDropped = 0;

                        // Screening scans ActiveAllCandidateScreenList rather than ObjTermList, so
                        // candidates outside the summed objective can be dropped too.
                        foreach ( BoundUpdateCandidateVarEntry cVar in AlgBoundUpdData.ActiveAllCandidateScreenList )
                        {
                            if ( cVar.UpdateBoundLoCurrPass )
                            {
                                // If the solution sits on the current lower bound within
                                // tolerance, a feasible point of this relaxation already reaches
                                // that bound. Minimizing the variable alone therefore cannot raise
                                // it, and its lower side is skipped this pass. Example: Value
                                // 3.0000004, BoundLoCurr 3.0 and tolerance 1e-6 give delta 4e-7,
                                // so the flag is cleared.
                                double delta = cVar.XNLPVar.Value - cVar.BoundLoCurr;
                                if ( delta <= AlgorithmControl.LPBoundViolationTol )
                                {
                                    cVar.UpdateBoundLoCurrPass = false;

                                    // Each cleared side lowers BndUpdLPsRevised by exactly one.
                                    // Because the decrement sits inside the flag test, a side
                                    // cleared earlier is not subtracted again.
                                    AlgorithmState.BndUpdLPsRevised--;
                                    nDropped++;
                                    logStream.WriteLine( string.Format(
                                    Strings.WvarGroupMinimization,
                                    cVar.XNLPVar.Name ) );
                                }
                            }

                            if ( cVar.UpdateBoundUpCurrPass )
                            {
                                // The upper side mirrors the lower, with delta measured downward
                                // from BoundUpCurr. A value at or above the upper bound gives zero
                                // or a negative delta and also clears the flag. Example:
                                // BoundUpCurr 7.0, Value 7.0 gives delta 0.
                                double delta = cVar.BoundUpCurr - cVar.XNLPVar.Value;
                                if ( delta <= AlgorithmControl.LPBoundViolationTol )
                                {
                                    cVar.UpdateBoundUpCurrPass = false;

                                    AlgorithmState.BndUpdLPsRevised--;
                                    nDropped++;
                                    logStream.WriteLine( string.Format(
                                    Strings.GroupMinScreening,
                                    cVar.XNLPVar.Name ) );
                                }
                            }
                        }

                        // The dropped count is logged even when it is zero.
                        logStream.WriteLine( string.Format(
                        Strings.GroupMinimizationScreening,
                        nDropped ) );
                        logStream.WriteLine();
                    }
                }

                // Log the variables with coefficient 1.
                if ( ConvexRlxStructures.GenerationControls.SummaryLevel >= 3 )
                {
                    // After the minimize solve the coefficients are changed only on the failure
                    // path, which has already returned. The maximize solve below therefore uses
                    // the same summed objective.
                    logStream.WriteLine();
                    logStream.WriteLine( Strings.UpdateScreeningMaxSumWvarVars );
                    foreach ( ObjCoefEdit objCoefUpdate in coefUpdateList )
                        if ( objCoefUpdate.NewObjCoeff == 1.0 )
                            logStream.WriteLine( "    " + objCoefUpdate.XNLPVariable.Name );
                    logStream.WriteLine();
                }

                // Solve LP XPRSmaxim

                if ( AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Primal )
                    flags = "p";
                else
                    if ( AlgorithmControl.LPAlgorithmBoundUpdates == (int)GPoolAlgorithmControl.eLPAlgorithmBoundUpdates.Dual )
                        flags = "d";
                else
                    flags = "b";

                // As with the minimize solve, the counter advances before the call, whatever the
                // outcome.
                AlgorithmState.BndUpdLPCurrent++;
                xpStatus = XpressLibWrapper.XPRSmaxim(
                CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr,
                flags
                );

                // Process LP solution status from XPRSmaxim.
                if ( xpStatus != 0 )
                {
                    // Unlike a minimize failure, a maximize failure does not return early. Control
                    // falls through to the coefficient reset at the end of the try block.
                    string error = XpressLibWrapper.csXPRSgetlasterror( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr );
                    AlgorithmState.LastLPSolverStatus = xpStatus;
                    AlgorithmState.LastLPSolverMessage = error;

                    logStream.WriteLine();
                    logStream.WriteLine( string.Format(
                    Strings.MaxBoundUpdateLPSolveError,
                    error));

                    logStream.WriteLine();
                }
                else
                {
                    // No Error; check completion status.
                    int statusSolution = 0;
                    XpressLibWrapper.XPRSgetintattrib(
                    CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr, XpressLibWrapper.XPRS_LPSTATUS, out statusSolution );
                    AlgorithmState.LastLPSolutionStatus = statusSolution;

                    // Same handling as after the minimize solve: a non-optimal status is labelled
                    // and logged, and no candidate is screened.
                    if ( statusSolution != XPRDLL.XPRS_LP_OPTIMAL )
                    {
                        string status;
                        switch ( statusSolution )
                        {
                        case XPRDLL.XPRS_LP_INFEAS:
                            status = "Infeasible";
                            XpressLibWrapper.XPRSwriteprob( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr,
                            "", "lp" );
                            break;

                        case XPRDLL.XPRS_LP_UNBOUNDED:
                            status = "Unbounded";
                            break;

                        case 8161:
                            status = "Iteration Limit";
                            break;

                        case XPRDLL.XPRS_LP_UNFINISHED:
                            status = "Unfinished";
                            XpressLibWrapper.XPRSpostsolve( CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr );
                            break;

                        case XPRDLL.XPRS_LP_CUTOFF:
                            status = "Cutoff";
                            break;

                        default:
                            status = "Other non-optimal status: " + statusSolution.ToString();
                            break;
                        }
                        AlgorithmState.LastLPSolutionStatusString =  status;
                        logStream.WriteLine( string.Format(
                        Strings.NonoptimalSolverCompletionStatus,
                        status ) );

                        logStream.WriteLine( string.Format(
                        Strings.MaxBoundUpdateLPStatus,
                        status ) );
                        logStream.WriteLine();
                    }
                    else
                    {
                        //  LP solution for screen maximizing WVar terms is available
                        CnvxRlxLPDataMgr.XpressToXnlpAdapter.PutSolutionValuesOnly();

                        // This repeats the minimize screening on the maximizing point. A side
                        // already dropped after the first solve is skipped because its flag is
                        // false, so nothing is counted twice across the two solves.
                        int nDropped = 0;
                        foreach ( BoundUpdateCandidateVarEntry cVar in AlgBoundUpdData.ActiveAllCandidateScreenList )
                        {
                            if ( cVar.UpdateBoundLoCurrPass )
                            {
                                // A variable at its lower bound in the maximizing solution also
                                // shows a feasible point reaching that bound, so the lower side is
                                // dropped under the same tolerance test.
                                double delta = cVar.XNLPVar.Value - cVar.BoundLoCurr;
                                if ( delta <= AlgorithmControl.LPBoundViolationTol )
                                {
                                    cVar.UpdateBoundLoCurrPass = false;

                                    AlgorithmState.BndUpdLPsRevised--;
                                    nDropped++;
                                    logStream.WriteLine( string.Format(
                                    Strings.WvarGroupMaximizationScreening,
                                    cVar.XNLPVar.Name ) );
                                }
                            }

                            if ( cVar.UpdateBoundUpCurrPass )
                            {
                                // At the maximizing point, summed variables tend to be pushed
                                // upward, which is where upper-side matches show up most directly.
                                // Example: BoundUpCurr 12.0, Value 11.9999995, tolerance 1e-6
                                // clears the flag.
                                double delta = cVar.BoundUpCurr - cVar.XNLPVar.Value;
                                if ( delta <= AlgorithmControl.LPBoundViolationTol )
                                {
                                    cVar.UpdateBoundUpCurrPass = false;

                                    AlgorithmState.BndUpdLPsRevised--;
                                    nDropped++;
                                    logStream.WriteLine( string.Format(
                                    Strings.GroupMaximizationScreeningDroppingCandidate,
                                    cVar.XNLPVar.Name ) );
                                }
                            }
                        }

                        logStream.WriteLine( string.Format(
                        Strings.GroupMaximizationScreening,
                        nDropped ) );
                        logStream.WriteLine();
                    }
                }

                // Update remains in effect - reset coefficients back to 0.0
                foreach ( ObjCoefEdit objCoefUpdate in coefUpdateList )
                    objCoefUpdate.NewObjCoeff = 0.0;

                // Runs after an optimal, non-optimal or failed maximize outcome alike, returning
                // every summed variable to coefficient 0.0.
                lpUpdater.BatchUpdateObjCoef( coefUpdateList );
            }
            catch ( Exception e )
            {
                // An exception from the edits, solves or screening is logged with its message and
                // not rethrown. The caller continues with whatever flags were cleared before the
                // exception.
                logStream.WriteLine( string.Format(
                Strings.UpdateScreeningMinMaxVarsFailed,
                e.Message ) );
            }
        }

        /// <summary>
        /// Reads whatever Value each XNLPVar holds when called. The lower sides of all candidates
        /// are screened in one loop and the upper sides in a second, with both feeding one nDropped
        /// total.
        /// </summary>
        protected void ExcludeCandidateVarsWithBaseCRActiveBounds()
        {
            int nDropped = 0;

            // Exclude variables with lower and upper bounds active at
            // base convex relaxation initial solution.

            foreach ( BoundUpdateCandidateVarEntry cVar in AlgBoundUpdData.ActiveBoundUpdCandidateList )
            {
                if ( cVar.UpdateBoundLoCurrPass )
                {
                    // Example: Value 2.0 and BoundLoCurr 2.0 give delta 0, which is within any
                    // non-negative tolerance, so the lower side is dropped.
                    double delta = cVar.XNLPVar.Value - cVar.BoundLoCurr;
                    if ( delta <= AlgorithmControl.LPBoundViolationTol )
                    {
                        cVar.UpdateBoundLoCurrPass = false;

                        AlgorithmState.BndUpdLPsRevised--;
                        nDropped++;
                        logStream.WriteLine( string.Format(
                        Strings.BaseCrActiveLowerBoundScreening,
                        cVar.XNLPVar.Name ) );
                    }
                }
            }

            foreach ( BoundUpdateCandidateVarEntry cVar in AlgBoundUpdData.ActiveBoundUpdCandidateList )
            {
                if ( cVar.UpdateBoundUpCurrPass )
                {
                    // Example: BoundUpCurr 9.0 and Value 8.5 give delta 0.5; with tolerance 1e-6
                    // the upper side stays in the pass.
                    double delta = cVar.BoundUpCurr - cVar.XNLPVar.Value;
                    if ( delta <= AlgorithmControl.LPBoundViolationTol )
                    {
                        cVar.UpdateBoundUpCurrPass = false;

                        AlgorithmState.BndUpdLPsRevised--;
                        nDropped++;
                        logStream.WriteLine( string.Format(
                        Strings.BaseCrActiveUpperBoundScreening,
                        cVar.XNLPVar.Name ) );
                    }
                }
            }

            // The summary is written even when nothing was dropped, unlike
            // ExcludeCandidateVarsWithBndUpdLPActiveBounds.
            logStream.WriteLine( string.Format(
            Strings.BaseCrActiveBoundScreening,
            nDropped ) );
            logStream.WriteLine();
        }

        /// <summary>
        /// Returns true when the value lies within LPBoundViolationTol above BoundLoCurr, or
        /// anywhere below it, because delta has no lower limit. Example: Value 4.9 and BoundLoCurr
        /// 5.0 give -0.1 and true; Value 5.1 gives 0.1 and false with tolerance 1e-6.
        /// </summary>
        protected bool CandidateLowerBoundActive( BoundUpdateCandidateVarEntry cVar )
        {
            double delta = cVar.XNLPVar.Value - cVar.BoundLoCurr;
            if ( delta <= AlgorithmControl.LPBoundViolationTol )
                return true;

            return false;
        }

        /// <summary>
        /// Mirror test against BoundUpCurr: true when the value is within tolerance below the
        /// current upper bound, or above it. Example: BoundUpCurr 8.0 and Value 8.0 give delta 0
        /// and true.
        /// </summary>
        protected bool CandidateUpperBoundActive( BoundUpdateCandidateVarEntry cVar )
        {
            double delta = cVar.BoundUpCurr - cVar.XNLPVar.Value;
            if ( delta <= AlgorithmControl.LPBoundViolationTol )
                return true;

            return false;
        }

        /// <summary>
        /// Same test as CandidateLowerBoundActive, but against the variable's own BoundLower
        /// instead of a candidate entry's BoundLoCurr, so it applies to any relaxation variable.
        /// </summary>
        protected bool CRVarLowerBoundActive( IXLPVariable crVar )
        {
            double delta = crVar.Value - crVar.BoundLower;
            if ( delta <= AlgorithmControl.LPBoundViolationTol )
                return true;

            return false;
        }

        /// <summary>
        /// Upper-bound counterpart of CRVarLowerBoundActive, comparing BoundUpper with Value under
        /// the same tolerance.
        /// </summary>
        protected bool CRVarUpperBoundActive( IXLPVariable crVar )
        {
            double delta = crVar.BoundUpper - crVar.Value;
            if ( delta <= AlgorithmControl.LPBoundViolationTol )
                return true;

            return false;
        }

        /// <summary>
        /// Same screening as ExcludeCandidateVarsWithBaseCRActiveBounds, but limited to list
        /// positions from algState.CurrIdxVarInBoundUpdateList to the end. Entries before that
        /// index keep their flags. The lower-side check uses CandidateLowerBoundActive and the
        /// upper-side check uses CandidateUpperBoundActive.
        /// </summary>
        protected void ExcludeCandidateVarsWithBndUpdLPActiveBounds()
        {
            // Exclude Bound Update LP solution active bound cases from current pass variable 
            // update computations.
            int nDropped = 0;
            BoundUpdateCandidateVarEntry cVar;
            int candCount = AlgBoundUpdData.ActiveBoundUpdCandidateList.Count;
            // Example: with 10 candidates and CurrIdxVarInBoundUpdateList at 4, each loop examines
            // positions 4 through 9 only.
            for ( int idx = algState.CurrIdxVarInBoundUpdateList; idx < candCount; idx++ )
            {
                cVar = (BoundUpdateCandidateVarEntry)(AlgBoundUpdData.ActiveBoundUpdCandidateList[idx]);
                // The flag is tested first, so a side already cleared is neither re-tested nor
                // counted again in BndUpdLPsRevised.
                if ( cVar.UpdateBoundLoCurrPass && CandidateLowerBoundActive( cVar ) )
                {
                    cVar.UpdateBoundLoCurrPass = false;
                    AlgorithmState.BndUpdLPsRevised--;
                    nDropped++;

                    logStream.WriteLine( string.Format(
                    Strings.BoundUpdateLPActiveLowerBoundScreening,
                    cVar.XNLPVar.Name ) );
                }
            }

            // Exclude Bound Update LP solution active bound cases from current pass
            // update computations.
            for ( int idx = algState.CurrIdxVarInBoundUpdateList; idx < candCount; idx++ )
            {
                cVar = (BoundUpdateCandidateVarEntry)(AlgBoundUpdData.ActiveBoundUpdCandidateList[idx]);
                if ( cVar.UpdateBoundUpCurrPass && CandidateUpperBoundActive( cVar ) )
                {
                    cVar.UpdateBoundUpCurrPass = false;
                    AlgorithmState.BndUpdLPsRevised--;
                    nDropped++;

                    logStream.WriteLine( string.Format(
                    Strings.BoundUpdateLPActiveUpperBoundScreening,
                    cVar.XNLPVar.Name ) );
                }
            }

            // Conclude this group of filtering steps
            if ( nDropped > 0 )
            {
                // Unlike the other screening methods, nothing is logged when no side was dropped.
                logStream.WriteLine( string.Format(
                Strings.BoundUpdateLPActiveBoundScreening,
                nDropped ) );
                logStream.WriteLine();
            }
        }

        // Execute up to MaxBoundUpdatePasses bound update passes, generating logWriter output.
        // On entry, the convex relaxation, matrix, and bounds to all vars are consistent.
        // On entry, the Bound Update Lists have been initialized.
        // Upon exit, either the set of active update bound candidates is empty, or the
        // maximum number of passes has been completed, or no variables have had their
        // bounds updated for several passes in a row.
        public void MultiPassAlgorithm()
        {
            // Maximum bound update passes.
            int nMaxBoundUpdateMinMaxPasses = AlgorithmControl.AlgBoundUpdateControls.NumberBoundUpdatePasses;
            // algProgress may be null. Every progress call in this method is guarded, so the
            // passes run the same way without a progress display.
            if ( algProgress != null )
            {
                algProgress.SetStatusMessage( Strings.MaxBoundUpdatePasses );
                algProgress.SetMaxPassProgress( nMaxBoundUpdateMinMaxPasses );
                algProgress.ResetPassProgress();
            }

            int passNbr;
            bool bBreakIterationRequested = false;
            string statusMsg = null;
            // Set to NonOptimal once before the loop. After each pass, any other value is read as
            // a stop request, so whatever sets a different status during a pass ends the loop.
            AlgorithmState.AlgCompletionStatus = GPoolAlgorithmState.eGPoolAlgCompletionStatus.NonOptimal;

            for ( passNbr = 1; passNbr <= nMaxBoundUpdateMinMaxPasses; passNbr++ )
            {
                // The reset runs before the emptiness test, so the candidate count is read after
                // each pass has been reset.
                ResetBoundUpdatePass();
                // With no candidates, the pass itself is skipped and the single-solve duration is
                // zeroed. The EmptyCandidateList status then makes the check below break the loop
                // after this iteration.
                if ( AlgBoundUpdData.ActiveBoundUpdCandidateList.Count == 0 )
                {
                    // There are no update candidates, so exit for this model relaxation.
                    AlgorithmState.AlgCompletionStatus =
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.EmptyCandidateList;
                    lastSingelBndUpdSolveDuration = 0.0;
                }
                else
                    BoundUpdatePass();

                if ( algProgress != null )
                {
                    algProgress.UpdateStatusDisplay();
                }

                if ( algProgress != null )
                {
                    algProgress.SetStatusMessage( string.Format(
                    Strings.CompletedPassNumber,
                    AlgorithmState.BoundMinMaxPassesCompleted ) );
                }
                // A halt request returns right after writing the problem. It skips the pass-count
                // message, the status message and the timing summary below, and leaves
                // AlgCompletionStatus as it was.
                if ( AlgorithmState.AlgorithmHalt != (int)GPoolAlgorithmState.eGPoolAlgHalt.Run )
                {

                    if ( algProgress != null )
                    {
                        algProgress.SetStatusMessage( Strings.AlgHalted );
                    }

                    // Updates cnvxRlxLP, writes log stream.
                    UpdateAndWriteNonlinearProblem();
                    return;
                }
                else
                    if ( algProgress != null && algProgress.CheckPassInterrupt() )
                {
                    AlgorithmState.AlgCompletionStatus =
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.PassesInterrupted;
                }

                if ( AlgorithmState.AlgCompletionStatus != GPoolAlgorithmState.eGPoolAlgCompletionStatus.NonOptimal )
                {
                    // Interrupted and ExceedPassIterations both report the current pass number. A
                    // status with no case here leaves statusMsg null but still sets the break
                    // flag; after the loop it is reported as a pass count and overwritten with
                    // ExceedPassIterations.
                    switch ( AlgorithmState.AlgCompletionStatus )
                    {
                    case GPoolAlgorithmState.eGPoolAlgCompletionStatus.PassesInterrupted:
                        statusMsg = string.Format(
                        Strings.PassesCompleted,
                        passNbr.ToString());
                        break;

                    case
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.ExceedPassIterations:
                        statusMsg = string.Format(
                        Strings.PassesCompleted,
                        passNbr.ToString() );
                        break;

                    case
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.NormBelowTolerance:
                        statusMsg = Strings.PassesStoppedBoundReduction;
                        break;

                    case
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.EmptyCandidateList:
                        statusMsg = Strings.PassesStoppedActiveBoundUpdateListEmpty;
                        break;

                    case
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.AsymptoticCRObjectiveVal:
                        statusMsg = Strings.PassesStoppedConvexRelaxation;
                        break;

                    case
                    GPoolAlgorithmState.eGPoolAlgCompletionStatus.GapWithinTolerance:
                        statusMsg = Strings.PassesStoppedOptimalityGap;
                        break;
                    }

                    bBreakIterationRequested = true;
                }

                // Progress advances only for passes that do not end the loop, so a stopping pass
                // is covered by SetPassProgessComplete instead.
                if ( bBreakIterationRequested )
                {
                    break;
                }
                else
                    if ( algProgress != null )
                    algProgress.StepPassProgress();
            }

            // Updates cnvxRlxLP, writes log stream.
            UpdateAndWriteNonlinearProblem();

            // After a full run, the for loop leaves passNbr one past the limit. With 5 passes it
            // is 6 here and becomes 5. After a break at pass 3 it becomes 2, but in that case
            // statusMsg was already built from the undecremented 3.
            passNbr--;
            if ( algProgress != null )
                algProgress.SetPassProgessComplete();

            // Set the status message.
            if ( statusMsg == null )
            {
                // Reached when the loop ran to its limit without a stop status, or stopped on a
                // status with no case above. The completion status is then set to
                // ExceedPassIterations.
                statusMsg = passNbr.ToString() + " " + Strings.BoundsPassesCompleted;
                AlgorithmState.AlgCompletionStatus =
                GPoolAlgorithmState.eGPoolAlgCompletionStatus.ExceedPassIterations;
            }

            if ( algProgress != null )
            {
                algProgress.SetStatusMessage( statusMsg );
            }
            // The final status message goes to the log whether or not a progress display exists.
            LogStream.WriteLine();
            LogStream.WriteLine( statusMsg );
            LogStream.WriteLine();

            // Summary time log data

            if ( AlgorithmControl.TimingsLevel > 0 )
            {
                // The four cumulative durations are written only when TimingsLevel is above zero.
                logStream.WriteLine();
                logStream.WriteLine( "-- " + string.Format(
                Strings.TotalCumulativePassTime,
                totalAlgPassDuration ) );

                logStream.WriteLine( "-- " + string.Format(
                Strings.TotalCumulativeCRTime,
                totalCRSolveDuration ) );

                logStream.WriteLine( "-- " + string.Format(
                Strings.TotalCumulativeNLPTime,
                totalNLPSolveDuration ) );

                logStream.WriteLine( "-- " + string.Format(
                Strings.TotalCumulativeAlgTime,
                totalAlgorithmDuration ) );

                logStream.WriteLine();
            }
        }

        public void ConfigureNextBoundUpdateCnvxRlx()
        {

        }

        public void SolveCRBoundUpdateMinimizing()
        {

        }

        public void SolveCRBoundUpdateMaximizing()
        {

        }

        // Common code used in IncrementallyApplyUpdatedBoundsToCnvxRlx
        //   and    BatchApplyUpdatedBoundsToCnvxRlx
        protected void ApplyUpdatedObjectiveVarLoBound( double objLoBndNew )
        {
            // The objective variable's lower bound is loosened by LPBoundUpdateObjRelaxFactor and
            // then only allowed to rise.
            IXLPVariable objVar = ConvexRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;

            // relax bound to include all achievable objVar values
            double bound = objLoBndNew - AlgorithmControl.LPBoundUpdateObjRelaxFactor;

            // Example: BoundLower 10, objLoBndNew 12 and factor 0.5 give 11.5, which replaces 10.
            // With objLoBndNew 10.2 the result is 9.7, and the bound stays 10.
            objVar.BoundLower = Math.Max( objVar.BoundLower, bound );

            // The second VarBoundEdit argument follows the pattern used throughout this class: -1
            // when only the lower bound changed, 1 when only the upper changed, and 0 for both.
            VarBoundEdit boundEdit = new VarBoundEdit( objVar, -1 );
            lpUpdater.UpdateBound( boundEdit );

            // Apply matrix edits corresponding to this variable.
            ArrayList aUpdates = (ArrayList)
            ConvexRlxStructures.VariableToMatrixUpdateTable[objVar];

            // Matrix terms are refreshed in two sweeps. Every inactive term recomputes its value
            // first; then every active term recomputes and becomes an edit applied to the LP,
            // while inactive terms never produce an edit. A variable absent from
            // VariableToMatrixUpdateTable gets only the bound edit.
            if ( aUpdates != null )
            {
                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( !matTerm.Active )
                        matTerm.UpdateWithValue();
                }

                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( matTerm.Active )
                    {
                        matTerm.UpdateWithValue();
                        IMatrixEdit matEdit = matTerm.GetEditObject();
                        // The edit is logged before ApplyEdit, so the log shows each edit even if
                        // applying it throws.
                        if ( AlgorithmControl.LogBoundUpdateMatrixEdits )
                            matEdit.LogEdit( logStream );

                        matEdit.ApplyEdit( lpUpdater );
                    }
                }
            }
        }

        // Common code used in IncrementallyApplyUpdatedBoundsToCnvxRlx
        //   and    BatchApplyUpdatedBoundsToCnvxRlx
        protected void ApplyUpdatedObjectiveVarUpBound( double objUpBndNew,
        bool checkMin )
        {
            IXLPVariable objVar = ConvexRlxStructures.ConvexRelaxationXNLP.ObjectiveVar;

            // Relax bound to include all achievable objVar values
            double bound = objUpBndNew + AlgorithmControl.LPBoundUpdateObjRelaxFactor;

            // With checkMin set, the upper bound can only fall; without it, the relaxed value
            // replaces the bound and may raise it. Example: BoundUpper 20, objUpBndNew 21 and
            // factor 0.5 give 21.5. With checkMin the bound stays 20; otherwise it becomes 21.5.
            if ( checkMin )
                objVar.BoundUpper = Math.Min( objVar.BoundUpper, bound );
            else
                objVar.BoundUpper = bound;

            VarBoundEdit boundEdit = new VarBoundEdit( objVar, 1 );
            lpUpdater.UpdateBound( boundEdit );

            // Apply matrix edits corresponding to this variable.
            ArrayList aUpdates = (ArrayList)
            ConvexRlxStructures.VariableToMatrixUpdateTable[objVar];

            // Same two-sweep matrix refresh as in ApplyUpdatedObjectiveVarLoBound, keyed by the
            // objective variable.
            if ( aUpdates != null )
            {
                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( !matTerm.Active )
                        matTerm.UpdateWithValue();
                }

                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( matTerm.Active )
                    {
                        matTerm.UpdateWithValue();
                        IMatrixEdit matEdit = matTerm.GetEditObject();
                        if ( AlgorithmControl.LogBoundUpdateMatrixEdits )
                            matEdit.LogEdit( logStream );

                        matEdit.ApplyEdit( lpUpdater );
                    }
                }
            }
        }

        /// <summary>
        /// Interface for update of bounds after each lpSolve in the pass.
        /// Called from within BoundUpdatePass for each cVar in the Active
        /// Candidate List for which bound update lpSolve values were computed.
        /// Depends on Update Bound Controls in AlgBoundUpdateControls.
        /// </summary>
        /// <param name="cVar">Candidate Var lo and up bounds to apply</param>
        public void IncrementallyApplyUpdatedBoundsToCnvxRlx(
        BoundUpdateCandidateVarEntry cVar )
        {
            // Only UpdatePending entries are processed. The status is switched to UpdateApplied
            // before any bound or matrix work, so a second call for the same entry returns here,
            // and BatchApplyUpdatedBoundsToCnvxRlx skips it too.
            if ( cVar.MatrixUpdateStatus !=
            BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending )
                return;

            // Mark this entry (like the QualTableau entries) to prevent repetitions.
            cVar.MatrixUpdateStatus =
            BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdateApplied;

            // First - apply the bound update to any xnlpVariable
            logStream.WriteLine( string.Format(
            Strings.IncremApplyUpdatedBoundsAndMatrixEdits,
            cVar.XNLPVar.Name ) );



            // Update bounds in cnvxRlxLP cached in convexRlxStructures.
            if ( cVar.UpdateBoundUp &&
            cVar.BoundUpDelta > 0.0 )
            {
                // A side is written only when its update flag is set and its delta is strictly
                // positive; a zero or negative delta leaves that bound alone. Both sides go in one
                // edit with code 0, the upper alone uses 1, and the lower alone uses -1.
                if ( cVar.UpdateBoundLo &&
                cVar.BoundLoDelta > 0.0 )
                {
                    cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;
                    cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                    VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 0 );
                    lpUpdater.UpdateBound( boundEdit );
                }
                else
                {
                    cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                    VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 1 );
                    lpUpdater.UpdateBound( boundEdit );
                }
            }
            else
                if ( cVar.UpdateBoundLo &&
                cVar.BoundLoDelta > 0.0 )
            {
                cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;

                VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, -1 );
                lpUpdater.UpdateBound( boundEdit );
            }


            // Facet the associated WVariables
            ArrayList wVars = (ArrayList)
            ConvexRlxStructures.VariableToWVarListTable[cVar.XNLPVar];

            // Every WVariable listed for this variable in VariableToWVarListTable rechecks its
            // facet conditions before the matrix terms are refreshed. This runs even when neither
            // bound qualified above and no bound edit was made.
            if ( wVars != null )
            {
                foreach ( WVariable wVar in wVars )
                    wVar.CheckFacetConditions( logStream );
            }


            // Apply matrix edits corresponding to this variable.
            ArrayList aUpdates = (ArrayList)
            ConvexRlxStructures.VariableToMatrixUpdateTable[cVar.XNLPVar];

            // Same two-sweep refresh as the objective-variable helpers, here keyed by the
            // candidate's XNLPVar.
            if ( aUpdates != null )
            {
                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( !matTerm.Active )
                        matTerm.UpdateWithValue();
                }

                foreach ( IMatrixValueUpdate matTerm in aUpdates )
                {
                    if ( matTerm.Active )
                    {
                        matTerm.UpdateWithValue();
                        IMatrixEdit matEdit = matTerm.GetEditObject();
                        if ( AlgorithmControl.LogBoundUpdateMatrixEdits )
                            matEdit.LogEdit( logStream );

                        matEdit.ApplyEdit( lpUpdater );
                    }
                }
            }

            // Conclude bound-updates and matrix edits for this variable.
        }

        /// <summary>
        /// Interface for update of bounds after each lpSolve in the pass.
        /// Called from within BoundUpdatePass for each cVar in the Active
        /// Candidate List for which bound update lpSolve values were computed.
        /// Depends on Update Bound Controls in AlgBoundUpdateControls.
        /// </summary>
        /// <param name="cVar">Candidate Var lo and up bounds to apply</param>
        public void IncrementallyApplyUpdatedBoundsOnlyToCnvxRlx(
        BoundUpdateCandidateVarEntry cVar )
        {
            // This variant checks for UpdatePending but never changes MatrixUpdateStatus, so the
            // entry stays pending. A later IncrementallyApplyUpdatedBoundsToCnvxRlx or
            // BatchApplyUpdatedBoundsToCnvxRlx call writes the same bounds again and then runs the
            // WVariable and matrix steps.
            if ( cVar.MatrixUpdateStatus !=
            BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending )
                return;

            // First - apply the bound update to any xnlpVariable
            logStream.WriteLine( string.Format(
            Strings.IncremApplyUpdatedBounds,
            cVar.XNLPVar.Name ) );

            // Update bounds in cnvxRlxLP cached in convexRlxStructures.
            if ( cVar.UpdateBoundUp &&
            cVar.BoundUpDelta > 0.0 )
            {
                // Bound selection is identical to IncrementallyApplyUpdatedBoundsToCnvxRlx, but no
                // WVariable facet check or matrix edit follows.
                if ( cVar.UpdateBoundLo &&
                cVar.BoundLoDelta > 0.0 )
                {
                    cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;
                    cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                    VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 0 );
                    lpUpdater.UpdateBound( boundEdit );
                }
                else
                {
                    cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                    VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 1 );
                    lpUpdater.UpdateBound( boundEdit );
                }
            }
            else
                if ( cVar.UpdateBoundLo &&
                cVar.BoundLoDelta > 0.0 )
            {
                cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;

                VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, -1 );
                lpUpdater.UpdateBound( boundEdit );
            }
        }

        /// <summary>
        /// Interface for batch update of bounds after each lpSolve pass.
        /// Called from within MultiPassAlgorithm after each BoundUpdatePass
        /// completes, and bound update candidates have been filtered and 
        /// sorted. Depends on Update Bound Controls in AlgBoundUpdateControls.
        /// </summary>
        public void BatchApplyUpdatedBoundsToCnvxRlx()
        {
            // Walks the whole ActiveBoundUpdCandidateList and applies each pending entry as
            // IncrementallyApplyUpdatedBoundsToCnvxRlx would. Entries already marked UpdateApplied
            // by the incremental path are skipped, so mixing the two paths applies each entry
            // once.
            foreach ( BoundUpdateCandidateVarEntry cVar in AlgBoundUpdData.ActiveBoundUpdCandidateList )
            {
                if ( cVar.MatrixUpdateStatus !=
                    BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdatePending )
                    continue;

                // Mark this entry (like the QualTableau entries) to prevent repetitions.
                cVar.MatrixUpdateStatus =
                    BoundUpdateCandidateVarEntry.eMatrixUpdateStatus.UpdateApplied;

                // First - apply the bound update to any xnlpVariable
                logStream.WriteLine( string.Format( Strings.ApplyUpdatedBounds, cVar.XNLPVar.Name ) );


                // Update convex relaxationLP managed by convexRlxStructures.
                // The LP update deltas on variables are not zero - deltas stored in 
                // the updated BoundUpdateCandidateVarEntry lo/up deltas.

                if ( cVar.UpdateBoundUp &&
                        cVar.BoundUpDelta > 0.0 )
                {
                    if ( cVar.UpdateBoundLo &&
                        cVar.BoundLoDelta > 0.0 )
                    {
                        // Both sides moved, so both bounds are copied before one code-0 edit sends
                        // them to the LP together.
                        cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;
                        cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                        VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 0 );
                        lpUpdater.UpdateBound( boundEdit );
                    }
                    else
                    {
                        cVar.XNLPVar.BoundUpper = cVar.BoundUpCurr;

                        VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, 1 );
                        lpUpdater.UpdateBound( boundEdit );
                    }
                }
                else
                    if ( cVar.UpdateBoundLo &&
                        cVar.BoundLoDelta > 0.0 )
                {
                    cVar.XNLPVar.BoundLower = cVar.BoundLoCurr;

                    VarBoundEdit boundEdit = new VarBoundEdit( cVar.XNLPVar, -1 );
                    lpUpdater.UpdateBound( boundEdit );
                }


                // Facet the associated WVariables
                ArrayList wVars = (ArrayList)
                    ConvexRlxStructures.VariableToWVarListTable[cVar.XNLPVar];

                // Each linked WVariable rechecks its facet conditions only for entries that
                // reached this point, that is, entries that were pending.
                if ( wVars != null )
                {
                    foreach ( WVariable wVar in wVars )
                        wVar.CheckFacetConditions( logStream );
                }


                // Apply matrix edits corresponding to this variable.
                ArrayList aUpdates = (ArrayList)
                    ConvexRlxStructures.VariableToMatrixUpdateTable[cVar.XNLPVar];

                if ( aUpdates != null )
                {
                    // Same two-sweep matrix refresh as the incremental path: inactive terms only
                    // recompute, active terms recompute and are applied as edits.
                    foreach ( IMatrixValueUpdate matTerm in aUpdates )
                    {
                        if ( !matTerm.Active )
                            matTerm.UpdateWithValue();
                    }

                    foreach ( IMatrixValueUpdate matTerm in aUpdates )
                    {
                        if ( matTerm.Active )
                        {
                            matTerm.UpdateWithValue();
                            IMatrixEdit matEdit = matTerm.GetEditObject();
                            if ( AlgorithmControl.LogBoundUpdateMatrixEdits )
                                matEdit.LogEdit( logStream );

                            matEdit.ApplyEdit( lpUpdater );
                        }
                    }
                }

                // Conclude bound-updates and matrix edits for this variable.
            }   // END foreach cVar

        }

        /// <summary>
        /// Returns the total absolute bound movement, with each listed entry adding |BoundLoDelta|
        /// + |BoundUpDelta|. Example: deltas 0.5 and -0.25 add 0.75.
        /// </summary>
        protected double EvaluatePassBoundDeltaSum()
        {
            double sumDelta = 0.0;

            // QualTableauBndUpdList entries count only when PerformDetailedQualityBoundUpdates is
            // set. An entry present in both lists adds its deltas twice.
            if ( AlgorithmControl.AlgBoundUpdateControls.
                PerformDetailedQualityBoundUpdates )
                foreach ( BoundUpdateCandidateVarEntry cVar in
                    AlgBoundUpdData.QualTableauBndUpdList )
                    sumDelta += Math.Abs( cVar.BoundLoDelta ) +
                        Math.Abs( cVar.BoundUpDelta );

            foreach ( BoundUpdateCandidateVarEntry cVar in
                AlgBoundUpdData.ActiveBoundUpdCandidateList )
                sumDelta += Math.Abs( cVar.BoundLoDelta ) +
                    Math.Abs( cVar.BoundUpDelta );

            // The result is zero when both lists are empty or every delta is zero.
            return sumDelta;
        }
    }   // End of GPoolAlgorithm class
}   // End of namespace
