using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// XQQTrilinearity does not operate via reversebilinear!!! Different procedure
	/// due to different representation scheme. The representation scheme
	/// introduces coefficient to the trilinear term w = coeff*x*q*q. Also note
	/// that the convex combo envelopes for q - q*q are different.
	/// </summary>
	public class XQQTrilinearity : XQQTrilinearityBase
	{
		protected double  termCoefficient;
		protected IXLPEquation termRow;
		protected IXLPNonLinearity xnlpNonLinearity;
		protected UniqueXQQTrilinearity uniqueParent;

		/// <summary>
		/// Constructs a Multilinearity using an IXLPNonLinearity object - looks for specific {(x),(q,q)} combination.
		/// </summary>
		public XQQTrilinearity( IXLPNonLinearity xqqTerm )
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture =
				System.Threading.Thread.CurrentThread.CurrentCulture;
			for ( IXLPVariable xv = xqqTerm.FrstUniqueVar(); xv != null; xv = xqqTerm.NextUniqueVar() )
			{
				//X Names start with 'QV','QW' and have a length of at least 4
				//all other variables maybe assumed to be X variables
				if( xv.Name[0] == 'Q' && 
					!( ( xv.Name[1] == 'V' || xv.Name[1] == 'W' ) &&
					( xv.Name[2] == 'B' && xv.Name[3] == 'L' ) )
									)
				{							
					QVarName = xv.Name;
					QVarIndex = xv.Index;			
					QVar  = xv;
				}
				else
				{
					XVarName  = xv.Name;
					XVarIndex = xv.Index;
					XVar = xv;
				}
			}
			// This relies on both indices starting negative, so that a role with no matching
			// variable is detected.
			if( QVarIndex < 0 || XVarIndex < 0 )
				throw new System.Exception( Strings.CouldNotIdentifyRoles );
			xnlpNonLinearity = xqqTerm;
			// The first nonlinear constant becomes the coefficient in w = coeff * x * q * q.
			Coefficient = xqqTerm.FrstNLConst().Value;
		}

		public XQQTrilinearity( IXLPVariable xVar, IXLPVariable qVar, IXLPEquation pTermEqn, double coeff )
		{
			QVar      = qVar;
			QVarName  = qVar.Name ;
			QVarIndex = qVar.Index;
			XVar      = xVar;
			XVarName  = xVar.Name ;
			XVarIndex = xVar.Index;
			// Terms built this way have no source nonlinearity, and it stays null.
			TermRow   = pTermEqn;
			Coefficient = coeff;
		}

		public double Coefficient
		{
			get{return termCoefficient;}
			set{termCoefficient = value;}
		}

		public IXLPEquation TermRow
		{
			get{
				return termRow;
			}
			set{
				termRow = value;
			}
		}

		public IXLPNonLinearity XnlpNonLinearity
		{
			get{
				return xnlpNonLinearity;
			}
			set{
				xnlpNonLinearity = value;
			}
		}

		public UniqueXQQTrilinearity UniqueParent
		{
			get{
				return uniqueParent;
			}
			set{
				uniqueParent = value;
			}
		}

		public override string ToString()
		{
			return Strings.XQQTrilinearity;
		}

	}
}
