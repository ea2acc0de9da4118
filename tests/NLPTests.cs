using System;
using System.Globalization;
using System.IO;
using PimsGOalgorithm;
using PimsGOexample;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;

/// <summary>The NLP jobs of GPoolAlgorithm on Haverly's HP1, with the SLP stand-in as the NLP solver service.</summary>
public class NLPTests : IDisposable
{
	private readonly string dir = Path.Combine(Path.GetTempPath(), "nlptests_" + Guid.NewGuid().ToString("N"));
	private readonly StreamWriter log;
	private SlpNLPSolverService nlp;

	public NLPTests()
	{
		Directory.CreateDirectory(dir);
		log = new StreamWriter(Path.Combine(dir, "run.log"));
	}

	public void Dispose()
	{
		log.Dispose();
		Directory.Delete(dir, true);
	}

	/// <summary>HP1 through the caller's pipeline, with the default algorithm options and files in the temp folder.</summary>
	private GPoolAlgorithm BuildAlgorithm()
	{
		GPoolPreprocess pp = Program.BuildRelaxation(Program.BuildHaverlyHP1(), new GPoolGenerationControl(), log, false);
		GPoolAlgorithmControl ctl = new GPoolAlgorithmControl();
		ctl.WorkingDir = dir;
		ctl.LPModelFileStem = ctl.ModelXMPSname = Path.Combine(dir, "hp1");
		nlp = new SlpNLPSolverService();
		GPoolAlgorithm ga = new GPoolAlgorithm(ctl, pp.XNLPSourceProblem, nlp, pp.ConvexRlxStructures, new XpressControlData(), log);
		ga.CnvxRlxLPDataMgr = new XnlpXpressDataMgr(pp.ConvexRlxStructures.ConvexRelaxationXNLP, new XpressControlData(), Path.Combine(dir, "hp1cr"));
		return ga;
	}

	private static IXLPVariable CRVar(GPoolAlgorithm ga, string name)
	{
		return ga.ConvexRlxStructures.ConvexRelaxationXNLP.IVariableCollection.VarNameLookup(name);
	}

	[Fact]
	public void MultiStartAndPassesReachGlobalOptimumWithinGap()
	{
		// Multi-start options arrive formatted in the current culture (decimal comma here).
		CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			GPoolAlgorithm ga = BuildAlgorithm();
			// From this start a single local solve ends at the local optimum 100 (pool at 3 % feeding X).
			IXLPVariableList nlpVars = ga.WorkingNLPProblem.IVariableCollection;
			nlpVars.VarNameLookup("QSULPL1").Value = 3;
			nlpVars.VarNameLookup("FA_P").Value = 100;
			nlpVars.VarNameLookup("FP_X").Value = 100;
			ga.InitializeGPoolAlgorithm();
			Assert.Equal(400, ga.AlgorithmState.NLPObjectiveValue, 3);
			Assert.True(CRVar(ga, "_ObjVal").BoundLower >= 400 - 1e-3);
			ga.MultiPassAlgorithm();
			Assert.Equal(400, ga.AlgorithmState.NLPObjectiveValue, 3);
			Assert.True(ga.AlgorithmState.OptimalityGapRelPct <= ga.AlgorithmControl.OptimalityGapStopTolerance);
		}
		finally {
			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = uiCulture;
		}
	}

	[Fact]
	public void InfeasibleLocalSolveKeepsIncumbentAndBestPointRestoresIt()
	{
		GPoolAlgorithm ga = BuildAlgorithm();
		ga.InitializeGPoolAlgorithm();
		double[] best = (double[])ga.AlgNLPData.BestInitialPtArray.Clone();
		// Pool quality fixed at crude A's 3 % with crude B forced in: no mix satisfies the pool balance.
		IXLPVariable q = CRVar(ga, "QSULPL1"), fb = CRVar(ga, "FB_P");
		q.BoundLower = q.BoundUpper = 3;
		fb.BoundLower = 50;
		ga.UpdateAndSolveNonlinearProblem();
		Assert.Equal(eNLPSolverSolutionStatus.NLPSolveStatusLocalInfeasible, nlp.GetSolutionStatus());
		Assert.Equal(400, ga.AlgorithmState.NLPObjectiveValue, 3);
		Assert.Equal(best, ga.AlgNLPData.BestInitialPtArray);
		ga.UpdateNLPWithBestStartingPointAndBounds();
		ga.SolveCurrentNonlinearProblem();
		Assert.Equal(eNLPSolverSolutionStatus.NLPSolveStatusLocalOptimal, nlp.GetSolutionStatus());
		Assert.Equal(400, nlp.GetNLPObjectiveValue(), 3);
	}

	[Fact]
	public void ImprovedSolutionRewritesXmpsWithBoundsAndValuesKeepingBackup()
	{
		GPoolAlgorithm ga = BuildAlgorithm();
		ga.AlgorithmControl.ReWriteXmpsAtSolution = true;
		ga.InitializeGPoolAlgorithm();
		IXLPVariable fa = CRVar(ga, "FA_P");
		fa.BoundUpper = 250;
		fa.Value = 12.5;
		// The model file is only ever replaced, never created.
		Assert.Throws<Exception>(() => ga.UpdateAndWriteNonlinearProblem());
		string mps = Path.Combine(dir, "hp1.mps");
		File.WriteAllText(mps, "old model");
		ga.UpdateAndWriteNonlinearProblem();
		Assert.Equal("old model", File.ReadAllText(mps + ".bak"));
		string text = File.ReadAllText(mps);
		Assert.Contains(" UP BND1".PadRight(22) + "FA_P".PadRight(16) + "  2.500000E+002", text);
		Assert.Contains(" ".PadRight(22) + "FA_P".PadRight(16) + "  1.250000E+001", text);
		Assert.Contains("PRODUCTS", text);
	}
}
