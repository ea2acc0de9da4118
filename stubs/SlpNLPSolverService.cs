// Stand-in for the external NLP solver service (a local NLP solver with a multi-start driver) that
// GPoolAlgorithm is handed as INLPSolverService. It solves the working NLP itself by successive linear
// programming (SLP) through GLOP: each product is linearised at the current point, the step is kept in a
// trust region that shrinks when the l1 merit does not improve, and the model's ObjectiveVar is maximised.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Google.OrTools.LinearSolver;
using PimsGOxlp;

namespace PimsGOSolvers
{
	/// <summary>An SLP local solver (GLOP for the LP steps) with a random multi-start driver.</summary>
	public class SlpNLPSolverService : INLPSolverService
	{
		/// <summary>One binding row: lo &lt;= linear part + products &lt;= up.</summary>
		private class SlpRow
		{
			public string Name;
			public double Lo, Up;
			public List<int> LinCols = new List<int>();
			public List<double> LinCoefs = new List<double>();
			public List<double> ProdCoefs = new List<double>();
			public List<int[]> ProdCols = new List<int[]>();
		}

		private const double Infinity = 1e20;            // |value| >= this is infinite
		private const double Penalty = 1e4;              // merit: objective - Penalty * infeasibility
		private const double FeasibilityTol = 1e-6;      // per row, relative to 1 + |bound|
		private const double StepTol = 1e-7;             // scaled step (and trust radius) counted as small
		private const double InitialRadius = 0.5;        // trust radius, a fraction of each product variable's scale
		private const int MaxIterations = 500;
		private const double InfiniteBoundSpan = 1e4;    // start points are drawn within this span of an infinite bound

		private bool activated;
		private IXLPMgr model;
		private string mpsFileName;
		private List<IXLPVariable> vars;
		private Dictionary<string, int> colByName;
		private List<SlpRow> rows;
		private bool[] inProduct;
		private int objCol;
		private double[] lo, up, start, solution;
		private int[] updateCols, reportCols;
		private int productCount;
		private readonly SortedDictionary<string, double> options = new SortedDictionary<string, double>();
		private eNLPSolverSolutionStatus status = eNLPSolverSolutionStatus.NLPSolveStatusUnknown;

		public void ActivateSolver()
		{
			activated = true;
		}

		/// <summary>Keeps the model and reads its rows, products, bounds and values as the start point.</summary>
		public void LoadBaseNLP(IXLPMgr baseNLP, string mpsFileName)
		{
			if (!activated)
				throw new InvalidOperationException("The NLP solver service is not activated.");
			if (baseNLP == null || baseNLP.ObjectiveVar == null)
				throw new ArgumentException("The NLP model has no objective variable.");
			model = baseNLP;
			this.mpsFileName = mpsFileName;
			vars = new List<IXLPVariable>();
			colByName = new Dictionary<string, int>();
			Dictionary<IXLPVariable, int> colOf = new Dictionary<IXLPVariable, int>();
			foreach (IXLPVariable v in model.IVariableCollection) {
				colOf[v] = vars.Count;
				colByName[v.Name] = vars.Count;
				vars.Add(v);
			}
			int n = vars.Count;
			objCol = colOf[model.ObjectiveVar];
			lo = new double[n]; up = new double[n]; start = new double[n]; solution = new double[n];
			inProduct = new bool[n];
			for (int j = 0; j < n; j++) {
				lo[j] = ToSolverBound(vars[j].BoundLower);
				up[j] = ToSolverBound(vars[j].BoundUpper);
				start[j] = solution[j] = vars[j].Value;
			}
			rows = new List<SlpRow>();
			productCount = 0;
			IXLPMatrix matrix = model.IMatrix;
			foreach (IXLPEquation e in model.IEquationCollection) {
				if (e.EqnType < (short)XLPEqnType.EqualTo || e.EqnType > (short)XLPEqnType.GreaterThanOrEqualTo)
					continue; // free and objective-definition rows do not bind
				SlpRow row = new SlpRow();
				row.Name = e.Name;
				if (e.Range != 0) {
					row.Lo = e.RhsLo; row.Up = e.RhsUp;
				} else {
					row.Lo = e.EqnType == (short)XLPEqnType.LessThanOrEqualTo ? double.NegativeInfinity : e.Rhs;
					row.Up = e.EqnType == (short)XLPEqnType.GreaterThanOrEqualTo ? double.PositiveInfinity : e.Rhs;
				}
				for (IXLPNonZero nz = matrix.RowFrstNonZeroObject(e); nz != null; nz = matrix.RowNextNonZeroObject()) {
					if (nz.Coefficient == 0) continue;
					row.LinCols.Add(colOf[nz.VariablePtr]);
					row.LinCoefs.Add(nz.Coefficient);
				}
				for (IXLPNonLinearity nl = model.INonLinearModel.RowFrstNonLinearityObject(e); nl != null;
					nl = model.INonLinearModel.RowNextNonLinearityObject()) {
					if (nl.Activity == 0 || nl.NlrType != (short)XLPNLRType.Product) continue;
					List<int> cols = new List<int>();
					for (IXLPVariable v = nl.FrstVar(); v != null; v = nl.NextVar()) {
						cols.Add(colOf[v]);
						inProduct[colOf[v]] = true;
					}
					row.ProdCoefs.Add(nl.FrstNLConst().Value);
					row.ProdCols.Add(cols.ToArray());
					productCount++;
				}
				rows.Add(row);
			}
			status = eNLPSolverSolutionStatus.NLPSolveStatusUnknown;
		}

