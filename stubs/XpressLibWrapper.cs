// Stand-in for the Xpress optimizer's C API wrapper (the XPRS* calls on an XPRSprob handle).
// It keeps each problem's LP data itself and hands the LP to GLOP (Google OR-Tools linear solver)
// to solve. GLOP has no barrier, so flag "b" runs the dual simplex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Google.OrTools.LinearSolver;
using PimsGOxlp;

namespace PimsGOSolvers
{
	/// <summary>
	/// Static XPRS* calls on a problem handle, plus an instance that represents one problem.
	/// Values at or beyond +-1e20 are infinite, as in Xpress.
	/// </summary>
	public class XpressLibWrapper
	{
		public const int XPRS_LPSTATUS = 1010;
		private const int XPRS_COLS = 1018;
		private const int XPRS_LPITERLIMIT = 8007;
		public const int XPRS_MAXTIME = 8020;
		private const int XPRS_CROSSOVER = 8044;
		/// <summary>LP status for a solve GLOP gave up on (numerical trouble).</summary>
		private const int XPRS_LP_UNSOLVED = 7;
		private const double XPRS_PLUSINFINITY = 1.0e20;

		/// <summary>One problem: its LP data, controls, last solution and its GLOP model.</summary>
		private class Problem
		{
			public string Name = "";
			public string LogFile;
			public string LastError = "";
			public int NCols, NRows;
			public double[] Lb, Ub, Obj, Rhs, Rng;
			public char[] RowType;
			public string[] ColNames, RowNames;
			public Dictionary<int, double>[] RowCoefs;
			public int IterLimit = -1, MaxTime;
			public int LPStatus;
			public double ObjValue;
			public double[] X, Duals;
			// Built on first use from the data above, then kept in step by every change.
			public Solver Glop;
			public Variable[] Vars;
			public Constraint[] Cons;
		}

		private static readonly Dictionary<IntPtr, Problem> problems = new Dictionary<IntPtr, Problem>();
		private static long lastHandle;
		private static string lastError = "";

		private readonly IntPtr problemPtr;

		/// <summary>Wraps a handle made by XPRScreateprob.</summary>
		public XpressLibWrapper(IntPtr prob)
		{
			problemPtr = prob;
		}

		public IntPtr ProblemPtr
		{
			get { return problemPtr; }
		}

		/// <summary>Objective value of the last optimal solve, in the sense solved.</summary>
		public double CurrentObjValue
		{
			get { return Get(problemPtr).ObjValue; }
		}

		/// <summary>Appends a line to the problem's log file (none set: nothing written).</summary>
		public void MessageToLogFile(string text)
		{
			Log(Get(problemPtr), text);
		}

		public static int XPRScreateprob(out IntPtr prob)
		{
			lock (problems)
			{
				prob = new IntPtr(++lastHandle);
				problems[prob] = new Problem();
			}
			return 0;
		}

		public static int XPRSdestroyprob(IntPtr prob)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSdestroyprob: invalid problem handle");
			if (p.Glop != null) p.Glop.Dispose();
			lock (problems) problems.Remove(prob);
			return 0;
		}

