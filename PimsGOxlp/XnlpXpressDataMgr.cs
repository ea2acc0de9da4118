using System;
using System.Collections.Generic;
using PimsGOSolvers;

namespace PimsGOxlp
{
	/// <summary>
	/// Solver controls handed to the algorithm with the data manager. Only the log file is used.
	/// </summary>
	public class XpressControlData
	{
		/// <summary>Log file attached to the loaded problem (null or empty: no log).</summary>
		public string LogFileName { get; set; }
	}

	/// <summary>
	/// Writes the LP solution of XpressProblemPtr back into the model it was loaded from
	/// (column Index-1 to each variable, row Index-1 to each equation).
	/// </summary>
	public class XpressToXnlpAdapter
	{
		protected IXLPMgrLP lpModel;

		public XpressToXnlpAdapter(IXLPMgrLP model)
		{
			lpModel = model;
		}

		public IntPtr XpressProblemPtr { get; set; }

		/// <summary>Sets every variable's Value and every equation's DualValue.</summary>
		public void PutSolution()
		{
			Put(true);
		}

		/// <summary>Sets every variable's Value.</summary>
		public void PutSolutionValuesOnly()
		{
			Put(false);
		}

		protected void Put(bool withDuals)
		{
			double[] x = new double[lpModel.NumVariables];
			double[] duals = withDuals ? new double[lpModel.NumEquations] : null;
			if (XpressLibWrapper.XPRSgetlpsol(XpressProblemPtr, x, null, duals, null) != 0)
				throw new Exception(XpressLibWrapper.csXPRSgetlasterror(XpressProblemPtr));
			foreach (IXLPVariable v in lpModel.IVariableCollection)
				v.Value = x[v.Index - 1];
			if (withDuals)
				foreach (IXLPEquation e in lpModel.IEquationCollection)
					e.DualValue = duals[e.Index - 1];
		}
	}

	/// <summary>
	/// Loads an LP model into a new solver problem: column Index-1 per variable, row Index-1 per
	/// equation (nothing dropped or reordered), linear coefficients only, objective all zero.
	/// </summary>
	public class XnlpXpressDataMgr
	{
		protected XpressLibWrapper xpressWrapper;
		protected XpressToXnlpAdapter adapter;

		/// <summary>Throws if the model's indices are not 1..count or a solver call fails.</summary>
		public XnlpXpressDataMgr(IXLPMgrLP lpModel, XpressControlData controls, string problemName)
		{
			int ncols = lpModel.NumVariables;
			int nrows = lpModel.NumEquations;
			IXLPVariable[] vars = new IXLPVariable[ncols];
			IXLPEquation[] eqns = new IXLPEquation[nrows];
			foreach (IXLPVariable v in lpModel.IVariableCollection)
				Place(vars, v.Index, v, "variable " + v.Name);
			foreach (IXLPEquation e in lpModel.IEquationCollection)
				Place(eqns, e.Index, e, "equation " + e.Name);
			for (int j = 0; j < ncols; j++)
				if (vars[j] == null) throw new Exception("LP load: no variable with index " + (j + 1));
			for (int i = 0; i < nrows; i++)
				if (eqns[i] == null) throw new Exception("LP load: no equation with index " + (i + 1));

			char[] rowType = new char[nrows];
			double[] rhs = new double[nrows];
			double[] rng = new double[nrows];
			string[] rowNames = new string[nrows];
			for (int i = 0; i < nrows; i++)
			{
				IXLPEquation e = eqns[i];
				rowType[i] = RowType(e.EqnType);
				rhs[i] = e.Rhs;
				if (e.Range != 0 && rowType[i] != 'N')
				{
					// Solver range row: RhsLo <= activity <= RhsUp, as rhs RhsUp and range RhsUp-RhsLo.
					rowType[i] = 'R';
					rhs[i] = e.RhsUp;
					rng[i] = e.RhsUp - e.RhsLo;
				}
				rowNames[i] = e.Name;
			}
			int[] start = new int[ncols + 1];
			List<int> rowInd = new List<int>();
			List<double> rowCoef = new List<double>();
			double[] obj = new double[ncols];
			double[] lb = new double[ncols];
			double[] ub = new double[ncols];
			string[] colNames = new string[ncols];
			for (int j = 0; j < ncols; j++)
			{
				start[j] = rowInd.Count;
				for (IXLPNonZero nz = lpModel.IMatrix.ColFrstNonZeroObject(vars[j]); nz != null; nz = lpModel.IMatrix.ColNextNonZeroObject())
				{
					rowInd.Add(nz.EquationPtr.Index - 1);
					rowCoef.Add(nz.Coefficient);
				}
				lb[j] = vars[j].BoundLower;
				ub[j] = vars[j].BoundUpper;
				colNames[j] = vars[j].Name;
			}
			start[ncols] = rowInd.Count;

			IntPtr prob;
			XpressLibWrapper.XPRScreateprob(out prob);
			try
			{
				if (controls != null && !string.IsNullOrEmpty(controls.LogFileName))
					Check(prob, XpressLibWrapper.XPRSsetlogfile(prob, controls.LogFileName));
				Check(prob, XpressLibWrapper.XPRSloadlp(prob, problemName, ncols, nrows, new string(rowType), rhs, rng, obj,
					start, null, rowInd.ToArray(), rowCoef.ToArray(), lb, ub));
				if (nrows > 0) Check(prob, XpressLibWrapper.XPRSaddnames(prob, 1, rowNames, 0, nrows - 1));
				if (ncols > 0) Check(prob, XpressLibWrapper.XPRSaddnames(prob, 2, colNames, 0, ncols - 1));
			}
			catch
			{
				XpressLibWrapper.XPRSdestroyprob(prob);
				throw;
			}
			xpressWrapper = new XpressLibWrapper(prob);
			adapter = new XpressToXnlpAdapter(lpModel);
			adapter.XpressProblemPtr = prob;
		}

		public XpressLibWrapper XpressWrapper
		{
			get { return xpressWrapper; }
		}

		public XpressToXnlpAdapter XpressToXnlpAdapter
		{
			get { return adapter; }
		}

		/// <summary>Frees the solver problem; the LP cannot be used afterwards.</summary>
		public void DestroyMgr()
		{
			XpressLibWrapper.XPRSdestroyprob(xpressWrapper.ProblemPtr);
		}

		/// <summary>The row type of an EqnType code, as EqnTypeEdit.EqnTypeChar maps it.</summary>
		protected static char RowType(short eqnType)
		{
			switch (eqnType)
			{
				case (short)EqnInfo.qETEquality: return 'E';
				case (short)EqnInfo.qETLessThanUpperBoundConstraint: return 'L';
				case (short)EqnInfo.qETGreaterThanLowerBoundConstraint: return 'G';
				default: return 'N';
			}
		}

		private static void Place<T>(T[] slots, int index, T item, string what)
		{
			if (index < 1 || index > slots.Length || slots[index - 1] != null)
				throw new Exception("LP load: " + what + " has index " + index + ", not a free slot in 1.." + slots.Length);
			slots[index - 1] = item;
		}

		private static void Check(IntPtr prob, int ret)
		{
			if (ret != 0) throw new Exception("LP load: " + XpressLibWrapper.csXPRSgetlasterror(prob));
		}
	}
}