		public void LogNLPServiceSummary(StreamWriter log)
		{
			log.WriteLine(" NLP solver service: SLP stand-in (GLOP linear steps, random multi-start)");
			log.WriteLine("  Model " + model.ModelTitle + ": " + vars.Count + " variables, " + rows.Count
				+ " binding rows, " + productCount + " product terms; exchange file " + mpsFileName);
			log.WriteLine("  Penalty " + Penalty + ", feasibility tolerance " + FeasibilityTol + ", step tolerance " + StepTol
				+ ", initial trust radius " + InitialRadius + ", iteration limit " + MaxIterations);
			foreach (KeyValuePair<string, double> opt in options)
				log.WriteLine("  " + opt.Key + " = " + opt.Value);
		}

		public void SetUpdateResultStrategy(string[] updateVarNames, string[] reportVarNames)
		{
			updateCols = LookUp(updateVarNames);
			reportCols = reportVarNames == null ? updateCols : LookUp(reportVarNames);
		}

		/// <summary>Stores an option; numbers come formatted in the current culture, flags as True/False.</summary>
		public void SetSolverOption(string name, string value)
		{
			bool flag;
			options[name] = bool.TryParse(value, out flag) ? (flag ? 1 : 0)
				: double.Parse(value, NumberStyles.Float, CultureInfo.CurrentCulture);
		}

		/// <summary>One local solve from the current point; the solution becomes the current point.</summary>
		public void SolveNLP()
		{
			bool ok = LocalSolve(start, solution);
			status = ok ? eNLPSolverSolutionStatus.NLPSolveStatusLocalOptimal : eNLPSolverSolutionStatus.NLPSolveStatusLocalInfeasible;
			Array.Copy(solution, start, start.Length);
		}

		/// <summary>Local solves from MS_MAXSOLVE random points within the bounds (seed MS_RANDOMSEED); keeps the best feasible one.</summary>
		public void MultiStartSolveNLP()
		{
			double v;
			int nStarts = options.TryGetValue("MS_MAXSOLVE", out v) && v > 0 ? (int)v : 1;
			Random rng = new Random(options.TryGetValue("MS_RANDOMSEED", out v) ? (int)v : 0);
			int n = vars.Count;
			double[] x0 = new double[n], x = new double[n], best = null;
			for (int s = 0; s < nStarts; s++) {
				for (int j = 0; j < n; j++) {
					double a = !IsInf(lo[j]) ? lo[j] : (!IsInf(up[j]) ? up[j] - InfiniteBoundSpan : -InfiniteBoundSpan);
					double b = !IsInf(up[j]) ? up[j] : a + InfiniteBoundSpan;
					x0[j] = a + rng.NextDouble() * (b - a);
				}
				if (LocalSolve(x0, x) && (best == null || x[objCol] > best[objCol]))
					best = (double[])x.Clone();
			}
			status = best != null ? eNLPSolverSolutionStatus.NLPSolveStatusLocalOptimal : eNLPSolverSolutionStatus.NLPSolveStatusLocalInfeasible;
			Array.Copy(best ?? x, solution, n);
			Array.Copy(solution, start, n);
		}

