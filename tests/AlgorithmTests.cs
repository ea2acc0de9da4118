using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PimsGOalgorithm;
using PimsGOexample;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;

/// <summary>
/// GPoolAlgorithm on HP1 (global optimum 400) taken through the transformer and preprocessing, with
/// NLP integration off: loading the relaxation LP, the bound update passes, and the switching of
/// RLT and envelope rows out of and back into the LP.
/// </summary>
public class AlgorithmTests : IDisposable
{
	private const short Dropped = (short)EqnInfo.qETSimpleBoundConstraint;
	private const double Tol = 1e-6;
	private readonly string dir = Path.Combine(Path.GetTempPath(), "AlgorithmTests_" + Guid.NewGuid().ToString("N"));
	private readonly StreamWriter log;

	public AlgorithmTests()
	{
		Directory.CreateDirectory(dir);
		log = new StreamWriter(Path.Combine(dir, "run.log"));
	}

	public void Dispose()
	{
		log.Dispose();
		Directory.Delete(dir, true);
	}

	/// <summary>The HP1 relaxation and a GPoolAlgorithm on it, as a caller sets one up.</summary>
	private GPoolAlgorithm Create(Action<GPoolAlgorithmControl> configure = null)
	{
		GPoolGenerationControl gen = new GPoolGenerationControl();
		GPoolPreprocess pp = Program.BuildRelaxation(Program.BuildHaverlyHP1(), gen, log, false);
		GPoolAlgorithmControl ctl = new GPoolAlgorithmControl();
		ctl.NLPReSolveUpdatePassFrequency = 0;
		ctl.IntegrateNLPSolver = false;
		ctl.WorkingDir = dir;
		ctl.LPModelFileStem = "HP1";
		if (configure != null)
			configure(ctl);
		return new GPoolAlgorithm(ctl, pp.XNLPSourceProblem, null, pp.ConvexRlxStructures, new XpressControlData(), log);
	}

	private static IXLPMgr CR(GPoolAlgorithm alg)
	{
		return alg.ConvexRlxStructures.ConvexRelaxationXNLP;
	}

	private static Dictionary<string, double[]> Bounds(GPoolAlgorithm alg)
	{
		Dictionary<string, double[]> b = new Dictionary<string, double[]>();
		foreach (IXLPVariable v in CR(alg).IVariableCollection)
			b[v.Name] = new double[] { v.BoundLower, v.BoundUpper };
		return b;
	}

	/// <summary>
	/// The LP rows agree with the flags: an RLT row is out exactly when it is not ActiveCR, a W
	/// variable's envelope rows are out exactly when it is not Active, W reference counts match the
	/// active rows, and the active row count matches.
	/// </summary>
	private static void AssertRowStateConsistent(GPoolAlgorithm alg)
	{
		ConvexRlxStructures crs = alg.ConvexRlxStructures;
		Dictionary<WVariable, int> refs = new Dictionary<WVariable, int>();
		int outRows = 0;
		foreach (ConvexRlxStructures.RLTrowInfo info in crs.RLTRowInfoList)
		{
			Assert.Equal(info.ActiveCR, info.RLTRow.EqnType != Dropped);
			Assert.Equal(info.ActiveCR, info.BaseEqnTypeEdit == null);
			if (!info.ActiveCR)
				outRows++;
			else
				foreach (WVariable w in info.WVarDependencyList)
					refs[w] = (refs.ContainsKey(w) ? refs[w] : 0) + 1;
		}
		foreach (WVariable w in crs.WVariableList)
		{
			Assert.Equal(refs.ContainsKey(w) ? refs[w] : 0, w.RefCntRLT);
			Assert.True(w.Active || (!w.FromOriginalNLP && w.RefCntRLT == 0), w.Name);
			foreach (IXLPEquation row in w.ConvexEnvelopeRowList)
			{
				Assert.Equal(w.Active, row.EqnType != Dropped);
				if (!w.Active)
					outRows++;
			}
		}
		Assert.Equal(CR(alg).NumEquations - outRows, alg.AlgorithmState.CurrentActiveCRRowCount);
	}

	/// <summary>Records the relaxation bound at the end of each pass of MultiPassAlgorithm.</summary>
	private class PassRecorder : IAlgProgressStatus
	{
		public GPoolAlgorithm Alg;
		public List<double> Bounds = new List<double>();
		public void StepPassProgress() { Bounds.Add(Alg.AlgorithmState.ConvexRlxObjectiveValue); }
		public void SetPassProgessComplete() { Bounds.Add(Alg.AlgorithmState.ConvexRlxObjectiveValue); }
		public void SetMaxPassProgress(int maxval) { }
		public void StepBndUpdProgress() { }
		public void SetBndUpdProgressValue(int progval) { }
		public void SetMaxBndUpdProgress(int maxval) { }
		public void SetBndUpdProgressComplete() { }
		public void ResetPassProgress() { }
		public void ResetBndUpdProgress() { }
		public void SetStatusMessage(string msg) { }
		public void LoadInitialMultiStartObjValues() { }
		public void RefreshProgressGraph() { }
		public bool CheckPassInterrupt() { return false; }
		public void UpdateStatusDisplay() { }
	}

