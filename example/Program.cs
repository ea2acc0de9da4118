using System;
using System.IO;
using PimsGOalgorithm;
using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOexample
{
	/// <summary>
	/// Builds Haverly's pooling problem HP1 and takes it through the transformer, the convex relaxation
	/// and the multi-pass bound tightening algorithm, logging to haverly.log in the working directory.
	/// </summary>
	public static class Program
	{
		/// <summary>Adds a variable with its bounds.</summary>
		public static IXLPVariable Var(IXLPModelBuilder b, string name, double lo, double up)
		{
			IXLPVariable v = b.MakeAddReturnVariableNew(name);
			v.BoundLower = lo;
			v.BoundUpper = up;
			return v;
		}

		/// <summary>Adds a row of the given EqnType and rhs with (variable, coefficient) pairs.</summary>
		public static IXLPEquation Row(IXLPModelBuilder b, string name, short eqnType, double rhs, params object[] terms)
		{
			IXLPEquation e = b.MakeAddReturnEquationNew(name);
			e.EqnType = eqnType;
			e.Rhs = rhs;
			for (int i = 0; i < terms.Length; i += 2)
				b.MakeAddLinearNonZeroNew(e, (IXLPVariable)terms[i], (double)terms[i + 1]);
			return e;
		}

		/// <summary>Adds the product term coef * vars[0] * vars[1] ... to a row.</summary>
		public static void AddProduct(IXLPMgr mgr, IXLPEquation row, double coef, params IXLPVariable[] vars)
		{
			IXLPNonLinearity nln = mgr.INonLinearityCollection.CreateNonLinearityObject((short)XLPNLRType.Product);
			nln.EquationPtr = row;
			nln.AddNLConstantObject(coef);
			foreach (IXLPVariable v in vars)
				nln.AddVariableObject(v);
			mgr.GetModelBuilderIntf().AddNonLinearity(nln);
		}

		/// <summary>
		/// Crudes A (3 % sulfur, cost 6) and B (1 %, cost 16) feed one pool; crude C (2 %, cost 10)
		/// goes straight to the products X (at most 2.5 %, demand 100, price 9) and Y (at most 1.5 %,
		/// demand 200, price 15). The profit is maximised through the free variable _ObjVal.
		/// </summary>
		public static IXLPMgr BuildHaverlyHP1()
		{
			IXLPMgr mgr = new XLPMgr();
			IXLPModelBuilder b = mgr.GetModelBuilderIntf();
			mgr.ModelTitle = "Haverly HP1";
			IXLPVariable obj = Var(b, "_ObjVal", -1e20, 1e20);
			IXLPVariable fa = Var(b, "FA_P", 0, 300);
			IXLPVariable fb = Var(b, "FB_P", 0, 300);
			IXLPVariable fcx = Var(b, "FC_X", 0, 100);
			IXLPVariable fcy = Var(b, "FC_Y", 0, 200);
			IXLPVariable fpx = Var(b, "FP_X", 0, 100);
			IXLPVariable fpy = Var(b, "FP_Y", 0, 200);
			IXLPVariable q = Var(b, "QSULPL1", 1, 3);
			short eq = (short)XLPEqnType.EqualTo, le = (short)XLPEqnType.LessThanOrEqualTo;
			IXLPEquation objRow = Row(b, "OBJ", eq, 0, obj, 1.0, fpx, -9.0, fpy, -15.0, fa, 6.0, fb, 16.0, fcx, 1.0, fcy, -5.0);
			Row(b, "PBAL", eq, 0, fa, 1.0, fb, 1.0, fpx, -1.0, fpy, -1.0);
			IXLPEquation pqual = Row(b, "PQUAL", eq, 0, fa, -3.0, fb, -1.0);
			AddProduct(mgr, pqual, 1.0, fpx, q);
			AddProduct(mgr, pqual, 1.0, fpy, q);
			Row(b, "XDEM", le, 100, fpx, 1.0, fcx, 1.0);
			Row(b, "YDEM", le, 200, fpy, 1.0, fcy, 1.0);
			AddProduct(mgr, Row(b, "XSPEC", le, 0, fpx, -2.5, fcx, -0.5), 1.0, fpx, q);
			AddProduct(mgr, Row(b, "YSPEC", le, 0, fpy, -1.5, fcy, 0.5), 1.0, fpy, q);
			mgr.ObjectiveRow = objRow;
			mgr.ObjectiveVar = obj;
			mgr.ProcessFullCollection();
			return mgr;
		}

		/// <summary>
		/// Takes a model through GPoolTransformer (PerformTransformationSuite(initialCR)) and
		/// GPoolPreprocess in the order a caller must follow, and returns the preprocessor with the
		/// convex relaxation built.
		/// </summary>
		public static GPoolPreprocess BuildRelaxation(IXLPMgr orig, GPoolGenerationControl gen, StreamWriter log, bool initialCR)
		{
			IGPoolTransformer tr = new GPoolTransformer(orig, gen);
			tr.LogStream = log;
			tr.InitializeTargetXNLP();
			tr.PerformTransformationSuite(initialCR);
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

		public static int Main()
		{
			string workDir = Directory.GetCurrentDirectory();
			string logFile = Path.Combine(workDir, "haverly.log");
			using (StreamWriter log = new StreamWriter(logFile))
			{
				IXLPMgr orig = BuildHaverlyHP1();

				GPoolGenerationControl gen = new GPoolGenerationControl();
				gen.SummaryLevel = 2;
				GPoolPreprocess pp = BuildRelaxation(orig, gen, log, false);
				ConvexRlxStructures cr = pp.ConvexRlxStructures;

				GPoolAlgorithmControl alg = new GPoolAlgorithmControl();
				alg.WorkingDir = workDir;
				alg.SystemDir = workDir;
				alg.LPModelFileStem = "haverly";
				alg.ModelXMPSname = "haverly";

				IGPoolAlgorithm ga = new GPoolAlgorithm(alg, pp.XNLPSourceProblem, new SlpNLPSolverService(), cr, new XpressControlData(), log);
				ga.InitializeGPoolAlgorithm();
				ga.MultiPassAlgorithm();

				Console.WriteLine("Completion status:  " + ga.AlgorithmState.AlgCompletionStatus);
				Console.WriteLine("Relaxation bound:   " + ga.AlgorithmState.ConvexRlxObjectiveValue.ToString("F4"));
				Console.WriteLine("NLP objective:      " + ga.AlgorithmState.NLPObjectiveValue.ToString("F4"));
				Console.WriteLine("Optimality gap (%): " + ga.AlgorithmState.OptimalityGapRelPct.ToString("F4"));
				for (int i = 1; i < cr.VarMapOrigToCnvxRlx.Length; i++)
				{
					IXLPVariable v = cr.VarMapOrigToCnvxRlx[i];
					if (v.Name.StartsWith("Q"))
						Console.WriteLine("Pool quality " + v.Name + " bounds: [" + v.BoundLower.ToString("F4") + ", " + v.BoundUpper.ToString("F4") + "]");
				}
				ga.FinalizeAlgorithm();
			}
			Console.WriteLine("Log written to " + logFile);
			return 0;
		}
	}
}