		public eNLPSolverSolutionStatus GetSolutionStatus()
		{
			return status;
		}

		/// <summary>The objective variable's value at the last solution (maximisation sense).</summary>
		public double GetNLPObjectiveValue()
		{
			return solution[objCol];
		}

		public void GetNLPSolutionVariableValues(string[] varNames, double[] values)
		{
			int[] cols = varNames == null ? reportCols : LookUp(varNames);
			CheckLength(cols, values);
			for (int k = 0; k < cols.Length; k++)
				values[k] = solution[cols[k]];
		}

		public void UpdateVariableInitialValues(double[] values)
		{
			CheckLength(updateCols, values);
			for (int k = 0; k < updateCols.Length; k++)
				start[updateCols[k]] = values[k];
		}

		/// <summary>New bounds; lo == up fixes a variable, |bound| >= 1e20 is infinite.</summary>
		public void UpdateVariableBounds(double[] lower, double[] upper)
		{
			CheckLength(updateCols, lower);
			CheckLength(updateCols, upper);
			for (int k = 0; k < updateCols.Length; k++) {
				lo[updateCols[k]] = ToSolverBound(lower[k]);
				up[updateCols[k]] = ToSolverBound(upper[k]);
			}
		}

		/// <summary>
		/// SLP from x0 into x: maximise the objective minus Penalty times the l1 infeasibility. Returns true when
		/// it ends feasible with a small step (or no predicted merit gain).
		/// </summary>
		private bool LocalSolve(double[] x0, double[] x)
		{
			if (model == null)
				throw new InvalidOperationException("No NLP is loaded.");
			int n = x.Length;
			for (int j = 0; j < n; j++)
				x[j] = Math.Min(Math.Max(x0[j], lo[j]), up[j]);
			double radius = InitialRadius, merit = Merit(x);
			double[] d = new double[n], trial = new double[n];
			for (int iter = 0; iter < MaxIterations; iter++) {
				double modelMerit;
				if (!SolveStepLP(x, radius, d, out modelMerit))
					return false;
				double step = 0;
				for (int j = 0; j < n; j++) {
					trial[j] = Math.Min(Math.Max(x[j] + d[j], lo[j]), up[j]);
					step = Math.Max(step, Math.Abs(trial[j] - x[j]) / Scale(j, x[j]));
				}
				double predicted = modelMerit - merit;
				if (predicted <= 1e-9 * (1 + Math.Abs(merit)) || step <= StepTol)
					return Feasible(x);
				double trialMerit = Merit(trial);
				double gain = trialMerit - merit;
				if (gain >= 0.1 * predicted) {
					Array.Copy(trial, x, n);
					merit = trialMerit;
					if (gain >= 0.75 * predicted)
						radius = Math.Min(2 * radius, 1.0);
				} else {
					radius *= 0.25;
					if (radius < StepTol)
						return Feasible(x);
				}
			}
			return false;
		}