		/// <summary>Creates (empties) the log file that MessageToLogFile and the solves write to.</summary>
		public static int XPRSsetlogfile(IntPtr prob, string fileName)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSsetlogfile: invalid problem handle");
			try
			{
				File.WriteAllText(fileName, "");
			}
			catch (Exception e)
			{
				return Fail(p, "XPRSsetlogfile: " + e.Message);
			}
			p.LogFile = fileName;
			return 0;
		}

		/// <summary>
		/// Loads an LP: row types L/G/E/R/N with rhs and range (an R row spans rhs-rng..rhs), the
		/// objective, the column-major matrix (start[j]..start[j]+collen[j], or start[j+1] when
		/// collen is null) and the column bounds. Names default to C1.. and R1...
		/// </summary>
		public static int XPRSloadlp(IntPtr prob, string probName, int ncols, int nrows, string rowType,
			double[] rhs, double[] rng, double[] obj, int[] start, int[] collen, int[] rowInd,
			double[] rowCoef, double[] lb, double[] ub)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSloadlp: invalid problem handle");
			if (ncols < 0 || nrows < 0)
				return Fail(p, "XPRSloadlp: negative size");
			try
			{
				return LoadLP(prob, p, probName, ncols, nrows, rowType, rhs, rng, obj, start, collen, rowInd, rowCoef, lb, ub);
			}
			catch (Exception e)
			{
				// e.g. arrays shorter than the sizes given
				return Fail(p, "XPRSloadlp: " + e.Message);
			}
		}

		private static int LoadLP(IntPtr prob, Problem p, string probName, int ncols, int nrows, string rowType,
			double[] rhs, double[] rng, double[] obj, int[] start, int[] collen, int[] rowInd,
			double[] rowCoef, double[] lb, double[] ub)
		{
			Problem q = new Problem();
			q.Name = probName ?? "";
			q.NCols = ncols;
			q.NRows = nrows;
			q.Lb = Copy(lb, ncols);
			q.Ub = Copy(ub, ncols);
			q.Obj = Copy(obj, ncols);
			q.Rhs = Copy(rhs, nrows);
			q.Rng = Copy(rng, nrows);
			q.RowType = rowType.Substring(0, nrows).ToCharArray();
			q.ColNames = new string[ncols];
			q.RowNames = new string[nrows];
			q.RowCoefs = new Dictionary<int, double>[nrows];
			for (int i = 0; i < nrows; i++)
			{
				if ("LGERN".IndexOf(q.RowType[i]) < 0)
					return Fail(p, "XPRSloadlp: invalid row type '" + q.RowType[i] + "' of row " + i);
				if (q.RowType[i] == 'R' && q.Rng[i] < 0)
					return Fail(p, "XPRSloadlp: negative range of row " + i);
				q.RowNames[i] = "R" + (i + 1);
				q.RowCoefs[i] = new Dictionary<int, double>();
			}
			for (int j = 0; j < ncols; j++)
			{
				q.ColNames[j] = "C" + (j + 1);
				int end = collen == null ? start[j + 1] : start[j] + collen[j];
				for (int k = start[j]; k < end; k++)
				{
					if (rowInd[k] < 0 || rowInd[k] >= nrows)
						return Fail(p, "XPRSloadlp: row index " + rowInd[k] + " out of range");
					if (rowCoef[k] != 0) q.RowCoefs[rowInd[k]][j] = rowCoef[k];
				}
			}
			// The handle now names the loaded problem; its log file and controls stay.
			if (p.Glop != null) p.Glop.Dispose();
			q.LogFile = p.LogFile;
			q.IterLimit = p.IterLimit;
			q.MaxTime = p.MaxTime;
			lock (problems) problems[prob] = q;
			return 0;
		}

		/// <summary>Names rows (type 1) or columns (type 2) first..last from names[0..].</summary>
		public static int XPRSaddnames(IntPtr prob, int type, string[] names, int first, int last)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSaddnames: invalid problem handle");
			string[] target = type == 1 ? p.RowNames : type == 2 ? p.ColNames : null;
			if (target == null || first < 0 || last >= target.Length || last - first + 1 > names.Length)
				return Fail(p, "XPRSaddnames: invalid type or range");
			for (int i = first; i <= last; i++)
				if (!string.IsNullOrEmpty(names[i - first])) target[i] = names[i - first];
			// GLOP names are fixed at creation, so the model is rebuilt on next use.
			if (p.Glop != null) p.Glop.Dispose();
			p.Glop = null;
			return 0;
		}

		/// <summary>Copies the last optimal solution: x per column, duals per row. This stand-in keeps
		/// neither slacks nor reduced costs: slack and dj must be null.</summary>
		public static int XPRSgetlpsol(IntPtr prob, double[] x, double[] slack, double[] duals, double[] dj)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSgetlpsol: invalid problem handle");
			if (slack != null || dj != null)
				return Fail(p, "XPRSgetlpsol: slacks and reduced costs are not available");
			if (p.X == null)
				return Fail(p, "XPRSgetlpsol: no solution available");
			if (x != null) Array.Copy(p.X, x, p.NCols);
			if (duals != null) Array.Copy(p.Duals, duals, p.NRows);
			return 0;
		}

		public static int XPRSminim(IntPtr prob, string flags)
		{
			return Optimize(prob, flags, false);
		}

		public static int XPRSmaxim(IntPtr prob, string flags)
		{
			return Optimize(prob, flags, true);
		}

		/// <summary>8007 iteration limit, 8020 time limit (negative: |n| seconds, else none), 8044
		/// crossover (GLOP's solution is always basic, so accepted and ignored).</summary>
		public static int XPRSsetintcontrol(IntPtr prob, int control, int value)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSsetintcontrol: invalid problem handle");
			switch (control)
			{
				case XPRS_LPITERLIMIT: p.IterLimit = value; break;
				case XPRS_MAXTIME: p.MaxTime = value; break;
				case XPRS_CROSSOVER: break;
				default: return Fail(p, "XPRSsetintcontrol: unknown control " + control);
			}
			return 0;
		}

		/// <summary>1010 LP status, 1018 column count.</summary>
		public static int XPRSgetintattrib(IntPtr prob, int attrib, out int value)
		{
			value = 0;
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSgetintattrib: invalid problem handle");
			switch (attrib)
			{
				case XPRS_LPSTATUS: value = p.LPStatus; break;
				case XPRS_COLS: value = p.NCols; break;
				default: return Fail(p, "XPRSgetintattrib: unknown attribute " + attrib);
			}
			return 0;
		}

		public static int XPRSchgcoef(IntPtr prob, int row, int col, double value)
		{
			return XPRSchgmcoef(prob, 1, new int[] { row }, new int[] { col }, new double[] { value });
		}

		/// <summary>Sets matrix elements; a zero value removes the element.</summary>
		public static int XPRSchgmcoef(IntPtr prob, int n, int[] rows, int[] cols, double[] values)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSchgmcoef: invalid problem handle");
			for (int k = 0; k < n; k++)
				if (rows[k] < 0 || rows[k] >= p.NRows || cols[k] < 0 || cols[k] >= p.NCols)
					return Fail(p, "XPRSchgmcoef: index out of range");
			for (int k = 0; k < n; k++)
			{
				if (values[k] == 0) p.RowCoefs[rows[k]].Remove(cols[k]);
				else p.RowCoefs[rows[k]][cols[k]] = values[k];
				if (p.Glop != null) p.Cons[rows[k]].SetCoefficient(p.Vars[cols[k]], values[k]);
			}
			return 0;
		}

		/// <summary>Sets right-hand sides; an R row keeps its range, an N row only stores it.</summary>
		public static int XPRSchgrhs(IntPtr prob, int n, int[] rows, double[] rhs)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSchgrhs: invalid problem handle");
			if (!RowsValid(p, n, rows)) return Fail(p, "XPRSchgrhs: row index out of range");
			for (int k = 0; k < n; k++)
			{
				p.Rhs[rows[k]] = rhs[k];
				SyncRow(p, rows[k]);
			}
			return 0;
		}

		/// <summary>Sets row types (one of LGERN per entry), keeping each row's rhs and range.</summary>
		public static int XPRSchgrowtype(IntPtr prob, int n, int[] rows, string rowTypes)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSchgrowtype: invalid problem handle");
			if (!RowsValid(p, n, rows)) return Fail(p, "XPRSchgrowtype: row index out of range");
			for (int k = 0; k < n; k++)
				if ("LGERN".IndexOf(rowTypes[k]) < 0)
					return Fail(p, "XPRSchgrowtype: invalid row type '" + rowTypes[k] + "'");
			for (int k = 0; k < n; k++)
			{
				p.RowType[rows[k]] = rowTypes[k];
				SyncRow(p, rows[k]);
			}
			return 0;
		}

		/// <summary>Sets column bounds: 'L' lower, 'U' upper, 'B' both.</summary>
		public static int XPRSchgbounds(IntPtr prob, int n, int[] cols, string boundTypes, double[] bounds)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSchgbounds: invalid problem handle");
			for (int k = 0; k < n; k++)
				if (cols[k] < 0 || cols[k] >= p.NCols || "LUB".IndexOf(boundTypes[k]) < 0)
					return Fail(p, "XPRSchgbounds: invalid column index or bound type");
			for (int k = 0; k < n; k++)
			{
				int j = cols[k];
				if (boundTypes[k] != 'U') p.Lb[j] = bounds[k];
				if (boundTypes[k] != 'L') p.Ub[j] = bounds[k];
				if (p.Glop != null) p.Vars[j].SetBounds(Inf(p.Lb[j]), Inf(p.Ub[j]));
			}
			return 0;
		}

		public static int XPRSchgobj(IntPtr prob, int n, int[] cols, double[] coefs)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSchgobj: invalid problem handle");
			for (int k = 0; k < n; k++)
				if (cols[k] < 0 || cols[k] >= p.NCols)
					return Fail(p, "XPRSchgobj: column index out of range");
			for (int k = 0; k < n; k++)
			{
				p.Obj[cols[k]] = coefs[k];
				if (p.Glop != null) p.Glop.Objective().SetCoefficient(p.Vars[cols[k]], coefs[k]);
			}
			return 0;
		}

		/// <summary>Writes the problem in LP format to fileName.lp (empty name: the problem name).
		/// GLOP's export leaves out free (N) rows.</summary>
		public static int XPRSwriteprob(IntPtr prob, string fileName, string flags)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSwriteprob: invalid problem handle");
			try
			{
				File.WriteAllText(FileName(p, fileName, ".lp"), Glop(p).ExportModelAsLpFormat(false));
			}
			catch (Exception e)
			{
				return Fail(p, "XPRSwriteprob: " + e.Message);
			}
			return 0;
		}

		/// <summary>Writes the last solution (status, objective, column values, row duals) to
		/// fileName.prt (empty name: the problem name).</summary>
		public static int XPRSwriteprtsol(IntPtr prob, string fileName, string flags)
		{
			Problem p = Find(prob);
			if (p == null) return Fail(null, "XPRSwriteprtsol: invalid problem handle");
			CultureInfo ci = CultureInfo.InvariantCulture;
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format(ci, "Problem {0}  LP status {1}  Objective {2:R}", p.Name, p.LPStatus, p.ObjValue));
			sb.AppendLine("Columns: number name value");
			for (int j = 0; j < p.NCols; j++)
				sb.AppendLine(string.Format(ci, "{0,8} {1,-20} {2:R}", j, p.ColNames[j], p.X == null ? 0 : p.X[j]));
			sb.AppendLine("Rows: number name type dual");
			for (int i = 0; i < p.NRows; i++)
				sb.AppendLine(string.Format(ci, "{0,8} {1,-20} {2} {3:R}", i, p.RowNames[i], p.RowType[i], p.Duals == null ? 0 : p.Duals[i]));
			try
			{
				File.WriteAllText(FileName(p, fileName, ".prt"), sb.ToString());
			}
			catch (Exception e)
			{
				return Fail(p, "XPRSwriteprtsol: " + e.Message);
			}
			return 0;
		}

		/// <summary>GLOP never leaves the problem presolved, so there is nothing to undo.</summary>
		public static int XPRSpostsolve(IntPtr prob)
		{
			if (Find(prob) == null) return Fail(null, "XPRSpostsolve: invalid problem handle");
			return 0;
		}

		/// <summary>The message of the problem's last failed call (of the last call on an invalid handle
		/// when prob is not a problem).</summary>
		public static string csXPRSgetlasterror(IntPtr prob)
		{
			Problem p = Find(prob);
			if (p != null) return p.LastError;
			lock (problems) return lastError;
		}

		/// <summary>
		/// Solves with GLOP and sets the LP status: 1 optimal, 2 infeasible, 4 iteration or time
		/// limit, 5 unbounded, 7 GLOP gave up. Returns nonzero only if the call itself failed.
		/// </summary>
		private static int Optimize(IntPtr prob, string flags, bool maximize)
		{
			Problem p = Find(prob);
			string call = maximize ? "XPRSmaxim" : "XPRSminim";
			if (p == null) return Fail(null, call + ": invalid problem handle");
			p.LPStatus = 0;
			try
			{
				// A column whose lower bound exceeds its upper one makes the LP infeasible; GLOP
				// would call it abnormal.
				for (int j = 0; j < p.NCols; j++)
					if (Inf(p.Lb[j]) > Inf(p.Ub[j]))
					{
						p.LPStatus = XPRDLL.XPRS_LP_INFEAS;
						Log(p, call + ": column " + p.ColNames[j] + " has lower bound > upper bound: infeasible");
						return 0;
					}
				Solver s = Glop(p);
				s.Objective().SetOptimizationDirection(maximize);
				s.SetTimeLimit(p.MaxTime < 0 ? -1000L * p.MaxTime : 0);
				s.SetSolverSpecificParametersAsString(p.IterLimit >= 0 ? "max_number_of_iterations: " + p.IterLimit : "");
				MPSolverParameters prm = new MPSolverParameters();
				prm.SetIntegerParam(MPSolverParameters.IntegerParam.LP_ALGORITHM, (int)((flags ?? "").IndexOf('p') >= 0
					? MPSolverParameters.LpAlgorithmValues.PRIMAL : MPSolverParameters.LpAlgorithmValues.DUAL));
				Solver.ResultStatus r = s.Solve(prm);
				if (r == Solver.ResultStatus.INFEASIBLE)
				{
					// With presolve GLOP may call an unbounded or even a feasible LP infeasible; the answer without it stands.
					prm.SetIntegerParam(MPSolverParameters.IntegerParam.PRESOLVE, (int)MPSolverParameters.PresolveValues.PRESOLVE_OFF);
					r = s.Solve(prm);
				}
				switch (r)
				{
					case Solver.ResultStatus.OPTIMAL:
						p.LPStatus = XPRDLL.XPRS_LP_OPTIMAL;
						p.ObjValue = s.Objective().Value();
						p.X = new double[p.NCols];
						p.Duals = new double[p.NRows];
						for (int j = 0; j < p.NCols; j++) p.X[j] = p.Vars[j].SolutionValue();
						// GLOP's duals already follow Xpress's sign: d(objective)/d(rhs) in the sense solved.
						for (int i = 0; i < p.NRows; i++) p.Duals[i] = p.Cons[i].DualValue();
						break;
					case Solver.ResultStatus.INFEASIBLE: p.LPStatus = XPRDLL.XPRS_LP_INFEAS; break;
					case Solver.ResultStatus.UNBOUNDED: p.LPStatus = XPRDLL.XPRS_LP_UNBOUNDED; break;
					case Solver.ResultStatus.FEASIBLE:
					case Solver.ResultStatus.NOT_SOLVED: p.LPStatus = XPRDLL.XPRS_LP_UNFINISHED; break;
					case Solver.ResultStatus.ABNORMAL: p.LPStatus = XPRS_LP_UNSOLVED; break;
					default: return Fail(p, call + ": GLOP rejected the model (" + r + ")");
				}
				Log(p, string.Format(CultureInfo.InvariantCulture, "{0}(\"{1}\"): GLOP {2}, LP status {3}, objective {4:R}, {5} iterations",
					call, flags, r, p.LPStatus, p.LPStatus == XPRDLL.XPRS_LP_OPTIMAL ? p.ObjValue : 0, s.Iterations()));
			}
			catch (Exception e)
			{
				return Fail(p, call + ": " + e.Message);
			}
			return 0;
		}

		/// <summary>The problem's GLOP model, built from its data if there is none.</summary>
		private static Solver Glop(Problem p)
		{
			if (p.Glop != null) return p.Glop;
			Solver s = Solver.CreateSolver("GLOP");
			p.Vars = new Variable[p.NCols];
			p.Cons = new Constraint[p.NRows];
			for (int j = 0; j < p.NCols; j++)
			{
				p.Vars[j] = s.MakeNumVar(Inf(p.Lb[j]), Inf(p.Ub[j]), p.ColNames[j]);
				if (p.Obj[j] != 0) s.Objective().SetCoefficient(p.Vars[j], p.Obj[j]);
			}
			for (int i = 0; i < p.NRows; i++)
			{
				p.Cons[i] = s.MakeConstraint(double.NegativeInfinity, double.PositiveInfinity, p.RowNames[i]);
				foreach (KeyValuePair<int, double> e in p.RowCoefs[i])
					p.Cons[i].SetCoefficient(p.Vars[e.Key], e.Value);
			}
			p.Glop = s;
			for (int i = 0; i < p.NRows; i++) SyncRow(p, i);
			return s;
		}

		/// <summary>Gives the GLOP row the bounds of the row's type, rhs and range.</summary>
		private static void SyncRow(Problem p, int i)
		{
			if (p.Glop == null) return;
			double rhs = Inf(p.Rhs[i]);
			double lo = double.NegativeInfinity, up = double.PositiveInfinity;
			switch (p.RowType[i])
			{
				case 'L': up = rhs; break;
				case 'G': lo = rhs; break;
				case 'E': lo = rhs; up = rhs; break;
				case 'R': up = rhs; lo = p.Rng[i] >= XPRS_PLUSINFINITY ? double.NegativeInfinity : Inf(p.Rhs[i] - p.Rng[i]); break;
			}
			p.Cons[i].SetBounds(lo, up);
		}

		private static double Inf(double v)
		{
			if (v >= XPRS_PLUSINFINITY) return double.PositiveInfinity;
			if (v <= -XPRS_PLUSINFINITY) return double.NegativeInfinity;
			return v;
		}

		private static bool RowsValid(Problem p, int n, int[] rows)
		{
			for (int k = 0; k < n; k++)
				if (rows[k] < 0 || rows[k] >= p.NRows) return false;
			return true;
		}

		private static double[] Copy(double[] a, int n)
		{
			double[] c = new double[n];
			Array.Copy(a, c, n);
			return c;
		}

		private static string FileName(Problem p, string fileName, string ext)
		{
			string f = string.IsNullOrEmpty(fileName) ? p.Name : fileName;
			return f.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? f : f + ext;
		}

		private static void Log(Problem p, string text)
		{
			if (p.LogFile != null) File.AppendAllText(p.LogFile, text + Environment.NewLine);
		}

		private static Problem Find(IntPtr prob)
		{
			Problem p;
			lock (problems) return problems.TryGetValue(prob, out p) ? p : null;
		}

		private static Problem Get(IntPtr prob)
		{
			Problem p = Find(prob);
			if (p == null) throw new InvalidOperationException("invalid Xpress problem handle");
			return p;
		}

		/// <summary>Records the message for csXPRSgetlasterror and returns the error code.</summary>
		private static int Fail(Problem p, string message)
		{
			if (p != null) p.LastError = message;
			else lock (problems) lastError = message;
			return 32;
		}
	}
}
