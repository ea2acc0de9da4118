/*
 * Tests the transformer suites and the convex relaxation on the HP1 pooling model and on small
 * hand-built models. The helpers read a row back as coefficients, product counts, activity at the
 * current values, or a tolerance check of that activity against the row's sense. Each test builds
 * a model, runs either a transformer (log stream, then InitializeTargetXNLP, then
 * PerformTransformationSuite) or Program.BuildRelaxation, and compares the result with the source.
 * Several tests then set the columns to a known point, call SetWVariableValue on every W so it
 * equals its product, and require every row and bound to hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PimsGOalgorithm;
using PimsGOexample;
using PimsGOxlp;
using Xunit;

public class RelaxationTests
{
	/// <summary>
	/// SuiteFoldsFixedVariablesIntoTheCopy expects this lookup to give null for a column the suite
	/// removed.
	/// </summary>
	internal static IXLPVariable V(IXLPMgr m, string name) { return m.IVariableCollection.VarNameLookup(name); }

	internal static IXLPEquation E(IXLPMgr m, string name) { return m.IEquationCollection.EqnNameLookup(name); }

	/// <summary>The row's linear coefficients by column name.</summary>
	static Dictionary<string, double> Coefs(IXLPMgr m, IXLPEquation e)
	{
		Dictionary<string, double> d = new Dictionary<string, double>();
		// RowNextNonZeroObject takes no row, so the walk continues from the cursor that
		// RowFrstNonZeroObject set; Dictionary.Add throws if a column name appears twice in the
		// row.
		for (IXLPNonZero nz = m.IMatrix.RowFrstNonZeroObject(e); nz != null; nz = m.IMatrix.RowNextNonZeroObject())
			d.Add(nz.VariablePtr.Name, nz.Coefficient);
		return d;
	}

	/// <summary>The count of the row's products holding each column, by column name.</summary>
	static Dictionary<string, double> NumNonLinears(IXLPMgr m, IXLPEquation e)
	{
		Dictionary<string, double> d = new Dictionary<string, double>();
		// Records the product count held on each linear nonzero; for example, QSULPL1 reads 2 in
		// HP1's PQUAL because it sits in both of that row's products.
		for (IXLPNonZero nz = m.IMatrix.RowFrstNonZeroObject(e); nz != null; nz = m.IMatrix.RowNextNonZeroObject())
			d.Add(nz.VariablePtr.Name, nz.NumNonLinear);
		return d;
	}

	static Dictionary<string, double> Dict(params (string, double)[] coefs)
	{
		// ToDictionary throws on a repeated name, so each column may be listed once.
		return coefs.ToDictionary(c => c.Item1, c => c.Item2);
	}

	/// <summary>Sum of coef * value over the row's nonzeros plus its products at the current values.</summary>
	internal static double Activity(IXLPMgr m, IXLPEquation e)
	{
		double act = 0;
		for (IXLPNonZero nz = m.IMatrix.RowFrstNonZeroObject(e); nz != null; nz = m.IMatrix.RowNextNonZeroObject())
			act += nz.Coefficient * nz.VariablePtr.Value;
		// Each product adds its first constant times its variables' values, and a repeated
		// variable multiplies in again: in QQROW, 1 * F_P * QSULA * QSULA at F_P = 10 and QSULA =
		// 2 gives 40.
		for (IXLPNonLinearity nl = m.INonLinearModel.RowFrstNonLinearityObject(e); nl != null; nl = m.INonLinearModel.RowNextNonLinearityObject())
		{
			double term = nl.FrstNLConst().Value;
			for (IXLPVariable v = nl.FrstVar(); v != null; v = nl.NextVar())
				term *= v.Value;
			act += term;
		}
		return act;
	}

	static bool Holds(IXLPMgr m, IXLPEquation e)
	{
		// The tolerance grows with the right-hand side: rhs 100 allows 1.01e-5, and rhs 0 allows
		// 1e-7.
		double act = Activity(m, e), tol = 1e-7 * (1 + Math.Abs(e.Rhs));
		switch (e.EqnType)
		{
			case (short)XLPEqnType.EqualTo: return Math.Abs(act - e.Rhs) <= tol;
			case (short)XLPEqnType.LessThanOrEqualTo: return act <= e.Rhs + tol;
			case (short)XLPEqnType.GreaterThanOrEqualTo: return act >= e.Rhs - tol;
			// Any other row type counts as holding, so rows without a sense are not checked.
			default: return true;
		}
	}

	/// <summary>Haverly's HP1 global optimum (profit 400).</summary>
	static readonly Dictionary<string, double> HP1Optimum = Dict(("_ObjVal", 400), ("FA_P", 0), ("FB_P", 100),
		("FC_X", 0), ("FC_Y", 100), ("FP_X", 0), ("FP_Y", 100), ("QSULPL1", 1));

	static GPoolPreprocess Relax(IXLPMgr orig, bool copyOnly)
	{
		// Discards all log output; copyOnly is passed straight through to the build.
		return Program.BuildRelaxation(orig, new GPoolGenerationControl(), new StreamWriter(Stream.Null), copyOnly);
	}

	static IXLPMgr Transform(IGPoolTransformer tr, bool bInitialCR)
	{
		// The log stream is set before InitializeTargetXNLP, and the suite only runs after the
		// target exists.
		tr.LogStream = new StreamWriter(Stream.Null);
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(bInitialCR);
		return tr.TransformedXNLPProblem;
	}

	[Fact]
	public void CopyOnlySuiteGivesAPlainCopy()
	{
		IXLPMgr orig = Program.BuildHaverlyHP1();
		GPoolGenerationControl gen = new GPoolGenerationControl();
		// Starts the counter at 3 so the later check shows that the copy-only suite reset it to 0.
		gen.NumAddedTransformationVar = 3;
		IXLPMgr t = Transform(new GPoolTransformer(orig, gen), true);

		Assert.Equal(0, gen.NumAddedTransformationVar);
		Assert.Equal(orig.NumVariables, t.NumVariables);
		Assert.Equal(orig.NumEquations, t.NumEquations);
		foreach (IXLPVariable v in orig.IVariableCollection)
		{
			IXLPVariable c = V(t, v.Name);
			Assert.NotSame(v, c);
			Assert.Equal((v.Index, v.BoundLower, v.BoundUpper, v.NumNZ, v.NumNonLinear), (c.Index, c.BoundLower, c.BoundUpper, c.NumNZ, c.NumNonLinear));
			// Gives the source and the copy the same distinct values, so row activities can be
			// compared term by term.
			v.Value = c.Value = 1.5 * v.Index;
		}
		foreach (IXLPEquation e in orig.IEquationCollection)
		{
			IXLPEquation c = E(t, e.Name);
			Assert.Equal((e.EqnType, e.Rhs, e.NumNZ, e.NumNonLinear), (c.EqnType, c.Rhs, c.NumNZ, c.NumNonLinear));
			Assert.Equal(Coefs(orig, e), Coefs(t, c));
			Assert.Equal(Activity(orig, e), Activity(t, c), 9);
		}
		// In HP1, QSULPL1 has 3 linear nonzeros and appears in 4 product positions; a plain copy
		// must keep both counts.
		Assert.Equal((3, 4), (V(t, "QSULPL1").NumNZ, V(t, "QSULPL1").NumNonLinear));
		Assert.Equal(Dict(("FA_P", 0), ("FB_P", 0), ("FP_X", 1), ("FP_Y", 1), ("QSULPL1", 2)), NumNonLinears(t, E(t, "PQUAL")));
		Assert.Same(E(t, "OBJ"), t.ObjectiveRow);
		Assert.Same(V(t, "_ObjVal"), t.ObjectiveVar);
	}

	[Fact]
	public void SuiteFoldsFixedVariablesIntoTheCopy()
	{
		IXLPMgr orig = Program.BuildHaverlyHP1();
		// Setting both bounds to the same number fixes the column, and the suite (run with false)
		// folds it into the rows of the copy.
		V(orig, "QSULPL1").BoundLower = V(orig, "QSULPL1").BoundUpper = 2;
		V(orig, "FB_P").BoundLower = V(orig, "FB_P").BoundUpper = 100;
		IXLPMgr t = Transform(new GPoolTransformer(orig, new GPoolGenerationControl()), false);

		Assert.Null(V(t, "QSULPL1"));
		// After QSULPL1 is removed, the remaining six columns are renumbered 1 to 6 with no gap.
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, t.IVariableCollection.Cast<IXLPVariable>().Select(v => v.Index));
		// 2*FP_X from the product lands on the row's existing FP_X nonzero
		IXLPEquation xspec = E(t, "XSPEC");
		Assert.Equal(Dict(("FP_X", -0.5), ("FC_X", -0.5)), Coefs(t, xspec));
		Assert.Equal((2, 0), (xspec.NumNZ, xspec.NumNonLinear));
		// -1*FB_P with FB_P = 100 moves to the right-hand side
		Assert.Equal(Dict(("FA_P", -3), ("FP_X", 2), ("FP_Y", 2)), Coefs(t, E(t, "PQUAL")));
		Assert.Equal(100, E(t, "PQUAL").Rhs);
		// the original keeps its products
		Assert.Equal(1, E(orig, "XSPEC").NumNonLinear);
		Assert.NotNull(V(orig, "QSULPL1"));
	}

	[Fact]
	public void OrigSuiteAppliesRbalAndGeneralLinearSubstitutions()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Program.Var(b, "_ObjVal", -1e20, 1e20), a = Program.Var(b, "A", 0, 10),
			bv = Program.Var(b, "B", 0, 10), c = Program.Var(b, "C", 0, 20), d = Program.Var(b, "D", 0, 8),
			q = Program.Var(b, "QXA1", 1, 3);
		orig.ObjectiveRow = Program.Row(b, "OBJ", 2, 0, obj, 1.0, a, -3.0, bv, -1.0, d, -1.0);
		orig.ObjectiveVar = obj;
		Program.Row(b, "RBALC", 2, 0, c, 1.0, a, -1.0, bv, -2.0);	// C = A + 2B
		Program.Row(b, "LINK", 2, 0, d, 1.0, bv, -2.0);				// D = 2B
		Program.Row(b, "CAP", 3, 25, c, 1.0, bv, 1.0, d, 1.0);
		Program.AddProduct(orig, Program.Row(b, "QROW", 3, 0, a, -2.0), 1.0, c, q);
		orig.ProcessFullCollection();

		// Both substitution switches are ints here, while GPoolGenerationControl uses bools for
		// the same passes.
		GPoolTransformerOrig tr = new GPoolTransformerOrig(orig);
		tr.PerformRBALSubstitutions = 1;
		tr.PerformGeneralLinearSubstitutions = 1;
		IXLPMgr t = Transform(tr, false);

		// C and D are gone, together with their defining rows: CAP's C + B + D becomes (A + 2B) +
		// B + 2B = A + 5B, and OBJ's -3A - B - D becomes -3A - 3B.
		Assert.Equal(new[] { "_ObjVal", "A", "B", "QXA1" }, t.IVariableCollection.Cast<IXLPVariable>().Select(v => v.Name));
		Assert.Equal(new[] { "OBJ", "CAP", "QROW" }, t.IEquationCollection.Cast<IXLPEquation>().Select(e => e.Name));
		Assert.Equal(Dict(("A", 1), ("B", 5)), Coefs(t, E(t, "CAP")));
		Assert.Equal(Dict(("_ObjVal", 1), ("A", -3), ("B", -3)), Coefs(t, E(t, "OBJ")));
		Assert.Equal(2, E(t, "QROW").NumNonLinear);
		// D <= 8 with D = 2B tightens B to 4
		Assert.Equal(4, V(t, "B").BoundUpper);
		// the eliminated rows get their indices back
		Assert.True(E(orig, "RBALC").Index > 0 && E(orig, "LINK").Index > 0);

		// The point satisfies the eliminated rows (C = 2 + 2*1 = 4, D = 2*1 = 2), so QROW's -2A +
		// C*Q = -4 + 6 = 2 must match in both models.
		a.Value = 2; bv.Value = 1; c.Value = 4; d.Value = 2; q.Value = 1.5; obj.Value = 9;
		foreach (IXLPVariable v in t.IVariableCollection)
			v.Value = V(orig, v.Name).Value;
		foreach (IXLPEquation e in t.IEquationCollection)
			Assert.Equal(Activity(orig, E(orig, e.Name)), Activity(t, e), 9);

		// Running the same transformer again with true gives all six source columns back, with no
		// substitution.
		Assert.Equal(6, Transform(tr, true).NumVariables);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void HP1RelaxationHasTheExpectedRowsAndHoldsTheOptimum(bool copyOnly)
	{
		GPoolPreprocess pp = Relax(Program.BuildHaverlyHP1(), copyOnly);
		IXLPMgr src = pp.XNLPSourceProblem;
		ConvexRlxStructures crs = pp.ConvexRlxStructures;
		IXLPMgr cr = crs.ConvexRelaxationXNLP;

		// Variable indices start at 1, so the map has one more slot than there are columns, and
		// slot 0 is unused.
		Assert.Equal(src.NumVariables + 1, crs.VarMapOrigToCnvxRlx.Length);
		foreach (IXLPVariable v in src.IVariableCollection)
			Assert.Same(V(cr, v.Name), crs.VarMapOrigToCnvxRlx[v.Index]);
		Assert.Equal(("_ObjVal", 100000.0), (cr.ObjectiveVar.Name, cr.ObjectiveVar.BoundUpper));
		Assert.Same(E(cr, "OBJ"), cr.ObjectiveRow);

		// linear rows as they are, nonlinear rows with the product replaced by its W column
		Assert.Equal(Coefs(src, E(src, "PBAL")), Coefs(cr, E(cr, "PBAL")));
		Assert.Equal(Dict(("FP_X", -2.5), ("FC_X", -0.5), ("WXQ_FP_X_QSULPL1", 1)), Coefs(cr, E(cr, "XSPEC")));
		Assert.Equal(Dict(("FA_P", -3), ("FB_P", -1), ("WXQ_FP_X_QSULPL1", 1), ("WXQ_FP_Y_QSULPL1", 1)), Coefs(cr, E(cr, "PQUAL")));

		// XDEM (<= 100) times (Q - 1): W_FPX + W_FCX - FP_X - FC_X - 100 Q <= -100
		Assert.Equal(new[] { "LRLTLo_QSULPL1_XDEM", "LRLTLo_QSULPL1_YDEM", "LRLTUp_QSULPL1_XDEM", "LRLTUp_QSULPL1_YDEM",
			"LRLT_QSULPL1_OBJ", "LRLT_QSULPL1_PBAL", "NRLTlo_XSPEC", "NRLTlo_YSPEC", "NRLTup_XSPEC", "NRLTup_YSPEC" },
			crs.RLTRowInfoList.Cast<ConvexRlxStructures.RLTrowInfo>().Select(i => i.RLTRow.Name).OrderBy(n => n, StringComparer.Ordinal));
		// The Up rows instead use the factor (Qup - Q) with the same source row.
		IXLPEquation rlt = E(cr, "LRLTLo_QSULPL1_XDEM");
		Assert.Equal(((short)XLPEqnType.LessThanOrEqualTo, -100.0), (rlt.EqnType, rlt.Rhs));
		Assert.Equal(Dict(("WXQ_FP_X_QSULPL1", 1), ("WXQ_FC_X_QSULPL1", 1), ("FP_X", -1), ("FC_X", -1), ("QSULPL1", -100)), Coefs(cr, rlt));

		// McCormick rows of W = FP_X * Q with FP_X in [0, 100] and Q in [1, 3]
		string w = "WXQ_FP_X_QSULPL1";
		(string, double, (string, double)[])[] ce = {
			("_CE1", 0, new[] { (w, -1.0), ("FP_X", 1.0), ("QSULPL1", 0.0) }),
			("_CE2", 300, new[] { (w, -1.0), ("FP_X", 3.0), ("QSULPL1", 100.0) }),
			("_CE3", 0, new[] { (w, 1.0), ("FP_X", -3.0), ("QSULPL1", 0.0) }),
			("_CE4", -100, new[] { (w, 1.0), ("FP_X", -1.0), ("QSULPL1", -100.0) }) };
		foreach ((string suffix, double rhs, (string, double)[] coefs) in ce)
		{
			IXLPEquation row = E(cr, w + suffix);
			Assert.Equal(((short)XLPEqnType.LessThanOrEqualTo, rhs), (row.EqnType, row.Rhs));
			Assert.Equal(Dict(coefs), Coefs(cr, row));
		}
		IEnumerable<WVariable> bilinearW = crs.WVariableList.OfType<BilinearityWVariable>();
		// Seven bilinear W columns, and each has exactly four envelope rows.
		Assert.Equal(7, bilinearW.Count());
		Assert.All(bilinearW, wv => Assert.Equal(4, wv.ConvexEnvelopeRowList.Count));
		WVariable origW = Assert.Single(crs.WVariableList.OfType<WVariable>(), wv => wv.Name == w);
		Assert.Equal(2, crs.WVariableList.OfType<WVariable>().Count(wv => wv.FromOriginalNLP));	// the two source products
		// VariableToWVarListTable maps a relaxation column to an ArrayList of the W variables
		// built on it.
		Assert.Contains(origW, ((ArrayList)crs.VariableToWVarListTable[V(cr, "QSULPL1")]).Cast<WVariable>());

		// the optimum, with every W at its product, is a point of the relaxation
		foreach (KeyValuePair<string, double> kv in HP1Optimum)
			V(cr, kv.Key).Value = kv.Value;
		foreach (WVariable wv in crs.WVariableList)
			wv.SetWVariableValue();
		foreach (IXLPVariable v in cr.IVariableCollection)
			Assert.InRange(v.Value, v.BoundLower - 1e-7, v.BoundUpper + 1e-7);
		foreach (IXLPEquation e in cr.IEquationCollection)
			Assert.True(Holds(cr, e), e.Name);
	}

	[Fact]
	public void RltRowsKeepTheSourceRowRhs()
	{
		IXLPMgr orig = Program.BuildHaverlyHP1();
		// Making XDEM an equality must not change the rhs that its RLT records carry.
		E(orig, "XDEM").EqnType = (short)XLPEqnType.EqualTo;
		ArrayList infos = Relax(orig, true).ConvexRlxStructures.RLTRowInfoList;

		Assert.Contains(infos.Cast<ConvexRlxStructures.RLTrowInfo>(), i => i.OrigRow.Name == "XDEM" && i.OrigRowRhs == 100);
		Assert.All(infos.Cast<ConvexRlxStructures.RLTrowInfo>(), i => Assert.Equal(i.OrigRow.Rhs, i.OrigRowRhs));
	}

	[Fact]
	public void RltRhsUpdateClampsAnInfiniteBoundAsTheBuildDoes()
	{
		ConvexRlxStructures crs = Relax(Program.BuildHaverlyHP1(), true).ConvexRlxStructures;
		IXLPVariable q = V(crs.ConvexRelaxationXNLP, "QSULPL1");
		// 1e20 is the infinite bound, and each right-hand-side update on Q is re-run against it.
		q.BoundUpper = 1e20;
		foreach (RHSValueBoundUpdate upd in ((ArrayList)crs.VariableToMatrixUpdateTable[q]).OfType<RHSValueBoundUpdate>())
			upd.UpdateWithValue();
		// XDEM (<= 100) times (Qup - Q): 100 Qup is clamped as when the row was built
		Assert.Equal(1e20, E(crs.ConvexRelaxationXNLP, "LRLTUp_QSULPL1_XDEM").Rhs);
	}

	[Fact]
	public void MinInfeasFormSlacksEveryEnvelopeRow()
	{
		GPoolPreprocess pp = Relax(Program.BuildHaverlyHP1(), true);
		IXLPMgr cr = pp.ConvexRlxStructures.ConvexRelaxationXNLP;
		// The envelope rows are collected before the min-infeasibility form adds its slack
		// columns, so only the original WXQ rows are counted.
		List<IXLPEquation> envRows = cr.IEquationCollection.Cast<IXLPEquation>().Where(e => e.Name.StartsWith("WXQ")).ToList();

		pp.CreateMinInfeasFormOfConvexRelaxation();

		Assert.Equal("SumInfeasObjVar", cr.ObjectiveVar.Name);
		// The new objective row holds one slack per envelope row, plus its own objective column.
		Assert.Equal(envRows.Count + 1, E(cr, "MinInfeasObjective").NumNZ);
		Assert.All(envRows, e => Assert.Equal(-1.0, Coefs(cr, e)[e.Name + "_Slk"]));
	}

	[Fact]
	public void ProductOfTwoFlowsKeepsBothFactors()
	{
		IXLPMgr orig = new XLPMgr();
		IXLPModelBuilder b = orig.GetModelBuilderIntf();
		IXLPVariable obj = Program.Var(b, "_ObjVal", -1e20, 1e20), a = Program.Var(b, "A", 0, 2), bv = Program.Var(b, "B", 0, 3);
		orig.ObjectiveRow = Program.Row(b, "OBJ", 2, 0, obj, 1.0, a, -1.0, bv, -1.0);
		orig.ObjectiveVar = obj;
		Program.AddProduct(orig, Program.Row(b, "CAP", 3, 4), 1.0, a, bv);
		orig.ProcessFullCollection();
		IXLPMgr cr = Relax(orig, true).ConvexRlxStructures.ConvexRelaxationXNLP;

		// A * B in CAP becomes W = A * B, whose over-estimator -W + 3 A + 2 B <= 6 holds both bounds
		Assert.Equal(Dict(("WXQ_A_B", 1)), Coefs(cr, E(cr, "CAP")));
		// With A in [0, 2] and B in [0, 3], W >= 3A + 2B - 6, which is this row rearranged; it is
		// tight at A = 2, B = 3, W = 6.
		Assert.Equal(Dict(("WXQ_A_B", -1), ("A", 3), ("B", 2)), Coefs(cr, E(cr, "WXQ_A_B_CE2")));
		Assert.Equal(6, E(cr, "WXQ_A_B_CE2").Rhs);
	}

	/// <summary>
	/// With W at the product, every corner and the centre of the box satisfy the four envelope rows,
	/// and each row touches the product at some corner.
	/// </summary>
	static void AssertTrilinearEnvelope(IXLPMgr cr, WVariable w, IXLPVariable[] v)
	{
		Dictionary<IXLPEquation, double> gap = new Dictionary<IXLPEquation, double>();
		// Corners 0 to 7 take each variable's lower or upper bound from bit i of the corner
		// number, and point 8 is the centre of the box.
		for (int corner = 0; corner <= 8; corner++)
		{
			for (int i = 0; i < 3; i++)
				v[i].Value = corner == 8 ? (v[i].BoundLower + v[i].BoundUpper) / 2 : ((corner >> i) & 1) == 0 ? v[i].BoundLower : v[i].BoundUpper;
			w.SetWVariableValue();
			foreach (IXLPEquation e in w.ConvexEnvelopeRowList)
			{
				Assert.True(Holds(cr, e), e.Name + " at point " + corner);
				// Keeps, for each row, the smallest distance from its rhs over all nine points;
				// that minimum must reach 0, so every row touches the product somewhere.
				gap[e] = Math.Min(gap.ContainsKey(e) ? gap[e] : double.MaxValue, Math.Abs(Activity(cr, e) - e.Rhs));
			}
		}
		Assert.All(gap.Values, g => Assert.Equal(0, g, 9));
	}

	[Fact]
	public void TrilinearEnvelopeHoldsOverTheBoxAndFollowsBoundChanges()
	{
		ConvexRlxStructures crs = Relax(BuildTrilinear(), true).ConvexRlxStructures;
		IXLPMgr cr = crs.ConvexRelaxationXNLP;
		TrilinearityWVariable w = Assert.Single(crs.WVariableList.OfType<TrilinearityWVariable>());
		IXLPVariable[] v = { V(cr, "F_P"), V(cr, "QDENA"), V(cr, "QSULA") };

		// TSPEC's three-variable product is replaced by a single trilinear W with coefficient 1.
		Assert.Equal(Dict(("F_P", -10), (w.Name, 1)), Coefs(cr, E(cr, "TSPEC")));
		// the source XQQ term is built on the source bilinear term's W, which is not made twice
		XQQTrilinearityWVariable xqq = Assert.Single(crs.WVariableList.OfType<XQQTrilinearityWVariable>());
		WVariable inner = ((UniqueXQQTrilinearity)xqq.SourceNonlinearTerm).InnerUniqueBilinearTerm.TermWVariable;
		Assert.Same(Assert.Single(crs.WVariableList.OfType<WVariable>(), wv => wv.Name == "WXQ_F_P_QSULA"), inner);
		Assert.True(w.FromOriginalNLP && xqq.FromOriginalNLP && inner.FromOriginalNLP);
		Assert.Equal(Dict((xqq.Name, 1)), Coefs(cr, E(cr, "QQROW")));

		// a point of the model, with every W at its product, holds every row of the relaxation
		V(cr, "_ObjVal").Value = v[0].Value = 10;
		v[1].Value = 3;
		v[2].Value = 2;
		foreach (WVariable wv in crs.WVariableList)
			wv.SetWVariableValue();
		Assert.All(cr.IEquationCollection.Cast<IXLPEquation>(), e => Assert.True(Holds(cr, e), e.Name));
		Assert.Equal(4, w.ConvexEnvelopeRowList.Count);
		// The W bounds are the product of the lower bounds (0*2*1) and the product of the upper
		// bounds (50*4*3).
		Assert.Equal((0.0, 600.0), (w.XNLPVariable.BoundLower, w.XNLPVariable.BoundUpper));
		AssertTrilinearEnvelope(cr, w, v);

		// coefficients, right-hand sides and W bounds follow F_P's bound through its update objects
		v[0].BoundLower = 5;
		v[0].BoundUpper = 20;
		// Every update object registered on F_P is re-run, so coefficients, right-hand sides and W
		// bounds all follow the new range.
		foreach (IMatrixValueUpdate upd in (ArrayList)crs.VariableToMatrixUpdateTable[v[0]])
			upd.UpdateWithValue();
		// With F_P in [5, 20], the bounds become 5*2*1 = 10 and 20*4*3 = 240, and the envelope
		// must still hold at the new corners.
		Assert.Equal((5 * 2 * 1.0, 20 * 4 * 3.0), (w.XNLPVariable.BoundLower, w.XNLPVariable.BoundUpper));
		AssertTrilinearEnvelope(cr, w, v);
	}

	[Fact]
	public void XQQEnvelopeCoefficientsRestoreTheirInitialBounds()
	{
		ConvexRlxStructures crs = Relax(BuildTrilinear(), true).ConvexRlxStructures;
		IXLPVariable q = V(crs.ConvexRelaxationXNLP, "QSULA");
		// Changing Q's lower bound makes UpdateWithValue move each term away from its initial
		// value, so RestoreInitialValues has something to undo.
		q.BoundLower = 2;
		// the _CE2 coefficients hold the midpoint of Q's range, a sum of Q's lower bound and a child
		foreach (NZExpressionUpdate upd in ((ArrayList)crs.VariableToMatrixUpdateTable[q]).OfType<NZExpressionUpdate>())
		{
			upd.UpdateWithValue();
			upd.RestoreInitialValues();
			Assert.Equal(upd.TermInitialValue, upd.TermValue, 9);
		}
	}

	[Fact]
	public void TrilinearWithANegativeLowerBoundThrows()
	{
		// A QSULA lower bound of -1 puts a negative value in the trilinear box, and the relaxation
		// build throws a plain Exception whose message starts with the resource text.
		Exception ex = Assert.Throws<Exception>(() => Relax(BuildTrilinear(-1), true));
		Assert.StartsWith(Strings.UnimplementedTrilinearityEpigraph, ex.Message);
	}

	/// <summary>
	/// A flow F_P in [0, 50] whose spec row holds the three-variable product F_P * QSULA * QDENA, with
	/// QSULA in [qaLo, 3] and QDENA in [2, 4]; two more rows hold F_P * QSULA and F_P * QSULA * QSULA.
	/// The objective is F_P.
	/// </summary>
	static IXLPMgr BuildTrilinear(double qaLo = 1)
	{
		IXLPMgr mgr = new XLPMgr();
		IXLPModelBuilder b = mgr.GetModelBuilderIntf();
		mgr.ModelTitle = "TRI";
		IXLPVariable obj = Program.Var(b, "_ObjVal", -1e20, 1e20);
		IXLPVariable f = Program.Var(b, "F_P", 0, 50);
		IXLPVariable qa = Program.Var(b, "QSULA", qaLo, 3);
		IXLPVariable qb = Program.Var(b, "QDENA", 2, 4);
		IXLPEquation objRow = Program.Row(b, "OBJ", 2, 0, obj, 1.0, f, -1.0);
		// Row type 3 with rhs 0 gives TSPEC: -10 F_P plus the product <= 0.
		IXLPEquation spec = Program.Row(b, "TSPEC", 3, 0, f, -10.0);
		Program.AddProduct(mgr, spec, 1.0, f, qa, qb);
		Program.AddProduct(mgr, Program.Row(b, "BROW", 3, 80), 1.0, f, qa);
		Program.AddProduct(mgr, Program.Row(b, "QQROW", 3, 100), 1.0, f, qa, qa);
		mgr.ObjectiveRow = objRow;
		mgr.ObjectiveVar = obj;
		// Runs only after all rows and products are added, so the manager's collections reflect
		// the finished model.
		mgr.ProcessFullCollection();
		return mgr;
	}
}
