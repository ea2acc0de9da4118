/*
 * Builds a linear convex relaxation of a source model whose nonlinear terms are products of two or
 * three variables. First it collects each distinct product term and the rows it occurs in. Next it
 * maps each bilinear term to the linear rows linked to it through shared variables. It then copies
 * variables, linear rows and nonlinear rows into the relaxation, giving each product term a W
 * variable column, and adds RLT rows that multiply source rows by a bilinear term's Q variable.
 * Finally it builds convex envelopes for the W variables. The stages share nlpStructures and
 * convexRlxStructures, and each reads links set by the one before (CollectUniqueProductTerms,
 * CollectBuildCollateralizationMaps, InitializeConvexRelaxationStructures,
 * TransformOriginalNonlinearRows, ConstructCnvxRlxRLTRows, then an envelope method).
 */
using System;
using System.Collections;
using System.IO;

using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Summary description for GPoolPreprocess.
    /// </summary>
    public class GPoolPreprocess : IGPoolPreprocess
    {
        /// <summary>
        /// Receives all diagnostic output and is set only through the LogStream setter. It must be
        /// set before the RLT, envelope and collector methods run, because they write to it at
        /// every summary level.
        /// </summary>
        protected StreamWriter                 logStream;
        /// <summary>
        /// Source model whose nonlinearities, rows and matrix the Collect and QMultiply methods
        /// read. IgnoredEquation compares rows with this model's objective row.
        /// </summary>
        protected IXLPMgr                      xnlpSourceProblem;      // Input.

        /// <summary>
        /// Source-side tables filled by the Collect methods: product terms per nonlinear row,
        /// unique terms with their instances, and the single- and multi-bilinear row maps with
        /// their collateral variable and row lists.
        /// </summary>
        protected OriginalNLPStructures        nlpStructures;          // Output.
        /// <summary>
        /// Relaxation model and its tables: variable map, unique terms, W variables, RLT row
        /// records and bound-update objects. It is built from nlpStructures, so the two objects are
        /// paired for the life of this instance.
        /// </summary>
        protected ConvexRlxStructures          convexRlxStructures;    // Output.
        /// <summary>
        /// Switches read throughout: SummaryLevel decides how much is logged, and the strategy and
        /// RLT options decide which maps and rows are built.
        /// </summary>
        protected GPoolGenerationControl       genControl;             // Input.

        /// <summary>
        /// Constructor for GPoolPreprocess class.
        /// </summary>
        public GPoolPreprocess(IXLPMgr xnlpSourceProb, GPoolGenerationControl pGenControl, IXLPMgr xnlpOrigProb)
		{
            // Align the UI culture with the current culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Stored as given. nlpStructures below is built from the same argument, and a later
            // change through the XNLPSourceProblem setter does not reach those structures.
            xnlpSourceProblem = xnlpSourceProb;
            genControl = pGenControl;
            // Must be built before convexRlxStructures, whose constructor takes it as an argument.
            // With the two lines swapped, that constructor would receive the field's default null.
            nlpStructures = new OriginalNLPStructures (xnlpSourceProb, xnlpOrigProb);
            convexRlxStructures = new ConvexRlxStructures (nlpStructures, pGenControl);
        }

        /// <summary>
        /// LogStream property.
        /// </summary>
        public StreamWriter LogStream
        {
            get
            {
                return logStream;
            }

            set
            {
                // Plain replacement with no check. Every method that writes to the log uses
                // whatever stream was set last.
                logStream = value;
            }
        }

        /// <summary>
        /// XNLPSourceProblem property. 
        /// </summary>
        public IXLPMgr XNLPSourceProblem
        {
            get
            {
                return xnlpSourceProblem;
            }

            set
            {
                // Replaces only the model read by later calls. nlpStructures and
                // convexRlxStructures keep whatever the constructor built them from.
                xnlpSourceProblem = value;
            }
        }

        /// <summary>
        /// OrigNLPStructures property.
        /// </summary>
        public OriginalNLPStructures OrigNLPStructures
        {
            get
            {
                return nlpStructures;
            }
        }

        /// <summary>
        /// ConvexRlxStructures property.
        /// </summary>
        public ConvexRlxStructures ConvexRlxStructures
        {
            get
            {
                return convexRlxStructures;
            }
        }

        /// <summary>
        /// GenerationControlParameters property.
        /// </summary>
        public GPoolGenerationControl GenerationControlParameters
        {
            get
            {
                return genControl;
            }
        }

        /// <summary>
        /// IgnoredEquation function.
        /// </summary>
        public bool IgnoredEquation (IXLPEquation pEqn)
        {
            // Always ignore the Free row and the (non-special) objective row, also.
            if (pEqn.EqnType == (short) XLPEqnType.Free || pEqn.EqnType == (short) XLPEqnType.ManagedExternally)
            {
                // A Free or ManagedExternally row is ignored only when it is not the source
                // objective row, compared by reference. The objective row is therefore still
                // collected, copied and scanned like any kept row.
                if (pEqn != XNLPSourceProblem.ObjectiveRow)
                {
                    return true;
                }
            }

            // Rows of every other type, such as EqualTo, GreaterThanOrEqualTo and
            // LessThanOrEqualTo, are kept.
            return false;
        }

        /// <summary>
        /// CollectUniqueProductTerms function.
        /// </summary>
        public void CollectUniqueProductTerms ()
        {
            // Guards on the property, which can be set to null through its setter after
            // construction.
            if (XNLPSourceProblem == null)
            {
                throw new Exception (Strings.GPoolPreprocessError);
            }
            
            // Each entry is one nonlinear term tied to its row through EquationPtr, so a row with
            // several terms is visited once per term.
            IXLPNonLinearityList     pNLNLCollection = XNLPSourceProblem.INonLinearityCollection;

            foreach (IXLPNonLinearity pNLNL in pNLNLCollection)
            {
                // Note, these checks apply to either a real constraint or to a special objective nonlinearity.
                if (IgnoredEquation (pNLNL.EquationPtr))
                {
                    continue; 
                }

                // The Hashtable indexer returns null for a missing key, which is how the first
                // visit to a row is detected.
                ArrayList pNLRowInstances   = (ArrayList) nlpStructures.NonlinearRowsToProductTerms [pNLNL.EquationPtr];

                if (pNLRowInstances == null)
                {
                    pNLRowInstances = new ArrayList();
                    // From here on the row is a key of NonlinearRowsToProductTerms.
                    // InitializeConvexRelaxationStructures skips such rows, and
                    // TransformOriginalNonlinearRows rebuilds them later with W columns.
                    nlpStructures.NonlinearRowsToProductTerms.Add (pNLNL.EquationPtr, pNLRowInstances);
                }

                // Just go with the defined product terms.
                if (pNLNL.NlrType == (short) XLPNLRType.Product) 
                {
                    // Terms are sorted by variable counts. Two distinct variables over two
                    // variable factors make a bilinear term. Two distinct variables over any other
                    // factor count go to XQQ. Three distinct variables make a trilinear term.
                    // Anything else stops the whole collection.
                    if (pNLNL.NumberOfUniqueVariableEntries() == 2)
                    {
                        if (pNLNL.NumberOfVariableTerms() == 2)
                        {
                            // Cope with duplicate bilinear 
                            Bilinearity         pProdBilinear = new Bilinearity (pNLNL);

                            // The instance is the lookup key while the stored key is its unique
                            // term, so the match depends on these classes hashing and comparing
                            // equal for the same variables.
                            UniqueBilinearity		uniqueTerm = (UniqueBilinearity) (nlpStructures.UniqueBilinearities [pProdBilinear]);

                            if (uniqueTerm == null)
                            {
                                // Add to list of unique bilinear terms
                                uniqueTerm = new UniqueBilinearity (pProdBilinear);
                                // Key and value are the same object, so later lookups by instance
                                // return the unique term directly.
                                nlpStructures.UniqueBilinearities.Add (uniqueTerm, uniqueTerm);
                            }
                            else
                            {
                                // A repeat of an already seen product, such as the same two
                                // variables in another row, is attached to the existing unique
                                // term instead of creating a second one.
                                uniqueTerm.AddInstance (pProdBilinear);
                            }

                            // Appended in nonlinearity order. The QMultiply methods later read
                            // element 0 of this list as the row's bilinear term.
                            pNLRowInstances.Add (pProdBilinear);										
                        }
                        else
                        {
                            // Cope with duplicate XQQ trilinear 
                            XQQTrilinearity		pProdXQQTrilinear = new XQQTrilinearity (pNLNL);

                            // Looked up the same way as bilinear terms, in the table kept for XQQ
                            // terms.
                            UniqueXQQTrilinearity		uniqueTerm = (UniqueXQQTrilinearity) (nlpStructures.UniqueXQQTrilinearities [pProdXQQTrilinear]);

                            if (uniqueTerm == null)
                            {
                                // Add to list of unique XQQ trilinear terms
                                uniqueTerm = new UniqueXQQTrilinearity (pProdXQQTrilinear);
                                // First occurrence: the unique XQQ term becomes both key and
                                // value.
                                nlpStructures.UniqueXQQTrilinearities.Add (uniqueTerm, uniqueTerm);
                            }
                            else
                            {
                                // A repeated XQQ product joins its existing unique term.
                                uniqueTerm.AddInstance (pProdXQQTrilinear);
                            }
                            // Goes into the same per-row list as bilinear terms, so
                            // TransformOriginalNonlinearRows sees every kind of term in one pass.
                            pNLRowInstances.Add (pProdXQQTrilinear);										
                        }

                    }
                    else if (pNLNL.NumberOfUniqueVariableEntries() == 3)
                    {
                        // Cope with duplicate trilinear 
                        Trilinearity				pProdTrilinear = new Trilinearity (pNLNL);

                        // Three distinct variables: looked up among the unique trilinear terms.
                        UniqueTrilinearity		uniqueTerm = (UniqueTrilinearity) (nlpStructures.UniqueTrilinearities [pProdTrilinear]);

                        if (uniqueTerm == null)
                        {
                            // Add to list of unique trilinear terms
                            uniqueTerm = new UniqueTrilinearity (pProdTrilinear);
                            // First occurrence: the unique trilinear term becomes both key and
                            // value.
                            nlpStructures.UniqueTrilinearities.Add (uniqueTerm, uniqueTerm);
                        }
                        else
                        {
                            // A repeated trilinear product joins its existing unique term.
                            uniqueTerm.AddInstance (pProdTrilinear);
                        }

                        // Recorded for the row like the other kinds.
                        pNLRowInstances.Add (pProdTrilinear);										
                    }
                    else 
                    {
                        // Four or more distinct variables are not handled. The message carries the
                        // term's text so the term can be found, and the tables filled before this
                        // point are left as they are.
                        throw new Exception (Strings.GPoolPreprocessErrorHigherOrderProductTerm + " " + pNLNL.TermString);
                    }

                }
                else 
                {
                    // A non-product nonlinearity in any kept row stops the whole collection.
                    throw new Exception (Strings.GPoolPreprocessErrorNonProductNonlinearity);
                }
            }
        }

        /// <summary>
        /// CollectUniqueBilinearTerms function.
        /// </summary>
        public void CollectUniqueBilinearTerms ()
        {
            // Same guard as in CollectUniqueProductTerms, with the message for a missing source
            // problem.
            if (XNLPSourceProblem == null)
            {
                throw new Exception (Strings.GPoolPreprocessErrorNoSourceProblemSpecified);
            }
            
            IXLPNonLinearityList     pNLNLCollection = XNLPSourceProblem.INonLinearityCollection;

            foreach (IXLPNonLinearity pNLNL in pNLNLCollection)
            {
                // Note, these checks apply to either a real constraint or to a special objective nonlinearity.
                if (IgnoredEquation (pNLNL.EquationPtr))
                {
                    continue; 
                }

                // Just go with the defined product terms.
                if (pNLNL.NlrType != (short) XLPNLRType.Product || pNLNL.NumberOfVariableTerms() != 2) 
                {
                    // Only two-factor products pass. Trilinear and non-product terms are skipped
                    // silently here instead of raising an exception.
                    continue;
                }

                // Cope with duplicate bilinear 
                Bilinearity pProdBilinear = new Bilinearity (pNLNL);

                // In this method the table value is the unique term's instance list rather than
                // the unique term itself, so the cast is to ArrayList and repeats are appended to
                // that list.
                ArrayList termInstanceList = (ArrayList) (nlpStructures.UniqueBilinearities [pProdBilinear]);

                if (termInstanceList == null)
                {
                    // Add to list of unique bilinear terms
                    UniqueBilinearity   newUniqueTerm = new UniqueBilinearity (pProdBilinear);

                    // Stores whatever TermInstanceList returns. The else branch below appends
                    // later instances to that stored list.
                    nlpStructures.UniqueBilinearities.Add (newUniqueTerm, newUniqueTerm.TermInstanceList);
                }
                else
                {
                    // Add this instance 
                    termInstanceList.Add (pProdBilinear);		// UniqueBilinearity.AddInstance() has been subsumed. 
                }
            }
        }

        /// <summary>
        /// CollectUniqueTrilinearTerms function.
        /// </summary>
        public void CollectUniqueTrilinearTerms ()
        {
            if (XNLPSourceProblem == null)
            {
                throw new Exception (Strings.GPoolPreprocessErrorNoSourceProblemSpecified);
            }
            
            IXLPNonLinearityList     pNLNLCollection = XNLPSourceProblem.INonLinearityCollection;

            foreach (IXLPNonLinearity pNLNL in pNLNLCollection)
            {
                if (IgnoredEquation (pNLNL.EquationPtr))
                {
                        continue;
                }

                // Just go with the defined product terms.
                if (pNLNL.NlrType != (short) XLPNLRType.Product) 
                {
                    // Non-product terms are skipped, not rejected.
                    continue;
                }

                // Any product term without exactly three distinct variables ends the scan with an
                // exception, two-variable products included.
                if (pNLNL.NumberOfUniqueVariableEntries() == 3)
                {
                    Trilinearity	pProdTrilinear = new Trilinearity (pNLNL);

                    // Value cast to ArrayList because this method stores the instance list as the
                    // value.
                    ArrayList	termInstanceList = (ArrayList) (nlpStructures.UniqueTrilinearities [pProdTrilinear]);

                    if (termInstanceList == null)
                    {
                        // Add to list of unique trilinear products
                        UniqueTrilinearity uniProd = new UniqueTrilinearity (pProdTrilinear);
                        nlpStructures.UniqueTrilinearities.Add (uniProd, uniProd.TermInstanceList);
                    }
                    else
                    {
                        // Repeat instance appended straight to the stored list.
                        termInstanceList.Add (pProdTrilinear);		// UniqueTrilinearity.AddInstance() has been subsumed. 
                    }
                }
                else 
                {
                    throw new Exception (Strings.GPoolPreprocessErrorHigherOrderProductTerm);
                }
            }
        }

        /// <summary>
        /// DumpUniqueBilinearTermsCollection function.
        /// </summary>
        public void DumpUniqueBilinearTermsCollection ()
        {
            // Printing needs SummaryLevel 3 or more. Below that the method returns without
            // touching LogStream.
            if (GenerationControlParameters.SummaryLevel < 3)
            {
                return;
            }

            LogStream.WriteLine();		
            LogStream.WriteLine ("*** " + Strings.DumpBilinearititiesForOriginalNLPProb + " ***"); 		
            LogStream.WriteLine();

            // The keys are unique bilinear terms whichever Collect method filled the table.
            // Hashtable order is not insertion order, so the print order can change between runs.
            foreach (UniqueBilinearity uniqueTerm in nlpStructures.UniqueBilinearities.Keys) 
            {
                LogStream.WriteLine (uniqueTerm.ToString());

                // Each unique term's instances are printed indented beneath it.
                foreach (IBilinearity instanceTerm in uniqueTerm.TermInstanceList) 
                {
                    LogStream.WriteLine ("  .. " + instanceTerm.ToString());
                }
            }

            LogStream.WriteLine();
        }

        /// <summary>
        /// DumpUniqueTrilinearTermsCollection function.
        /// </summary>
        public void DumpUniqueTrilinearTermsCollection ()
        {
        }
        #region Collateralization Maps

        /// <summary>
        /// CollectSingleBilinearTermRows.
        /// </summary>
        protected void CollectSingleBilinearTermRows ()
        {
            // Cleared first so that a repeated call rebuilds the map instead of hitting
            // Hashtable.Add's duplicate-key exception.
            nlpStructures.SingleBLTRowsToUBLTerms.Clear();

            foreach (UniqueBilinearity uniqueBilinearity in nlpStructures.UniqueBilinearities.Keys) 
            {
                // Each unique term's own list of single rows is reset in step with the map.
                uniqueBilinearity.SingleBilinearTermRowList.Clear();

                // Cast to Bilinearity, so the table must hold bilinear instances.
                foreach (Bilinearity instanceTerm in uniqueBilinearity.TermInstanceList) 
                {
                    IXLPNonLinearity   pNonlinearTerm = instanceTerm.XnlpNonLinearity;

                    // A single-bilinear row is one whose equation carries exactly one nonlinear
                    // term, so the row maps to exactly one unique term.
                    if (pNonlinearTerm.EquationPtr.NumNonLinear == 1) 
                    {
                        // Hashtable.Add raises ArgumentException if the same row key is added
                        // twice.
                        nlpStructures.SingleBLTRowsToUBLTerms.Add (pNonlinearTerm.EquationPtr, uniqueBilinearity);
                        // Reverse link from the unique term to its single rows, kept alongside the
                        // map.
                        uniqueBilinearity.SingleBilinearTermRowList.Add (pNonlinearTerm.EquationPtr);
                    }
                }
            }
        }

        /// <summary>
        /// CollectMultiBilinearTermRows.
        /// </summary>
        protected void CollectMultiBilinearTermRows ()
        {
            // The nonlinear model supplies the walk over a row's nonlinear terms used below.
            IXLPNonLinearModel pNLModel = XNLPSourceProblem.INonLinearModel;
            ArrayList       uniqueTerms;

            foreach (UniqueBilinearity uniqueBilinearity in nlpStructures.UniqueBilinearities.Keys) 
            {
                foreach (Bilinearity instanceTerm in uniqueBilinearity.TermInstanceList) 
                {
                    IXLPNonLinearity   pNonlinearTerm = instanceTerm.XnlpNonLinearity;

                    // Only rows with two or more nonlinear terms are considered here. Rows with
                    // one term belong to CollectSingleBilinearTermRows.
                    if (pNonlinearTerm.EquationPtr.NumNonLinear > 1) 
                    {
                        bool termQualified = true;

                        // The walk is cursor based. RowNextNonLinearityObject takes no row, so it
                        // continues from the state set by RowFrstNonLinearityObject, and no other
                        // walk on this model may run in between.
                        IXLPNonLinearity pNLTerm = pNLModel.RowFrstNonLinearityObject (pNonlinearTerm.EquationPtr);
                        while (pNLTerm != null) 
                        {
                            // some terms are not bilinear: treat these rows as per unique bilinear row.
                            if (pNLTerm.NlrType != (short)XLPNLRType.Product) 
                            {
                                termQualified = false;
                                break;
                            }
                            // A row qualifies only when all its nonlinear terms are products over
                            // exactly two distinct variables. The first term that fails either
                            // test ends the walk.
                            if (pNLTerm.NumberOfUniqueVariableEntries() != 2) 
                            {
                                termQualified = false;
                                break;
                            }
                            
                            // Advances the cursor; null ends the walk once every term has passed.
                            pNLTerm = pNLModel.RowNextNonLinearityObject();
                        }
                        
                        // if the multi-bilinear row has a qualifed bilinear term, add the
                        // row and its bilinear term.
                        if (termQualified == true) 
                        {
                            // Rows map to a list because a multi-bilinear row holds several unique
                            // terms. The row is revisited, and its terms rescanned, once for each
                            // instance it contains.
                            uniqueTerms = (ArrayList) nlpStructures.MultiBLTRowsToUBLTerms [pNonlinearTerm.EquationPtr];

                            if (uniqueTerms == null) 
                            {
                                uniqueTerms = new ArrayList();
                                nlpStructures.MultiBLTRowsToUBLTerms.Add (pNonlinearTerm.EquationPtr, uniqueTerms);
                            }

                            // Appended without a check, so a unique term with two instances in one
                            // row appears twice in that row's list. The term's own row list below
                            // is kept free of repeats.
                            uniqueTerms.Add (uniqueBilinearity);

                            // ArrayList.Contains is a linear scan over the rows already listed.
                            if (!uniqueBilinearity.MultiBilinearTermRowList. Contains (pNonlinearTerm.EquationPtr)) 
                            {
                                uniqueBilinearity.MultiBilinearTermRowList.Add (pNonlinearTerm.EquationPtr);    
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CollectBuildCollateralizationMaps function.
        /// </summary>
        public void CollectBuildCollateralizationMaps ()
        {
            // Matrix of the source nonlinear model. It is used both to walk a row's variables and
            // to walk a variable's rows.
            IXLPMatrix pMatrix = XNLPSourceProblem.INonLinearModel.Matrix;

            // Initialize the collateralization maps.
            nlpStructures.SingleBLTRowtoListOfLinearVariables.Clear();

            // Initialize unique-bilinear to single-bilinear-row tables
            CollectSingleBilinearTermRows();

            // Initialize multi-bilinear to unique-bilinear-row tables
            if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltNone) 
            {
                // Multi-bilinear rows are collected only under a multi-row strategy. Every later
                // multi-row step checks the same setting, so with MrltNone the multi tables are
                // neither built nor read here.
                CollectMultiBilinearTermRows();
            }

            // Collect collateralization maps for single bilinear rows:
            // a uniquebilinear term maps to its collateralizing variables, and reversely.

            // Initialize Ai to linear variable for row I, excluding X of the defining bilinear term (X,Q).
            IDictionaryEnumerator   itorBLTermRows = nlpStructures.SingleBLTRowsToUBLTerms.GetEnumerator();
            // Reset places the enumerator before the first entry, which is also where a fresh
            // enumerator starts.
            itorBLTermRows.Reset();
            while (itorBLTermRows.MoveNext()) 
            {
                // The key is the single-bilinear row and the value its one unique term, as filled
                // by CollectSingleBilinearTermRows.
                IXLPEquation  pBLTEqn = (IXLPEquation) itorBLTermRows.Key;
                UniqueBilinearity pBLTerm = (UniqueBilinearity) itorBLTermRows.Value;

                // Initialize the Ai array associated with this linear equation
                ArrayList pAi = null;

                // GenRLTCollateralLinear equal to 2 makes the term's X variable the whole
                // collateral set. Any other value uses the row's own variables except Q.
                if (GenerationControlParameters.GenRLTCollateralLinear == 2) 
                {
                    // $$$ Depreciated: X x Y.
                    // long linear relaxation collateralized by X.
                    pAi = new ArrayList();

                    // Add to collection of X to linear rows.
                    nlpStructures.SingleBLTRowtoListOfLinearVariables.Add (itorBLTermRows.Key, pAi);
                    
                    // Add to Ai set.
                    IXLPVariable pXVar = null;
                    // X is fetched by index through the variable collection, and the ref argument
                    // receives the object.
                    XNLPSourceProblem.IVariableCollection.RetrieveVariableObject (pBLTerm.XVarIndex, ref pXVar);
                    pAi.Add (pXVar);
                }
                else
                {
                    // long linear relaxation collateralized by (partially) Y.
                    IXLPNonZero pNonZero = pMatrix.RowFrstNonZeroObject (pBLTEqn);
                    while (pNonZero != null) 
                    {
                        // Every variable of the row except the term's Q is kept, X included.
                        // Example: a row with nonzeros on X, Q and y gives the collateral set {X,
                        // y}.
                        if (pNonZero.VariablePtr.Index != pBLTerm.QVarIndex)
                        {
                            // Create link from bilinear term to collateralizing variable set.
                            if (pAi == null) 
                            {
                                // The list is created lazily, so a row whose only entry is Q gets
                                // no entry in the map and contributes no collateral rows.
                                pAi = new ArrayList();
                                nlpStructures.SingleBLTRowtoListOfLinearVariables.Add (itorBLTermRows.Key, pAi);
                            }

                            // Add to Ai set.
                            pAi.Add (pNonZero.VariablePtr);
                        }

                        // RowNextNonZeroObject takes no row and continues the walk begun by
                        // RowFrstNonZeroObject. Any nested walk on pMatrix would move the same
                        // cursor.
                        pNonZero = pMatrix.RowNextNonZeroObject();
                    }
                }

            }

            IXLPEquation    pMBLRow;
            ArrayList       pUBLTermList, pCollateralVarList;

            // Initialize Ai to linear variable for row I, excluding X of the defining bilinear term (X,Q).
            if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltNone) 
            {
                // Multi-bilinear rows: each unique term gets one collateral list, shared by all
                // the rows it appears in.
                itorBLTermRows = nlpStructures.MultiBLTRowsToUBLTerms.GetEnumerator();
                itorBLTermRows.Reset();
            
                // Assign collateral variables to unique-bilinearity
                while (itorBLTermRows.MoveNext()) 
                {
                    pMBLRow = (IXLPEquation) itorBLTermRows.Key;
                    // The value is the list built in CollectMultiBilinearTermRows, which may name
                    // the same unique term more than once.
                    pUBLTermList = (ArrayList) itorBLTermRows.Value;

                    // process bilinear term in the row
                    foreach (UniqueBilinearity pBLTerm in pUBLTermList) 
                    {
                        // associate the right hand side variable (X) of a bilinear term to the pCollateralVarList
                        pCollateralVarList = (ArrayList) nlpStructures.UBLtoListCollateralizingVars [pBLTerm];
                        
                        // initialize the pCollateralVarList
                        if (pCollateralVarList == null) 
                        {
                            // The list is created at the first row that names this term and starts
                            // with X. Later rows only append to it.
                            pCollateralVarList = new ArrayList();
                            nlpStructures.UBLtoListCollateralizingVars.Add (pBLTerm, pCollateralVarList);

                            IXLPVariable pXVar = null;
                            XNLPSourceProblem.IVariableCollection.RetrieveVariableObject (pBLTerm.XVarIndex, ref pXVar);
                            pCollateralVarList.Add (pXVar);
                        }

                        // assign left hand side variable (Y) to pCollateralVarList
                        if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltI)
                        {
                            // Row variables are added only when the strategy is not MrltI, so
                            // under MrltI a term's list holds just its X.
                            IXLPNonZero pNonZero = pMatrix.RowFrstNonZeroObject (pMBLRow);
                            while (pNonZero != null) 
                            {
                                // The term's own Q never collateralizes itself.
                                if (pNonZero.VariablePtr.Index == pBLTerm.QVarIndex)
                                {
                                    // Each branch advances the cursor itself before continue. A
                                    // branch that skipped the advance would loop forever on the
                                    // same entry.
                                    pNonZero = pMatrix.RowNextNonZeroObject();
                                    continue;
                                }
                                else if (pNonZero.NumNonLinear == 0)
                                {
                                    // Add to Ai set.
                                    if (!pCollateralVarList.Contains (pNonZero.VariablePtr))
                                    {
                                        // Purely linear entries are taken under every strategy
                                        // that reaches this scan. Contains keeps the list free of
                                        // repeats across rows.
                                        pCollateralVarList.Add (pNonZero.VariablePtr);
                                    }

                                    pNonZero = pMatrix.RowNextNonZeroObject();
                                    continue;
                                }
                                // switch to include all RHS variables in row I for bilinear product
                                else if (GenerationControlParameters.MultiBilinearTermRowStrategy == GPoolGenerationControl.eMRLTStrategy.MrltIII)
                                {
                                    // MrltIII also admits entries that have a nonlinear part. With
                                    // MRLTFullQSetMultiply they are chosen by name (any name not
                                    // starting with "Q"); otherwise by a nonzero linear
                                    // coefficient.
                                    if (GenerationControlParameters.MRLTFullQSetMultiply)
                                    {
                                        // use all the non-control variables from the row to collateralize X in (X,Y).
                                        if (!pNonZero.VariablePtr.Name.StartsWith("Q") && !pCollateralVarList.Contains (pNonZero.VariablePtr))
                                        {
                                            pCollateralVarList.Add (pNonZero.VariablePtr);
                                        }
                                    }
                                    else
                                    {   
                                        // Use nonzero variables with cofficients != 0.
                                        if (pNonZero.Coefficient != 0 && !pCollateralVarList.Contains (pNonZero.VariablePtr))
                                        {
                                            // Add to Ai set.
                                            pCollateralVarList.Add (pNonZero.VariablePtr);
                                        }     
                                    }

                                    pNonZero = pMatrix.RowNextNonZeroObject();
                                    continue;
                                }
                                else
                                {
                                    // avoid using control variables to collateralize, since BLT collateralization
                                    // was designed remove the use of nonlinear variables.

                                    pNonZero = pMatrix.RowNextNonZeroObject();
                                    // Under the remaining strategies, entries with a nonlinear
                                    // part are passed over.
                                    continue;
                                }
                            }
                        }

                    }
                }
            }


            // Perform synthesis of the collection of collateralizing variables to its collateral equations:

            IDictionaryEnumerator   iterator;            

            // Associate the collateral variable AI to its collateral equations
            iterator = nlpStructures.SingleBLTRowtoListOfLinearVariables.GetEnumerator();
            // Column walk for each collateral variable of a single row: the rows it reaches become
            // candidate linear rows for RLT.
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                ArrayList pBLCollateralList = (ArrayList) iterator.Value;

                foreach (IXLPVariable variable in pBLCollateralList) 
                {
                    // only add if it has not been initialize
                    if (nlpStructures.UBLCollVarsToLinearRows [variable] == null) 
                    {
                        // Scan variables's nonzeros to gather collateral rows.
                        ArrayList pCollateralRowList = null;

                        // Variables already mapped are skipped, so a variable shared by several
                        // single rows is scanned only once. A variable with no qualifying row gets
                        // no entry and is rescanned each time it is met.
                        IXLPNonZero pNonZero = pMatrix.ColFrstNonZeroObject (variable);
                        while (pNonZero != null) 
                        {
                            // Special management for objective row.
                            if (!GenerationControlParameters.AllowObjectiveInRLTGen && pNonZero.EquationPtr == XNLPSourceProblem.ObjectiveRow) 
                            {
                                // The objective row is passed over unless AllowObjectiveInRLTGen
                                // is set.
                                pNonZero = pMatrix.ColNextNonZeroObject();
                                continue;
                            }

                            // Ignore "nonlinear" rows and the rows designated as IgnoredEquation (e.g., Free row).
                            if (pNonZero.EquationPtr.NumNonLinear == 0 && !IgnoredEquation (pNonZero.EquationPtr)) 
                            {
                                if (pCollateralRowList == null) 
                                {
                                    pCollateralRowList = new ArrayList();
                                    // Only rows with no nonlinear term that IgnoredEquation keeps
                                    // are listed. Example: y in linear rows L1 and L2 and in
                                    // nonlinear row R maps to {L1, L2}.
                                    nlpStructures.UBLCollVarsToLinearRows.Add (variable, pCollateralRowList);
                                }

                                pCollateralRowList.Add (pNonZero.EquationPtr);
                            }

                            // ColNextNonZeroObject continues the column walk begun by
                            // ColFrstNonZeroObject, using the same cursor style as the row walks.
                            pNonZero = pMatrix.ColNextNonZeroObject();
                        }
                    }
                }
            }

            // Associate the collateral variables of multi-bilinear rows to their collateral equations
            if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltNone) 
            {
                // The same column scan for the multi-row lists. UBLCollVarsToLinearRows is shared,
                // so a variable already scanned for a single row is not scanned again.
                iterator = nlpStructures.UBLtoListCollateralizingVars.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    ArrayList pUBLCollateralList = (ArrayList) iterator.Value;

                    foreach (IXLPVariable variable in pUBLCollateralList) 
                    {
                        // only add if it has not been initialize
                        if (nlpStructures.UBLCollVarsToLinearRows [variable] == null) 
                        {
                            // Scan variables's nonzeros to gather collateral rows.
                            ArrayList pCollateralRowList = null;

                            IXLPNonZero pNonZero = pMatrix.ColFrstNonZeroObject (variable);
                            while (pNonZero != null) 
                            {
                                // Special management for objective row.
                                if (!GenerationControlParameters.AllowObjectiveInRLTGen && pNonZero.EquationPtr == XNLPSourceProblem.ObjectiveRow) 
                                {
                                    pNonZero = pMatrix.ColNextNonZeroObject();
                                    continue;
                                }

                                // Ignore "nonlinear" rows and the rows designated as IgnoredEquation (e.g., Free row).
                                if (pNonZero.EquationPtr.NumNonLinear == 0 && !IgnoredEquation (pNonZero.EquationPtr)) 
                                {
                                    if (pCollateralRowList == null) 
                                    {
                                        pCollateralRowList = new ArrayList();
                                        nlpStructures.UBLCollVarsToLinearRows.Add (variable, pCollateralRowList);
                                    }

                                    pCollateralRowList.Add (pNonZero.EquationPtr);
                                }

                                pNonZero = pMatrix.ColNextNonZeroObject();
                            }
                        }
                    }
                }
            }


            // Collect bilinear-row to unique-bilinear link, given the collateralization mapping.

            // Link single bilinear row to unique-bilinear.
            iterator = nlpStructures.SingleBLTRowtoListOfLinearVariables.GetEnumerator();
            // Single-bilinear links: each row's unique term collects the linear rows of all its
            // collateral variables. Example: collateral set {y, z} with y giving {L1, L2} and z
            // giving {L2, L3} yields UniqueConnectedLinearRows {L1, L2, L3}.
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                // get the single-bilinear row
                IXLPEquation pBLEqn = (IXLPEquation) iterator.Key;

                // get the unique-bilinear from the single-bilinear row
                UniqueBilinearity pBilinearTerm = (UniqueBilinearity) nlpStructures.SingleBLTRowsToUBLTerms [pBLEqn];

                // This map and SingleBLTRowsToUBLTerms share their row keys, so the lookup is
                // expected to succeed. Debug.Assert checks this only in debug builds.
                System.Diagnostics.Debug.Assert (pBilinearTerm != null);
                
                // visit each linear variable, get the collateral row, and then
                // collect the collateral row in the unique-bilinear 
                ArrayList pBilCollateralList = (ArrayList) iterator.Value;

                foreach (IXLPVariable variable in pBilCollateralList) 
                {
                    // Null when the variable has no qualifying linear row.
                    ArrayList pCollateralRowList = (ArrayList) nlpStructures.UBLCollVarsToLinearRows [variable];

                    // Link the unique bilinear to its collateral rows.
                    if (pCollateralRowList != null) 
                    {
                        // Link single-bilinear row to each unique-bilinear.
                        foreach (IXLPEquation rowEqn in pCollateralRowList) 
                        {
                            // Contains keeps each row once per unique term even when several
                            // collateral variables lead to it.
                            if (!pBilinearTerm.UniqueConnectedLinearRows.Contains (rowEqn)) 
                            {
                                pBilinearTerm.UniqueConnectedLinearRows.Add (rowEqn);
                            }
                        }
                    }
                }
            }

            if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltNone) 
            {
                // Link multi-bilinear row to unique-bilinear.
                iterator = nlpStructures.UBLtoListCollateralizingVars.GetEnumerator();
                // Multi links: here the key is already the unique term, so no row-to-term lookup
                // is needed, and rows join the same UniqueConnectedLinearRows as above.
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    UniqueBilinearity	pBilinearTerm = (UniqueBilinearity) iterator.Key;

                    System.Diagnostics.Debug.Assert (pBilinearTerm != null);

                    // visit each linear variable, get the collateral row, and then
                    // collect the collateral row in the unique-bilinear 
                    ArrayList pBilCollateralList = (ArrayList) iterator.Value;

                    foreach (IXLPVariable variable in pBilCollateralList)
                    {
                        ArrayList pCollateralRowList = (ArrayList) nlpStructures.UBLCollVarsToLinearRows [variable];

                        // Link the unique bilinear to its collateral rows.
                        if (pCollateralRowList != null)
                        {
                            // Link multi-bilinear row to each unique-bilinear.
                            foreach (IXLPEquation rowEqn in pCollateralRowList) 
                            {
                                if (!pBilinearTerm.UniqueConnectedLinearRows.Contains (rowEqn)) 
                                {
                                    pBilinearTerm.UniqueConnectedLinearRows.Add (rowEqn);
                                }
                            }
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Single-bilinear collateralization only. It builds the same collateral-variable map and
        /// unique-term links as the single-row steps of CollectBuildCollateralizationMaps, ignores
        /// the multi-row strategy, and records each variable's linear rows in
        /// UBLLinVarsToLinearRows instead of UBLCollVarsToLinearRows.
        /// </summary>
        protected void CollectBuildCollateralizationMaps_Orig()
        {
            IXLPMatrix pMatrix = XNLPSourceProblem.INonLinearModel.Matrix;

            // Initialize unique-bilinear to single-bilinear-row tables
            CollectSingleBilinearTermRows();

            // Collect collateralization maps for single bilinear rows:
            // a uniquebilinear term maps to its collateralizing variables, and reversely.

            // Initialize Ai to linear variable for row I, excluding X of the defining bilinear term (X,Q).
            IDictionaryEnumerator   itorBLTermRows = nlpStructures.SingleBLTRowsToUBLTerms.GetEnumerator();
            itorBLTermRows.Reset();
            while (itorBLTermRows.MoveNext()) 
            {
                IXLPEquation  pBLTEqn = (IXLPEquation) itorBLTermRows.Key;
                UniqueBilinearity pBLTerm = (UniqueBilinearity) itorBLTermRows.Value;

                // Initialize the Ai array associated with this linear equation
                ArrayList pAi = null;

                // The collateral set is chosen the same way as in
                // CollectBuildCollateralizationMaps.
                if (GenerationControlParameters.GenRLTCollateralLinear == 2) 
                {
                    // $$$ Depreciated: X x Y.
                    // long linear relaxation collateralized by X.
                    pAi = new ArrayList();

                    // Add to collection of X to linear rows.
                    nlpStructures.SingleBLTRowtoListOfLinearVariables.Add (itorBLTermRows.Key, pAi);
                    
                    // Add to Ai set.
                    IXLPVariable pXVar = null;
                    XNLPSourceProblem.IVariableCollection.RetrieveVariableObject (pBLTerm.XVarIndex, ref pXVar);
                    pAi.Add (pXVar);
                }
                else
                {
                    // long linear relaxation collateralized by (partially) Y.
                    IXLPNonZero pNonZero = pMatrix.RowFrstNonZeroObject (pBLTEqn);
                    while (pNonZero != null) 
                    {
                        if (pNonZero.VariablePtr.Index != pBLTerm.QVarIndex)
                        {
                            // Create link from bilinear term to collateralizing variable set.
                            if (pAi == null) 
                            {
                                pAi = new ArrayList();
                                nlpStructures.SingleBLTRowtoListOfLinearVariables.Add (itorBLTermRows.Key, pAi);
                            }

                            // Add to Ai set.
                            pAi.Add (pNonZero.VariablePtr);
                        }

                        pNonZero = pMatrix.RowNextNonZeroObject();
                    }
                }

            }

            // Perform synthesis of the collection of collateralizing variables to its collateral equations:

            IDictionaryEnumerator   iterator;            

            // Associate the collateral variable AI to its collateral equations
            iterator = nlpStructures.SingleBLTRowtoListOfLinearVariables.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                ArrayList pBLCollateralList = (ArrayList) iterator.Value;

                foreach (IXLPVariable variable in pBLCollateralList) 
                {
                    // only add if it has not been initialize
                    if (nlpStructures.UBLLinVarsToLinearRows [variable] == null) 
                    {
                        // Scan variables's nonzeros to gather collateral rows.
                        ArrayList pCollateralRowList = null;

                        // Results go to UBLLinVarsToLinearRows, a table the dump methods here do
                        // not print.
                        IXLPNonZero pNonZero = pMatrix.ColFrstNonZeroObject (variable);
                        while (pNonZero != null) 
                        {
                            // Special management for objective row.
                            if (!GenerationControlParameters.AllowObjectiveInRLTGen && pNonZero.EquationPtr == XNLPSourceProblem.ObjectiveRow) 
                            {
                                pNonZero = pMatrix.ColNextNonZeroObject();
                                continue;
                            }

                            // Ignore "nonlinear" rows and the rows designated as IgnoredEquation (e.g., Free row).
                            if (pNonZero.EquationPtr.NumNonLinear == 0 && !IgnoredEquation (pNonZero.EquationPtr)) 
                            {
                                if (pCollateralRowList == null) 
                                {
                                    pCollateralRowList = new ArrayList();
                                    nlpStructures.UBLLinVarsToLinearRows.Add (variable, pCollateralRowList);
                                }

                                pCollateralRowList.Add (pNonZero.EquationPtr);
                            }

                            pNonZero = pMatrix.ColNextNonZeroObject();
                        }
                    }
                }
            }


            // Collect bilinear-row to unique-bilinear link, given the collateralization mapping.

            // Link single bilinear row to unique-bilinear.
            iterator = nlpStructures.SingleBLTRowtoListOfLinearVariables.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                // get the single-bilinear row
                IXLPEquation pBLCollateralRow = (IXLPEquation) iterator.Key;

                // get the unique-bilinear from the single-bilinear row
                UniqueBilinearity pBilinearTerm = (UniqueBilinearity) nlpStructures.SingleBLTRowsToUBLTerms [pBLCollateralRow];
                // The collateral map and SingleBLTRowsToUBLTerms share row keys, so the unique
                // term is expected to be found.
                System.Diagnostics.Debug.Assert (pBilinearTerm != null);
                
                // visit each linear variable, get the collateral row, and then
                // collect the collateral row in the unique-bilinear 
                ArrayList pBilCollateralList = (ArrayList) iterator.Value;

                foreach (IXLPVariable variable in pBilCollateralList) 
                {
                    // Null when the variable reached no linear, kept row.
                    ArrayList pCollateralRowList = (ArrayList) nlpStructures.UBLLinVarsToLinearRows [variable];

                    // Link the unique bilinear to its collateral rows.
                    if (pCollateralRowList != null) 
                    {
                        // Link single-bilinear row to each unique-bilinear.
                        foreach (IXLPEquation rowEqn in pCollateralRowList) 
                        {
                            if (!pBilinearTerm.UniqueConnectedLinearRows.Contains (rowEqn)) 
                            {
                                pBilinearTerm.UniqueConnectedLinearRows.Add (rowEqn);
                            }
                        }
                    }
                }
            }
           
        }

        /// <summary>
        /// Prints the collateralization tables at SummaryLevel 3 or more. Multi-row tables and the
        /// variable-to-row map are printed only under a multi-row strategy, though that map also
        /// holds variables found for single rows.
        /// </summary>
        public void DumpBilinearTermRowsCollections ()
        {
            if (GenerationControlParameters.SummaryLevel < 3)
            {
                return;
            }

            LogStream.WriteLine ("*** " + Strings.SingleBilinearTermRows + " ***");
            LogStream.WriteLine ();

            IDictionaryEnumerator iterator = nlpStructures.SingleBLTRowsToUBLTerms.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
				// One line per single-bilinear row: the row name followed by its unique term.
				LogStream.WriteLine ("     " + ((IXLPEquation) iterator.Key).Name + " " + Strings.ubl + " " + ((UniqueBilinearity) iterator.Value).ToString());
			}

            LogStream.WriteLine ();
            LogStream.WriteLine ("*** " + Strings.UniqueBilinearTermsCollateralizingVariables + " ***");
            LogStream.WriteLine ();

            iterator = nlpStructures.SingleBLTRowtoListOfLinearVariables.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                IXLPEquation	pRow = (IXLPEquation) iterator.Key;

                // A heading for each row, followed by its collateral variables on one line.
                LogStream.WriteLine (string.Format (Strings.RowUBLData, pRow.Name, 
                    ((UniqueBilinearity)nlpStructures.SingleBLTRowsToUBLTerms [pRow]).ToString()));

                foreach (IXLPVariable var in (ArrayList) iterator.Value) 
                {
                    LogStream.Write (" " + var.Name);
                }

                LogStream.WriteLine ();
            }
        
            LogStream.WriteLine ();

            if (GenerationControlParameters.MultiBilinearTermRowStrategy != GPoolGenerationControl.eMRLTStrategy.MrltNone) 
            {
                LogStream.WriteLine ("*** " + Strings.MultiBilinearTermRows + " ***");
                LogStream.WriteLine ();

                iterator = nlpStructures.MultiBLTRowsToUBLTerms.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    LogStream.WriteLine ("  " + ((IXLPEquation) iterator.Key).Name + " " + Strings.ublList + ": ...");

                    ArrayList   pUBLs = (ArrayList) iterator.Value;
                    foreach (UniqueBilinearity pUBL in pUBLs)
                    {
                        LogStream.WriteLine ("     " + pUBL.ToString());
                    }

                    LogStream.WriteLine ();
                }

                LogStream.WriteLine();
                LogStream.WriteLine ("*** " + Strings.UniqueMultiBilinearTermsCollateralizingVariables + " ***");
                LogStream.WriteLine();

                iterator = nlpStructures.UBLtoListCollateralizingVars.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    UniqueBilinearity   pUBL = (UniqueBilinearity) iterator.Key;

                    LogStream.WriteLine (Strings.ubl + pUBL.ToString() + " ...");

                    foreach (IXLPVariable var in (ArrayList) iterator.Value) 
                    {
                        LogStream.Write (" " + var.Name);
                    }

                    LogStream.WriteLine ();
                }
                LogStream.WriteLine ();

                LogStream.WriteLine ("*** " + Strings.CollateralizingVarsBLTRows + " ***");
                LogStream.WriteLine ();
                iterator = nlpStructures.UBLCollVarsToLinearRows.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    LogStream.WriteLine (((IXLPVariable) iterator.Key).Name + " ...");

                    ArrayList pCollateralEqns = (ArrayList) iterator.Value;

                    foreach (IXLPEquation pCollateralEqn in pCollateralEqns)
                    {
                        LogStream.WriteLine ("    .. " + pCollateralEqn.Name);
                    }

                    LogStream.WriteLine ();
                }
            }

            LogStream.WriteLine ("*** " + Strings.UniqueBilinearTermsCollateralLinearRows + " ***");
            LogStream.WriteLine ();
        
            // Uses the property, which returns the same nlpStructures object.
            foreach (UniqueBilinearity uniqueTerm in OrigNLPStructures.UniqueBilinearities.Keys) 
            {
                LogStream.WriteLine (Strings.UniqueBilinearity + ": " + uniqueTerm.ToString() + " ...");

                // A term with no connected rows prints the Empty text so the gap is visible in the
                // log.
                if (uniqueTerm.UniqueConnectedLinearRows.Count == 0)
                {
                    LogStream.WriteLine (Strings.Empty);
                    LogStream.WriteLine ();    
                }
                else
                {
                    foreach (IXLPEquation eqn in uniqueTerm.UniqueConnectedLinearRows) 
                    {
                        LogStream.WriteLine ("   .. " + eqn.Name);
                    }
                }

                LogStream.WriteLine ();
            }       
        }

        /// <summary>
        /// Prints the relaxation tables at SummaryLevel 3 or more: unique bilinear terms after RLT,
        /// W variables grouped by type with counts, the relaxation's variable count, and each Q
        /// variable's linear rows.
        /// </summary>
        public void DumpConvexRelaxationStructures ()
        {
            if (GenerationControlParameters.SummaryLevel < 3)
            {
                return;
            }

            LogStream.WriteLine (Strings.DumpConvexRelaxationStructures + " ... ");
            LogStream.WriteLine ();

            LogStream.WriteLine ("*** " + Strings.UniqueBilinearitiesafterprocessingRLT + "***");
            LogStream.WriteLine ("  ... " + Strings.count + " = " + ConvexRlxStructures.UniqueBilinearities.Count.ToString());
            LogStream.WriteLine ();

            IDictionaryEnumerator   iterator = ConvexRlxStructures.UniqueBilinearities.GetEnumerator();			
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                LogStream.WriteLine (iterator.Key.ToString());
            }

            LogStream.WriteLine();

            LogStream.WriteLine ("*** " + Strings.WVariableList + " ***");
            LogStream.WriteLine();

            LogStream.WriteLine (" ... " + Strings.Bilinearities + " ...");

            int count = 0;
            // The W list is walked once per type. A W variable of neither the bilinear nor the
            // trilinear W type appears in neither count.
            foreach (WVariable item in ConvexRlxStructures.WVariableList) 
            {
                if (item is BilinearityWVariable) 
                {
                    count++;
                    LogStream.WriteLine ("   " + item.Name);
                }
            }

            LogStream.WriteLine (" ... " + Strings.BilinearityCountWVars + " = " + count.ToString());

            LogStream.WriteLine (" ... " + Strings.Trilinearities + " ...");

            count = 0;
            foreach (WVariable item in ConvexRlxStructures.WVariableList) 
            {
                if (item is TrilinearityWVariable) 
                {
                    count ++;
                    LogStream.WriteLine ("   " + item.Name);
                }
            }

            LogStream.WriteLine (" ... " + Strings.TrilinearityCountWVars + " = " + count.ToString());
            LogStream.WriteLine (string.Format (Strings.NumberofXNLPVariables, ConvexRlxStructures.ConvexRelaxationXNLP.NumVariables.ToString()));

            LogStream.WriteLine();
            LogStream.WriteLine ("*** " + Strings.UniqueBilinearityQVarsCollateralizedLinearEquations + " ***");
            LogStream.WriteLine ();

            // Keys are the relaxation Q variables filled by InitializeConvexRelaxationStructures.
            iterator = ConvexRlxStructures.UniqueBilinearQVarToOrigLinearRows.GetEnumerator();
            iterator.Reset();
            while (iterator.MoveNext()) 
            {
                LogStream.WriteLine (iterator.Key.ToString() + " ...");

                foreach (IXLPEquation eqn in (ArrayList) iterator.Value) 
                {
                    LogStream.WriteLine ("    " + eqn.Name);
                }
            }    
        }
        #endregion
        #region Construct RLT

        /// <summary>
        /// TransformOriginalNonlinearRows function.
        /// </summary>
        public void TransformOriginalNonlinearRows ()
        {
            // Rows and matrix are read from the source model held by OrigNLPStructures rather than
            // from the XNLPSourceProblem property.
            IXLPMgr mgrOrig = OrigNLPStructures.XNLPSourceProblem;
            IXLPMgr mgrCnvxRlx = ConvexRlxStructures.ConvexRelaxationXNLP;

            IXLPModelBuilder builderCnvxRlx = mgrCnvxRlx.GetModelBuilderIntf();

            IXLPMatrix matrixOrig = mgrOrig.IMatrix;

            IXLPVariable pProjRlxVar;

            // Just for the equations; note that we do not need transform any of the nonlinear terms.  Everything is appended to the existing linear terms.
            IDictionaryEnumerator   iterator = (OrigNLPStructures.NonlinearRowsToProductTerms).GetEnumerator();
            iterator.Reset();

            // Walks exactly the rows that InitializeConvexRelaxationStructures skipped as
            // nonlinear, so together the two methods put each kept source row into the relaxation
            // once.
            while (iterator.MoveNext()) 
            {
                IXLPEquation         origEquation = (IXLPEquation) iterator.Key;
                ArrayList           productTermList = (ArrayList) iterator.Value;

                // The clone joins the relaxation's equations. Objective status carries over
                // through a reference comparison with the source objective row.
                IXLPEquation clonedEquation = (IXLPEquation) origEquation.Clone();
                mgrCnvxRlx.IEquationCollection.AddEquationObject (clonedEquation);
                if (origEquation == mgrOrig.ObjectiveRow)
                {
                    mgrCnvxRlx.ObjectiveRow = clonedEquation;
                }

                // Add linear terms.
                IXLPNonZero pNonZero = matrixOrig.RowFrstNonZeroObject (origEquation);
                while (pNonZero != null) 
                {
                    // Entries that have a nonlinear part and a zero coefficient carry no linear
                    // term and are skipped; all others are copied.
                    if (pNonZero.NumNonLinear == 0 || pNonZero.Coefficient != 0) 
                    {
                        // VarMapOrigToCnvxRlx is indexed by source Index. A null slot means the
                        // variable has no relaxation copy, which ends the transform with an
                        // exception.
                        pProjRlxVar = ConvexRlxStructures.VarMapOrigToCnvxRlx [pNonZero.VariablePtr.Index];

                        if (pProjRlxVar == null)
                        {
                            throw new Exception (Strings.TransformOriginalNonlinearRowsError);
                        }

                        builderCnvxRlx.MakeAddLinearNonZeroNew (clonedEquation, pProjRlxVar, pNonZero.Coefficient);
                    }
                    pNonZero = matrixOrig.RowNextNonZeroObject();
                }


                // Each product term becomes a single linear entry on its unique term's W column,
                // with the instance's coefficient. Example: source row 3y + 2·X·Q gains entries 3
                // on y's copy and 2 on the W column of the (X, Q) term.
                foreach (var item in productTermList)
                {
                    if (item is Bilinearity)
                    {
                        Bilinearity instBilinearTerm = (Bilinearity) item;
                        // RelatedUniqueBilinearity is set by InitializeConvexRelaxationStructures,
                        // so that method must run first.
                        UniqueBilinearity pProjRlxUnqBilinear = instBilinearTerm.UniqueParent.RelatedUniqueBilinearity;

                        builderCnvxRlx.MakeAddLinearNonZeroNew (clonedEquation, pProjRlxUnqBilinear.TermWVariable.XNLPVariable, instBilinearTerm.Coefficient);

                        // A matching instance on the cloned row is recorded with the relaxation
                        // unique term, so its instance list follows the relaxation rows.
                        Bilinearity bilinearTerm = new Bilinearity (pProjRlxUnqBilinear.XVar, pProjRlxUnqBilinear.QVar, clonedEquation, instBilinearTerm.Coefficient);

                        // Add instance
                        pProjRlxUnqBilinear.AddInstance (bilinearTerm);
                    }
                    else if (item is Trilinearity)
                    {
                        Trilinearity instTri = (Trilinearity) item;
                        UniqueTrilinearity pProjRlxUnqTrilinear = instTri.UniqueParent.RelatedUniqueTrilinearity;

                        builderCnvxRlx.MakeAddLinearNonZeroNew (clonedEquation, pProjRlxUnqTrilinear.TermWVariable.XNLPVariable, instTri.Coefficient);

                        // The trilinear instance keeps the X, QFree, QPos order of its unique
                        // term.
                        Trilinearity tri = new Trilinearity (pProjRlxUnqTrilinear.XVar, pProjRlxUnqTrilinear.QFreeVar, pProjRlxUnqTrilinear.QPosVar, clonedEquation, instTri.Coefficient);

                        // Add instance.
                        pProjRlxUnqTrilinear.AddInstance (tri);
                    }
                    else if (item is XQQTrilinearity)
                    {
                        XQQTrilinearity instXQQ = (XQQTrilinearity) item;
                        UniqueXQQTrilinearity pProjRlxUnqXQQ = instXQQ.UniqueParent.RelatedUniqueXQQTrilinearity;

                        builderCnvxRlx.MakeAddLinearNonZeroNew (clonedEquation, pProjRlxUnqXQQ.TermWVariable.XNLPVariable, instXQQ.Coefficient);

                        XQQTrilinearity xqq = new XQQTrilinearity (pProjRlxUnqXQQ.XVar, pProjRlxUnqXQQ.QVar, clonedEquation, instXQQ.Coefficient);

                        // Add instance.
                        pProjRlxUnqXQQ.AddInstance (xqq);
                    }
                    else
                    {
                        // Any other object in a row's list is rejected.
                        throw new Exception (Strings.UnknownNonlinearTerm);
                    }
                }
            }
        }

        /// <summary>
        /// ConstructCnvxRlxRLTRows function.
        /// </summary>
        public void ConstructCnvxRlxRLTRows ()
        {
            // With both strategies switched off, no RLT row is built and nothing is logged.
            if (GenerationControlParameters.GenRLTOriginalRows == 0 && GenerationControlParameters.GenRLTCollateralLinear == 0) 
            {
                // Nothing to do
                return;
            }

            // Route the equations for the convex relaxation.
            IXLPMgr mgrCnvxRlx = ConvexRlxStructures.ConvexRelaxationXNLP;

            // Counts taken before generation yield the numbers of new rows and columns logged at
            // the end.
            int originalEquationSize = mgrCnvxRlx.NumEquations;
            int originalVariableSize = mgrCnvxRlx.NumVariables;

            logStream.WriteLine();
            logStream.WriteLine (Strings.RLTConstraintGeneration + " ...");

            // Original strategy: generate RLT from single-bilinear rows.
            if (GenerationControlParameters.GenRLTOriginalRows > 0) 
            {			
                // Strategy one: each single-bilinear source row is multiplied by its own term's
                // relaxation Q variable.
                IDictionaryEnumerator   iterator = nlpStructures.SingleBLTRowsToUBLTerms.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    // Generate constraints from the original linear rows.
                    IXLPEquation  origNonlinearEqn = (IXLPEquation) iterator.Key;
                    UniqueBilinearity pUniqueBilinear = (UniqueBilinearity) iterator.Value;
                    
                    // Q is taken from the relaxation copy of the unique term, so the RLT rows are
                    // written on relaxation columns.
                    IXLPVariable pProjRlxQVar = pUniqueBilinear.RelatedUniqueBilinearity.QVar;

                    // Q's infinite bounds are made finite before multiplying, because the
                    // generated rows hold coefficients computed from Q's bounds, such as a·(−QLo).
                    ApplyArtificialBoundReduction (pProjRlxQVar);
                    QMultiplyOriginalEqn (pProjRlxQVar, origNonlinearEqn);
                }
            }


            // Collateralization linear strategy: generate RLT from linear rows.
            if (GenerationControlParameters.GenRLTCollateralLinear > 0) 
            {
                // Strategy two: each Q variable multiplies every linear row connected to its
                // bilinear terms. Q's bounds are used as they stand, including any reduction made
                // by strategy one in the same call.
                IDictionaryEnumerator iterator = ConvexRlxStructures.UniqueBilinearQVarToOrigLinearRows.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    IXLPVariable pRlxProjQVar = (IXLPVariable) iterator.Key;
                    ArrayList pLinearConstraintList = (ArrayList) iterator.Value;

                    foreach (IXLPEquation origLinearEqn in pLinearConstraintList) 
                    {
                        QMultiplyOriginalEqn (pRlxProjQVar, origLinearEqn);
                    }
                }
            }

            // Example: 120 rows and 80 columns before generation and 150 and 95 after log 30 new
            // rows and 15 new columns.
            int neqs  = mgrCnvxRlx.NumEquations - originalEquationSize;
            int nvars = mgrCnvxRlx.NumVariables - originalVariableSize;
            logStream.WriteLine (string.Format (Strings.RLTConstraintGenerationCompleted, neqs.ToString(), nvars.ToString()));
        }

        /// <summary>
        /// QMultiplyOriginalEqn function.
        /// </summary>
        protected void QMultiplyOriginalEqn_ORIG (IXLPVariable QVar, IXLPEquation pOrigEqn)
        {
            // Multiplies a source row by Q with no bound terms. An equality-type row a·x + c·(X·Q)
            // = b becomes a·(x·Q) − b·Q + c·(XQQ) = 0, with each product written on its W column;
            // inequality rows go to QMultiplyOrigInequalityEqn as in QMultiplyOriginalEqn.
            IXLPMgr mgrCnvxRlx                       = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder modelBuilderCnvxRlx     = mgrCnvxRlx.GetModelBuilderIntf();
            
            IXLPMatrix pOrigMatrix                   = XNLPSourceProblem.INonLinearModel.Matrix;

            switch (pOrigEqn.EqnType) 
            {
                case (short) XLPEqnType.EqualTo:
                case (short) XLPEqnType.Free:
                case (short) XLPEqnType.ManagedExternally:
                    // An equality-type row must have no range; a ranged one stops generation.
                    if (pOrigEqn.Range != 0)
                    {
                        throw new Exception (Strings.NonlinearEqualityRowWithNonZeroRange);
                    }

                    IXLPEquation pSpawnedEqn;
                    {   
                        string  rltRowName;

                        // NRLT_ rows come from nonlinear rows, one for each source row. LRLT_
                        // names also carry Q's name, because one linear row can be multiplied by
                        // several Q variables.
                        if (pOrigEqn.NumNonLinear != 0)
                        {
                            rltRowName = "NRLT_" + pOrigEqn.Name;
                        }
                        else
                        {
                            rltRowName = "LRLT_" + QVar.Name + "_" + pOrigEqn.Name;						
                        }

                        pSpawnedEqn = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rltRowName);		// None* constraints are excluded from the solver subsequently.
                        pSpawnedEqn.EqnType = pOrigEqn.EqnType;
                        // The right-hand side is 0 because b·Q moves to the left side as the Q
                        // entry below.
                        pSpawnedEqn.Rhs = 0;

                        if (pOrigEqn.Rhs != 0)
                        {
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, QVar, -pOrigEqn.Rhs);	    // Q*b[QVar]
                        }
                    }

                    // Collateralizing variables and the variable already collateralized.
                    IXLPNonZero pNonZero = pOrigMatrix.RowFrstNonZeroObject (pOrigEqn);
                    while (pNonZero != null) 
                    {
                        // Same filter as in TransformOriginalNonlinearRows: skips entries with a
                        // nonlinear part and a zero coefficient.
                        if (pNonZero.NumNonLinear == 0 || pNonZero.Coefficient != 0)
                        {
                            IXLPVariable pProjRlxVar = ConvexRlxStructures.VarMapOrigToCnvxRlx [pNonZero.VariablePtr.Index];
                            // The product of a row variable x with Q, recorded as an instance on
                            // the spawned row with the row coefficient.
                            Bilinearity instTerm = new Bilinearity (pProjRlxVar, QVar, pSpawnedEqn, pNonZero.Coefficient);

                            UniqueBilinearity  uniqueTerm = (UniqueBilinearity) ConvexRlxStructures.UniqueBilinearities [instTerm];
                            WVariable          termWVar;
                            IXLPVariable       termXNLPVariable;
                            
                            // The first time an (x, Q) pair is seen, it creates a unique term, its
                            // W variable and a relaxation column; later rows reuse that column.
                            if (uniqueTerm == null)
                            {
                                // uniqueBilinear is not found
                                // Add to list of unique bilinear terms

                                // create the new unique bilinear to place in the dictionary
                                uniqueTerm = new UniqueBilinearity (instTerm);
                                ConvexRlxStructures.UniqueBilinearities.Add (uniqueTerm, uniqueTerm);

                                // create the corresponding w variable
                                termWVar = new BilinearityWVariable (uniqueTerm);
                                uniqueTerm.TermWVariable = termWVar;

                                // add the W var to the set of w vars 
                                ConvexRlxStructures.WVariableList.Add (termWVar);

                                // $$$ store the unique bilinear term and the corresponding relaxed w var in 
                                // term w var (wvar).  This is the mapping from the reformulated bilinears to the 
                                // relaxed unique bilinear terms.
                                termXNLPVariable = modelBuilderCnvxRlx.MakeAddReturnVariableNew (termWVar.Name);
                                termWVar.XNLPVariable = termXNLPVariable;

                                // The column is attached before SetWVariableAttributes, the same
                                // order used wherever this file makes a W variable.
                                termWVar.SetWVariableAttributes (ConvexRlxStructures);
                            }
                            else
                            {
                                // uniqueBilinear is found
                                uniqueTerm.AddInstance (instTerm);

                                // get the corresponding w var
                                termWVar = uniqueTerm.TermWVariable;
                                termXNLPVariable = termWVar.XNLPVariable;
                            }

                            // Contruct relaxed term
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, termXNLPVariable, pNonZero.Coefficient);
                        }

                        pNonZero = pOrigMatrix.RowNextNonZeroObject();
                    }

                    // Process nonlinear part.
                    if (pOrigEqn.NumNonLinear != 0) 
                    {
                        {
                            {
                                // Element 0 of the row's product list is taken as its bilinear
                                // term. Other product terms of the row are not multiplied here,
                                // and a first element that is not bilinear fails the cast.
                                Bilinearity origBilinear = (Bilinearity) ((ArrayList) OrigNLPStructures.NonlinearRowsToProductTerms [pOrigEqn])[0];
                                IXLPVariable projedBLTUXVar = origBilinear.UniqueParent.RelatedUniqueBilinearity.XVar;

                                XQQTrilinearity instTerm = new XQQTrilinearity (projedBLTUXVar, QVar, pSpawnedEqn, origBilinear.Coefficient);

                                UniqueXQQTrilinearity  uniqueTerm = (UniqueXQQTrilinearity) ConvexRlxStructures.UniqueXQQTrilinearities [instTerm];
                                WVariable              termWVar;
                                IXLPVariable           termXNLPVariable;

                                if (uniqueTerm == null)
                                {
                                    uniqueTerm = new UniqueXQQTrilinearity (instTerm);
                                    // Linking to the row's relaxation bilinear term means
                                    // ConstructConvexEnvelopes does not have to find or create
                                    // one.
                                    uniqueTerm.InnerUniqueBilinearTerm = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                                    ConvexRlxStructures.UniqueXQQTrilinearities.Add (uniqueTerm, uniqueTerm);

                                    termWVar = new XQQTrilinearityWVariable (uniqueTerm);
                                    uniqueTerm.TermWVariable = termWVar;

                                    ConvexRlxStructures.WVariableList.Add (termWVar);
                                    termXNLPVariable = modelBuilderCnvxRlx.MakeAddReturnVariableNew (termWVar.Name);
                                    termWVar.XNLPVariable = termXNLPVariable;

                                    termWVar.SetWVariableAttributes (ConvexRlxStructures);
                                }
                                else
                                {
                                    uniqueTerm.AddInstance (instTerm);

                                    termWVar = uniqueTerm.TermWVariable;
                                    termXNLPVariable = termWVar.XNLPVariable;
                                }

                                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, termXNLPVariable, origBilinear.Coefficient);
                            }
                        }
                    }    
                    break;

                case (short) XLPEqnType.GreaterThanOrEqualTo:
                case (short) XLPEqnType.LessThanOrEqualTo:
                {
                    // Generated from single-bilinear row, collateralization scheme.
                    double origCoefFactor;
                    double origRowRhs;
                    string origEqnName;
                    // A ranged inequality row yields two calls. Factor 1 with RhsUp keeps row ≤
                    // RhsUp, and factor −1 with RhsLo turns row ≥ RhsLo into −row ≤ −RhsLo. Each
                    // call spawns two rows, four in all. Example: 2 ≤ a·x ≤ 7 gives _L with bound
                    // 7 and _G with bound 2.
                    if (pOrigEqn.Range != 0) 
                    {
                        // Create low range.
                        origCoefFactor = 1;
                        origRowRhs = pOrigEqn.RhsUp;
                        origEqnName = pOrigEqn.Name + "_L";
                        QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, origEqnName);

                        // Create high range.
                        origCoefFactor = -1;
                        origRowRhs = pOrigEqn.RhsLo;
                        origEqnName = pOrigEqn.Name + "_G";
                        QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, origEqnName);

                        break;
                    }

                    // Unranged: factor −1 turns a ≥ row into ≤ form, so QMultiplyOrigInequalityEqn
                    // always receives f·row ≤ f·rhs.
                    origCoefFactor = pOrigEqn.EqnType == (short) XLPEqnType.GreaterThanOrEqualTo ? -1 : 1;
                    origRowRhs = pOrigEqn.Rhs;
                    QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, pOrigEqn.Name);
                }
                    break;

                default:
                    // Any other row type stops generation.
                    throw new Exception (Strings.QMultiplyOriginalEqnUnhandledEqnType);
            }
        }

        /// <summary>
        /// QMultiplyOriginalEqn function.
        /// </summary>

        protected void QMultiplyOriginalEqn (IXLPVariable QVar, IXLPEquation pOrigEqn)
        {
            // Chooses the RLT form by row type. Equality-type rows are multiplied by (QUp − Q)
            // only, while inequality rows get both a (Q − QLo) and a (QUp − Q) row.
            switch (pOrigEqn.EqnType) 
            {
                case (short) XLPEqnType.EqualTo:
                case (short) XLPEqnType.Free:
                case (short) XLPEqnType.ManagedExternally:
                    if (pOrigEqn.Range != 0)
                    {
                        // A ranged equality-type row stops generation.
                        throw new Exception (Strings.NonlinearEqualityRowWithNonZeroRange);
                    }

                    // A single RLT row built on Q's upper bound, keeping the source row's type.
                    QMultiplyOrigEqualityEqnQupQ (QVar, pOrigEqn);
                    break;

                case (short) XLPEqnType.GreaterThanOrEqualTo:
                case (short) XLPEqnType.LessThanOrEqualTo:
                {
                    // Generated from single-bilinear row, collateralization scheme.
                    double origCoefFactor;
                    double origRowRhs;
                    string origEqnName;
                    // Same range split as in QMultiplyOriginalEqn_ORIG: a lower-side call with
                    // RhsUp and factor 1, and an upper-side call with RhsLo and factor −1.
                    if (pOrigEqn.Range != 0) 
                    {
                        // Create low range.
                        origCoefFactor = 1;
                        origRowRhs = pOrigEqn.RhsUp;
                        origEqnName = pOrigEqn.Name + "_L";
                        QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, origEqnName);

                        // Create high range.
                        origCoefFactor = -1;
                        origRowRhs = pOrigEqn.RhsLo;
                        origEqnName = pOrigEqn.Name + "_G";
                        QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, origEqnName);

                        break;
                    }

                    // f = −1 for ≥ rows and 1 for ≤ rows, so the helper always sees a ≤ form.
                    origCoefFactor = pOrigEqn.EqnType == (short) XLPEqnType.GreaterThanOrEqualTo ? -1 : 1;
                    origRowRhs = pOrigEqn.Rhs;
                    QMultiplyOrigInequalityEqn (QVar, origCoefFactor, origRowRhs, pOrigEqn, pOrigEqn.Name);
                }
                    break;

                default:
                    throw new Exception (Strings.QMultiplyOriginalEqnUnhandledEqnType);
            }
        }
        /// <summary>
        /// QMultiplyOrigEqualityEqnQQlo function.
        /// </summary>
        protected void QMultiplyOrigEqualityEqnQQlo (IXLPVariable QVar, IXLPEquation pOrigEqn)
        {
            // Builds one RLT row for an equality-type row a·x + c·(X·Q) = b multiplied by (Q −
            // QLo). Coefficients: a on W(x, Q), −a·QLo on x, −b on Q, then c on the XQQ column and
            // −c·QLo on the row's bilinear W. These are the terms of (a·x + c·X·Q − b)(Q − QLo)
            // except the constant b·QLo.
            IXLPMgr mgrCnvxRlx                       = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder modelBuilderCnvxRlx     = mgrCnvxRlx.GetModelBuilderIntf();
            
            IXLPMatrix pOrigMatrix                   = XNLPSourceProblem.INonLinearModel.Matrix;

            WVariable          pTermWVar;
            IXLPVariable       pTermXNLPVar;
            
            // RLTrowInfo records the source row, its rhs, Q and which bound the row uses, so the
            // bound-dependent coefficients can be found again. The W dependencies are appended as
            // terms are added.
            ConvexRlxStructures.RLTrowInfo  pRLTrowInfo = new ConvexRlxStructures.RLTrowInfo();
            
            string rltRowName;
            
            if (pOrigEqn.NumNonLinear != 0)
            {
                rltRowName = "NRLT_" + pOrigEqn.Name;
            }
            else
            {
                rltRowName = "LRLT_" + QVar.Name + "_" + pOrigEqn.Name;						
            }
            
            IXLPEquation pSpawnedEqn = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rltRowName);		// None* constraints are excluded from the solver subsequently.
            pSpawnedEqn.EqnType = pOrigEqn.EqnType;
            pRLTrowInfo.RLTRow = pSpawnedEqn;
            pRLTrowInfo.OrigRowRhs = pOrigEqn.Rhs;
            pRLTrowInfo.OrigRow = pOrigEqn;
            pRLTrowInfo.QVarMult = QVar;
            // Marks this row as built on Q's lower bound.
            pRLTrowInfo.MultByQBndLo = true;
            pRLTrowInfo.RLTType = ConvexRlxStructures.RLTRowType.rltCollateralLinear;

            ConvexRlxStructures.RLTRowInfoList.Add (pRLTrowInfo);
            
            // Q*b[QVar]
            if (pOrigEqn.Rhs != 0)
            {
                // When b is nonzero, an update with value −b tied to this row is registered on Q's
                // lower bound. When b is 0 the Rhs is set to 0 directly.
                IMatrixValueUpdate pMatrixUpdate = new RHSValueBoundUpdate (BoundUpdateType.BoundLower, QVar, -pOrigEqn.Rhs, pSpawnedEqn);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
            }
            else
            {
                pSpawnedEqn.Rhs = 0;
            }

            if (pOrigEqn.Rhs != 0)
            {
                // The −b·Q term.
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, QVar, -pOrigEqn.Rhs);
            }

            // Collateralizing variables and the variable already collateralized.
            IXLPNonZero pNonZero = pOrigMatrix.RowFrstNonZeroObject (pOrigEqn);
            while (pNonZero != null) 
            {
                if (pNonZero.NumNonLinear == 0 || pNonZero.Coefficient != 0)
                {
                    IXLPVariable pProjRlxVar = ConvexRlxStructures.VarMapOrigToCnvxRlx [pNonZero.VariablePtr.Index];
                    Bilinearity instTerm = new Bilinearity (pProjRlxVar, QVar, pSpawnedEqn, pNonZero.Coefficient);

                    UniqueBilinearity  uniqueTerm = (UniqueBilinearity) ConvexRlxStructures.UniqueBilinearities [instTerm];
                    if (uniqueTerm == null)
                    {
                        // uniqueBilinear is not found
                        // Add to list of unique bilinear terms
                        
                        // create the new unique bilinear to place in the dictionary
                        uniqueTerm = new UniqueBilinearity (instTerm);
                        ConvexRlxStructures.UniqueBilinearities.Add (uniqueTerm, uniqueTerm);

                        // create the corresponding w variable
                        pTermWVar = new BilinearityWVariable (uniqueTerm);
                        uniqueTerm.TermWVariable = pTermWVar;

                        // add the W var to the set of w vars 
                        ConvexRlxStructures.WVariableList.Add (pTermWVar);

                        // $$$ store the unique bilinear term and the corresponding relaxed w var in 
                        // term w var (wvar).  This is the mapping from the reformulated bilinears to the 
                        // relaxed unique bilinear terms.
                        pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                        pTermWVar.XNLPVariable = pTermXNLPVar;

                        pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                    }
                    else
                    {
                        // uniqueBilinear is found
                        uniqueTerm.AddInstance (instTerm);

                        // get the corresponding w var
                        pTermWVar = uniqueTerm.TermWVariable;
                        pTermXNLPVar = pTermWVar.XNLPVariable;
                    }

                    // Contruct relaxed term
                    modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pTermXNLPVar, instTerm.Coefficient);

                    // dependency list w var
                    pRLTrowInfo.WVarDependencyList.Add (pTermWVar);

                    // -QLo
                    double  val = pNonZero.Coefficient * -QVar.BoundLower; 
                    // The coefficient a·(−QLo) on x, computed from Q's current lower bound. The
                    // returned nonzero lets the update registered with factor −a refer to it.
                    // Example: a = 3 and QLo = 2 give −6.
                    IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, instTerm.XVar, val);
                    IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundLower, QVar, -pNonZero.Coefficient, nz);
                    ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
                }

                pNonZero = pOrigMatrix.RowNextNonZeroObject();
            }

            // Process nonlinear part.
            if (pOrigEqn.NumNonLinear != 0) 
            {
                // The row type switches to rltOrigNonlinear once the row is known to carry a
                // nonlinear term.
                pRLTrowInfo.RLTType = ConvexRlxStructures.RLTRowType.rltOrigNonlinear;

                // Element 0 of the row's product list is taken as its bilinear term, as in the
                // other QMultiply methods.
                Bilinearity origBilinear = (Bilinearity) ((ArrayList) OrigNLPStructures.NonlinearRowsToProductTerms [pOrigEqn])[0];
                UniqueBilinearity pProjUBilinear = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                IXLPVariable projedBLTUXVar = pProjUBilinear.XVar;

                // located projected bilinear term in order to connect to trilinear w var
                IXLPVariable pProjTermXNLPVar = pProjUBilinear.TermWVariable.XNLPVariable;
                pRLTrowInfo.NLBilinearity = origBilinear;

                // An XQQ instance on (X, Q) carrying the row's bilinear coefficient c.
                XQQTrilinearity instTerm = new XQQTrilinearity (projedBLTUXVar, QVar, pSpawnedEqn, origBilinear.Coefficient);

                UniqueXQQTrilinearity  uniqueTerm = (UniqueXQQTrilinearity) ConvexRlxStructures.UniqueXQQTrilinearities [instTerm];
                if (uniqueTerm == null)
                {
                    // uniqueTerm is not found
                    uniqueTerm = new UniqueXQQTrilinearity (instTerm);
                    uniqueTerm.InnerUniqueBilinearTerm = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                    ConvexRlxStructures.UniqueXQQTrilinearities.Add (uniqueTerm, uniqueTerm);

                    pTermWVar = new XQQTrilinearityWVariable (uniqueTerm);
                    uniqueTerm.TermWVariable = pTermWVar;

                    ConvexRlxStructures.WVariableList.Add (pTermWVar);
                    pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                    pTermWVar.XNLPVariable = pTermXNLPVar;

                    pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                }
                else
                {
                    // uniqueTerm is found
                    uniqueTerm.AddInstance (instTerm);

                    pTermWVar = uniqueTerm.TermWVariable;
                    pTermXNLPVar = pTermWVar.XNLPVariable;
                }

                // adding the xqq w term on to the xq jq relaxed term
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pTermXNLPVar, instTerm.Coefficient);

                pRLTrowInfo.WVarDependencyList.Add (pTermWVar);

                // −c·QLo on the row's own bilinear W column. Example: c = 2 and QLo = 1 give −2.
                double  val = origBilinear.Coefficient * -QVar.BoundLower; 
                                
                IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pProjTermXNLPVar, val);
                IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundLower, QVar, -origBilinear.Coefficient, nz);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
            }    
        }

        /// <summary>
        /// QMultiplyOrigEqualityEqnQupQ function.
        /// </summary>
        protected void QMultiplyOrigEqualityEqnQupQ (IXLPVariable QVar, IXLPEquation pOrigEqn)
        {
            // An equality-type row times (QUp − Q). Coefficients: −a on W(x, Q), a·QUp on x, b on
            // Q, then −c on the XQQ column and c·QUp on the row's bilinear W. These are the terms
            // of (a·x + c·X·Q − b)(QUp − Q) except the constant −b·QUp. The row keeps the source
            // type, so an equality stays an equality.
            IXLPMgr mgrCnvxRlx                       = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder modelBuilderCnvxRlx     = mgrCnvxRlx.GetModelBuilderIntf();
            
            IXLPMatrix pOrigMatrix                   = XNLPSourceProblem.INonLinearModel.Matrix;

            {
                WVariable          pTermWVar;
                IXLPVariable       pTermXNLPVar;
                
                ConvexRlxStructures.RLTrowInfo  pRLTrowInfo = new ConvexRlxStructures.RLTrowInfo();
                
                string rltRowName;
                
                if (pOrigEqn.NumNonLinear != 0)
                {
                    rltRowName = "NRLT_" + pOrigEqn.Name;
                }
                else
                {
                    rltRowName = "LRLT_" + QVar.Name + "_" + pOrigEqn.Name;						
                }
                
                IXLPEquation pSpawnedEqn = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rltRowName);		// None* constraints are excluded from the solver subsequently.
                pSpawnedEqn.EqnType = pOrigEqn.EqnType;
                pRLTrowInfo.RLTRow = pSpawnedEqn;
                pRLTrowInfo.OrigRowRhs = pOrigEqn.Rhs;
                pRLTrowInfo.OrigRow = pOrigEqn;
                pRLTrowInfo.QVarMult = QVar;
                // MultByQBndLo false marks this row as built on Q's upper bound.
                pRLTrowInfo.MultByQBndLo = false;
                pRLTrowInfo.RLTType = ConvexRlxStructures.RLTRowType.rltCollateralLinear;
                ConvexRlxStructures.RLTRowInfoList.Add (pRLTrowInfo);

                // Q*b[QVar]
                if (pOrigEqn.Rhs != 0)
                {
                    // When b is nonzero, an update with value b for this row is registered on Q's
                    // upper bound. When b is 0 the Rhs is set to 0.
                    IMatrixValueUpdate pMatrixUpdate = new RHSValueBoundUpdate (BoundUpdateType.BoundUpper, QVar, pOrigEqn.Rhs, pSpawnedEqn);
                    ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
                }
                else
                {
                    pSpawnedEqn.Rhs = 0;
                }
                
                if (pOrigEqn.Rhs != 0)
                {
                    modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, QVar, pOrigEqn.Rhs);
                }
                
                // Collateralizing variables and the variable already collateralized.
                IXLPNonZero pNonZero = pOrigMatrix.RowFrstNonZeroObject (pOrigEqn);
                while (pNonZero != null) 
                {
                    if (pNonZero.NumNonLinear == 0 || pNonZero.Coefficient != 0)
                    {
                        IXLPVariable pProjRlxVar = ConvexRlxStructures.VarMapOrigToCnvxRlx [pNonZero.VariablePtr.Index];
                        // The coefficient is negated to −a because this form subtracts x·Q.
                        Bilinearity instTerm = new Bilinearity (pProjRlxVar, QVar, pSpawnedEqn, -pNonZero.Coefficient);

                        UniqueBilinearity  uniqueTerm = (UniqueBilinearity) ConvexRlxStructures.UniqueBilinearities [instTerm];
                        if (uniqueTerm == null)
                        {
                            // uniqueBilinear is not found
                            // Add to list of unique bilinear terms
                            
                            // create the new unique bilinear to place in the dictionary
                            uniqueTerm = new UniqueBilinearity (instTerm);
                            ConvexRlxStructures.UniqueBilinearities.Add (uniqueTerm, uniqueTerm);

                            // create the corresponding w variable
                            pTermWVar = new BilinearityWVariable (uniqueTerm);
                            uniqueTerm.TermWVariable = pTermWVar;

                            // add the W var to the set of w vars 
                            ConvexRlxStructures.WVariableList.Add (pTermWVar);

                            // $$$ store the unique bilinear term and the corresponding relaxed w var in 
                            // term w var (wvar).  This is the mapping from the reformulated bilinears to the 
                            // relaxed unique bilinear terms.
                            pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                            pTermWVar.XNLPVariable = pTermXNLPVar;

                            pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                        }
                        else
                        {
                            // uniqueBilinear is found
                            uniqueTerm.AddInstance (instTerm);

                            // get the corresponding w var
                            pTermWVar = uniqueTerm.TermWVariable;
                            pTermXNLPVar = pTermWVar.XNLPVariable;
                        }

                        // Contruct relaxed term
                        modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pTermXNLPVar, instTerm.Coefficient);

                        pRLTrowInfo.WVarDependencyList.Add (pTermWVar);

                        // a·QUp on x, taken from Q's current upper bound. Example: a = 3 and QUp =
                        // 10 give 30. The update registered with factor a refers to this nonzero.
                        double  val = pNonZero.Coefficient * QVar.BoundUpper; 
                        IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, instTerm.XVar, val);
                        IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundUpper, QVar, pNonZero.Coefficient , nz);
                        ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);					
                    }

                    pNonZero = pOrigMatrix.RowNextNonZeroObject();
                }

                // Process nonlinear part.
                if (pOrigEqn.NumNonLinear != 0) 
                {
                    pRLTrowInfo.RLTType = ConvexRlxStructures.RLTRowType.rltOrigNonlinear;

                    Bilinearity origBilinear = (Bilinearity) ((ArrayList) OrigNLPStructures.NonlinearRowsToProductTerms [pOrigEqn])[0];
                    UniqueBilinearity pProjUBilinear = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                    IXLPVariable projedBLTUXVar = pProjUBilinear.XVar;
                    
                    // located projected bilinear term in order to connect to trilinear w var
                    IXLPVariable pProjTermXNLPVar = pProjUBilinear.TermWVariable.XNLPVariable;
                    pRLTrowInfo.NLBilinearity = origBilinear;

                    // −c, since the row's nonlinear term is also multiplied by −Q.
                    XQQTrilinearity instTerm = new XQQTrilinearity (projedBLTUXVar, QVar, pSpawnedEqn, -origBilinear.Coefficient);

                    UniqueXQQTrilinearity  uniqueTerm = (UniqueXQQTrilinearity) ConvexRlxStructures.UniqueXQQTrilinearities [instTerm];
                    if (uniqueTerm == null)
                    {
                        // uniqueTerm is not found
                        uniqueTerm = new UniqueXQQTrilinearity (instTerm);
                        uniqueTerm.InnerUniqueBilinearTerm = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                        ConvexRlxStructures.UniqueXQQTrilinearities.Add (uniqueTerm, uniqueTerm);
                        pTermWVar = new XQQTrilinearityWVariable (uniqueTerm);
                        uniqueTerm.TermWVariable = pTermWVar;
                        ConvexRlxStructures.WVariableList.Add (pTermWVar);
                        pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                        pTermWVar.XNLPVariable = pTermXNLPVar;

                        pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                    }
                    else
                    {
                        // uniqueTerm is found
                        uniqueTerm.AddInstance (instTerm);

                        pTermWVar = uniqueTerm.TermWVariable;
                        pTermXNLPVar = pTermWVar.XNLPVariable;
                    }

                    modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pTermXNLPVar, instTerm.Coefficient);
                    
                    pRLTrowInfo.WVarDependencyList.Add (pTermWVar);
                    
                    // c·QUp on the row's bilinear W column. Example: c = 2 and QUp = 4 give 8.
                    double  val = origBilinear.Coefficient * QVar.BoundUpper; 
                    IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqn, pProjTermXNLPVar, val);
                    IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundUpper, QVar, origBilinear.Coefficient, nz);
                    ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
                }   
            }
        }

        /// <summary>
        /// QMultiplyOrigInequalityEqn function.
        /// </summary>
        protected void QMultiplyOrigInequalityEqn (IXLPVariable QVar, double origCoefFactor, double origRowRhs, IXLPEquation pOrigEqn, string origEqnName)
        {
            // Turns f·(a·x + c·X·Q) ≤ f·b, with f = ±1, into two ≤ rows. The Lo row holds the
            // terms of f·(a·x + c·X·Q − b)(Q − QLo), and the Up row those of f·(a·x + c·X·Q −
            // b)(QUp − Q). Each row omits its constant, which is 0 when b is 0 and is otherwise
            // tied to a bound update.
            IXLPMgr mgrCnvxRlx                       = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder modelBuilderCnvxRlx     = mgrCnvxRlx.GetModelBuilderIntf();
            
            IXLPMatrix pOrigMatrix                   = XNLPSourceProblem.INonLinearModel.Matrix;

            WVariable          pTermWVar;
            IXLPVariable       pTermXNLPVar;
            
            ConvexRlxStructures.RLTrowInfo  pRLTrowInfoLoRng = new ConvexRlxStructures.RLTrowInfo();
            ConvexRlxStructures.RLTrowInfo  pRLTrowInfoUpRng = new ConvexRlxStructures.RLTrowInfo();
            
            string rltRowNameLo;
            string rltRowNameUp;
            
            // Names follow the same scheme as the equality rows, with lo and up suffixes; the L/G
            // suffix chosen by the caller keeps the two halves of a ranged row apart.
            if (pOrigEqn.NumNonLinear != 0)
            {
                rltRowNameLo = "NRLTlo_" + origEqnName;
                rltRowNameUp = "NRLTup_" + origEqnName;
            }
            else
            {
                rltRowNameLo = "LRLTLo_" + QVar.Name + "_" + origEqnName;
                rltRowNameUp = "LRLTUp_" + QVar.Name + "_" + origEqnName;
            }

            IXLPEquation pSpawnedEqnLo = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rltRowNameLo);		// None* constraints are excluded from the solver subsequently.
            // Both spawned rows are ≤ rows whatever the source type, because f carries the
            // direction.
            pSpawnedEqnLo.EqnType = (short) XLPEqnType.LessThanOrEqualTo;

            IXLPEquation pSpawnedEqnUp = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rltRowNameUp);		// None* constraints are excluded from the solver subsequently.
            pSpawnedEqnUp.EqnType = (short) XLPEqnType.LessThanOrEqualTo;

            pRLTrowInfoLoRng.RLTRow = pSpawnedEqnLo;
            pRLTrowInfoLoRng.OrigRowRhs = origRowRhs;
            pRLTrowInfoLoRng.OrigRow = pOrigEqn;
            pRLTrowInfoLoRng.OrigCoefFact = origCoefFactor;
            pRLTrowInfoLoRng.RLTType = ConvexRlxStructures.RLTRowType.rltCollateralLinear;
            pRLTrowInfoLoRng.QVarMult = QVar;
            pRLTrowInfoLoRng.MultByQBndLo = true;
            // Two records, one per bound, both pointing at the same source row and factor.
            ConvexRlxStructures.RLTRowInfoList.Add (pRLTrowInfoLoRng);

            pRLTrowInfoUpRng.RLTRow = pSpawnedEqnUp;
            pRLTrowInfoUpRng.OrigRowRhs = origRowRhs;
            pRLTrowInfoUpRng.OrigRow = pOrigEqn;
            pRLTrowInfoUpRng.OrigCoefFact = origCoefFactor;
            pRLTrowInfoUpRng.RLTType = ConvexRlxStructures.RLTRowType.rltCollateralLinear;
            pRLTrowInfoUpRng.QVarMult = QVar;
            pRLTrowInfoUpRng.MultByQBndLo = false;
            ConvexRlxStructures.RLTRowInfoList.Add (pRLTrowInfoUpRng);

            // Q*b[QVar]
            if (origRowRhs != 0)
            {
                // The Lo row's constant uses −f·b on Q's lower bound and the Up row's uses f·b on
                // Q's upper bound.
                double  combinedCoefficient = origCoefFactor * origRowRhs;
                IMatrixValueUpdate pMatrixUpdate = new RHSValueBoundUpdate (BoundUpdateType.BoundLower, QVar, -combinedCoefficient, pSpawnedEqnLo);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
                pMatrixUpdate = new RHSValueBoundUpdate (BoundUpdateType.BoundUpper, QVar, combinedCoefficient, pSpawnedEqnUp);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
            }
            else
            {
                pSpawnedEqnLo.Rhs = 0;
                pSpawnedEqnUp.Rhs = 0;
            }

            if (origRowRhs != 0)
            {
                // Example: 2x ≥ 4 with f = −1 puts 4 on Q in the Lo row and −4 in the Up row.
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnLo, QVar, origCoefFactor*-origRowRhs);
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnUp, QVar, origCoefFactor* origRowRhs);
            }

            // Collateralizing variables and the variable already collateralized.
            IXLPNonZero pNonZero = pOrigMatrix.RowFrstNonZeroObject (pOrigEqn);
            while (pNonZero != null) 
            {
                if (pNonZero.NumNonLinear == 0 || pNonZero.Coefficient != 0)
                {
                    IXLPVariable pProjRlxVar = ConvexRlxStructures.VarMapOrigToCnvxRlx [pNonZero.VariablePtr.Index];

                    // Example: f = −1 and a = 2 give −2, the W coefficient on the Lo row; the Up
                    // row gets 2.
                    double  origTmpCoefCombo = origCoefFactor * pNonZero.Coefficient;

                    Bilinearity instTermLo = new Bilinearity (pProjRlxVar, QVar, pSpawnedEqnLo, origTmpCoefCombo);
                    Bilinearity instTermUp = new Bilinearity (pProjRlxVar, QVar, pSpawnedEqnUp, -origTmpCoefCombo);

                    // Looked up with the Lo instance. Both rows share one unique term and W
                    // column, and both instances are recorded on it.
                    UniqueBilinearity  uniqueTerm = (UniqueBilinearity) ConvexRlxStructures.UniqueBilinearities [instTermLo];
                    if (uniqueTerm == null)
                    {
                        // Add to list of unique bilinear terms
                        // uniqueBilinear is new

                        // create the new unique bilinear to place in the dictionary
                        uniqueTerm = new UniqueBilinearity (instTermLo);
                        ConvexRlxStructures.UniqueBilinearities.Add (uniqueTerm, uniqueTerm);

                        // create the corresponding w variable
                        pTermWVar = new BilinearityWVariable (uniqueTerm);
                        uniqueTerm.TermWVariable = pTermWVar;

                        // add the W var to the set of w vars 
                        ConvexRlxStructures.WVariableList.Add (pTermWVar);

                        // $$$ store the unique bilinear term and the corresponding relaxed w var in 
                        // term w var (wvar).  This is the mapping from the reformulated bilinears to the 
                        // relaxed unique bilinear terms.
                        pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                        pTermWVar.XNLPVariable = pTermXNLPVar;

                        pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                        // The Up instance is added after the unique term is made from the Lo
                        // instance.
                        uniqueTerm.AddInstance (instTermUp);
                    }
                    else
                    {
                        // uniqueBilinear is found
                        uniqueTerm.AddInstance (instTermLo);
                        uniqueTerm.AddInstance (instTermUp);

                        // get the corresponding w var
                        pTermWVar = uniqueTerm.TermWVariable;
                        pTermXNLPVar = pTermWVar.XNLPVariable;
                    }

                    // Contruct relaxed term
                    modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnLo, pTermXNLPVar, instTermLo.Coefficient);
                    modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnUp, pTermXNLPVar, instTermUp.Coefficient); 

                    pRLTrowInfoLoRng.WVarDependencyList.Add (pTermWVar);
                    pRLTrowInfoUpRng.WVarDependencyList.Add (pTermWVar);

                    // Lo row: −f·a·QLo on x. Example: f·a = −2 and QLo = 1 give 2.
                    double  val = origTmpCoefCombo * -QVar.BoundLower; 
                    IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnLo, instTermLo.XVar, val);

                    IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundLower, QVar, -origTmpCoefCombo, nz);
                    ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);

                    // Up row: f·a·QUp on x. Example: f·a = −2 and QUp = 5 give −10.
                    val = origTmpCoefCombo * QVar.BoundUpper; 
                    nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnUp, instTermUp.XVar, val);
                    pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundUpper, QVar, origTmpCoefCombo, nz);
                    ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);					
                }

                pNonZero = pOrigMatrix.RowNextNonZeroObject();
            }

            // Process nonlinear part.
            if (pOrigEqn.NumNonLinear != 0) 
            {
                pRLTrowInfoLoRng.RLTType = ConvexRlxStructures.RLTRowType.rltOrigNonlinear;
                pRLTrowInfoUpRng.RLTType = ConvexRlxStructures.RLTRowType.rltOrigNonlinear;

                Bilinearity origBilinear = (Bilinearity) ((ArrayList) OrigNLPStructures.NonlinearRowsToProductTerms [pOrigEqn])[0];
                UniqueBilinearity projUniqueBilinear = origBilinear.UniqueParent.RelatedUniqueBilinearity;

                // located projected bilinear term in order to connect to trilinear w var
                IXLPVariable projedBLTUXVar = projUniqueBilinear.XVar;
                IXLPVariable pProjTermXNLPVar = projUniqueBilinear.TermWVariable.XNLPVariable;
                
                pRLTrowInfoLoRng.NLBilinearity = origBilinear;
                pRLTrowInfoUpRng.NLBilinearity = origBilinear;

                // f·c scales the nonlinear part the same way f·a scales the linear entries.
                double   origTmpCoefCombo = origCoefFactor * origBilinear.Coefficient;

                XQQTrilinearity instTermLo = new XQQTrilinearity (projedBLTUXVar, QVar, pSpawnedEqnLo, origTmpCoefCombo);
                XQQTrilinearity instTermUp = new XQQTrilinearity (projedBLTUXVar, QVar, pSpawnedEqnUp, -origTmpCoefCombo);

                UniqueXQQTrilinearity  uniqueTerm = (UniqueXQQTrilinearity) ConvexRlxStructures.UniqueXQQTrilinearities [instTermLo];
                if (uniqueTerm == null)
                {
                    // uniqueTerm is not found
                    uniqueTerm = new UniqueXQQTrilinearity (instTermLo);
                    uniqueTerm.InnerUniqueBilinearTerm = origBilinear.UniqueParent.RelatedUniqueBilinearity;
                    ConvexRlxStructures.UniqueXQQTrilinearities.Add (uniqueTerm, uniqueTerm);

                    pTermWVar = new XQQTrilinearityWVariable (uniqueTerm);
                    uniqueTerm.TermWVariable = pTermWVar;

                    ConvexRlxStructures.WVariableList.Add (pTermWVar);
                    pTermXNLPVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (pTermWVar.Name);
                    pTermWVar.XNLPVariable = pTermXNLPVar;

                    pTermWVar.SetWVariableAttributes (ConvexRlxStructures);
                    uniqueTerm.AddInstance (instTermUp);
                }
                else
                {
                    // uniqueTerm is found
                    uniqueTerm.AddInstance (instTermLo);
                    uniqueTerm.AddInstance (instTermUp);

                    pTermWVar = uniqueTerm.TermWVariable;
                    pTermXNLPVar = pTermWVar.XNLPVariable;
                }

                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnLo, pTermXNLPVar, instTermLo.Coefficient);
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnUp, pTermXNLPVar, instTermUp.Coefficient); 

                pRLTrowInfoLoRng.WVarDependencyList.Add (pTermWVar);
                pRLTrowInfoUpRng.WVarDependencyList.Add (pTermWVar);

                double  val = origTmpCoefCombo * -QVar.BoundLower; 
                IXLPNonZero nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnLo, pProjTermXNLPVar, val);
                IMatrixValueUpdate pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundLower, QVar, -origTmpCoefCombo, nz);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);

                val = origTmpCoefCombo * QVar.BoundUpper; 
                nz = modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (pSpawnedEqnUp, pProjTermXNLPVar, val);
                pMatrixUpdate = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundUpper, QVar, origTmpCoefCombo, nz);
                ConvexRlxStructures.AddMatrixUpdateObject (QVar, pMatrixUpdate);
            }    
        }

        #endregion
        #region Construct Convex Envelopes

        /// <summary>
        /// ConstructAllConvexEnvelopes function.
        /// </summary>
        public void ConstructAllConvexEnvelopes()
        {
            // Selector 2 builds envelopes for every W variable.
            ConstructConvexEnvelopes (2);
        }

        /// <summary>
        /// ConstructOriginalTermConvexEnvelopes function.
        /// </summary>
        public void ConstructOriginalTermConvexEnvelopes()
        {
            // Selector 0 builds envelopes only for W variables made from source terms.
            ConstructConvexEnvelopes (0);
        }

        /// <summary>
        /// ConstructRLTConvexEnvelopes function.
        /// </summary>
        public void ConstructRLTConvexEnvelopes ()
        {
            // Selector 1 builds envelopes only for W variables made during RLT.
            ConstructConvexEnvelopes (1);
        }

        /// <summary>
        /// ConstructConvexEnvelopes (pSelectedNonlinear (0=PreviouslyNonlinear, 1=Constructed, 2=All)).
        /// </summary>
        protected void ConstructConvexEnvelopes (short pSelectedNonlinear)
        {
            // Route the equations for the convex relaxation.
            IXLPMgr mgrCnvxRlx = ConvexRlxStructures.ConvexRelaxationXNLP;

            logStream.WriteLine();
            logStream.WriteLine (Strings.ConvexEnvelopeConstraintGeneration + " ...");

            int originalEquationSize = mgrCnvxRlx.NumEquations;
            // Stores the row count plus one before any envelope row exists. Example: with 200 rows
            // so far it stores 201.
            ConvexRlxStructures.FirstConvexEnvelopeRowIndex = mgrCnvxRlx.NumEquations + 1;

            // Generate the convex relaxation for the quadrilateral terms (XQQ) found in the convex relaxations.
            foreach (UniqueXQQTrilinearity uniqueTerm in (ConvexRlxStructures.UniqueXQQTrilinearities).Keys)
            {
                // A negative lower bound on X is only reported; the term is still processed.
                if (uniqueTerm.XVar.BoundLower < 0)
                {
                    logStream.WriteLine (string.Format (Strings.XQQTrilinearityLowerBound, uniqueTerm.TermWVariable.Name));
                }

                // XQQ terms made by the QMultiply methods already have an inner term. Those copied
                // from the source in InitializeConvexRelaxationStructures do not, and get their
                // (X, Q) term here.
                if (uniqueTerm.InnerUniqueBilinearTerm == null)
                {
                    // A lookup instance with no row or coefficient, used only to find an existing
                    // (X, Q) unique term.
                    Bilinearity         newBilinear = new Bilinearity (uniqueTerm.XVar, uniqueTerm.QVar);
                    UniqueBilinearity   projBilinear = (UniqueBilinearity) ConvexRlxStructures.UniqueBilinearities [newBilinear];

                    if (projBilinear == null)
                    {
                        // Add the projected bilinear term.
                        projBilinear = new UniqueBilinearity (newBilinear.XVar, newBilinear.QVar);

                        ConvexRlxStructures.UniqueBilinearities.Add (projBilinear, projBilinear);

                        WVariable wvar = new BilinearityWVariable (projBilinear);
                        // The new bilinear W variable copies the origin flag of the trilinear
                        // term, so pSelectedNonlinear 0 and 1 select the two of them together.
                        wvar.FromOriginalNLP = uniqueTerm.TermWVariable.FromOriginalNLP;		// If either is imported, both are.

                        // The W variable is linked and its column created before
                        // SetWVariableAttributes, as elsewhere.
                        projBilinear.TermWVariable = wvar;

                        ConvexRlxStructures.WVariableList.Add (wvar);
                        IXLPVariable pProjUBltXNLP = mgrCnvxRlx.GetModelBuilderIntf().MakeAddReturnVariableNew (wvar.Name);
                        wvar.XNLPVariable = pProjUBltXNLP;
                        wvar.SetWVariableAttributes (ConvexRlxStructures);
                    }

                    // Connect the terms.
                    uniqueTerm.InnerUniqueBilinearTerm = projBilinear;		// Should not be null.
                }
            }

            // pSelectedNonlinear 0 builds envelopes for terms from the source model, 1 for terms created by
            // RLT, and 2 for all terms; any other value builds none.
            switch (pSelectedNonlinear) 
            {
                case 0:	// Use original NLP terms.
                    // Selector 0: only W variables flagged FromOriginalNLP. Any selector value
                    // other than 0, 1 or 2 builds no envelope.
                    foreach (WVariable wvar in ConvexRlxStructures.WVariableList) 
                    {
                        if (wvar.FromOriginalNLP) 
                        {
                            // Generate convex relaxation on the fly: we don't use the wvar standard interface
                            // since we need specialized techniques to handle each type of term.
                            wvar.ConstructConvexEnvelope (mgrCnvxRlx, ConvexRlxStructures);
                        }
                    }
                    break;

                case 1:	// Use all RLT terms.
                    foreach (WVariable wvar in ConvexRlxStructures.WVariableList) 
                    {
                        if (!wvar.FromOriginalNLP) 
                        {
                            // Generate convex relaxation on the fly: we don't use the wvar standard interface
                            // since we need specialized techniques to handle each type of term.
                            wvar.ConstructConvexEnvelope (mgrCnvxRlx, ConvexRlxStructures);
                        }
                    }
                    break;

                case 2:	// Use all terms.
                    foreach (WVariable wvar in ConvexRlxStructures.WVariableList) 
                    {
                        // Generate convex relaxation on the fly: we don't use the wvar standard interface
                        // since we need specialized techniques to handle each type of term.
                        wvar.ConstructConvexEnvelope (mgrCnvxRlx, ConvexRlxStructures);
                    }
                    break;
            }

            int neqs = mgrCnvxRlx.NumEquations - originalEquationSize;
            logStream.WriteLine (string.Format (Strings.ConvexEnvConstraintGenerationCompleted, neqs.ToString()));
            logStream.WriteLine();
        }

        /// <summary>
        /// DumpConvexRelaxationProblem function.
        /// </summary>
        public void DumpConvexRelaxationProblem ()
        {
            // ProcessFullCollection runs at every summary level; only the display needs
            // SummaryLevel above 1.
            ConvexRlxStructures.ConvexRelaxationXNLP.ProcessFullCollection();

            if (GenerationControlParameters.SummaryLevel > 1) 
            {
                ConvexRlxStructures.ConvexRelaxationXNLP.DisplayHeading (LogStream);
                ConvexRlxStructures.ConvexRelaxationXNLP.AlgebraicDisplay (LogStream);
            }
        }
        #endregion

        /// <summary>
        /// BoundedValue function.
        /// </summary>
        public static double BoundedValue (double val)
        {
            // Clamps to [−1.0e20, 1.0e20]. Example: 3e20 gives 1e20, −5e20 gives −1e20, and 7
            // stays 7. NaN fails both comparisons and is returned unchanged.
            return val >= 1.0e20 ? 1.0e20 : (val < -1.0e20 ? -1.0e20 : val);
        }

        /// <summary>
        /// Adds to a model, through its builder, a variable with the name, bounds, value, status
        /// and activity of the source variable.
        /// </summary>
        public static IXLPVariable CopyVariable (IXLPModelBuilder builder, IXLPVariable source)
        {
            IXLPVariable copy = builder.MakeAddReturnVariableNew (source.Name);
            copy.BoundLower = source.BoundLower;
            copy.BoundUpper = source.BoundUpper;
            copy.Value = source.Value;
            copy.Status = source.Status;
            copy.Active = source.Active;
            return copy;
        }

        /// <summary>
        /// ApplyArtificialBoundReduction function.
        /// </summary>
        public static void ApplyArtificialBoundReduction (IXLPVariable var)
        {
            // Changes the variable's bounds in place. An upper bound at or above 1.0e20 becomes
            // 100000, or twice the lower bound when that exceeds 100000. Example: lower 250000
            // gives upper 500000, and lower −5 gives 100000.
            if (var.BoundUpper >= 1.0e20) 
            {
                if (var.BoundLower <= 100000) 
                {
                    var.BoundUpper = 100000;
                }
                else
                {
                    var.BoundUpper = 2 * var.BoundLower;
                }
            }

            // Runs after the upper-bound step and uses its result. Example: with both bounds
            // infinite, the upper becomes 100000 and then the lower −100000. An upper bound of
            // −300000 with an infinite lower gives lower −600000.
            if (var.BoundLower <= -1.0e20) 
            {
                if (var.BoundUpper >= -100000) 
                {
                    var.BoundLower = -100000;
                }
                else
                {
                    var.BoundLower = 2 * var.BoundUpper;
                }
            }
        }

        /// <summary>
        /// CreateMinInfeasFormOfConvexRelaxation function. 
        /// Assumption: not any specific XNLP functionality is used.
        /// </summary>
        public void CreateMinInfeasFormOfConvexRelaxation()
        {
            // Holder for new slack variables that are needed.
            ArrayList   unboundedSlackVarList = new ArrayList();

            IXLPMgr mgrCnvxRlx = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder modelBuilderCnvxRlx = mgrCnvxRlx.GetModelBuilderIntf();

            // Prefixes the title, so a relaxation titled R becomes MinInfR.
            mgrCnvxRlx.ModelTitle = "MinInf" + mgrCnvxRlx.ModelTitle;

            ////
            /// First process the collection of equations to fix the problem.
            ////

            // Note that we break the rows into two semi-infinite rows, rather than use slack and dichotomized constraints.

            // Row range investigation and routing.
            ArrayList   eqsWithRange = new ArrayList();
            // Ranged rows are gathered first, so no equation is added to the collection while it
            // is being enumerated.
            foreach (IXLPEquation rlxEqn in mgrCnvxRlx.IEquationCollection) 
            {
                if (rlxEqn.Range != 0) 
                {
                    eqsWithRange.Add (rlxEqn);
                }
            }

            foreach (IXLPEquation rangeEqn in eqsWithRange) 
            {
                if (rangeEqn.Range != 0) 
                {
                    // Create upper range.
                    IXLPEquation upEqn = modelBuilderCnvxRlx.MakeAddReturnEquationNew (rangeEqn.Name + "_RngUp");
                    // A new ≤ row with the _RngUp suffix takes the upper bound, and the existing
                    // row becomes the ≥ half.
                    upEqn.EqnType = (short) XLPEqnType.LessThanOrEqualTo;

                    // Use the rows already in place.
                    rangeEqn.Name     = rangeEqn.Name + "_RngLo";

                    // RhsUp and RhsLo are read before the type changes and the range is cleared.
                    upEqn.Rhs = rangeEqn.RhsUp;
                    // RhsUp and RhsLo are both captured here, before the type and range change.
                    // Example: RhsLo 2 and RhsUp 7 give R_RngLo ≥ 2 and R_RngUp ≤ 7.
                    double loBound = rangeEqn.RhsLo;
                    rangeEqn.EqnType  = (short) XLPEqnType.GreaterThanOrEqualTo;
                    rangeEqn.Range = 0;
                    // With the range cleared, the row is a plain ≥ row on the captured lower
                    // bound.
                    rangeEqn.Rhs   = loBound;

                    // Copy the data of row for lower range
                    IXLPNonZero pNonZero = mgrCnvxRlx.IMatrix.RowFrstNonZeroObject (rangeEqn);
                    while (pNonZero != null) 
                    {
                        // Copies every entry of the row, so both halves have identical
                        // coefficients.
                        modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (upEqn, pNonZero.VariablePtr, pNonZero.Coefficient);
                        pNonZero = mgrCnvxRlx.IMatrix.RowNextNonZeroObject();
                    }
                }
            }

            // Create dichotomized row
            foreach (IXLPEquation rlxEqn in mgrCnvxRlx.IEquationCollection) 
            {
                // Only rows whose names start with WXQ get slack columns. Ranged rows have already
                // been split, so each half is handled by its own type.
                if (rlxEqn.Name.StartsWith ("WXQ"))
                {
                    IXLPVariable slackVar;

                    switch (rlxEqn.EqnType) 
                    {
                        case (short) XLPEqnType.EqualTo:
                            slackVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (rlxEqn.Name + "_Sneg");
                            unboundedSlackVarList.Add (slackVar);
                            // Equality rows get a −1 slack and a +1 slack, so a violation in
                            // either direction can be absorbed.
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (rlxEqn, slackVar, -1);

                            slackVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (rlxEqn.Name + "_Spos");
                            unboundedSlackVarList.Add (slackVar);
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (rlxEqn, slackVar, 1);
                            break;

                        case (short) XLPEqnType.GreaterThanOrEqualTo:
                            slackVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (rlxEqn.Name + "_Slk");
                            unboundedSlackVarList.Add (slackVar);
                            // A ≥ row gets a +1 slack that makes up a shortfall. Example: a row
                            // value of 3 against a bound of 5 is met with slack 2.
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (rlxEqn, slackVar, 1);
                            break;

                        case (short) XLPEqnType.LessThanOrEqualTo:
                            slackVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew (rlxEqn.Name + "_Slk");
                            unboundedSlackVarList.Add (slackVar);
                            // A ≤ row gets a −1 slack that absorbs an excess.
                            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (rlxEqn, slackVar, -1);
                            break;

                        default:
                            throw new Exception (string.Format (Strings.UnhandledEqnType, rlxEqn.Name));
                    }
                }
            }

            // Now add the summation of infeasibilities function.
            IXLPEquation eqn = modelBuilderCnvxRlx.MakeAddReturnEquationNew ("MinInfeasObjective");
            // The new objective row holds SumInfeasObjVar plus every slack and is typed EqualTo;
            // its Rhs is not set here.
            eqn.EqnType = (short) XLPEqnType.EqualTo;

            // Note: we maintain the original objective var named by the user.
            IXLPVariable objVar = modelBuilderCnvxRlx.MakeAddReturnVariableNew ("SumInfeasObjVar");		
            objVar.BoundLower = -1.0e20;
            objVar.BoundUpper = 0;		// Drop the original objective; only consider the infeasibility.
            modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (eqn, objVar, 1);

            foreach (IXLPVariable var in unboundedSlackVarList) 
            {
                modelBuilderCnvxRlx.MakeAddLinearNonZeroNew (eqn, var, 1);
            }

            // The new variable replaces the relaxation's objective variable; ObjectiveRow is not
            // changed here.
            mgrCnvxRlx.ObjectiveVar = objVar;
        }

        public void IdentifyCollectorColumnRows ()
        {
            if (XNLPSourceProblem == null)
            {
                throw new Exception (Strings.NoSourceProbSpecified);
            }

            IXLPMatrix pOrigMatrix = XNLPSourceProblem.IMatrix;

            foreach (IXLPEquation pOrigEqn in XNLPSourceProblem.IEquationCollection) 
            {
                // Only linear rows of type EqualTo, GreaterThanOrEqualTo or LessThanOrEqualTo are
                // examined.
                if (pOrigEqn.NumNonLinear == 0)
                {
                    if (pOrigEqn.EqnType == (short) XLPEqnType.EqualTo || pOrigEqn.EqnType == (short) XLPEqnType.GreaterThanOrEqualTo || pOrigEqn.EqnType == (short) XLPEqnType.LessThanOrEqualTo)
                    {
                        bool        isEqn = pOrigEqn.EqnType == (short) XLPEqnType.EqualTo;
                        int         plusVarCount = 0;
                        int         minusVarCount = 0;
                        IXLPNonZero pPlus = null;
                        IXLPNonZero pMinus = null;

                        IXLPNonZero pNonZero = pOrigMatrix.RowFrstNonZeroObject (pOrigEqn);
                        while (pNonZero != null) 
                        {
                            // Counts strictly positive and strictly negative coefficients and
                            // keeps the last entry of each sign. Zero coefficients count toward
                            // neither.
                            if (pNonZero.Coefficient > 0) 
                            {
                                pPlus = pNonZero;
                                plusVarCount++;
                            }
                            else if (pNonZero.Coefficient < 0) 
                            {
                                pMinus = pNonZero;
                                minusVarCount++;
                            }

                            pNonZero = pOrigMatrix.RowNextNonZeroObject();
                        }

                        if (isEqn)
                        {
                            // A row with exactly one positive entry makes that entry's variable a
                            // candidate; failing that, exactly one negative entry does. Example:
                            // x1 + x2 − y = 0 has two positives and one negative, so y maps to the
                            // row.
                            if (plusVarCount == 1)
                            {
                                // Indexer assignment overwrites, so a variable that is the lone
                                // entry in several rows keeps the last row examined.
                                ConvexRlxStructures.EQCollectorColCandidateTable [pPlus.VariablePtr] = pPlus.EquationPtr;
                            }
                            else if	(minusVarCount == 1)
                            {
                                ConvexRlxStructures.EQCollectorColCandidateTable [pMinus.VariablePtr] = pMinus.EquationPtr;
                            }
                        }
                        else
                        {
                            if (plusVarCount == 1)
                            {
                                ConvexRlxStructures.INEQCollectorColCandidateTable [pPlus.VariablePtr] = pPlus.EquationPtr;
                            }
                            else if (minusVarCount == 1)
                            {
                                ConvexRlxStructures.INEQCollectorColCandidateTable [pMinus.VariablePtr] = pMinus.EquationPtr;
                            }
                        }
                    }
                }
            }

            // Equality candidates are printed only at SummaryLevel above 1. Inequality candidates
            // are printed whenever any exist.
            if (GenerationControlParameters.SummaryLevel > 1)
            {
                if (ConvexRlxStructures.EQCollectorColCandidateTable.Count != 0)
                {
                    logStream.WriteLine  (Strings.EqualityRowCollector);
                    logStream.WriteLine();

                    IDictionaryEnumerator   iterator = ConvexRlxStructures.EQCollectorColCandidateTable.GetEnumerator();
                    iterator.Reset();
                    while (iterator.MoveNext()) 
                    {
                        logStream.WriteLine ("  " + string.Format (Strings.RowColData, ((IXLPEquation) iterator.Value).Name, ((IXLPVariable) iterator.Key).Name));
                    }
                    logStream.WriteLine();
                }
            }

            if (ConvexRlxStructures.INEQCollectorColCandidateTable.Count != 0)
            {
                logStream.WriteLine  (Strings.InequalityRowCollector);
                logStream.WriteLine();

                IDictionaryEnumerator   iterator = ConvexRlxStructures.INEQCollectorColCandidateTable.GetEnumerator();
                iterator.Reset();
                while (iterator.MoveNext()) 
                {
                    logStream.WriteLine ("  " + string.Format (Strings.RowColData, ((IXLPEquation) iterator.Value).Name, ((IXLPVariable) iterator.Key).Name));
                }
                logStream.WriteLine();
            }
        }
        /// <summary>
        /// InitializeConvexRelaxationStructures function: creates the relaxation's copies of the
        /// source variables (VarMapOrigToCnvxRlx, slot 0 unused), its objective variable, the
        /// linear rows, the relaxation copies of the unique product terms with their W variables,
        /// and the map from each bilinear Q variable to the linear rows connected to its terms.
        /// The nonlinear rows are copied later by TransformOriginalNonlinearRows.
        /// </summary>
        public void InitializeConvexRelaxationStructures ()
        {
            if (XNLPSourceProblem == null)
            {
                throw new Exception (Strings.NoSourceProbSpecified);
            }

            IXLPMgr mgrOrig = XNLPSourceProblem;
            IXLPMgr mgrCnvxRlx = ConvexRlxStructures.ConvexRelaxationXNLP;
            IXLPModelBuilder builderCnvxRlx = mgrCnvxRlx.GetModelBuilderIntf();

            // Variables in source order, so that a relaxation variable has its source's Index.
            IXLPVariable[] varMap = new IXLPVariable [mgrOrig.NumVariables + 1];
            // The array is sized NumVariables + 1 and indexed by Index, so any source index
            // outside 0..NumVariables throws IndexOutOfRangeException.
            foreach (IXLPVariable origVar in mgrOrig.IVariableCollection)
            {
                varMap [origVar.Index] = CopyVariable (builderCnvxRlx, origVar);
            }
            // The later steps that map a source variable to the relaxation read this array through
            // VarMapOrigToCnvxRlx.
            ConvexRlxStructures.VarMapOrigToCnvxRlx = varMap;

            // The objective's infinite bounds are made finite; GPoolAlgorithm recognises the upper
            // bound 100000 on its first call and installs its own bound.
            if (mgrOrig.ObjectiveVar != null)
            {
                IXLPVariable rlxObjVar = varMap [mgrOrig.ObjectiveVar.Index];
                // Changes only the relaxation copy's bounds; the source objective variable keeps
                // its own.
                ApplyArtificialBoundReduction (rlxObjVar);
                mgrCnvxRlx.ObjectiveVar = rlxObjVar;
            }

            // Linear rows; the objective row is kept even when its type would be ignored.
            IXLPMatrix matrixOrig = mgrOrig.IMatrix;
            foreach (IXLPEquation origEquation in mgrOrig.IEquationCollection)
            {
                // Nonlinear rows are left for TransformOriginalNonlinearRows, and rows
                // IgnoredEquation drops are never copied.
                if (IgnoredEquation (origEquation) || OrigNLPStructures.NonlinearRowsToProductTerms.ContainsKey (origEquation))
                {
                    continue;
                }

                IXLPEquation clonedEquation = (IXLPEquation) origEquation.Clone();
                mgrCnvxRlx.IEquationCollection.AddEquationObject (clonedEquation);
                if (origEquation == mgrOrig.ObjectiveRow)
                {
                    mgrCnvxRlx.ObjectiveRow = clonedEquation;
                }

                IXLPNonZero pNonZero = matrixOrig.RowFrstNonZeroObject (origEquation);
                while (pNonZero != null) 
                {
                    // Every entry is copied with its coefficient onto the mapped relaxation
                    // variable.
                    builderCnvxRlx.MakeAddLinearNonZeroNew (clonedEquation, varMap [pNonZero.VariablePtr.Index], pNonZero.Coefficient);
                    pNonZero = matrixOrig.RowNextNonZeroObject();
                }
            }

            // Relaxation copies of the unique terms, each with its W variable. An XQQ term's inner
            // (X, Q) term is linked, or made, by ConstructConvexEnvelopes.
            foreach (UniqueBilinearity origUnique in OrigNLPStructures.UniqueBilinearities.Keys)
            {
                // A relaxation unique term on the mapped X and Q. The source term links to it so
                // the later steps can move from source terms to relaxation columns.
                UniqueBilinearity rlxUnique = new UniqueBilinearity (varMap [origUnique.XVar.Index], varMap [origUnique.QVar.Index]);
                ConvexRlxStructures.UniqueBilinearities.Add (rlxUnique, rlxUnique);
                origUnique.RelatedUniqueBilinearity = rlxUnique;

                WVariable termWVar = new BilinearityWVariable (rlxUnique);
                rlxUnique.TermWVariable = termWVar;
                AddOriginalTermWVariable (termWVar, rlxUnique.XVar, rlxUnique.QVar);
            }

            foreach (UniqueXQQTrilinearity origUnique in OrigNLPStructures.UniqueXQQTrilinearities.Keys)
            {
                // Copied XQQ terms get no inner bilinear term here.
                UniqueXQQTrilinearity rlxUnique = new UniqueXQQTrilinearity (varMap [origUnique.XVar.Index], varMap [origUnique.QVar.Index]);
                ConvexRlxStructures.UniqueXQQTrilinearities.Add (rlxUnique, rlxUnique);
                origUnique.RelatedUniqueXQQTrilinearity = rlxUnique;

                WVariable termWVar = new XQQTrilinearityWVariable (rlxUnique);
                rlxUnique.TermWVariable = termWVar;
                AddOriginalTermWVariable (termWVar, rlxUnique.XVar, rlxUnique.QVar);
            }

            foreach (UniqueTrilinearity origUnique in OrigNLPStructures.UniqueTrilinearities.Keys)
            {
                UniqueTrilinearity rlxUnique = new UniqueTrilinearity (varMap [origUnique.XVar.Index], varMap [origUnique.QFreeVar.Index], varMap [origUnique.QPosVar.Index]);
                ConvexRlxStructures.UniqueTrilinearities.Add (rlxUnique, rlxUnique);
                origUnique.RelatedUniqueTrilinearity = rlxUnique;

                WVariable termWVar = new TrilinearityWVariable (rlxUnique);
                rlxUnique.TermWVariable = termWVar;
                AddOriginalTermWVariable (termWVar, rlxUnique.XVar, rlxUnique.QFreeVar, rlxUnique.QPosVar);
            }

            // Each relaxation Q variable of a bilinear term lists the source linear rows connected
            // to its terms, once each; ConstructCnvxRlxRLTRows multiplies them by Q.
            foreach (UniqueBilinearity origUnique in OrigNLPStructures.UniqueBilinearities.Keys)
            {
                // Terms with no connected rows add nothing. A Q shared by several terms collects
                // the union of their rows.
                if (origUnique.UniqueConnectedLinearRows.Count == 0)
                {
                    continue;
                }

                IXLPVariable rlxQVar = origUnique.RelatedUniqueBilinearity.QVar;
                ArrayList linearRows = (ArrayList) ConvexRlxStructures.UniqueBilinearQVarToOrigLinearRows [rlxQVar];
                if (linearRows == null)
                {
                    linearRows = new ArrayList();
                    ConvexRlxStructures.UniqueBilinearQVarToOrigLinearRows.Add (rlxQVar, linearRows);
                }

                foreach (IXLPEquation rowEqn in origUnique.UniqueConnectedLinearRows)
                {
                    // Contains keeps each row once per Q even when several terms list it.
                    if (!linearRows.Contains (rowEqn))
                    {
                        linearRows.Add (rowEqn);
                    }
                }
            }
        }

        /// <summary>
        /// Gives a W variable of a source term its relaxation column and lists it under the W
        /// variables and under each of the term's variables.
        /// </summary>
        protected void AddOriginalTermWVariable (WVariable termWVar, params IXLPVariable[] termVars)
        {
            // The flag lets ConstructConvexEnvelopes pick source-term envelopes (selector 0) apart
            // from RLT ones (selector 1).
            termWVar.FromOriginalNLP = true;
            // The column is created and attached before SetWVariableAttributes.
            termWVar.XNLPVariable = ConvexRlxStructures.ConvexRelaxationXNLP.GetModelBuilderIntf().MakeAddReturnVariableNew (termWVar.Name);
            termWVar.SetWVariableAttributes (ConvexRlxStructures);
            ConvexRlxStructures.WVariableList.Add (termWVar);

            foreach (IXLPVariable termVar in termVars)
            {
                // Each of the term's variables gets a reference to this W variable: two entries
                // for a bilinear or XQQ term and three for a trilinear one.
                ConvexRlxStructures.AddWVarRefToVarTable (termVar, termWVar);
            }
        }
    }
}
