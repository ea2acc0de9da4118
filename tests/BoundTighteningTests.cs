using System;
using System.Collections;
using System.IO;
using PimsGOalgorithm;
using PimsGOexample;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;

/// <summary>
/// Bound tightening on Haverly models whose relaxation is not tight at the start (HP2: HP1 with
/// product X demand 600, optimum 600; HP3: HP1 with crude B cost 13, optimum 750, RLT relaxation
/// 793.75), and the LP stand-in's answer on an LP its presolve wrongly calls infeasible.
/// </summary>
public class BoundTighteningTests : IDisposable
{
	private const double Tol = 1e-6;
	private readonly string dir = Directory.CreateTempSubdirectory("bndtight").FullName;
	private readonly StreamWriter log;

	public BoundTighteningTests() { log = new StreamWriter(Path.Combine(dir, "run.log")); }

	public void Dispose()
	{
		log.Dispose();
		Directory.Delete(dir, true);
	}

	/// <summary>HP1 with product X demand 600; FP_X and FC_X get the demand as bound too, since HP1's 100 would cap X at 200.</summary>
	private static IXLPMgr HP2()
	{
		IXLPMgr m = Program.BuildHaverlyHP1();
		m.IEquationCollection.EqnNameLookup("XDEM").Rhs = 600;
		m.IVariableCollection.VarNameLookup("FP_X").BoundUpper = 600;
		m.IVariableCollection.VarNameLookup("FC_X").BoundUpper = 600;
		return m;
	}

	/// <summary>HP1 with crude B cost 13.</summary>
	private static IXLPMgr HP3()
	{
		IXLPMgr m = Program.BuildHaverlyHP1();
		IXLPEquation obj = m.IEquationCollection.EqnNameLookup("OBJ");
		for (IXLPNonZero nz = m.IMatrix.RowFrstNonZeroObject(obj); nz != null; nz = m.IMatrix.RowNextNonZeroObject())
			if (nz.VariablePtr.Name == "FB_P")
				nz.Coefficient = 13;
		return m;
	}

	/// <summary>The model's relaxation and a GPoolAlgorithm on it, with the example's NLP service when nlp is set.</summary>
	private GPoolAlgorithm Create(IXLPMgr model, GPoolGenerationControl gen, bool nlp, Action<GPoolAlgorithmControl> configure)
	{
		GPoolPreprocess pp = Program.BuildRelaxation(model, gen, log, false);
		GPoolAlgorithmControl ctl = new GPoolAlgorithmControl();
		ctl.IntegrateNLPSolver = nlp;
		ctl.NLPReSolveUpdatePassFrequency = 0;
		ctl.WorkingDir = ctl.SystemDir = dir;
		ctl.LPModelFileStem = ctl.ModelXMPSname = "HP";
		configure(ctl);
		return new GPoolAlgorithm(ctl, pp.XNLPSourceProblem, nlp ? new SlpNLPSolverService() : null, pp.ConvexRlxStructures, new XpressControlData(), log);
	}

