using System;
using System.Collections;
using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for ConvexRlxStructures.
	/// </summary>
	public class ConvexRlxStructures
	{
		#region Add New Definitions Here
		public enum RLTRowType {rltOrigNonlinear=0,rltCollateralLinear};
		#endregion Add New Definitions Here

        #region Data Members here
        #region Add New Data Members Here
        protected OriginalNLPStructures origNLPStructures; //look here for any routines that allow linkages from convex relaxation model to that in data structure (for up-updates)
        #region RLT Base structures
        protected IXLPMgr xnlpConvexRlx; //The Convex Relaxation problem representation
        protected IXLPMgr xnlpRLTSystem; //The RLT constraint system
        /// <summary>
        /// The Hashtables are keyed by object, so a key lookup depends on the reference identity or
        /// equality of the variable object used as the key.
        /// </summary>
        protected Hashtable UniqueBilinearityTable; //All unique D=X*Y expressions.  Index is D (z) variable
        protected Hashtable UniqueXQQTrilinearityTable; //All unique QX*QX*QY expressions.  Index is DXQQ (variable)
        protected Hashtable UniqueTrilinearityTable; //All unique X*Y*Z expressions. index is D (z) variable
        protected Hashtable eqcollColCandTable; //equality constraint collateral linear constraint table (column entry candidates). Index is Convex Relaxation column var entry
        protected Hashtable ineqcollColCandTable; //inequality constraint collateral linear constraint table (column entry candidates). Index is Convex Relaxation column var entry
        protected ArrayList wVariableList; //list of all W variables
        protected Hashtable uniqueBlQVarToOrigLinearRows; //all bilinear QVar objects mapped to originating equation rows (in either the convex relaxation remapping, or the original)
        /// <summary>
        /// Entries only accumulate. AddMatrixUpdateObject appends to a variable's list, and no
        /// removal exists here.
        /// </summary>
        protected Hashtable varToMatrixUpdateTable; //spans both the original and convex relaxation (all are appended to, depending on how called).  Triggers routines to undo, update linear constraints
        protected Hashtable varToWvarListTable; //spans both the original and convex relaxation (all are appended to, depending on how called).  List of W var objects that are dependent on given variable
        /// <summary>
        /// This stays null until a caller assigns the mapping through VarMapOrigToCnvxRlx.
        /// </summary>
        protected IXLPVariable[] origToCRlxVarMap = null; //array of cRlxElem mapped to original problem
        /// <summary>
        /// This stays null until CnvxRlxXpressDataMgr is set.
        /// </summary>
        protected XnlpXpressDataMgr xnlpXpressDataMgr = null; //holds Xpress data elements
		protected GPoolGenerationControl genControls; //algorithm controls.
        #endregion
        #region RLT active constraint & pricing selection Structures
        /// <summary>
        /// This runs parallel to the RLT constraints, so its order must match the order of the rows
        /// it references.
        /// </summary>
        protected ArrayList rltRowList; //A parallel list of all RLT constraints (with references to RLT and original constraints) used in pricing rows and active selection
        protected int frstCEconstraintIdx = 0; //The first constraint of the pseudo convex envelope structure
        #endregion
        #endregion Add New Data Members Here
        #endregion Data Members here

		#region Interface Implementation here
        /// <summary>
        /// All tables and both XLPMgr instances are created empty here. The structures are filled
        /// by callers through the exposed references.
        /// </summary>
        public ConvexRlxStructures(OriginalNLPStructures origNLPStruct,GPoolGenerationControl pGenControls)
        {
            origNLPStructures = origNLPStruct;
			genControls = pGenControls;
            xnlpConvexRlx = new XLPMgr();
            xnlpRLTSystem = new XLPMgr();
            UniqueBilinearityTable = new Hashtable();
			UniqueXQQTrilinearityTable = new Hashtable();
			UniqueTrilinearityTable = new Hashtable();
			eqcollColCandTable = new Hashtable();
            ineqcollColCandTable = new Hashtable();
            wVariableList = new ArrayList();
            uniqueBlQVarToOrigLinearRows = new Hashtable();
			varToMatrixUpdateTable = new Hashtable();
			varToWvarListTable = new Hashtable();
			rltRowList = new ArrayList();
        }
		#endregion Interface Implementation here

        #region Virtual Method Implementation goes here
		#endregion Virtual Method Implementation goes here

		#region Base Class Implementation Goes Here
        //direct references to all internal components
        public IXLPMgr ConvexRelaxationXNLP
        {
            get{return xnlpConvexRlx;}
        }
        public IXLPMgr RLTEquationSystem
        {
            get{return xnlpRLTSystem;}
        }
        public Hashtable UniqueBilinearities
        {
            get{return UniqueBilinearityTable;}
        }
        public Hashtable UniqueTrilinearities
        {
            get{return UniqueTrilinearityTable;}
        }
		public Hashtable UniqueXQQTrilinearities
		{
			get{return UniqueXQQTrilinearityTable;}
		}
        public ArrayList WVariableList
        {
            get{return wVariableList;}
        }
        public Hashtable UniqueBilinearQVarToOrigLinearRows
        {
			get
			{
				return uniqueBlQVarToOrigLinearRows;
			}
        }
		public Hashtable VariableToMatrixUpdateTable
		{
			get
			{
				return varToMatrixUpdateTable;
			}
		}
		public Hashtable VariableToWVarListTable
		{
			get
			{
				return varToWvarListTable;
			}
		}
        public IXLPVariable[] VarMapOrigToCnvxRlx
        {
            get {return origToCRlxVarMap;}
            set {origToCRlxVarMap = value;}
        }
        public OriginalNLPStructures OrigNLPStructures
        {
            get {return origNLPStructures;}
        }
        public XnlpXpressDataMgr CnvxRlxXpressDataMgr
        {
            get {return xnlpXpressDataMgr;}
            set {xnlpXpressDataMgr = value;}
        }
		public GPoolGenerationControl GenerationControls
		{
			get{return genControls;}
		}
        //RLT Active constraint list parallel reference
        public ArrayList RLTRowInfoList
        {
            get
			{
				return rltRowList;
			}
        }
        public int FirstConvexEnvelopeRowIndex
        {
            get
			{
				return frstCEconstraintIdx;
			}
			set
			{
				frstCEconstraintIdx = value;
			}
        }
		public Hashtable EQCollectorColCandidateTable
		{
			get{return eqcollColCandTable;}
		}
        public Hashtable INEQCollectorColCandidateTable
        {
            get{return ineqcollColCandTable;}
        }

		//matrix update list management functions
		public void AddMatrixUpdateObject(IXLPVariable updXLPVar, IMatrixValueUpdate mtrxUpd)
		{
			// A missing key reads back as null from Hashtable, which triggers creating the list
			// lazily. A duplicate update object for the same variable is appended again, not
			// merged.
			ArrayList updateArray = (ArrayList)VariableToMatrixUpdateTable[updXLPVar];
			if (updateArray == null)
			{
				updateArray = new ArrayList();
				VariableToMatrixUpdateTable.Add(updXLPVar,updateArray);
			}
			updateArray.Add(mtrxUpd);
		}
		public void AddWVarRefToVarTable(IXLPVariable oVar, WVariable wVar)
		{
			// This uses the same lazy list creation as above, and the same W variable can be added
			// more than once.
			ArrayList wvarArray = (ArrayList)VariableToWVarListTable[oVar];
			if (wvarArray == null)
			{
				wvarArray = new ArrayList();
				VariableToWVarListTable.Add(oVar,wvarArray);
			}
			wvarArray.Add(wVar);
		}

	    #region Nested type: RLTrowInfo
	    /// <summary>
	    /// Structure for assessing RLT constraint-row characteristics
	    /// </summary>
	    public class RLTrowInfo
	    {
            public IXLPEquation RLTRow; //RLT formulation
            public IXLPEquation OrigRow; //Original row definition
            public IXLPVariable QVarMult; //the multiplication term (e.g., X*lb)
            public RLTRowType RLTType; //the type of RLT Constraint (original nonlinear or collateral linear)
            public double OrigRowRhs; //altered RHS of original row
            public Bilinearity NLBilinearity; //bilinear definition (Z=X*Y) of original constraint nonlinear term
            public bool ActiveBndUpd; //true if row is active for bound updating
            public bool ActiveCR; //true if RLT row is active for solution
            public bool PriorityActive; //true if RLT is active due to priority assignment (thus cannot be switched off)
            public bool ReActivateCR; //true if RLT/Original row is to be set for reactivation (even if non-deterministic)
            public bool DeActivateCR; //true if RLT/Original rows are to be deactivated (new degenerate constraints required)
            /// <summary>
            /// This is true when the RLT multiplier used the lower bound of QVarMult, and false
            /// when it used the upper bound.
            /// </summary>
            public bool MultByQBndLo = true; //false if multiplier were based on the upper bound value of variable reference (e.g., ub-X*(X-ub)
            public double OrigCoefFact = 1; //factor by which original coefficients were increased (reduced) in RLT consistency check
            public EqnTypeEdit BaseEqnTypeEdit; //pointer to currently active eqn type edit object
            public ArrayList WVarDependencyList; //List of W Variables a given original constraint is dependent upon

	        public RLTrowInfo()
	        {
	            // The initial capacity of 4 is only a sizing hint, and the list grows as needed.
	            WVarDependencyList = new ArrayList(4);
            }
	    }	    
	    #endregion Nested type: RLTrowInfo

		#endregion Base Class Implementation goes Here

	}
}
