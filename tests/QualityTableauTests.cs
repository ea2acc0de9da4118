using System;
using System.IO;
using System.Text;
using PimsGOalgorithm;
using PimsGOexample;
using PimsGOxlp;
using Xunit;
using static PimsGOexample.Program;

/// <summary>Quality bounds from the tableau file &lt;model&gt;_pooltemp.dat (QualityBoundEvaluator).</summary>
public class QualityTableauTests : IDisposable
{
	const float N = 1e20f;	// "no value" in the file

	readonly string dir = Directory.CreateTempSubdirectory("pooltemp").FullName;

	public void Dispose() { Directory.Delete(dir, true); }

	/// <summary>
	/// Writes a _pooltemp.dat in the layout the reader expects. Pool PL1 blends crudes CRA and CRB
	/// (sulphur 2.75 and 1.25; density 0.875 for both, so DEN is pinched). Product X takes PL1 through an
	/// indirect entry (999) and crude CRC (sulphur crcToX); product Y takes stream TRT, made from PL1 by
	/// the pcalc V = 0.5 x + 0.25, through a pcalc entry (998) and CRC. pcalcRows 0 leaves out the pcalc.
	/// </summary>
	static void WriteTableau(string file, float crcToX = 2f, int pcalcRows = 1)
	{
		string[] cols = { "RHS", "MIN", "MAX", "COUNT", "SPL1CRA", "SPL1CRB", "BPRXPL1", "BPRXCRC", "BPRYTRT", "BPRYCRC" };
		string[] rows = { "RBALPL1", "RSULPL1", "RDENPL1", "RBALPRX", "RSULPRX", "RBALPRY", "RSULPRY" };
		float[][] vals = {
			new[] { 0, N, N, 2, 1, 1, N, N, N, N },
			new[] { 0, 1.25f, 2.75f, 2, 2.75f, 1.25f, N, N, N, N },
			new[] { 0, .875f, .875f, 2, .875f, .875f, N, N, N, N },
			new[] { 0, N, N, 2, N, N, 1, 1, N, N },
			new[] { 0, N, N, 2, N, N, 999, crcToX, N, N },
			new[] { 0, N, N, 2, N, N, N, N, 1, 1 },
			new[] { 0, N, N, 2, N, N, N, N, 998, 2 } };
		using (BinaryWriter w = new BinaryWriter(File.Create(file)))
		{
			w.Write(rows.Length);
			w.Write(cols.Length);
			foreach (string s in rows) w.Write(s.PadRight(8).ToCharArray());
			foreach (string s in cols) w.Write(s.PadRight(8).ToCharArray());
			foreach (float[] r in vals)
				foreach (float v in r) w.Write(v);
			w.Write(pcalcRows);
			w.Write(1);
			if (pcalcRows > 0) w.Write("TRTPL1".PadRight(8).ToCharArray());
			w.Write("SUL".PadRight(8).ToCharArray());
			if (pcalcRows > 0) { w.Write(0.5f); w.Write(0.25f); }
		}
	}

