using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PimsGOxlp
{
	/// <summary>
	/// A model: ordered equations and variables, the sparse matrix and the nonlinear terms. It is
	/// also its own builder. Objects are linked by reference only; Index is the callers' to read and set.
	/// </summary>
	public class XLPMgr : IXLPMgr, IXLPModelBuilder
	{
		/// <summary>The model's infinity (default upper bound).</summary>
		internal const double Infinity = 1e20;

		internal readonly XLPEquationList Equations;
		readonly XLPVariableList variables;
		readonly XLPMatrix matrix = new XLPMatrix();
		readonly XLPNonLinearModel nonLinear;
		int lastNonZeroIndex;

		public XLPMgr()
		{
			Equations = new XLPEquationList(this);
			variables = new XLPVariableList(this);
			nonLinear = new XLPNonLinearModel(this);
			ModelTitle = "";
		}

		#region IXLPMgrLP and IXLPMgr
		public IXLPEquationList IEquationCollection { get { return Equations; } }
		public IXLPVariableList IVariableCollection { get { return variables; } }
		public IXLPMatrix IMatrix { get { return matrix; } }
		public int NumEquations { get { return Equations.Count; } }
		public int NumVariables { get { return variables.Count; } }
		public IXLPEquation ObjectiveRow { get; set; }
		public IXLPVariable ObjectiveVar { get; set; }
		public string ModelTitle { get; set; }
		public IXLPModelBuilder GetModelBuilderIntf() { return this; }
		public IXLPNonLinearModel INonLinearModel { get { return nonLinear; } }
		public IXLPNonLinearityList INonLinearityCollection { get { return nonLinear; } }

		/// <summary>
		/// Empties the trash, drops removed rows and columns, numbers equations, variables and
		/// nonzeros (column-major) afresh, recounts the nonlinear counts and orders each row by
		/// variable Index and each column by equation Index.
		/// </summary>
		public void ProcessFullCollection()
		{
			nonLinear.EmptyNonLinearityTrash();
			Equations.Compact();
			variables.Compact();
			foreach (XLPVariable v in variables.Items)
			{
				v.NumNonLinear = 0;
				foreach (XLPNonZero nz in v.NonZeros)
					nz.NumNonLinear = 0;
			}
			foreach (XLPNonLinearity nln in nonLinear.Items)
				foreach (XLPVariable v in nln.UniqueVariables)
					LinkNonLinearVariable(nln.Row, v);
			foreach (XLPEquation e in Equations.Items)
				e.NonZeros.Sort((a, b) => a.Column.Index.CompareTo(b.Column.Index));
			int k = 0;
			foreach (XLPVariable v in variables.Items)
			{
				v.NonZeros.Sort((a, b) => a.Row.Index.CompareTo(b.Row.Index));
				foreach (XLPNonZero nz in v.NonZeros)
				{
					nz.SolverPatternIndex = k;
					nz.Index = ++k;
				}
			}
			lastNonZeroIndex = k;
		}

		/// <summary>Removes the row with its nonzeros and nonlinearities; a second call does nothing.</summary>
		public void RemoveEquation(IXLPEquation e)
		{
			XLPEquation eqn = e as XLPEquation;
			if (eqn == null || eqn.Owner != this || eqn.Removed)
				return;
			foreach (XLPNonLinearity nln in eqn.NonLinearities.ToArray())
				Detach(nln);
			foreach (XLPNonZero nz in eqn.NonZeros)
			{
				nz.Column.NonZeros.Remove(nz);
				nz.Dead = true;
			}
			eqn.NonZeros.Clear();
			eqn.ByVariable.Clear();
			Equations.Drop(eqn);
		}

		/// <summary>
		/// Removes the column: its nonzeros leave their rows at once, terms still holding it are
		/// trashed, and Active becomes 0. A second call does nothing.
		/// </summary>
		public void RemoveVariable(IXLPVariable v)
		{
			XLPVariable var = v as XLPVariable;
			if (var == null || var.Owner != this || var.Removed)
				return;
			foreach (XLPNonZero nz in var.NonZeros)
			{
				if (nz.NumNonLinear > 0)
					foreach (XLPNonLinearity nln in nz.Row.NonLinearities)
						if (nln.UniqueVariables.Contains(var))
							nonLinear.TrashNonLinearity(nln);
				nz.Row.NonZeros.Remove(nz);
				nz.Row.ByVariable.Remove(var);
				nz.Dead = true;
			}
			var.NonZeros.Clear();
			var.Active = 0;
			variables.Drop(var);
		}

		/// <summary>Writes the title and the counts of rows, columns, nonzeros and nonlinearities.</summary>
		public void DisplayHeading(StreamWriter w)
		{
			int nnz = 0, nnl = 0;
			foreach (XLPVariable v in variables.Items)
				nnz += v.NonZeros.Count;
			foreach (XLPNonLinearity nln in nonLinear.Items)
				if (nln.Row != null && !nln.Trashed)
					nnl++;
			w.WriteLine("Model: " + ModelTitle);
			w.WriteLine("  Equations: " + NumEquations + "  Variables: " + NumVariables + "  Nonzeros: " + nnz + "  Nonlinearities: " + nnl);
		}

		/// <summary>Writes each equation as "NAME: terms relation rhs" and then the variable bounds.</summary>
		public void AlgebraicDisplay(StreamWriter w)
		{
			foreach (XLPEquation e in Equations)
			{
				StringBuilder sb = new StringBuilder(e == ObjectiveRow ? "(objective) " : "");
				sb.Append(e.Name).Append(':');
				int len = sb.Length;
				foreach (XLPNonZero nz in e.NonZeros)
					if (nz.Coefficient != 0 || nz.NumNonLinear == 0)
						AppendTerm(sb, len, Num(nz.Coefficient) + "*" + nz.Column.Name);
				foreach (XLPNonLinearity nln in e.NonLinearities)
					if (!nln.Trashed)
						AppendTerm(sb, len, nln.TermString);
				if (sb.Length == len)
					sb.Append(" 0");
				switch (e.EqnType)
				{
					case (short)XLPEqnType.EqualTo: sb.Append(" = "); break;
					case (short)XLPEqnType.LessThanOrEqualTo: sb.Append(" <= "); break;
					case (short)XLPEqnType.GreaterThanOrEqualTo: sb.Append(" >= "); break;
					case (short)XLPEqnType.ManagedExternally: sb.Append(" (objective definition) "); break;
					default: sb.Append(" (free) "); break;
				}
				sb.Append(Num(e.Rhs));
				if (e.Range != 0)
					sb.Append("  range [").Append(Num(e.RhsLo)).Append(", ").Append(Num(e.RhsUp)).Append(']');
				w.WriteLine(sb.ToString());
			}
			w.WriteLine("Bounds:");
			foreach (XLPVariable v in variables)
				w.WriteLine("  " + Num(v.BoundLower) + " <= " + v.Name + " <= " + Num(v.BoundUpper));
		}
		#endregion

		#region IXLPModelBuilder
		/// <summary>Creates the (row, column) nonzero, even with coef 0, or adds coef to the existing one.</summary>
		public IXLPNonZero MakeAddLinearNonZeroNew(IXLPEquation e, IXLPVariable v, double coef)
		{
			XLPNonZero nz = FindOrCreateNonZero(OwnEquation(e), OwnVariable(v));
			nz.Coefficient += coef;
			return nz;
		}

		/// <summary>Appends a free row (Rhs 0, Range 0, Active 1) with Index = NumEquations + 1.</summary>
		public IXLPEquation MakeAddReturnEquationNew(string name)
		{
			XLPEquation e = new XLPEquation(name);
			Equations.Add(e);
			return e;
		}

		/// <summary>Appends a column (bounds 0 and 1e20, Active 1, Status 0) with Index = NumVariables + 1.</summary>
		public IXLPVariable MakeAddReturnVariableNew(string name)
		{
			XLPVariable v = new XLPVariable(name);
			variables.Add(v);
			return v;
		}

		/// <summary>
		/// Attaches a detached term to its EquationPtr row: each distinct variable gets its nonzero
		/// (coefficient 0 if new) and the counts grow. An attached term is left as it is.
		/// </summary>
		public void AddNonLinearity(IXLPNonLinearity n)
		{
			XLPNonLinearity nln = (XLPNonLinearity)n;
			if (nln.Row != null)
				return;
			XLPEquation row = OwnEquation(nln.EquationPtr);
			foreach (XLPVariable v in nln.UniqueVariables)
				OwnVariable(v);
			nln.Row = row;
			row.NonLinearities.Add(nln);
			nonLinear.Items.Add(nln);
			foreach (XLPVariable v in nln.UniqueVariables)
				LinkNonLinearVariable(row, v);
		}

		/// <summary>A detached term on row <paramref name="e"/> with one constant.</summary>
		public IXLPNonLinearity MakeNonLinearityFast(short nlrType, IXLPEquation e, double leadingConst)
		{
			IXLPNonLinearity nln = new XLPNonLinearity(nlrType);
			nln.EquationPtr = e;
			nln.AddNLConstantObject(leadingConst);
			return nln;
		}

		public void TrashNonLinearity(IXLPNonLinearity n) { nonLinear.TrashNonLinearity(n); }
		public void EmptyNonLinearityTrash() { nonLinear.EmptyNonLinearityTrash(); }
		#endregion

		#region Internal links
		/// <summary>Counts one more term of <paramref name="row"/> holding <paramref name="v"/>.</summary>
		internal void LinkNonLinearVariable(XLPEquation row, XLPVariable v)
		{
			FindOrCreateNonZero(row, v).NumNonLinear++;
			v.NumNonLinear++;
		}

		/// <summary>Takes a term off its row and the counts; the nonzeros stay.</summary>
		internal void Detach(XLPNonLinearity nln)
		{
			XLPEquation row = nln.Row;
			row.NonLinearities.Remove(nln);
			foreach (XLPVariable v in nln.UniqueVariables)
			{
				XLPNonZero nz;
				if (row.ByVariable.TryGetValue(v, out nz))
					nz.NumNonLinear--;
				v.NumNonLinear--;
			}
			nln.Row = null;
			nln.Trashed = false;
		}

		XLPNonZero FindOrCreateNonZero(XLPEquation e, XLPVariable v)
		{
			XLPNonZero nz;
			if (!e.ByVariable.TryGetValue(v, out nz))
			{
				nz = new XLPNonZero(e, v, 0.0, ++lastNonZeroIndex);
				e.ByVariable.Add(v, nz);
				e.NonZeros.Add(nz);
				v.NonZeros.Add(nz);
			}
			return nz;
		}

		XLPEquation OwnEquation(IXLPEquation e)
		{
			XLPEquation eqn = e as XLPEquation;
			if (eqn == null || eqn.Owner != this || eqn.Removed)
				throw new ArgumentException("Equation " + (e == null ? "(null)" : e.Name) + " is not in this model");
			return eqn;
		}

		XLPVariable OwnVariable(IXLPVariable v)
		{
			XLPVariable var = v as XLPVariable;
			if (var == null || var.Owner != this || var.Removed)
				throw new ArgumentException("Variable " + (v == null ? "(null)" : v.Name) + " is not in this model");
			return var;
		}

		static void AppendTerm(StringBuilder sb, int start, string term)
		{
			if (sb.Length == start)
				sb.Append(' ').Append(term);
			else if (term.StartsWith("-"))
				sb.Append(" - ").Append(term, 1, term.Length - 1);
			else
				sb.Append(" + ").Append(term);
		}

		internal static string Num(double d) { return d.ToString(CultureInfo.InvariantCulture); }
		#endregion
	}
}
