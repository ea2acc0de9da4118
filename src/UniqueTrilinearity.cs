using System;
using System.Collections;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// UniqueTrilinearity represents a distinct grouping of trilinear term
	/// instances that all share the same first component.
	/// </summary>
	public class UniqueTrilinearity : TrilinearityBase
	{
		protected ArrayList termInstanceList;
		protected WVariable termWvar;
		protected UniqueTrilinearity relatedUtl;
		protected int statusflag;

		public UniqueTrilinearity( Trilinearity triLinearity )
		{
			XVarIndex    = triLinearity.XVarIndex;
			XVarName     = triLinearity.XVarName;
			XXLPVar      = triLinearity.XVar;
			QFreeVarIndex = triLinearity.QFreeVarIndex;
			QFreeVarName  = triLinearity.QFreeVarName;
			QFreeVar      = triLinearity.QFreeVar;
			QPosVarIndex  = triLinearity.QPosVarIndex;
			QPosVarName   = triLinearity.QPosVarName;
			QPosVar       = triLinearity.QPosVar;
			termInstanceList = new ArrayList();
			// The seed instance is listed first, and its UniqueParent now refers to this grouping.
			AddInstance( triLinearity );
		}

		/// <summary>
		/// Constructor for when the new unique tri-linearity does not reflect
		/// an erstwhile term that was present in the orig. nlp model. May need
		/// to be instantiated if the ceobj is being generated from cnvxenvInfo.
		/// </summary>
		/// <param name="xVar"></param>
		/// <param name="qFreeVar"></param>
		/// <param name="qPosVar"></param>
		public UniqueTrilinearity( IXLPVariable xVar, IXLPVariable qFreeVar, IXLPVariable qPosVar )
		{
			XXLPVar       = xVar;
			XVarIndex     = xVar.Index;
			XVarName      = xVar.Name ;
			QFreeVar      = qFreeVar;
			QFreeVarIndex = qFreeVar.Index;
			QFreeVarName  = qFreeVar.Name;
			QPosVar       = qPosVar;
			QPosVarIndex  = qPosVar.Index;
			QPosVarName   = qPosVar.Name;
			// No instance is added here, so the instance list starts empty and the term has no
			// seed.
			termInstanceList = new ArrayList();
		}

		/// <summary>
		/// The list is created in both constructors, so it is never null, though it may be empty.
		/// </summary>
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

		/// <summary>
		/// This is a plain reference that is set independently of any instance list.
		/// </summary>
		public UniqueTrilinearity RelatedUniqueTrilinearity
		{
			get{
				return relatedUtl;
			}
			set{
				relatedUtl = value;
			}
		}

		/// <summary>
		/// Status is used to qualify whether the unique trilinearity
		/// was fully or partly displaceable (due to complications such
		/// as shared variables). Unlike the case for bilinear terms, we
		/// expect this flag to mostly not exceed 2. Trilinears that have overlapping
		/// structures and overlapping variables will need more complicated analysis
		/// and are also believed to very few in number.
		/// </summary>
		public int Status{
			get{return statusflag;}
			set{statusflag = value;}
		}

		/// <summary>
		/// This assigns the instance's UniqueParent before listing it. There is no duplicate check,
		/// so a repeated call lists the instance again.
		/// </summary>
		public void AddInstance( Trilinearity tl )
		{
			tl.UniqueParent = this;
			TermInstanceList.Add( tl );
		}
	}

}
