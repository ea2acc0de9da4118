using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for OriginalNLPStructures.
	/// </summary>
	public class OriginalNLPStructures
	{
        /// <summary>
        /// The source problem is the one this structure updates, while the original problem is the
        /// one it was derived from, and the two may differ.
        /// </summary>
        protected IXLPMgr xnlpSourceProblem;
        protected IXLPMgr xnlpOriginalNLP;
        /// <summary>
        /// Every lookup table is created empty in the constructor, so no getter returns null unless
        /// a setter assigns null.
        /// </summary>
        protected System.Collections.Hashtable BilinearityTable;
        protected System.Collections.Hashtable XQQTrilinearityTable;
        protected System.Collections.Hashtable TrilinearityTable;
        protected System.Collections.Hashtable singleBLTRowsToUBLTerms;
        protected System.Collections.Hashtable oneBLTRowToListOfLinearVariables;
        protected System.Collections.Hashtable ublLinVarsToLinearRows;
        protected System.Collections.Hashtable nlRowsToProductTermList;
        protected System.Collections.Hashtable multiBLTRowsToUBLTerms;
        protected System.Collections.Hashtable ublToCollateralizingVarList;
        protected System.Collections.Hashtable ublCollVarsToLinearRows;

        /// <summary>
        /// Only the two problem references are stored, and the tables are filled by other code
        /// through the getters and setters.
        /// </summary>
        public OriginalNLPStructures(IXLPMgr xnlpSourceProb, IXLPMgr xnlpOriginalProb)
		{
            xnlpSourceProblem = xnlpSourceProb;
            xnlpOriginalNLP = xnlpOriginalProb;

            BilinearityTable = new System.Collections.Hashtable();
            XQQTrilinearityTable = new System.Collections.Hashtable();
            TrilinearityTable = new System.Collections.Hashtable();
            singleBLTRowsToUBLTerms = new System.Collections.Hashtable();
			oneBLTRowToListOfLinearVariables = new System.Collections.Hashtable();
            ublLinVarsToLinearRows = new System.Collections.Hashtable();
            nlRowsToProductTermList = new System.Collections.Hashtable();
			multiBLTRowsToUBLTerms = new System.Collections.Hashtable();
            ublToCollateralizingVarList = new System.Collections.Hashtable();
            ublCollVarsToLinearRows = new System.Collections.Hashtable();
        }

		/// <summary>
		/// UniqueBilinearities
		/// </summary>
		public System.Collections.Hashtable UniqueBilinearities
		{
			get
			{
				return BilinearityTable;
			}
		}

		/// <summary>
		/// UniqueTrilinearities
		/// </summary>
		public System.Collections.Hashtable UniqueTrilinearities
		{
			get
			{
				return TrilinearityTable;
			}
		}

		/// <summary>
		/// UniqueXQQTrilinearities
		/// </summary>
		public System.Collections.Hashtable UniqueXQQTrilinearities
		{
			get
			{
				return XQQTrilinearityTable;
			}
		}

		/// <summary>
		/// SingleBLTRowsToUBLTerms
		/// </summary>
		public System.Collections.Hashtable SingleBLTRowsToUBLTerms
		{
			get
			{
				return singleBLTRowsToUBLTerms;
			}
			set
			{
				singleBLTRowsToUBLTerms = value;
			}
		}

		/// <summary>
		/// SingleBLTRowtoListOfLinearVariables
		/// </summary>
		public System.Collections.Hashtable SingleBLTRowtoListOfLinearVariables
		{
			get
			{
				return oneBLTRowToListOfLinearVariables;
			}
			set
			{
				oneBLTRowToListOfLinearVariables = value;
			}
		}

		/// <summary>
		/// UBLLinVarsToLinearRows
		/// </summary>
		public System.Collections.Hashtable UBLLinVarsToLinearRows
		{
			get
			{
				return ublLinVarsToLinearRows;
			}
			set
			{
				ublLinVarsToLinearRows = value;
			}
		}

		/// <summary>
		/// MultiBLTRowsToUBLTerms
		/// </summary>
		public System.Collections.Hashtable MultiBLTRowsToUBLTerms
		{
			get
			{
				return multiBLTRowsToUBLTerms;
			}
			set
			{
				multiBLTRowsToUBLTerms = value;
			}
		}

		/// <summary>
		/// UBLtoListCollateralizingVars
		/// </summary>
		public System.Collections.Hashtable UBLtoListCollateralizingVars
		{
			get
			{
				return ublToCollateralizingVarList;
			}
			set
			{
				ublToCollateralizingVarList = value;
			}
		}

		/// <summary>
		/// UBLCollVarsToLinearRows
		/// </summary>
		public System.Collections.Hashtable UBLCollVarsToLinearRows
		{
			get
			{
				return ublCollVarsToLinearRows;
			}
			set
			{
				ublCollVarsToLinearRows = value;
			}
		}

		/// <summary>
		/// Table of nonlinear rows that are associated with an list of related product
		/// terms that appear in the row.  Each product term contains a reference to an
		/// IXLPNonLinearity object that defines the product term.
		/// </summary>
		public System.Collections.Hashtable NonlinearRowsToProductTerms
		{
			get
			{
                return nlRowsToProductTermList;
			}
			set
			{
                nlRowsToProductTermList = value;
			}
		}

        /// <summary>
        /// reference to the nonlinear problem from which the problem to be updated was created
        /// </summary>
        public IXLPMgr XNLPSourceProblem
        {
            get
            {
                return xnlpSourceProblem;
            }
        }

        /// <summary>
        /// reference to the nonlinear problem from which the original nlp was created
        /// </summary>
        public IXLPMgr XNLPOriginalProblem
        {
            get
            {
                return xnlpOriginalNLP;
            }
        }
    }
}
