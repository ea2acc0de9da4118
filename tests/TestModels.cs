using System.IO;
using PimsGOalgorithm;
using PimsGOxlp;

/// <summary>Small models for the tests, built with the model builder as a caller would.</summary>
internal static class TestModels
{
	/// <summary>Adds a product term coef * vars[0] * vars[1] ... to a row.</summary>
	internal static void AddProduct(IXLPMgr mgr, IXLPEquation row, double coef, params IXLPVariable[] vars)
	{
		IXLPNonLinearity nln = ((IXLPNonLinearityList)mgr.INonLinearModel).CreateNonLinearityObject(1);
		nln.EquationPtr = row;
		nln.AddNLConstantObject(coef);
		foreach (IXLPVariable v in vars)
			nln.AddVariableObject(v);
		mgr.GetModelBuilderIntf().AddNonLinearity(nln);
	}

	internal static IXLPVariable Var(IXLPModelBuilder b, string name, double lo, double up)
	{
		IXLPVariable v = b.MakeAddReturnVariableNew(name);
		v.BoundLower = lo;
		v.BoundUpper = up;
		return v;
	}

	internal static IXLPEquation Row(IXLPModelBuilder b, string name, short eqnType, double rhs, params object[] terms)
	{
		IXLPEquation e = b.MakeAddReturnEquationNew(name);
		e.EqnType = eqnType;
		e.Rhs = rhs;
		for (int i = 0; i < terms.Length; i += 2)
			b.MakeAddLinearNonZeroNew(e, (IXLPVariable)terms[i], (double)terms[i + 1]);
		return e;
	}

	/// <summary>
	/// Haverly's pooling problem HP1 posed as maximised profit: crudes A (3 % S, cost 6) and B (1 % S,
	/// cost 16) into one pool, crude C (2 % S, cost 10) straight to products X (price 9, S at most 2.5 %,
	/// demand 100) and Y (price 15, S at most 1.5 %, demand 200). The global optimum is 400.
	/// </summary>
	internal static IXLPMgr BuildHP1()
	{
		IXLPMgr mgr = new XLPMgr();
		IXLPModelBuilder b = mgr.GetModelBuilderIntf();
		((IXLPMgrLP)mgr).ModelTitle = "HP1";
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20);
		IXLPVariable fa = Var(b, "FA_P", 0, 300);
		IXLPVariable fb = Var(b, "FB_P", 0, 300);
		IXLPVariable fcx = Var(b, "FC_X", 0, 100);
		IXLPVariable fcy = Var(b, "FC_Y", 0, 200);
		IXLPVariable fpx = Var(b, "FP_X", 0, 100);
		IXLPVariable fpy = Var(b, "FP_Y", 0, 200);
		IXLPVariable q = Var(b, "QSULPL1", 1, 3);
		IXLPEquation objRow = Row(b, "OBJ", 2, 0, obj, 1.0, fpx, -9.0, fpy, -15.0, fa, 6.0, fb, 16.0, fcx, 1.0, fcy, -5.0);
		Row(b, "PBAL", 2, 0, fa, 1.0, fb, 1.0, fpx, -1.0, fpy, -1.0);
		IXLPEquation pqual = Row(b, "PQUAL", 2, 0, fa, -3.0, fb, -1.0);
		AddProduct(mgr, pqual, 1.0, fpx, q);
		AddProduct(mgr, pqual, 1.0, fpy, q);
		Row(b, "XDEM", 3, 100, fpx, 1.0, fcx, 1.0);
		Row(b, "YDEM", 3, 200, fpy, 1.0, fcy, 1.0);
		IXLPEquation xspec = Row(b, "XSPEC", 3, 0, fpx, -2.5, fcx, -0.5);
		AddProduct(mgr, xspec, 1.0, fpx, q);
		IXLPEquation yspec = Row(b, "YSPEC", 3, 0, fpy, -1.5, fcy, 0.5);
		AddProduct(mgr, yspec, 1.0, fpy, q);
		((IXLPMgrLP)mgr).ObjectiveRow = objRow;
		((IXLPMgrLP)mgr).ObjectiveVar = obj;
		((IXLPMgrLP)mgr).ProcessFullCollection();
		return mgr;
	}

	/// <summary>
	/// A flow F_P in [0, 50] whose spec row holds the three-variable product F_P * QSULA * QDENA, with
	/// QSULA in [qaLo, 3] and QDENA in [2, 4]; two more rows hold F_P * QSULA and F_P * QSULA * QSULA.
	/// The objective is F_P.
	/// </summary>
	internal static IXLPMgr BuildTrilinear(double qaLo = 1)
	{
		IXLPMgr mgr = new XLPMgr();
		IXLPModelBuilder b = mgr.GetModelBuilderIntf();
		((IXLPMgrLP)mgr).ModelTitle = "TRI";
		IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20);
		IXLPVariable f = Var(b, "F_P", 0, 50);
		IXLPVariable qa = Var(b, "QSULA", qaLo, 3);
		IXLPVariable qb = Var(b, "QDENA", 2, 4);
		IXLPEquation objRow = Row(b, "OBJ", 2, 0, obj, 1.0, f, -1.0);
		IXLPEquation spec = Row(b, "TSPEC", 3, 0, f, -10.0);
		AddProduct(mgr, spec, 1.0, f, qa, qb);
		AddProduct(mgr, Row(b, "BROW", 3, 80), 1.0, f, qa);
		AddProduct(mgr, Row(b, "QQROW", 3, 100), 1.0, f, qa, qa);
		((IXLPMgrLP)mgr).ObjectiveRow = objRow;
		((IXLPMgrLP)mgr).ObjectiveVar = obj;
		((IXLPMgrLP)mgr).ProcessFullCollection();
		return mgr;
	}

	/// <summary>Takes a model through GPoolTransformer and GPoolPreprocess in the caller's order.</summary>
	internal static GPoolPreprocess BuildRelaxation(IXLPMgr orig, GPoolGenerationControl gen, StreamWriter log, bool copyOnly = false)
	{
		IGPoolTransformer tr = new GPoolTransformer(orig, gen);
		tr.LogStream = log;
		tr.InitializeTargetXNLP();
		tr.PerformTransformationSuite(copyOnly);
		tr.DumpTransformedOriginalProblem();
		GPoolPreprocess pp = new GPoolPreprocess(tr.TransformedXNLPProblem, gen, orig);
		pp.LogStream = log;
		pp.CollectUniqueProductTerms();
		pp.CollectBuildCollateralizationMaps();
		pp.InitializeConvexRelaxationStructures();
		pp.TransformOriginalNonlinearRows();
		pp.ConstructCnvxRlxRLTRows();
		pp.ConstructAllConvexEnvelopes();
		pp.DumpConvexRelaxationProblem();
		pp.IdentifyCollectorColumnRows();
		return pp;
	}
}