	/// <summary>
	/// HP1 (Program.BuildHaverlyHP1) with refinery names: crudes CRA and CRB (sulphur 3 and 1) into pool PL1
	/// (streams S...), PL1 and crude CRC into products X and Y (blends B...), the pool's sulphur QSULPL1 in
	/// row RSULPL1 and its density QDENPL1 (0.875 from both crudes) in row RDENPL1.
	/// </summary>
	static IXLPMgr BuildModel()
	{
		IXLPMgr mgr = new XLPMgr();
		IXLPModelBuilder b = mgr.GetModelBuilderIntf();
		mgr.ModelTitle = "TABMDL";
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20);
		IXLPVariable fa = Var(b, "SPL1CRA", 0, 300);
		IXLPVariable fb = Var(b, "SPL1CRB", 0, 300);
		IXLPVariable fcx = Var(b, "BPRXCRC", 0, 100);
		IXLPVariable fcy = Var(b, "BPRYCRC", 0, 200);
		IXLPVariable fpx = Var(b, "BPRXPL1", 0, 100);
		IXLPVariable fpy = Var(b, "BPRYPL1", 0, 200);
		IXLPVariable qs = Var(b, "QSULPL1", 1, 3);
		IXLPVariable qd = Var(b, "QDENPL1", 0.8, 0.9);
		IXLPEquation objRow = Row(b, "OBJ", 2, 0, obj, 1.0, fpx, -9.0, fpy, -15.0, fa, 6.0, fb, 16.0, fcx, 1.0, fcy, -5.0);
		Row(b, "RBALPL1", 2, 0, fa, 1.0, fb, 1.0, fpx, -1.0, fpy, -1.0);
		IXLPEquation sul = Row(b, "RSULPL1", 2, 0, fa, -3.0, fb, -1.0);
		AddProduct(mgr, sul, 1.0, fpx, qs);
		AddProduct(mgr, sul, 1.0, fpy, qs);
		IXLPEquation den = Row(b, "RDENPL1", 2, 0, fa, -0.875, fb, -0.875);
		AddProduct(mgr, den, 1.0, fpx, qd);
		AddProduct(mgr, den, 1.0, fpy, qd);
		Row(b, "XDEM", 3, 100, fpx, 1.0, fcx, 1.0);
		Row(b, "YDEM", 3, 200, fpy, 1.0, fcy, 1.0);
		IXLPEquation xspec = Row(b, "XSPEC", 3, 0, fpx, -2.5, fcx, -0.5);
		AddProduct(mgr, xspec, 1.0, fpx, qs);
		IXLPEquation yspec = Row(b, "YSPEC", 3, 0, fpy, -1.5, fcy, 0.5);
		AddProduct(mgr, yspec, 1.0, fpy, qs);
		mgr.ObjectiveRow = objRow;
		mgr.ObjectiveVar = obj;
		mgr.ProcessFullCollection();
		return mgr;
	}

	[Fact]
	public void TransformerFixesPinchedQualityAndTightensTheOther()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.PerformPinchedQualityBndAnalysis = true;
		gen.PerformFixedVariableEliminations = false;	// these passes would drop the fixed quality,
		gen.PerformGenLinSubstitutions = false;			// which is in no row any more
		gen.ModelNameRoot = Path.Combine(dir, "TABMDL");
		IGPoolTransformer tr = new GPoolTransformer(BuildModel(), gen);
		tr.LogStream = StreamWriter.Null;
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(false);
		IXLPMgr t = tr.TransformedXNLPProblem;
		IXLPVariable qs = t.IVariableCollection.VarNameLookup("QSULPL1");
		IXLPVariable qd = t.IVariableCollection.VarNameLookup("QDENPL1");
		Assert.Equal(new[] { 1.25, 2.75 }, new[] { qs.BoundLower, qs.BoundUpper });
		Assert.Equal(new[] { 0.875, 0.875 }, new[] { qd.BoundLower, qd.BoundUpper });
		Assert.Equal((int)eXmpsVariableStatus.Fixed, qd.Status);
		Assert.Null(t.IEquationCollection.EqnNameLookup("RDENPL1"));
		Assert.NotNull(t.IEquationCollection.EqnNameLookup("RSULPL1"));
	}

	/// <summary>
	/// Takes the model through the relaxation into GPoolAlgorithm with detailed quality updates from
	/// dir/TABMDL_pooltemp.dat, initialises it and runs the given number of passes; returns the log.
	/// </summary>
	string RunAlgorithm(int passes, out GPoolAlgorithm alg)
	{
		MemoryStream mem = new MemoryStream();
		StreamWriter log = new StreamWriter(mem);
		GPoolPreprocess pp = BuildRelaxation(BuildModel(), new GPoolGenerationControl(), log, false);
		GPoolAlgorithmControl ctl = new GPoolAlgorithmControl();
		ctl.IntegrateNLPSolver = false;
		ctl.WorkingDir = dir;
		ctl.ModelXMPSname = "TABMDL";
		ctl.LPModelFileStem = Path.Combine(dir, "TABMDL");
		ctl.AlgBoundUpdateControls.NumberBoundUpdatePasses = passes;
		ctl.AlgBoundUpdateControls.DropInactiveLRLT = false;
		ctl.AlgBoundUpdateControls.OriginalModeCandidateList = true;
		ctl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates = true;
		alg = new GPoolAlgorithm(ctl, pp.XNLPSourceProblem, null, pp.ConvexRlxStructures, new XpressControlData(), log);
		alg.InitializeGPoolAlgorithm();
		if (passes > 0) alg.MultiPassAlgorithm();
		alg.FinalizeAlgorithm();
		return Encoding.UTF8.GetString(mem.ToArray());
	}

	// The tableau's crude sulphur (2.75, 1.25) is narrower than the model's (3, 1), so the relaxation's
	// LPs leave QSULPL1 wider than the tableau does after the pass.
	[Fact]
	public void AlgorithmTightensQualityBoundsFromTableauAfterPass()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		GPoolAlgorithm alg;
		string log = RunAlgorithm(1, out alg);
		IXLPVariable qs = alg.ConvexRlxStructures.ConvexRelaxationXNLP.IVariableCollection.VarNameLookup("QSULPL1");
		Assert.Equal(new[] { 1.25, 2.75 }, new[] { qs.BoundLower, qs.BoundUpper });
		Assert.Contains(Strings.QualityVariableBoundsUpdate + Environment.NewLine + Environment.NewLine + " ... QSULPL1", log);
		Assert.Contains(string.Format(Strings.QualityVarFixed, "QDENPL1", 0.875), log);
		Assert.Contains(Strings.QualityBoundUpdateFromTablueaSummary, log);
		Assert.Contains(string.Format(Strings.UpdatedBoundStats, 1, 1, 100, 1, 1, 100), log);
	}

	// QSULPL1 is the tableau list's entry 0: it is screened like the others and made active.
	[Fact]
	public void FirstQualityTableauEntryIsScreened()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		GPoolAlgorithm alg;
		RunAlgorithm(1, out alg);
		IXLPVariable qs = alg.ConvexRlxStructures.ConvexRelaxationXNLP.IVariableCollection.VarNameLookup("QSULPL1");
		Assert.Same(qs, ((BoundUpdateCandidateVarEntry)alg.AlgBoundUpdData.QualTableauBndUpdList[0]).XNLPVar);
		Assert.Contains(alg.AlgBoundUpdData.MasterAllCandidateScreenList.ToArray(), e => ((BoundUpdateCandidateVarEntry)e).XNLPVar == qs);
		Assert.Equal(1, qs.Active);
	}

	[Fact]
	public void AlgorithmWithoutTableauFileSwitchesDetailedUpdatesOff()
	{
		GPoolAlgorithm alg;
		string log = RunAlgorithm(0, out alg);
		Assert.False(alg.AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates);
		Assert.Contains(string.Format(Strings.PoolTempFileNotExist, Path.Combine(dir, "TABMDL_pooltemp.dat")), log);
	}

	[Fact]
	public void EvaluatorBlendsDirectIndirectAndPCalcEntries()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		QualityBoundEvaluator ev = new QualityBoundEvaluator();
		ev.LogStream = StreamWriter.Null;
		Assert.Equal(0, ev.InitializeQualityBoundEvaluator(dir, "TABMDL"));
		string[] flows = { "SPL1CRA", "SPL1CRB", "BPRXPL1", "BPRXCRC", "BPRYTRT", "BPRYCRC" };
		int[] upd = new int[5], incid = new int[6];
		ev.SetVariableOrder(flows, new[] { "QSULPL1", "QDENPL1", "QSULPRX", "QSULPRY", "QVISPL1" }, upd, incid);
		Assert.Equal(new[] { 1, -1, 1, 1, 0 }, upd);
		Assert.Equal(new[] { 3, 3, 1, 1, 1, 1 }, incid);	// PL1's crudes count again for X and Y

		double[] lo = { 1, 0.8, 0, 0, 7 }, up = { 3, 0.9, 5, 5, 9 };
		ev.EvaluateQualityBounds(new double[] { 10, 10, 0, 50, 0, 0 }, new double[] { 100, 100, 100, 100, 100, 100 }, lo, up);
		double plLo = (2.75 * 10 + 1.25 * 100) / 110, plUp = (2.75 * 100 + 1.25 * 10) / 110;
		double[] expLo = { plLo, 0.875, (plLo * 100 + 2 * 50) / 150, 0.5 * plLo + 0.25, 7 };
		double[] expUp = { plUp, 0.875, (plUp * 100 + 2 * 50) / 150, 2, 9 };
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal(expLo[i], lo[i], 6);
			Assert.Equal(expUp[i], up[i], 6);
		}
		double fixedValue;
		Assert.Equal(0, ev.GetFixedQualityValue(1, out fixedValue));
		Assert.Equal(0.875, fixedValue);
	}

	// BPRXCRC is in X's sulphur row but in no caller flow: it is left out of the tally.
	[Fact]
	public void FlowOrderSkipsTableauColumnsNoFlowMapsTo()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		QualityBoundEvaluator ev = new QualityBoundEvaluator();
		ev.LogStream = StreamWriter.Null;
		ev.InitializeQualityBoundEvaluator(dir, "TABMDL");
		int[] upd = new int[1], incid = new int[3];
		Assert.Equal(0, ev.SetVariableOrder(new[] { "SPL1CRA", "SPL1CRB", "BPRXPL1" }, new[] { "QSULPRX" }, upd, incid));
		Assert.Equal(new[] { 1, 1, 1 }, incid);
	}

	[Theory]
	[InlineData(999f, 1, "CouldntResolveIndirectRowRef", "SULCRC")]
	[InlineData(2f, 0, "CouldntFindPCalcEntry", "TRTSUL")]
	public void ReaderRejectsUnresolvedReferences(float crcToX, int pcalcRows, string message, string key)
	{
		WriteTableau(Path.Combine(dir, "T_pooltemp.dat"), crcToX, pcalcRows);
		Exception e = Assert.Throws<Exception>(() => new QualityBoundEvaluator().InitializeQualityBoundEvaluator(dir, "T"));
		Assert.Equal(string.Format(Strings.ResourceManager.GetString(message), key), e.Message);
	}
}
