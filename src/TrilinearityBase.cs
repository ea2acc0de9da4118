/*
 * Stores the X, free-quality and positive-quality variables of a trilinear term, with their names
 * and indices, and defines equality and hashing on them.
 */
using PimsGOxlp;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PimsGOalgorithm
{
	public class TrilinearityBase : ITrilinearity
	{
		protected string XName;
		protected IXLPVariable XXLPVar;
		protected string QFreeName;
		protected IXLPVariable QFreeXLPVar;
		protected string QPosName;
		protected IXLPVariable QPosXLPVar;
		protected int XIndex = -1;
		protected int QFreeIndex = -1;
		protected int QPosIndex = -1;

		public TrilinearityBase()
		{
		}
		public int XVarIndex
		{
			get{return XIndex;}
			set{XIndex = value;}
		}
		public string XVarName
		{
			get{return XName;}
			set{XName = value;}
		}
		public IXLPVariable XVar
		{
			get{return XXLPVar;}
			set{XXLPVar = value;}
		}
		public int QFreeVarIndex
		{
			get{return QFreeIndex;}
			set{QFreeIndex = value;}
		}
		public string QFreeVarName
		{
			get{return QFreeName;}
			set{QFreeName = value;}
		}
		public IXLPVariable QFreeVar
		{
			get{return QFreeXLPVar;}
			set{QFreeXLPVar = value;}
		}
		public int QPosVarIndex
		{
			get{return QPosIndex;}
			set{QPosIndex = value;}
		}
		public string QPosVarName
		{
			get{return QPosName;}
			set{QPosName = value;}
		}
		public IXLPVariable QPosVar
		{
			get{return QPosXLPVar;}
			set{QPosXLPVar = value;}
		}
		
		public override int GetHashCode()
		{
			// XOR is order-independent, so swapping the two quality names yields the same hash.
			return XName.GetHashCode() ^ QFreeName.GetHashCode() ^ QPosName.GetHashCode();
		}

		public override bool Equals(object o)
		{
			if (o is TrilinearityBase)
			{
				TrilinearityBase tb = (TrilinearityBase)o;

				// Terms are equal when the X index matches and the quality indices match in either
				// order, so Q1 free with Q2 positive equals Q2 free with Q1 positive.
				if (tb.XVarIndex == this.XVarIndex)
					if (tb.QFreeVarIndex == this.QFreeVarIndex ||
						tb.QFreeVarIndex == this.QPosVarIndex)
						if (tb.QPosVarIndex == this.QPosVarIndex ||
							tb.QPosVarIndex == this.QFreeVarIndex)
							return true;
			}
			return false;
		}

		public override string ToString()
		{
			// Produces text such as X * QFree * QPos in the stored role order.
			return XVarName + " * " + QFreeVarName + " * " + QPosVarName;
		}
	}
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
