using System;
using System.IO;
using PimsGOalgorithm;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;
using static PimsGOexample.Program;

/// <summary>The bound update candidate lists of GPoolAlgorithm, and the bound gradients they are chosen by.</summary>
public class CandidateListTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("candlist").FullName;
	readonly StreamWriter log;

	public CandidateListTests() { log = new StreamWriter(Path.Combine(dir, "run.log")); }

	public void Dispose()
	{
		log.Dispose();
		Directory.Delete(dir, true);
	}

	/// <summary>Takes the model through the caller's pipeline into an initialised GPoolAlgorithm.</summary>
	GPoolAlgorithm Run(IXLPMgr model, INLPSolverService nlp, Action<GPoolAlgBoundUpdControl> configure)
	{
		GPoolPreprocess pp = BuildRelaxation(model, new GPoolGenerationControl(), log, false);
		GPoolAlgorithmControl ctl = new GPoolAlgorithmControl();
		ctl.NLPReSolveUpdatePassFrequency = 0;
		ctl.IntegrateNLPSolver = nlp != null;
		ctl.WorkingDir = dir;
		ctl.LPModelFileStem = ctl.ModelXMPSname = Path.Combine(dir, "m");
		configure(ctl.AlgBoundUpdateControls);
		GPoolAlgorithm alg = new GPoolAlgorithm(ctl, pp.XNLPSourceProblem, nlp, pp.ConvexRlxStructures, new XpressControlData(), log);
		alg.InitializeGPoolAlgorithm();
		return alg;
	}

	static IXLPVariable CRVar(GPoolAlgorithm alg, string name)
	{
		return alg.ConvexRlxStructures.ConvexRelaxationXNLP.IVariableCollection.VarNameLookup(name);
	}

	/// <summary>Maximise F_P + 30 QSULA with F_P QSULA^2 &lt;= 100 (optimum 101.11 at QSULA = 3; no RLT rows).</summary>
	static IXLPMgr BuildXQQ()
	{
		IXLPMgr mgr = new XLPMgr();
		IXLPModelBuilder b = mgr.GetModelBuilderIntf();
		mgr.ModelTitle = "XQQ";
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20);
		IXLPVariable f = Var(b, "F_P", 0, 50);
		IXLPVariable q = Var(b, "QSULA", 1, 3);
		mgr.ObjectiveRow = Row(b, "OBJ", 2, 0, obj, 1.0, f, -1.0, q, -30.0);
		AddProduct(mgr, Row(b, "QQROW", 3, 100), 1.0, f, q, q);
		mgr.ObjectiveVar = obj;
		mgr.ProcessFullCollection();
		return mgr;
	}

	// XCAP makes FP_X an inequality collector, which reaches the cap of 1 in its collector loop.
	[Fact]
	public void CapOnMasterListStillBuildsTheWScreenLists()
	{
		IXLPMgr hp1 = BuildHaverlyHP1();
		IXLPVariableList vars = hp1.IVariableCollection;
		Row(hp1.GetModelBuilderIntf(), "XCAP", 3, 50, vars.VarNameLookup("FP_X"), 1.0, vars.VarNameLookup("FC_Y"), -1.0);
		hp1.ProcessFullCollection();
		GPoolAlgorithm alg = Run(hp1, null, c => c.MaxCandidateVarListSize = 1);
		Assert.Single(alg.AlgBoundUpdData.MasterBoundUpdCandidateList);
		Assert.Equal(alg.ConvexRlxStructures.WVariableList.Count, alg.AlgBoundUpdData.MasterOrigWvarScreenList.Count + alg.AlgBoundUpdData.MasterRLTWvarScreenList.Count);
		alg.MultiPassAlgorithm();
	}

	// Pass 1 of eLargestBndReduction takes each candidate once, also when the list is revised again.
	[Fact]
	public void LargestBoundReductionFirstPassRevisionStartsAnew()
	{
		GPoolAlgorithm alg = Run(BuildHaverlyHP1(), null, c => c.FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eLargestBndReduction);
		alg.ResetBoundUpdatePass();
		int n = alg.AlgBoundUpdData.ActiveBoundUpdCandidateList.Count;
		Assert.True(n > 0);
		alg.ReviseCandidateBoundUpdateList();
		Assert.Equal(n, alg.AlgBoundUpdData.ActiveBoundUpdCandidateList.Count);
	}

	// Pass 1 has no bound reduction factors yet, so the combined criteria's second stage adds none.
	[Fact]
	public void CombinedCriteriaAddNoReductionCandidatesOnPassOne()
	{
		GPoolAlgorithm alg = Run(BuildHaverlyHP1(), null, c =>
		{
			c.FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eLargestBndReduction;
			c.CombineUpdateSelectionCriteria = true;
			c.ObjContributionCriterionThreshold = 1;
		});
		alg.ResetBoundUpdatePass();
		Assert.Empty(alg.AlgBoundUpdData.ActiveBoundUpdCandidateList);
	}

	// HP1 with crude B and both flows to Y fixed at the optimum's 100: under the objective cut 400
	// pass 1 pinches FC_X, the one candidate left, and pass 2's screening lists empty with its list.
	[Fact]
	public void OriginalModeRevisesScreeningListsOfAnEmptyList()
	{
		IXLPMgr hp1 = BuildHaverlyHP1();
		foreach (string name in new[] { "FB_P", "FC_Y", "FP_Y" })
			hp1.IVariableCollection.VarNameLookup(name).BoundLower = hp1.IVariableCollection.VarNameLookup(name).BoundUpper = 100;
		GPoolAlgorithm alg = Run(hp1, null, c => c.OriginalModeCandidateList = true);
		alg.AlgorithmControl.InitialNLPObjBound = 400;
		alg.ResetBoundUpdatePass();
		Assert.Single(alg.AlgBoundUpdData.ActiveAllCandidateScreenList);
		alg.BoundUpdatePass();
		alg.ResetBoundUpdatePass();
		Assert.Empty(alg.AlgBoundUpdData.ActiveBoundUpdCandidateList);
		Assert.Empty(alg.AlgBoundUpdData.ActiveAllCandidateScreenList);
	}

	[Fact]
	public void BoundGradientOfXQQTermTightensQualityLowerBound()
	{
		GPoolAlgorithm alg = Run(BuildXQQ(), new SlpNLPSolverService(), c =>
		{
			c.FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eBoundGradient;
			c.NumberBoundUpdatePasses = 1;
		});
		alg.MultiPassAlgorithm();
		Assert.Equal(2.722, CRVar(alg, "QSULA").BoundLower, 3);
	}

	[Fact]
	public void EnvelopeDualsBringXQQVariablesInWithoutRLTRows()
	{
		GPoolAlgorithm alg = Run(BuildXQQ(), new SlpNLPSolverService(), c =>
			c.FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eVarsInActiveRLTandCE);
		alg.MultiPassAlgorithm();
		Assert.Equal(GPoolAlgorithmState.eGPoolAlgCompletionStatus.GapWithinTolerance, alg.AlgorithmState.AlgCompletionStatus);
		Assert.Equal(101.11, alg.AlgorithmState.ConvexRlxObjectiveValue, 2);
	}
}
