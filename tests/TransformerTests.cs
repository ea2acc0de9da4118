using System;
using System.IO;
using System.Linq;
using PimsGOalgorithm;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;
using static PimsGOexample.Program;
using static RelaxationTests;

/// <summary>
/// The transformers' substitutions and the relaxation of ranged rows keep the model; each
/// case is a small model taken through the transformer and the relaxation as the example joins them.
/// </summary>
public class TransformerTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("transformer").FullName;

	public void Dispose() { Directory.Delete(dir, true); }

	static GPoolPreprocess Relax(IXLPMgr orig, GPoolGenerationControl gen)
	{
		return BuildRelaxation(orig, gen, StreamWriter.Null, false);
	}

	/// <summary>The LP maximum of the model's objective variable; NaN when the LP is not optimal.</summary>
	static double MaxLP(IXLPMgr m)
	{
		XnlpXpressDataMgr lp = new XnlpXpressDataMgr(m, new XpressControlData(), "transformer");
		IntPtr p = lp.XpressWrapper.ProblemPtr;
		XpressLibWrapper.XPRSchgobj(p, 1, new[] { m.ObjectiveVar.Index - 1 }, new[] { 1.0 });
		XpressLibWrapper.XPRSmaxim(p, "b");
		int status;
		XpressLibWrapper.XPRSgetintattrib(p, XpressLibWrapper.XPRS_LPSTATUS, out status);
		double obj = status == XPRDLL.XPRS_LP_OPTIMAL ? lp.XpressWrapper.CurrentObjValue : double.NaN;
		lp.DestroyMgr();
		return obj;
	}

	// RBALC gives C = A + 2B, so CAP's C + B is A + 3B; LNK gives QPY = 1 * QSULPL1, so
	// FP_Y*QPY*QPY keeps its coefficient 1 (r^2, not 2r); DEF gives S = 1 * X*Y, so Z*S*S likewise.
	[Fact]
	public void SubstitutedRowsKeepTheirValues()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20), a = Var(b, "A", 0, 10), bv = Var(b, "B", 0, 10),
			c = Var(b, "C", 0, 100), fx = Var(b, "FP_X", 0, 100), fy = Var(b, "FP_Y", 0, 200), qpy = Var(b, "QPY", 1, 3),
			q = Var(b, "QSULPL1", 1, 3), s = Var(b, "S", 0, 5), x = Var(b, "X", 1, 2), y = Var(b, "Y", 1, 2), z = Var(b, "Z", 0, 10);
		orig.ObjectiveRow = Row(b, "OBJ", 2, 0, obj, 1.0, a, -1.0, z, -1.0);
		orig.ObjectiveVar = obj;
		Row(b, "RBALC", 2, 0, c, 1.0, a, -1.0, bv, -2.0);
		Row(b, "CAP", 3, 25, c, 1.0, bv, 1.0);
		Row(b, "LNK", 2, 0, qpy, 1.0, q, -1.0);
		AddProduct(orig, Row(b, "XQ", 3, 250), 1.0, fx, q);
		AddProduct(orig, Row(b, "YQQ", 3, 1800), 1.0, fy, qpy, qpy);
		AddProduct(orig, Row(b, "DEF", 2, 0, s, 1.0), -1.0, x, y);
		AddProduct(orig, Row(b, "ZSS", 3, 100), 1.0, z, s, s);
		orig.ProcessFullCollection();
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.PerformRBALSubstitutions = gen.PerformNLReplacements = true;
		GPoolTransformer tr = new GPoolTransformer(orig, gen);
		tr.LogStream = StreamWriter.Null;
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(false);
		IXLPMgr t = tr.TransformedXNLPProblem;

		Assert.Equal(new[] { "OBJ", "CAP", "XQ", "YQQ", "ZSS" }, t.IEquationCollection.Cast<IXLPEquation>().Select(e => e.Name));
		// a point that satisfies the eliminated rows
		double[] values = { 7, 2, 1, 4, 10, 20, 1.5, 1.5, 3, 1.5, 2, 5 };
		foreach ((IXLPVariable v, double val) in new[] { obj, a, bv, c, fx, fy, qpy, q, s, x, y, z }.Zip(values))
			v.Value = val;
		foreach (IXLPVariable v in t.IVariableCollection)
			v.Value = V(orig, v.Name).Value;
		foreach (IXLPEquation e in t.IEquationCollection)
			Assert.Equal(Activity(orig, E(orig, e.Name)), Activity(t, e), 9);
	}

	// DEF: S + X*QY = 0 with S in [-3, -1] is kept, as -X*QY spans [-4, -1], so the
	// relaxation of max 1 - S stays at 4; S = -2 D with S in [0, 16] maps D into [-8, 0].
	[Fact]
	public void NegativeReplacementCoefficientKeepsTheBoundsInOrder()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20), s = Var(b, "S", -3, -1);
		orig.ObjectiveRow = Row(b, "OBJ", 2, 1, obj, 1.0, s, 1.0);
		orig.ObjectiveVar = obj;
		AddProduct(orig, Row(b, "DEF", 2, 0, s, 1.0), 1.0, Var(b, "X", 1, 2), Var(b, "QY", 1, 2));
		orig.ProcessFullCollection();
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.PerformNLReplacements = true;
		Assert.Equal(4, MaxLP(Relax(orig, gen).ConvexRlxStructures.ConvexRelaxationXNLP), 6);

		orig = new XLPMgr();
		b = orig.GetModelBuilderIntf();
		s = Var(b, "S", 0, 16);
		Row(b, "LINK", 2, 0, s, 1.0, Var(b, "D", -10, 0), 2.0);
		Row(b, "CAP", 3, 12, s, 1.0);
		orig.ProcessFullCollection();
		GPoolTransformerOrig trOrig = new GPoolTransformerOrig(orig);
		trOrig.PerformGeneralLinearSubstitutions = 1;
		trOrig.PerformTransformationSuite(false);
		IXLPVariable d = V(trOrig.TransformedXNLPProblem, "D");
		Assert.Equal((-8.0, 0.0), (d.BoundLower, d.BoundUpper));
	}

	// A tableau covering pool PL2 only leaves HP1's QSULPL1 (R row RSULPL1) alone, so the
	// relaxation still gives 400.
	[Fact]
	public void PinchedQualityStepLeavesAQualityOutsideTheTableauAlone()
	{
		const float N = 1e20f;
		using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, "HP1_pooltemp.dat"))))
		{
			w.Write(2);
			w.Write(6);
			foreach (string name in new[] { "RBALPL2", "RSULPL2", "RHS", "MIN", "MAX", "COUNT", "SPL2CRA", "SPL2CRB" })
				w.Write(name.PadRight(8).ToCharArray());
			foreach (float v in new[] { 0, N, N, 2, 1, 1, 0, 1, 3, 2, 3, 1 })
				w.Write(v);
			w.Write(0);	// no pcalc rows or columns
			w.Write(0);
		}
		IXLPMgr orig = BuildHaverlyHP1();
		E(orig, "PQUAL").Name = "RSULPL1";
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.PerformPinchedQualityBndAnalysis = true;
		gen.ModelNameRoot = Path.Combine(dir, "HP1");
		Assert.Equal(400, MaxLP(Relax(orig, gen).ConvexRlxStructures.ConvexRelaxationXNLP), 6);
	}

	// HP1 with XLINK: FP_X - FC_X in [-50, 0] and TOT: FA_P + FB_P + FC_X + FC_Y in [0, 400].
	// The optimum holds every relaxation row (XLINK's RLT rows use each half-row's rhs), and the
	// min-infeasibility form, which splits both ranged rows, solves to 0.
	[Fact]
	public void RangedRowsKeepTheirRangeInTheRelaxation()
	{
		IXLPMgr orig = BuildHaverlyHP1();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		Row(b, "XLINK", 3, 0, V(orig, "FP_X"), 1.0, V(orig, "FC_X"), -1.0).Range = 50;
		Row(b, "TOT", 3, 400, V(orig, "FA_P"), 1.0, V(orig, "FB_P"), 1.0, V(orig, "FC_X"), 1.0, V(orig, "FC_Y"), 1.0).Range = 400;
		orig.ProcessFullCollection();
		GPoolPreprocess pp = Relax(orig, new GPoolGenerationControl());
		IXLPMgr cr = pp.ConvexRlxStructures.ConvexRelaxationXNLP;

		foreach ((string name, double val) in new[] { ("_ObjVal", 400.0), ("FB_P", 100.0), ("FC_Y", 100.0), ("FP_Y", 100.0), ("QSULPL1", 1.0) })
			V(cr, name).Value = val;
		foreach (WVariable w in pp.ConvexRlxStructures.WVariableList)
			w.SetWVariableValue();
		foreach (IXLPEquation e in cr.IEquationCollection)
			Assert.True(Activity(cr, e) >= e.RhsLo - 1e-7 && Activity(cr, e) <= e.RhsUp + 1e-7, e.Name);

		pp.CreateMinInfeasFormOfConvexRelaxation();
		Assert.Equal(0, MaxLP(cr), 6);
	}

	// A = 0.5 B and B = 0.5 C map A's [0, 8] onto C as [0, 32].
	// OUT: A - 0.5 C = 0 ends both chains at C (0.25 C - 0.5 C), so no rule C = C is added and
	// the row stays on C.
	[Fact]
	public void GeneralLinearChainsMapBoundsAndKeepARowEndingOnOneVariable()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable a = Var(b, "A", 0, 8), bv = Var(b, "B", 0, 100), c = Var(b, "C", 0, 100);
		Row(b, "L1", 2, 0, a, 1.0, bv, -0.5);
		Row(b, "L2", 2, 0, bv, 1.0, c, -0.5);
		Row(b, "OUT", 2, 0, a, 1.0, c, -0.5);
		orig.ProcessFullCollection();
		GPoolTransformerOrig tr = new GPoolTransformerOrig(orig);
		tr.PerformGeneralLinearSubstitutions = 1;
		tr.PerformTransformationSuite(false);
		IXLPMgr t = tr.TransformedXNLPProblem;

		Assert.Equal((0.0, 32.0), (V(t, "C").BoundLower, V(t, "C").BoundUpper));
		V(t, "C").Value = 4;
		Assert.Equal(-1, Activity(t, E(t, "OUT")), 9);
	}

	// RBALD has no unit term (no collector) and stays a row in both
	// transformers; LINK holds RBALC's collector C, which the general linear pass passes over
	// without a log stream.
	[Fact]
	public void RbalRowWithoutACollectorStaysARow()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20), a = Var(b, "A", 0, 10), bv = Var(b, "B", 0, 10),
			c = Var(b, "C", 0, 100), d = Var(b, "D", 0, 10), e = Var(b, "E", 0, 10), f = Var(b, "F", 0, 10);
		orig.ObjectiveRow = Row(b, "OBJ", 2, 0, obj, 1.0, d, -1.0, f, -1.0);
		orig.ObjectiveVar = obj;
		Row(b, "RBALC", 2, 0, c, 1.0, a, -1.0, bv, -1.0);
		Row(b, "RBALD", 2, -10, d, -1.0, c, -1.0, e, -1.0);
		Row(b, "LINK", 2, 0, c, 1.0, f, -2.0);
		orig.ProcessFullCollection();
		GPoolTransformerOrig trOrig = new GPoolTransformerOrig(orig);
		trOrig.PerformRBALSubstitutions = trOrig.PerformGeneralLinearSubstitutions = 1;
		trOrig.PerformTransformationSuite(false);
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.PerformRBALSubstitutions = true;
		GPoolTransformer tr = new GPoolTransformer(orig, gen);
		tr.LogStream = StreamWriter.Null;
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(false);

		double[] values = { 7.5, 1, 2, 3, 4, 3, 1.5 };
		foreach ((IXLPVariable v, double val) in new[] { obj, a, bv, c, d, e, f }.Zip(values))
			v.Value = val;
		foreach (IXLPMgr t in new[] { trOrig.TransformedXNLPProblem, tr.TransformedXNLPProblem })
		{
			Assert.Equal(new[] { "OBJ", "RBALD", "LINK" }, t.IEquationCollection.Cast<IXLPEquation>().Select(r => r.Name));
			foreach (IXLPVariable v in t.IVariableCollection)
				v.Value = V(orig, v.Name).Value;
			foreach (IXLPEquation r in t.IEquationCollection)
				Assert.Equal(Activity(orig, E(orig, r.Name)), Activity(t, r), 9);
		}
	}

	// X <= 4 fixes X in [4, 10] at 4, and X >= 3 after it keeps 4, so OBJ's
	// -X moves 4 to the right-hand side.
	[Fact]
	public void SingletonRowsFixAVariableAtItsBound()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20), x = Var(b, "X", 4, 10);
		orig.ObjectiveRow = Row(b, "OBJ", 2, 0, obj, 1.0, x, -1.0, Var(b, "Y", 0, 10), -1.0);
		orig.ObjectiveVar = obj;
		Row(b, "XUP", 3, 4, x, 1.0);
		Row(b, "XLO", 4, 3, x, 1.0);
		orig.ProcessFullCollection();
		GPoolTransformer tr = new GPoolTransformer(orig, new GPoolGenerationControl());
		tr.LogStream = StreamWriter.Null;
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(false);

		Assert.Equal(4, E(tr.TransformedXNLPProblem, "OBJ").Rhs);
	}
}
