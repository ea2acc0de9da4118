/*
 * Builds a three-factor product term, either from a solver nonlinearity or from explicit parts,
 * deciding which variable is the X factor and which two quality variables take the free and
 * positive roles.
 */
using System;
using PimsGOxlp;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PimsGOalgorithm
{
	public class Trilinearity : TrilinearityBase
	{
		protected double termCoefficient;
		protected IXLPEquation termRow;
		protected IXLPNonLinearity xnlpNonLinearity;
		protected UniqueTrilinearity uniqueParent = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="triLinearTerm">IXLPNonLinearity</param>
		public Trilinearity(IXLPNonLinearity triLinearTerm)
		{
			//set the culture of the thread, so i18n strings are correctly formed in all languages
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			IXLPVariable firstQVar = null;
			IXLPVariable secondQVar = null;

			// Names not starting with Q, and Q names whose next characters are V or W then B and
			// L, become the X factor; other Q variables fill the first and then the second quality
			// slot.
			for (IXLPVariable tVar = triLinearTerm.FrstUniqueVar(); tVar != null; tVar = triLinearTerm.NextUniqueVar())
			{
				if (tVar.Name[0] == 'Q')
				{
					// we check for balance rows here
					if ((tVar.Name[1] == 'V' || tVar.Name[1] == 'W') && 
						(tVar.Name[2] == 'B' && tVar.Name[3] == 'L'))
					{	// it's a volume balance row
						XVarName = tVar.Name;
						XVarIndex = tVar.Index;
						XXLPVar = tVar;
						continue;
					}
					if (firstQVar == null)
					{	// it's the first q property variable
						firstQVar = tVar;
						continue;								// next
					}
					else
					{	// it's the second q variable
						secondQVar = tVar;
						continue;								// next
					}
				}					// it's the x variable
				XVarName = tVar.Name;
				XVarIndex = tVar.Index;
				XXLPVar = tVar;
			}

			// A quality variable with a negative lower bound becomes the free one; if both are
			// negative, the first one found is free.
			if (firstQVar.BoundLower < 0)
			{
				QFreeVar = firstQVar;
				QPosVar = secondQVar;
			}
			if (secondQVar.BoundLower < 0)
			{
				if (QFreeVar != null)
					QPosVar = secondQVar;
				else
				{
					QFreeVar = secondQVar;
					QPosVar = firstQVar;
				}
			}
			// With neither bound negative, the higher index is free: indices 5 and 9 give QPos 5
			// and QFree 9.
			if (QFreeVar == null)
				if (firstQVar.Index < secondQVar.Index)
				{
					QPosVar = firstQVar;
					QFreeVar = secondQVar;
				}
				else
				{
					QPosVar = secondQVar;
					QFreeVar = firstQVar;
				}

			QPosIndex = QPosVar.Index;
			QPosName = QPosVar.Name;
			QFreeIndex = QFreeVar.Index;
			QFreeName = QFreeVar.Name;

			// Indices default to -1, so a role that was never filled makes the term invalid.
			if (QFreeIndex < 0 || QPosIndex < 0 || XVarIndex < 0)
				throw(new Exception(string.Format(Strings.TrilinearityError, triLinearTerm.TermString)));

			this.xnlpNonLinearity = triLinearTerm;
			// The coefficient is the term's first nonlinear constant.
			Coefficient = triLinearTerm.FrstNLConst().Value;
		}

		public Trilinearity(IXLPVariable xVar, IXLPVariable qFreeVar,
			IXLPVariable qPosVar, IXLPEquation pTermEqn, double coeff)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			// This form records the equation the term belongs to and leaves XnlpNonLinearity null.
			XVar = xVar;
			XIndex = xVar.Index;
			XName = xVar.Name;
			QFreeVar = qFreeVar;
			QFreeIndex = qFreeVar.Index;
			QFreeName = qFreeVar.Name;
			QPosVar = qPosVar;
			QPosIndex = qPosVar.Index;
			QPosName = qPosVar.Name;
			TermRow = pTermEqn;
			Coefficient = coeff;
		}
		public double Coefficient
		{
			get{return termCoefficient;}
			set{termCoefficient = value;}
		}
		public IXLPEquation TermRow
		{
			get{return termRow;}
			set{termRow = value;}
		}
		public IXLPNonLinearity XnlpNonLinearity
		{
			get{return xnlpNonLinearity;}
			set{xnlpNonLinearity = value;}
		}

		public UniqueTrilinearity UniqueParent
		{
			get{return uniqueParent;}
			set{uniqueParent = value;}
		}
	}
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