	/// <summary>Runs HP3 with the example's NLP service and asserts that the bound reaches the optimum 750.</summary>
	private void AssertHP3ReachesOptimum(Action<GPoolAlgorithmControl> configure)
	{
		GPoolAlgorithm alg = Create(HP3(), new GPoolGenerationControl(), true, configure);
		alg.InitializeGPoolAlgorithm();
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 793.75 - Tol, 793.75 + Tol);
		alg.MultiPassAlgorithm();
		Assert.Equal(GPoolAlgorithmState.eGPoolAlgCompletionStatus.GapWithinTolerance, alg.AlgorithmState.AlgCompletionStatus);
		Assert.True(alg.AlgorithmState.BoundMinMaxPassesCompleted >= 1);
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 750 - 1e-3, 750 + 1e-3);
		alg.FinalizeAlgorithm();
	}

	// Rows of the HP3 relaxation after a pass, cut down: z in [750, 800], x in [0, 1e-13],
	// y in [0, 200], q in [1, 2]; z + x - 15y = 0, 2y + 200q <= 412, -x - 1e-13q <= -1e-13.
	// GLOP's presolve calls it infeasible; the solve without presolve finds the optimum z = 800.
	[Fact]
	public void LPWithTinyEntriesIsSolvedWithoutPresolve()
	{
		XLPMgr model = new XLPMgr();
		IXLPModelBuilder b = model.GetModelBuilderIntf();
		IXLPVariable z = Program.Var(b, "Z", 750, 800), x = Program.Var(b, "X", 0, 1e-13);
		IXLPVariable y = Program.Var(b, "Y", 0, 200), q = Program.Var(b, "Q", 1, 2);
		short eq = (short)XLPEqnType.EqualTo, le = (short)XLPEqnType.LessThanOrEqualTo;
		Program.Row(b, "R1", eq, 0, z, 1.0, x, 1.0, y, -15.0);
		Program.Row(b, "R2", le, 412, y, 2.0, q, 200.0);
		Program.Row(b, "R3", le, -1e-13, x, -1.0, q, -1e-13);
		model.ProcessFullCollection();
		XnlpXpressDataMgr mgr = new XnlpXpressDataMgr(model, new XpressControlData(), "TinyEntries");
		new XpressLPUpdater(mgr.XpressWrapper).UpdateObjCoef(new ObjCoefEdit(z, 1));

		IntPtr p = mgr.XpressWrapper.ProblemPtr;
		Assert.Equal(0, XpressLibWrapper.XPRSmaxim(p, ""));
		int status;
		XpressLibWrapper.XPRSgetintattrib(p, XpressLibWrapper.XPRS_LPSTATUS, out status);
		Assert.Equal(XPRDLL.XPRS_LP_OPTIMAL, status);
		Assert.Equal(800, mgr.XpressWrapper.CurrentObjValue, 6);
		mgr.DestroyMgr();
	}

	// HP2 without RLT rows and without the NLP: the caller's bound 600 becomes the objective cut,
	// and the passes take the relaxation from 1000 down to 600.
	[Fact]
	public void InitialNLPObjBoundBecomesTheObjectiveCut()
	{
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.GenRLTOriginalRows = gen.GenRLTCollateralLinear = 0;
		GPoolAlgorithm alg = Create(HP2(), gen, false, c =>
		{
			c.InitialNLPObjBound = 600;
			c.AlgBoundUpdateControls.OriginalModeCandidateList = true;
		});
		alg.InitializeGPoolAlgorithm();
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 1000 - Tol, 1000 + Tol);
		Assert.InRange(alg.ConvexRlxStructures.ConvexRelaxationXNLP.ObjectiveVar.BoundLower, 600 - Tol, 600 + Tol);
		alg.MultiPassAlgorithm();
		Assert.Equal(GPoolAlgorithmState.eGPoolAlgCompletionStatus.GapWithinTolerance, alg.AlgorithmState.AlgCompletionStatus);
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 600 - 1e-3, 600 + 1e-3);
		alg.FinalizeAlgorithm();
	}

	// With no RLT row dropped, the rows' activity is still evaluated, so the default filter finds
	// candidates.
	[Fact]
	public void RLTActivityIsEvaluatedWithoutDropping()
	{
		AssertHP3ReachesOptimum(c =>
		{
			c.AlgBoundUpdateControls.DropInactiveLRLT = false;
			c.AlgBoundUpdateControls.DropInactiveNRLT = false;
		});
	}

	// Pass 1 takes the first-pass branch of eLargestBndReduction.
	[Fact]
	public void LargestBoundReductionHasAFirstPassList()
	{
		AssertHP3ReachesOptimum(c => c.AlgBoundUpdateControls.FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eLargestBndReduction);
	}

	// At SummaryLevel 3 without an NLP point the comparison with the NLP is skipped.
	[Fact]
	public void SummaryLevel3WithoutNLPSkipsTheNLPCompareTable()
	{
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.SummaryLevel = 3;
		GPoolAlgorithm alg = Create(Program.BuildHaverlyHP1(), gen, false, c => { });
		alg.InitializeGPoolAlgorithm();
		Assert.True(alg.AlgorithmState.AlgorithmInitialized);
		Assert.InRange(alg.AlgorithmState.ConvexRlxObjectiveValue, 400 - Tol, 400 + Tol);
		alg.FinalizeAlgorithm();
	}

	// The bound-update LP time limit from fewer than 20 times: up to 10 keep the default 1000 s;
	// from eleven 5 s times and one of 100 s the 100 is trimmed, giving 4 x mean = 20 s.
	[Fact]
	public void BoundUpdateLPTimeLimitFromFewerThanTwentyTimes()
	{
		GPoolAlgorithm alg = Create(Program.BuildHaverlyHP1(), new GPoolGenerationControl(), false, c => { });
		Assert.Equal(1000, alg.EvalBndUpdMaxLPTime(new ArrayList { 0.2, 0.1, 0.3 }));
		ArrayList times = new ArrayList { 100.0 };
		for (int i = 0; i < 11; i++)
			times.Add(5.0);
		Assert.Equal(20, alg.EvalBndUpdMaxLPTime(times));
	}
}
