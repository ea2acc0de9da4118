using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PimsGOxlp
{
	/// <summary>What variables and equations share: name, caller-owned Index and Active, owner and their nonzeros.</summary>
	internal abstract class XLPElement
	{
		internal string NameValue;
		internal XLPMgr Owner;
		internal bool Removed;
		/// <summary>The row or column list, in walk order.</summary>
		internal readonly List<XLPNonZero> NonZeros = new List<XLPNonZero>();

		protected XLPElement(string name) { NameValue = name; Active = 1; }

		public int Index { get; set; }
		public int Active { get; set; }
		public int NumNZ { get { return NonZeros.Count; } }
	}

	/// <summary>A column.</summary>
	internal sealed class XLPVariable : XLPElement, IXLPVariable
	{
		internal XLPVariable(string name) : base(name) { BoundUpper = XLPMgr.Infinity; }

		public string Name { get { return NameValue; } }
		public double BoundLower { get; set; }
		public double BoundUpper { get; set; }
		public double Value { get; set; }
		public int Status { get; set; }
		/// <summary>Attached nonlinearities holding this variable, each counted once.</summary>
		public int NumNonLinear { get; internal set; }
	}

	/// <summary>A row; it also keeps its nonzeros by variable and its nonlinearities.</summary>
	internal sealed class XLPEquation : XLPElement, IXLPEquation
	{
		internal readonly Dictionary<XLPVariable, XLPNonZero> ByVariable = new Dictionary<XLPVariable, XLPNonZero>();
		internal readonly List<XLPNonLinearity> NonLinearities = new List<XLPNonLinearity>();

		internal XLPEquation(string name) : base(name) { EqnType = (short)XLPEqnType.Free; }

		/// <summary>The row name; renaming keeps the owner's name lookup current.</summary>
		public string Name
		{
			get { return NameValue; }
			set
			{
				string old = NameValue;
				NameValue = value;
				if (Owner != null && !Removed)
					Owner.Equations.Rename(this, old);
			}
		}
		public short EqnType { get; set; }
		public double Rhs { get; set; }
		public double Range { get; set; }
		public double DualValue { get; set; }
		public int NumNonLinear { get { return NonLinearities.Count; } }

		/// <summary>Lower end of the activity interval (MPS ranges convention).</summary>
		public double RhsLo
		{
			get
			{
				switch (EqnType)
				{
					case (short)XLPEqnType.EqualTo: return Range < 0 ? Rhs + Range : Rhs;
					case (short)XLPEqnType.LessThanOrEqualTo: return Range != 0 ? Rhs - Math.Abs(Range) : -XLPMgr.Infinity;
					case (short)XLPEqnType.GreaterThanOrEqualTo: return Rhs;
					default: return -XLPMgr.Infinity;
				}
			}
		}

		/// <summary>Upper end of the activity interval (MPS ranges convention).</summary>
		public double RhsUp
		{
			get
			{
				switch (EqnType)
				{
					case (short)XLPEqnType.EqualTo: return Range > 0 ? Rhs + Range : Rhs;
					case (short)XLPEqnType.LessThanOrEqualTo: return Rhs;
					case (short)XLPEqnType.GreaterThanOrEqualTo: return Range != 0 ? Rhs + Math.Abs(Range) : XLPMgr.Infinity;
					default: return XLPMgr.Infinity;
				}
			}
		}

		/// <summary>A detached copy (no model, no Index, no nonzeros or nonlinearities).</summary>
		public object Clone()
		{
			XLPEquation copy = new XLPEquation(NameValue);
			copy.EqnType = EqnType;
			copy.Rhs = Rhs;
			copy.Range = Range;
			copy.Active = Active;
			return copy;
		}
	}

	/// <summary>The (row, column) entry.</summary>
	internal sealed class XLPNonZero : IXLPNonZero
	{
		internal readonly XLPEquation Row;
		internal readonly XLPVariable Column;
		/// <summary>Set when the entry leaves the matrix, so walks over older snapshots skip it.</summary>
		internal bool Dead;

		internal XLPNonZero(XLPEquation row, XLPVariable column, double coef, int index)
		{
			Row = row;
			Column = column;
			Coefficient = coef;
			Index = index;
			SolverPatternIndex = -1;
		}

		public double Coefficient { get; set; }
		public IXLPEquation EquationPtr { get { return Row; } }
		public IXLPVariable VariablePtr { get { return Column; } }
		public int Index { get; internal set; }
		public int NumNonLinear { get; internal set; }
		public int SolverPatternIndex { get; internal set; }
	}

	internal sealed class XLPNLConstant : IXLPNLConstant
	{
		internal XLPNLConstant(double value) { Value = value; }
		public double Value { get; set; }
	}

	/// <summary>A nonlinear term: its constants, its variable entries (repeats allowed) and its own cursors.</summary>
	internal sealed class XLPNonLinearity : IXLPNonLinearity
	{
		readonly List<XLPNLConstant> constants = new List<XLPNLConstant>();
		readonly List<XLPVariable> variables = new List<XLPVariable>();
		/// <summary>Distinct variables in order of first appearance.</summary>
		internal readonly List<XLPVariable> UniqueVariables = new List<XLPVariable>();
		int constPos, varPos, uniquePos;
		/// <summary>The row it is attached to; null while detached.</summary>
		internal XLPEquation Row;
		internal bool Trashed;

		internal XLPNonLinearity(short nlrType) { NlrType = nlrType; Activity = 1; }

		public int Activity { get; set; }
		public short NlrType { get; private set; }
		public IXLPEquation EquationPtr { get; set; }

		/// <summary>The first constant, then the variable names, joined by '*'.</summary>
		public string TermString
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (constants.Count > 0)
					sb.Append(XLPMgr.Num(constants[0].Value));
				foreach (XLPVariable v in variables)
				{
					if (sb.Length > 0)
						sb.Append('*');
					sb.Append(v.Name);
				}
				return sb.ToString();
			}
		}

		public void AddNLConstantObject(double value) { constants.Add(new XLPNLConstant(value)); }

		/// <summary>Appends a variable entry; on an attached term a new variable also gets its nonzero and counts.</summary>
		public void AddVariableObject(IXLPVariable v)
		{
			XLPVariable var = (XLPVariable)v;
			variables.Add(var);
			if (!UniqueVariables.Contains(var))
			{
				UniqueVariables.Add(var);
				if (Row != null)
					Row.Owner.LinkNonLinearVariable(Row, var);
			}
		}

		public void Display(StreamWriter w)
		{
			w.WriteLine("  " + (EquationPtr != null ? EquationPtr.Name : "(no row)") + ": " + TermString);
		}

		public IXLPNLConstant FrstNLConst() { constPos = 0; return NextNLConst(); }
		public IXLPNLConstant NextNLConst() { return constPos < constants.Count ? constants[constPos++] : null; }
		public IXLPVariable FrstVar() { varPos = 0; return NextVar(); }
		public IXLPVariable NextVar() { return varPos < variables.Count ? variables[varPos++] : null; }
		public IXLPVariable FrstUniqueVar() { uniquePos = 0; return NextUniqueVar(); }
		public IXLPVariable NextUniqueVar() { return uniquePos < UniqueVariables.Count ? UniqueVariables[uniquePos++] : null; }
		public int NumberOfVariableTerms() { return variables.Count; }
		public int NumberOfUniqueVariableEntries() { return UniqueVariables.Count; }
	}
}