		/// <summary>The LP of one step: rows linearised at x, elastic slacks, product variables inside the trust region.</summary>
		private bool SolveStepLP(double[] x, double radius, double[] d, out double modelMerit)
		{
			modelMerit = 0;
			using (Solver lp = Solver.CreateSolver("GLOP")) {
				int n = x.Length;
				Variable[] dv = new Variable[n];
				for (int j = 0; j < n; j++) {
					double dl = lo[j] - x[j], du = up[j] - x[j];
					if (inProduct[j]) {
						dl = Math.Max(dl, -radius * Scale(j, x[j]));
						du = Math.Min(du, radius * Scale(j, x[j]));
					}
					dv[j] = lp.MakeNumVar(Math.Min(dl, du), du, "d" + j);
				}
				Objective obj = lp.Objective();
				obj.SetCoefficient(dv[objCol], 1.0);
				double[] grad = new double[n];
				foreach (SlpRow row in rows) {
					double g = Evaluate(row, x, grad);
					Constraint c = lp.MakeConstraint(row.Lo - g, row.Up - g, row.Name);
					for (int j = 0; j < n; j++)
						if (grad[j] != 0) c.SetCoefficient(dv[j], grad[j]);
					Variable sPlus = lp.MakeNumVar(0, double.PositiveInfinity, ""), sMinus = lp.MakeNumVar(0, double.PositiveInfinity, "");
					c.SetCoefficient(sPlus, 1.0);
					c.SetCoefficient(sMinus, -1.0);
					obj.SetCoefficient(sPlus, -Penalty);
					obj.SetCoefficient(sMinus, -Penalty);
				}
				obj.SetMaximization();
				if (lp.Solve() != Solver.ResultStatus.OPTIMAL)
					return false;
				for (int j = 0; j < n; j++)
					d[j] = dv[j].SolutionValue();
				modelMerit = x[objCol] + obj.Value();
				return true;
			}
		}

		/// <summary>Row activity at x; grad (length n) receives its gradient.</summary>
		private static double Evaluate(SlpRow row, double[] x, double[] grad)
		{
			Array.Clear(grad, 0, grad.Length);
			double g = 0;
			for (int k = 0; k < row.LinCols.Count; k++) {
				g += row.LinCoefs[k] * x[row.LinCols[k]];
				grad[row.LinCols[k]] += row.LinCoefs[k];
			}
			for (int k = 0; k < row.ProdCols.Count; k++) {
				int[] cols = row.ProdCols[k];
				double prod = row.ProdCoefs[k];
				foreach (int c in cols) prod *= x[c];
				g += prod;
				for (int m = 0; m < cols.Length; m++) {
					double partial = row.ProdCoefs[k];
					for (int l = 0; l < cols.Length; l++)
						if (l != m) partial *= x[cols[l]];
					grad[cols[m]] += partial;
				}
			}
			return g;
		}

		private double Violation(SlpRow row, double g)
		{
			return Math.Max(0, Math.Max(row.Lo - g, g - row.Up));
		}

		private double Merit(double[] x)
		{
			double[] grad = new double[x.Length];
			double infeas = 0;
			foreach (SlpRow row in rows)
				infeas += Violation(row, Evaluate(row, x, grad));
			return x[objCol] - Penalty * infeas;
		}

		private bool Feasible(double[] x)
		{
			double[] grad = new double[x.Length];
			foreach (SlpRow row in rows) {
				double bound = IsInf(row.Lo) ? row.Up : IsInf(row.Up) ? row.Lo : Math.Max(Math.Abs(row.Lo), Math.Abs(row.Up));
				if (Violation(row, Evaluate(row, x, grad)) > FeasibilityTol * (1 + Math.Abs(bound)))
					return false;
			}
			return true;
		}

		/// <summary>Step scale of a variable: its bound range, or its magnitude (at least 1) when a bound is infinite.</summary>
		private double Scale(int j, double xj)
		{
			return !IsInf(lo[j]) && !IsInf(up[j]) ? Math.Max(up[j] - lo[j], 1e-8) : Math.Max(1.0, Math.Abs(xj));
		}

		private static bool IsInf(double v)
		{
			return double.IsInfinity(v);
		}

		private static double ToSolverBound(double v)
		{
			return v >= Infinity ? double.PositiveInfinity : v <= -Infinity ? double.NegativeInfinity : v;
		}

		private int[] LookUp(string[] names)
		{
			if (names == null)
				throw new InvalidOperationException("No variable name list is set.");
			int[] cols = new int[names.Length];
			for (int k = 0; k < names.Length; k++)
				if (!colByName.TryGetValue(names[k], out cols[k]))
					throw new ArgumentException("Variable " + names[k] + " is not in the NLP model.");
			return cols;
		}

		private static void CheckLength(int[] cols, double[] values)
		{
			if (cols == null)
				throw new InvalidOperationException("No variable name list is set.");
			if (values == null || values.Length != cols.Length)
				throw new ArgumentException("The array length does not match the variable name list.");
		}
	}
}
