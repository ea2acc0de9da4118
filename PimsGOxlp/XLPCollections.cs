using System;
using System.Collections;
using System.Collections.Generic;

namespace PimsGOxlp
{
	/// <summary>
	/// An ordered list of variables or equations with a live count and a name lookup. Removed items
	/// stay in the list, skipped, until Compact; enumeration runs over a snapshot.
	/// </summary>
	internal abstract class XLPElementList<T> : IEnumerable where T : XLPElement
	{
		internal readonly List<T> Items = new List<T>();
		readonly Dictionary<string, T> byName = new Dictionary<string, T>(StringComparer.Ordinal);
		readonly XLPMgr owner;

		protected XLPElementList(XLPMgr owner) { this.owner = owner; }

		/// <summary>Number of live items.</summary>
		internal int Count { get; private set; }

		/// <summary>Appends an item with Index = live count + 1.</summary>
		internal void Add(T item)
		{
			item.Owner = owner;
			item.Index = ++Count;
			Items.Add(item);
			AddName(item);
		}

		internal void Drop(T item)
		{
			item.Removed = true;
			Count--;
			RemoveName(item, item.NameValue);
		}

		internal void Rename(T item, string oldName)
		{
			RemoveName(item, oldName);
			AddName(item);
		}

		/// <summary>Drops removed items and numbers the rest 1..N in order.</summary>
		internal void Compact()
		{
			Items.RemoveAll(x => x.Removed);
			for (int i = 0; i < Items.Count; i++)
				Items[i].Index = i + 1;
		}

		internal T Lookup(string name)
		{
			T item;
			return name != null && byName.TryGetValue(name, out item) ? item : null;
		}

		void AddName(T item)
		{
			if (item.NameValue != null)
				byName.TryAdd(item.NameValue, item);
		}

		void RemoveName(T item, string name)
		{
			T found;
			if (name != null && byName.TryGetValue(name, out found) && found == item)
				byName.Remove(name);
		}

		public IEnumerator GetEnumerator()
		{
			foreach (T item in Items.ToArray())
				if (!item.Removed)
					yield return item;
		}
	}

	internal sealed class XLPVariableList : XLPElementList<XLPVariable>, IXLPVariableList
	{
		readonly XLPMgr mgr;

		internal XLPVariableList(XLPMgr mgr) : base(mgr) { this.mgr = mgr; }

		public IXLPVariable VarNameLookup(string name) { return Lookup(name); }

		/// <summary>The same removal as IXLPMgr.RemoveVariable.</summary>
		public void RemoveVariable(IXLPVariable v) { mgr.RemoveVariable(v); }

		/// <summary>Finds the live variable whose current Index is <paramref name="index"/>.</summary>
		public bool RetrieveVariableObject(int index, ref IXLPVariable v)
		{
			if (index >= 1 && index <= Items.Count && Items[index - 1].Index == index && !Items[index - 1].Removed)
			{
				v = Items[index - 1];
				return true;
			}
			foreach (XLPVariable var in Items)
			{
				if (var.Index == index && !var.Removed)
				{
					v = var;
					return true;
				}
			}
			return false;
		}
	}

	internal sealed class XLPEquationList : XLPElementList<XLPEquation>, IXLPEquationList
	{
		internal XLPEquationList(XLPMgr mgr) : base(mgr) { }

		/// <summary>Attaches a detached equation (a Clone) with a new Index.</summary>
		public void AddEquationObject(IXLPEquation e)
		{
			XLPEquation eqn = (XLPEquation)e;
			if (eqn.Owner != null)
				throw new ArgumentException("Equation " + eqn.Name + " already belongs to a model");
			Add(eqn);
		}

		public IXLPEquation EqnNameLookup(string name) { return Lookup(name); }
	}

	/// <summary>The sparse matrix: one row cursor and one column cursor, each over a snapshot of its line.</summary>
	internal sealed class XLPMatrix : IXLPMatrix
	{
		XLPNonZero[] rowWalk, colWalk;
		int rowPos, colPos;

		public IXLPNonZero RowFrstNonZeroObject(IXLPEquation e)
		{
			rowWalk = ((XLPEquation)e).NonZeros.ToArray();
			rowPos = 0;
			return RowNextNonZeroObject();
		}

		public IXLPNonZero RowNextNonZeroObject() { return Next(rowWalk, ref rowPos); }

		public IXLPNonZero ColFrstNonZeroObject(IXLPVariable v)
		{
			colWalk = ((XLPVariable)v).NonZeros.ToArray();
			colPos = 0;
			return ColNextNonZeroObject();
		}

		public IXLPNonZero ColNextNonZeroObject() { return Next(colWalk, ref colPos); }

		static XLPNonZero Next(XLPNonZero[] walk, ref int pos)
		{
			while (walk != null && pos < walk.Length)
			{
				XLPNonZero nz = walk[pos++];
				if (!nz.Dead)
					return nz;
			}
			return null;
		}
	}

	/// <summary>
	/// The nonlinear part of a model: every nonlinearity in insertion order, the shared trash and
	/// the row-nonlinearity cursor. Items detached by removal stay in the list, skipped, until the
	/// next trash emptying.
	/// </summary>
	internal sealed class XLPNonLinearModel : IXLPNonLinearModel, IXLPNonLinearityList
	{
		internal readonly List<XLPNonLinearity> Items = new List<XLPNonLinearity>();
		readonly List<XLPNonLinearity> trash = new List<XLPNonLinearity>();
		readonly XLPMgr mgr;
		XLPNonLinearity[] rowWalk;
		int rowPos;

		internal XLPNonLinearModel(XLPMgr mgr) { this.mgr = mgr; }

		public IXLPMatrix Matrix { get { return mgr.IMatrix; } }

		/// <summary>Starts the walk over the row's attached, untrashed terms.</summary>
		public IXLPNonLinearity RowFrstNonLinearityObject(IXLPEquation e)
		{
			rowWalk = ((XLPEquation)e).NonLinearities.ToArray();
			rowPos = 0;
			return RowNextNonLinearityObject();
		}

		public IXLPNonLinearity RowNextNonLinearityObject()
		{
			while (rowWalk != null && rowPos < rowWalk.Length)
			{
				XLPNonLinearity n = rowWalk[rowPos++];
				if (n.Row != null && !n.Trashed)
					return n;
			}
			return null;
		}

		/// <summary>Sets Activity 0 and marks an attached term for the next emptying; changes no list walked by callers.</summary>
		public void TrashNonLinearity(IXLPNonLinearity n)
		{
			XLPNonLinearity nln = (XLPNonLinearity)n;
			nln.Activity = 0;
			if (nln.Row != null && !nln.Trashed)
			{
				nln.Trashed = true;
				trash.Add(nln);
			}
		}

		/// <summary>Detaches the trashed terms (counts decremented, nonzeros kept).</summary>
		public void EmptyNonLinearityTrash()
		{
			foreach (XLPNonLinearity nln in trash)
				if (nln.Row != null)
					mgr.Detach(nln);
			trash.Clear();
			Items.RemoveAll(x => x.Row == null);
		}

		public IXLPNonLinearity CreateNonLinearityObject(short nlrType) { return new XLPNonLinearity(nlrType); }

		/// <summary>Attached terms, trashed ones included, over a snapshot.</summary>
		public IEnumerator GetEnumerator()
		{
			foreach (XLPNonLinearity nln in Items.ToArray())
				if (nln.Row != null)
					yield return nln;
		}
	}
}