	// drop: the default DropInactiveLRLT (else no dropping, with the original-mode candidate list);
	// analysis: full deactivation and successive reactivation, partial and re-deactivation strategies.
	[Theory]
	[InlineData(false, false, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)]
	[InlineData(false, false, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.IncrementalBndsOnly)]
	[InlineData(false, false, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.Batch)]
	[InlineData(false, false, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.DoNotUpdate)]
	[InlineData(true, false, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)]
	[InlineData(true, true, 0, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)]
	[InlineData(true, true, 1, 0, GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)]
	[InlineData(true, true, 0, 1, GPoolAlgorithmControl.eCRMatrixUpdateMode.Incremental)]
	public void MultiPassTightensBoundsAndNeverRaisesTheRelaxationBound(bool drop, bool analysis, int partial, int reDeactivate,
		GPoolAlgorithmControl.eCRMatrixUpdateMode mode)
	{
		GPoolAlgorithm alg = Create(c =>
		{
			c.AlgBoundUpdateControls.DropInactiveLRLT = drop;
			c.AlgBoundUpdateControls.OriginalModeCandidateList = !drop;
			c.PerformInactiveRLTAnalysisAfterEachBndUpdate = analysis;
			c.CRPartialDeactivationStrategy = partial;
			c.CRSuccRLTReDeactivationStrategy = reDeactivate;
			c.CRMatrixUpdateMode = mode;
		});
		PassRecorder rec = new PassRecorder { Alg = alg };
		alg.AlgorithmProgressMonitor = rec;
		Dictionary<string, double[]> before = Bounds(alg);

		alg.InitializeGPoolAlgorithm();
		Assert.True(alg.AlgorithmState.AlgorithmInitialized);
		double first = alg.AlgorithmState.ConvexRlxObjectiveValue;
		Assert.InRange(first, 400 - Tol, 400 + Tol);
		if (analysis)
			Assert.True(alg.AlgorithmState.FirstCRObjectiveValue > first + 1);  // looser without the RLT rows
		AssertRowStateConsistent(alg);

		alg.MultiPassAlgorithm();
		Assert.NotEqual(GPoolAlgorithmState.eGPoolAlgCompletionStatus.NonOptimal, alg.AlgorithmState.AlgCompletionStatus);
		Assert.True(alg.AlgorithmState.BoundMinMaxPassesCompleted >= 1);
		double last = first;
		foreach (double b in rec.Bounds)
		{
			Assert.InRange(b, 400 - Tol, last + Tol);
			last = b;
		}
		AssertRowStateConsistent(alg);

		// The global optimum (FB_P = FC_Y = FP_Y = 100, QSULPL1 = 1) stays inside the bounds; some
		// bound is tightened unless bounds are not applied to the relaxation.
		Dictionary<string, double[]> after = Bounds(alg);
		double[] opt = { 0, 100, 0, 100, 0, 100, 1 };
		string[] names = { "FA_P", "FB_P", "FC_X", "FC_Y", "FP_X", "FP_Y", "QSULPL1" };
		double narrowed = 0;
		for (int i = 0; i < names.Length; i++)
		{
			Assert.InRange(opt[i], after[names[i]][0] - Tol, after[names[i]][1] + Tol);
			narrowed += (before[names[i]][1] - after[names[i]][1]) + (after[names[i]][0] - before[names[i]][0]);
		}
		if (mode == GPoolAlgorithmControl.eCRMatrixUpdateMode.DoNotUpdate)
			Assert.Equal(0, narrowed);
		else
			Assert.True(narrowed > 1);

		IntPtr prob = alg.CnvxRlxLPDataMgr.XpressWrapper.ProblemPtr;
		alg.FinalizeAlgorithm();
		Assert.NotEqual(0, XpressLibWrapper.XPRSmaxim(prob, ""));
	}

