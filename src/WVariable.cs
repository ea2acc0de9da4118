using System;
using System.Collections;
using System.IO;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// WVariable stands for an objcet hierarchy that does this generic
	/// work for handling nonlinear terms. It keeps track of the original
	/// nonlinear term in the input model for the purpose of reporting
	/// violations. It utilizes this information to automatically detect
	/// the N-XLP generation scheme for the term, and then use the appropriate
	/// scheme to convexify. In addition, WVariables also manage additional
	/// representation and handling needs.
	/// -Why do we need to keep track of original nonlinear terms?
	/// -->To be able to connect the auxiliary representation to original
	/// -->For error reporting, sensitivity checks AND violation detactions.
	/// </summary>
	public abstract class WVariable : IComparable
	{
		protected ArrayList cnvxEnvelopeRowList;

		protected string   xnlpName;

		protected IXLPVariable xnlpVar;
		/// <summary>
		/// To differentiate between Linear terms, Unique representational terms
		/// </summary>
		protected object   sourceTerm;

		protected ConvexEnvelope cnvxEnvelope;
		protected bool     termFromOrigNLP;
		protected int      wvarRLTrefcnt;
		/// <summary>
		/// Reference to the edits that were done to introduce ces for the concerned
		/// wvar. Used in deletion if the cuts are not violated during cut management.
		/// </summary>
		protected ArrayList ceEditList;

		/// <summary>
		/// The following function is critical to the WVariable. It must account
		/// for all attributes that are specific to a kind of W-Variable, independent
		/// of the rest. It would operate on the discrepency between XNLPVariable.Name and
		/// the Name for the W-Variable to decide to update it. We need to verify assumptions
		/// about default values that need attributes, for example, envelope that corresponds
		/// to the reverse convexfunc will not have a value and lb corr to ub etc.
		/// </summary>
		/// <param name="cnvxRlxStructures"></param>
		public abstract void ConstructConvexEnvelope( IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures );

		/// <summary>
		/// The following function is critical to the WVariable. It must account
		/// for all attributes that are specific to a kind of W-Variable, independent
		/// of the rest. It would operate on the discrepency between XNLPVariable.Name and
		/// the Name for the W-Variable to decide to update it. We need to verify assumptions
		/// about default values that need attributes, for example, envelope that corresponds
		/// to the reverse convexfunc will not have a value and lb corr to ub etc.
		/// </summary>
		/// <param name="cnvxRlxStructures"></param>
		public abstract void SetWVariableAttributes( ConvexRlxStructures cnvxRlxStructures );
		
		/// <summary>
		/// Both flags start true for every new W-variable.
		/// </summary>
		protected System.Boolean generateConcaveEnvelopesToo = true;

		protected System.Boolean wvarActive = true;

		/// <summary>
		/// Method used to evaluate the nonlinear term in the current context,
		/// after it has been decomposed into constituent variables.
		/// This way, it can be used during the termination 
		/// methods for global optimum (to make sure that our convex envelopes have been
		/// evaluated as the right values).
		/// </summary>
		public abstract double EvaluateTerm();

		public WVariable()
		{
			// The row list starts with room for four rows, and it grows as needed.
			cnvxEnvelopeRowList = new ArrayList(4);
		}

		public ArrayList ConvexEnvelopeRowList
		{
			get{return cnvxEnvelopeRowList;}
		}
		public string Name
		{
			get{return xnlpName;}
			set{xnlpName = value;}
		}

		public IXLPVariable XNLPVariable
		{
			get{
				return xnlpVar;
			}
			set{
				xnlpVar = value;
			} 
		}

		public object SourceNonlinearTerm
		{
			get{return sourceTerm;}
		}

		public ConvexEnvelope EnvelopeData{
			get{return cnvxEnvelope;}
			set{cnvxEnvelope = value;}
		}
		
		public bool FromOriginalNLP{
			get{return termFromOrigNLP;}
			set{termFromOrigNLP = value;}
		}

		public bool GenConcaveEnvelopesToo{
			get{return generateConcaveEnvelopesToo;}
			set{generateConcaveEnvelopesToo = value;}
		}

		public bool Active{
			get{return wvarActive;}
			set{wvarActive = value;}
		}

		public int RefCntRLT{
			get{return wvarRLTrefcnt;}
			set{wvarRLTrefcnt = value;}
		}
		public ArrayList CEEditList{
			get{return ceEditList;}
			set{ceEditList = value;}
		}
		/// This is the value of the deviations between the convex representation and actual
		/// value of the wvariable corresponding to the nonlinear term.
		public double RelativeAbsDeviation
		{
			get{
				// The deviation is measured relative to the evaluated term plus 1. For example, a
				// value of 5 against a term of 3 gives |2/4| = 0.5. A term equal to -1 divides by
				// zero.
				return Math.Abs( ( XNLPVariable.Value - EvaluateTerm() )/( EvaluateTerm() + 1 ) );
			}
		}

		public void SetWVariableValue(){
			// This overwrites the variable's value with the evaluated term, so
			// RelativeAbsDeviation then gives 0.
			XNLPVariable.Value = EvaluateTerm();
		}

		/// <summary>
		/// Returns a new envelope equation and adds to the global convexenvelopelist
		/// </summary>
		public IXLPEquation GetNewEnvelopeEquation(IXLPModelBuilder xlpBldr, string ename)
		{
            // The new equation is also kept in this variable's envelope row list, so the list
            // grows with every call.
            IXLPEquation xeqn = xlpBldr.MakeAddReturnEquationNew( ename );
			cnvxEnvelopeRowList.Add( xeqn );
			return xeqn;
		}

		/// <summary>
		/// Default operation that does nothing, in the absence of an override.
		/// </summary>
		/// <param name="logStream"></param>
		public virtual void CheckFacetConditions(StreamWriter logStream)
		{}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Ordering is by relative deviation, ascending. Each comparison evaluates the term twice
		/// on each side. Casting a non-W-variable argument throws.
		/// </summary>
		int IComparable.CompareTo(Object obj)
		{
			WVariable w2 = (WVariable)obj;
			double thisDevn = RelativeAbsDeviation;
			double w2Devn = w2.RelativeAbsDeviation;
			if( thisDevn > w2Devn )
				return 1;
			else if ( thisDevn < w2Devn )
				return -1;
			else return 0;
		}
	}
}
