using System;
using System.Collections;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// UniqueXQQTrilinearity represents a distinct grouping of trilinear term
	/// instances that all share the same first component.
	/// </summary>
	public class UniqueXQQTrilinearity : XQQTrilinearityBase
	{
		protected ArrayList termInstanceList;
		protected WVariable termWvar;
		protected UniqueXQQTrilinearity relatedUxqq;
		protected UniqueBilinearity composedUniqueBilinearity;
		protected int statusflag;

		public UniqueXQQTrilinearity( XQQTrilinearity xqqTrilinearity )
		{
			XVarIndex = xqqTrilinearity.XVarIndex;
			XVarName  = xqqTrilinearity.XVarName;
			XVar      = xqqTrilinearity.XVar;
			QVarIndex = xqqTrilinearity.QVarIndex;
			QVarName  = xqqTrilinearity.QVarName;
			QVar      = xqqTrilinearity.QVar;
			termInstanceList = new ArrayList();
			// The seed becomes the first listed instance and has its UniqueParent set to this
			// object.
			AddInstance( xqqTrilinearity );
		}

		/// <summary>
		/// Alternate constructor for such times, when we need to create a new
		/// unique trilinearity, overwriting the orig one that came from
		/// the nlmodel. May happen when we are generating CEObj
		/// from cnvxenvInfo.
		/// </summary>
		public UniqueXQQTrilinearity( IXLPVariable xVar, IXLPVariable qVar )
		{
			QVar      = qVar;
			QVarName  = qVar.Name ;
			QVarIndex = qVar.Index;
			XVar      = xVar;
			XVarName  = xVar.Name ;
			XVarIndex = xVar.Index;
			// Unlike the seed constructor, this leaves the instance list empty and
			// InnerUniqueBilinearTerm unset.
			termInstanceList = new ArrayList();
		}


		public ArrayList TermInstanceList
		{
			get{return termInstanceList;}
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

		public UniqueXQQTrilinearity RelatedUniqueXQQTrilinearity
		{
			get{
				return relatedUxqq;
			}
			set{
				relatedUxqq = value;
			}
		}

		/// <summary>
		/// This is null until it is assigned, since neither constructor sets it.
		/// </summary>
		public UniqueBilinearity InnerUniqueBilinearTerm
		{
			get{
				return composedUniqueBilinearity;
			}
			set{
				composedUniqueBilinearity = value;
			}
		}

		/// <summary>
		/// Status is used to qualify the unique xqq trilinearity
		/// to look for if an erstwhile case happens wherein values of
		/// supplied indices are outside the range of existing variables.
		/// </summary>
		public int Status{
			get{return statusflag;}
			set{statusflag = value;}
		}

		/// <summary>
		/// There is no duplicate check, so adding an instance twice lists it twice.
		/// </summary>
		public void AddInstance( XQQTrilinearity tl )
		{
			tl.UniqueParent = this;
			TermInstanceList.Add( tl );
		}
		

	}

}