	// A pass stepped by hand ends with the same bounds as BoundUpdatePass, whose screening LPs only
	// skip bound sides that cannot be tightened.
	[Fact]
	public void PassSteppedByHandMatchesScreenedPass()
	{
		Action<GPoolAlgorithmControl> batch = c => c.CRMatrixUpdateMode = GPoolAlgorithmControl.eCRMatrixUpdateMode.Batch;
		GPoolAlgorithm byHand = Create(batch);
		GPoolAlgorithm screened = Create(batch);
		byHand.InitializeGPoolAlgorithm();
		screened.InitializeGPoolAlgorithm();
		Dictionary<string, double[]> before = Bounds(byHand);

		byHand.ResetBoundUpdatePass();
		int n = byHand.AlgBoundUpdData.ActiveBoundUpdCandidateList.Count;
		Assert.True(n > 0);
		while (byHand.AlgorithmState.CurrIdxVarInBoundUpdateList < n)
		{
			byHand.AlgorithmState.CurrIdxVarInBoundUpdateList++;
			Assert.Equal(0, byHand.StepCandidateVariable());
		}
		byHand.BoundUpdatePass();  // screens, steps nothing more, applies the batch
		screened.ResetBoundUpdatePass();
		screened.BoundUpdatePass();

		Dictionary<string, double[]> a = Bounds(byHand);
		Dictionary<string, double[]> b = Bounds(screened);
		bool changed = false;
		foreach (string name in a.Keys)
		{
			Assert.InRange(a[name][0], b[name][0] - 2e-3, b[name][0] + 2e-3);
			Assert.InRange(a[name][1], b[name][1] - 2e-3, b[name][1] + 2e-3);
			changed |= a[name][1] < before[name][1] - 1 || a[name][0] > before[name][0] + 1;
		}
		Assert.True(changed);
		byHand.FinalizeAlgorithm();
		screened.FinalizeAlgorithm();
	}

	// Rows dropped for the bound-update LPs are restored by the next base solve, also when the
	// drop is applied twice in a row.
	[Fact]
	public void BoundUpdateDropsAreRestoredByTheNextBaseSolve()
	{
		GPoolAlgorithm alg = Create();
		alg.InitializeGPoolAlgorithm();
		int all = alg.AlgorithmState.CurrentActiveCRRowCount;
		alg.ResetBoundUpdatePass();
		alg.ResetBoundUpdatePass();

		int droppedRlt = 0;
		foreach (ConvexRlxStructures.RLTrowInfo info in alg.ConvexRlxStructures.RLTRowInfoList)
		{
			bool drop = info.RLTType == ConvexRlxStructures.RLTRowType.rltCollateralLinear && !info.ActiveBndUpd;
			Assert.Equal(drop, info.RLTRow.EqnType == Dropped);
			if (drop)
				droppedRlt++;
		}
		Assert.True(droppedRlt > 0);
		Assert.True(alg.AlgorithmState.CurrentActiveCRRowCount <= all - droppedRlt);

		alg.SolveBaseConvexRelaxation(0);
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 400 - Tol, 400 + Tol);
		Assert.Equal(all, alg.AlgorithmState.CurrentActiveCRRowCount);
		AssertRowStateConsistent(alg);
		alg.FinalizeAlgorithm();
	}

	// The LP rebuilt after a solver failure replaces the caller's manager in both slots and
	// carries on: same relaxation bound, and the next pass runs on it.
	[Fact]
	public void ReloadRebuildsTheLPAndCountsIt()
	{
		GPoolAlgorithm alg = Create();
		XnlpXpressDataMgr supplied = new XnlpXpressDataMgr(CR(alg), new XpressControlData(), Path.Combine(dir, "HP1"));
		alg.CnvxRlxLPDataMgr = supplied;
		alg.InitializeGPoolAlgorithm();
		Assert.Same(supplied, alg.ConvexRlxStructures.CnvxRlxXpressDataMgr);
		alg.ResetBoundUpdatePass();
		alg.BoundUpdatePass();

		alg.LoadInitializeConvexRelaxationLP();
		Assert.Equal(1, alg.AlgorithmState.SevereErrLPReloadCnt);
		Assert.NotSame(supplied, alg.CnvxRlxLPDataMgr);
		Assert.Same(alg.CnvxRlxLPDataMgr, alg.ConvexRlxStructures.CnvxRlxXpressDataMgr);
		Assert.NotEqual(0, XpressLibWrapper.XPRSmaxim(supplied.XpressWrapper.ProblemPtr, ""));

		alg.SolveBaseConvexRelaxation(0);
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 400 - Tol, 400 + Tol);
		alg.ResetBoundUpdatePass();
		alg.BoundUpdatePass();
		Assert.Equal(0, alg.AlgorithmState.LastLPSolverStatus);
		AssertRowStateConsistent(alg);
		alg.FinalizeAlgorithm();
	}

	// A relaxation the LP loader rejects halts the algorithm instead of throwing.
	[Fact]
	public void LoadFailureHaltsInitialization()
	{
		GPoolAlgorithm alg = Create();
		foreach (IXLPEquation e in CR(alg).IEquationCollection)
		{
			e.Index = CR(alg).NumEquations + 5;
			break;
		}
		alg.InitializeGPoolAlgorithm();
		Assert.Equal((int)GPoolAlgorithmState.eGPoolAlgHalt.Halt, alg.AlgorithmState.AlgorithmHalt);
		Assert.False(alg.AlgorithmState.AlgorithmInitialized);
	}
}
