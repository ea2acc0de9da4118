using System;
using System.Collections;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Unique bilinear terms are those bilinear terms that have distinct
	/// components, in terms of their variable constituents. From the perspective
	/// of envelope-1 and envelope-2 rows, convex envelopes for each unique bilinear
	/// term will contain the same coefficients. Thus, they need to be calculated
	/// only once for the concerned unique bilinear term.
	/// </summary>
	public class UniqueBilinearity : BilinearityBase
	{
		protected ArrayList termInstanceList;
		protected ArrayList singleBLTermRowList;
		protected ArrayList multiBLTermRowList;
		protected ArrayList uniqueConnLinearRows;
		protected WVariable termWvar;
		protected UniqueBilinearity relatedUbl;
		protected int statusflag;

		/// <summary>
		/// To construct a unique bilinearity, there should already
		/// be one instance that is being used to act as the seed.
		/// </summary>
		/// <param name="biLinearity"></param>
		public UniqueBilinearity( Bilinearity biLinearity )
		{
			XVarIndex = biLinearity.XVarIndex;
			XVarName  = biLinearity.XVarName;
			XVar      = biLinearity.XVar;
			QVarIndex = biLinearity.QVarIndex;
			QVarName  = biLinearity.QVarName;
			QVar      = biLinearity.QVar;
			termInstanceList = new ArrayList();
			// AddInstance points the seed's UniqueParent at this object, so the seed is always the
			// first entry of the instance list.
			AddInstance( biLinearity );
			singleBLTermRowList = new ArrayList();
			uniqueConnLinearRows = new ArrayList();
			multiBLTermRowList = new ArrayList();
        }

		/** Alternate constructor to construct a new unique bilinearity
		 * that was not instantiated through a parser. It may correspond to
		 * a new term that is being constructed that was not apparent in original
		 * nlmodel
		 */
		public UniqueBilinearity( IXLPVariable xVar, IXLPVariable qVar )
		{
			QVar      = qVar;
			QVarName  = qVar.Name ;
			QVarIndex = qVar.Index;
			XVar      = xVar;
			XVarName  = xVar.Name ;
			XVarIndex = xVar.Index;
			termInstanceList = new ArrayList();
			// These row lists stay null for terms built this way, so callers must check for null
			// before using them.
			singleBLTermRowList = null;
			uniqueConnLinearRows = null;
			multiBLTermRowList = null;

		}

		/// <summary>
		/// Instances are kept in the order they were added, with the seed first when one was
		/// supplied.
		/// </summary>
		public ArrayList TermInstanceList
		{
			get{return termInstanceList;}
		}

		public ArrayList SingleBilinearTermRowList
		{
			// This is null when the object was built from two variables instead of a seed
			// bilinearity.
			get{
				return singleBLTermRowList;
			}
		}

		public ArrayList MultiBilinearTermRowList
		{
			get{
				return multiBLTermRowList;
			}
		}

		public ArrayList UniqueConnectedLinearRows
		{
			get{
				return uniqueConnLinearRows;
			}
		}

		public WVariable TermWVariable
		{
			get{
				return termWvar;
			}
			set{
				termWvar = value;
			}
		}

		public UniqueBilinearity RelatedUniqueBilinearity
		{
			get{
				return relatedUbl;
			}
			set{
				relatedUbl = value;
			}
		}

		/// <summary>
		/// The current usage depends on whether only one or
		/// both envelopes applies to the node in the concerned context.
		/// </summary>
		public int Status{
			get{return statusflag;}
			set{statusflag = value;}
		}

		/// <summary>
		/// This sets the back-reference on the instance as well as listing it. Adding the same
		/// instance twice lists it twice.
		/// </summary>
		public void AddInstance( Bilinearity bl )
		{
			bl.UniqueParent = this;
			TermInstanceList.Add( bl );
		}
		

	}

}
