using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Threading;

using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// This is the main GPoolAlgorithm class.
    /// 
    /// It works with other classes in the <see cref="PimsGOalgorithm"/> namespace and
    /// the <see cref="PimsGOSolvers"/> namespace.  It uses the convex relaxation LP
    /// solver in the <see cref="PimsGOSolvers"/> namesspace to solve LP problems
    /// associate with global optimization.  It also uses the <see cref="PimsGOxlp"/>
    /// namespace to create convex relaxation LP problems and general variable bound
    /// update LP problems that are solved with the Xpress LP and MIP solvers.
    /// It uses a subclass of the <see cref="INLPSolverService"/>
    /// to provide compatibility of the calling environmet with the actual NLP solver
    /// used with the algorithm.
    /// 
    /// The interface to the IGPoolAlgorithm interface is used to facilitate integrating
    /// the algorithm wit the .netCF forms.
    /// </summary>
    public partial class GPoolAlgorithm : IGPoolAlgorithm
    {
        // Uses the interfaces IGPoolAlgorithm and IAlgProgressStatus instead of delegates
        // for performing interactive display from algorithm.
        #region Private_Data
        protected int[] twoIdxArr = new int[2];
        protected double[] twoValArr = new double[2];

        protected const int LP_SAMPLE_SIZE = 20;// For MDI form display
        protected const int MAX_BNDUPD_LPTIME = 1000;

        protected string upBndTypeStr = "U";
        protected string loBndTypeStr = "L";
        protected string loupBndTypeStr = "LU";

        protected INLPSolverService nlpSolverService;
        protected XpressControlData xpressControlCfg;
        protected StringBuilder typeChArrayBldr;
        protected ILPUpdate lpUpdater;

        protected int singleBndUpdLPmaxTime = MAX_BNDUPD_LPTIME;// maximum duration allowable for LP in bound update sequence
        protected const long TICKS_PER_SEC = TimeSpan.TicksPerSecond;
        protected int singleBndUpdLPcounter;// total number of single LP updates performed for all the variables

        protected ArrayList singleBndUpdDuration = new ArrayList(LP_SAMPLE_SIZE);
        protected IAlgProgressStatus algProgress;
        protected ArrayList rltDeactivatorObjectList;
        private ArrayList wCompareList;

        //------------------------------------------------------------------------------
        // For bound update method timings and detail analysis
        //
        protected Hashtable varBndGradientTable;
        protected Hashtable candVarActiveRLTList;

        protected double totalAlgorithmDuration;
        protected double totalAlgPassDuration;
        protected double lastCRSolveDuration;
        protected double lastNLPSolveDuration;
        protected double totalCRSolveDuration;
        protected double totalNLPSolveDuration;
        protected double lastSingelBndUpdSolveDuration;
        //
        // ------------------------------------------------------------------------------

        protected StreamWriter logStream;

        /// <summary>
        /// Algorithm control constants and variables
        /// </summary>
        protected GPoolAlgorithmControl algControl;

        protected IXLPMgr xnlpWorkingNLP;
        protected XnlpXpressDataMgr crLPdataMgr;
        protected ConvexRlxStructures cnvxRlxStructures;

        protected GPoolAlgorithmState algState;// created in the constructor (avoid .netCF errors for null)
        protected GPoolAlgBoundUpdData algBndUpdData;// created in the constructor (avoid .netCF errors for null)
        protected GPoolAlgNLPData algNLPData;// created in the constructor (avoid .netCF errors for null)
        #endregion

        #region Public_Constructors

        /// <summary>
        /// Constructor for GPoolAlgorithm class.  Takes as argument a 
        /// <see cref="GPoolAlgorithmControl"/> object for configuring 
        /// algorithm execution, and a PIMSGOxlp.<see cref="IXLPMgr"/> interface
        /// for accessing and updateing working NLP model representation used with
        /// the algorithm, and a convex relaxation structures object (<see cref="ConvexRlxStructures"/>), 
        /// and a Xpress Controls object, <see cref="XpressControlData"/>, to be used 
        /// with associated Xpress-LP solvers.
        /// </summary>
        /// <param name="algorithmControl">Algorithm control configuration for this Algorithm object</param>
        /// <param name="baseNLP">Working NLP for algorithm</param>
        /// <param name="nlpService">NLP solver service used to solve the nonlinear subproblems</param>
        /// <param name="crStructures">Convex relaxation structures created from NLP model (through a ConvexRlxGenerator</param>
        /// <param name="cfgXpressControls">Xpress controls to use for solving LP subproblems.</param>
        /// <param name="logOstrm">StreamWriter to be used for algorithm logging output</param>
        public GPoolAlgorithm(GPoolAlgorithmControl algorithmControl, IXLPMgr baseNLP, INLPSolverService nlpService, ConvexRlxStructures crStructures,
            XpressControlData cfgXpressControls, StreamWriter logOstrm)
        {
            // dll is dependent on current culture
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

            AlgorithmControl = algorithmControl;
            xnlpWorkingNLP = baseNLP;
            nlpSolverService = nlpService;
            cnvxRlxStructures = crStructures;
            xpressControlCfg = cfgXpressControls;
            logStream = logOstrm;

            algState = new GPoolAlgorithmState();
            algBndUpdData = new GPoolAlgBoundUpdData();
            algNLPData = new GPoolAlgNLPData();
            AlgNLPData.XLPOriginalNLP = crStructures.OrigNLPStructures.XNLPOriginalProblem;
            AlgNLPData.NLPObjBound = AlgorithmControl.InitialNLPObjBound;

            typeChArrayBldr = new StringBuilder();
        }

        #endregion

        #region Public_Properties

        /// <summary>
        /// Getter/Setter for LogStream
        /// </summary>
        public System.IO.StreamWriter LogStream
        {
            get
            {
                return logStream;
            }
            set
            {
                logStream = value;
            }
        }


        /// <summary>
        /// Property Getter/Setter for GPoolAlgorithmControl member
        /// </summary>
        public GPoolAlgorithmControl AlgorithmControl
        {
            get
            {
                return algControl;
            }
            set
            {
                algControl = value;
            }
        }//public GPoolAlgorithmControl AlgorithmControl

        /// <summary>
        /// Property Getter/Setter for algProgress whoch allows the algorithm to
        /// communicate progress information to the user.
        /// </summary>
        public IAlgProgressStatus AlgorithmProgressMonitor
        {
            get
            {
                return algProgress;
            }
            set
            {
                algProgress = value;
            }
        }//public IAlgProgressStatus AlgorithmProgressMonitor

        /// <summary>
        /// Property Getter/Setter for IXLPMgr working NLP containing nonlinear problem
        /// currently being solved with algorithm.  A a given iteration and convex relaxation
        /// iteration's variable bound updates, this problem could be infeasible due to linearzations
        /// of the objective function and constraints.  In order to solve the subproblems,
        /// this problem will be updated with values from the nonzero iterations.  This will
        /// allow the model generators to provide iteration-specific data to the NLP problems
        /// being solved.
        /// </summary>
        public IXLPMgr WorkingNLPProblem
        {
            get
            {
                return xnlpWorkingNLP;
            }
            set
            {
                xnlpWorkingNLP = value;
            }
        }//public IXLPMgr WorkingNLPProblem

        /// <summary>
        /// This represents the current base convex relaxation object that is created from the
        /// current Convex Relaxation representation (see ConvexRlxStructures member of PimsGOxlp.ConvexRlxGenerator class),.
        /// It will form the basis for setting up other variable bound update calculations.  Just as in the case of the
        /// WorkingXNLP the bounds will correspond to the best known GPoolAlgorithm solution for the bound, and the RLT 
        /// constraint set will be updated with each bound change.
        /// </summary>
        public XnlpXpressDataMgr CnvxRlxLPDataMgr
        {
            get
            {
                return crLPdataMgr;
            }
            set
            {
                crLPdataMgr = value;
            }
        }// public XnlpXpressDataMgr CnvxRlxLPDataMgr

        /// <summary>
        /// Property Getter/Setter for the member ConvexRlxStructures
        /// </summary>
        public ConvexRlxStructures ConvexRlxStructures
        {
            get
            {
                return cnvxRlxStructures;
            }
            set
            {
                cnvxRlxStructures = value;
            }
        }//public ConvexRlxStructures ConvexRlxStructures

        /// <summary>
        /// Property Getter for GPoolAlgorithmState member,
        /// 
        /// Client does not get to set object directly, but can access memebers
        /// </summary>
        public GPoolAlgorithmState AlgorithmState
        {
            get
            {
                return algState;
            }
        }//public GPoolAlgorithmState AlgorithmState

        /// <summary>
        /// Property Getter for GPoolAlgBoundUpdData member AlgBoundUpdData
        /// </summary>
        public GPoolAlgBoundUpdData AlgBoundUpdData
        {
            get
            {
                return algBndUpdData;
            }
        }//public GPoolAlgBoundUpdData AlgBoundUpdData

        /// <summary>
        /// Property Getter for GPoolAlgNLPData member AlgNLPData
        /// </summary>
        public GPoolAlgNLPData AlgNLPData
        {
            get
            {
                return algNLPData;
            }
        }//public GPoolAlgNLPData AlgNLPData

        /// <summary>
        /// Flag to note that first-load initialization solves initial CR, but
        /// initial NLP is being loaded by other means.  This reduced the need to
        /// the application form to load the first working convex relaxation (CR) solution.
        /// This should generally be false unless the client application has already solve
        /// the first convex relaxation element using a technique other than that used
        /// by the algorithm itself.
        /// </summary>
        public bool InitialCR
        {
            get;
            set;
        }//public bool InitialCR

        #endregion

        #region Public_Methods
        /// <summary>
        /// Performs first-load unitialization.  It solves for the initial NLP feasible point (if required)
        /// and it also solvles the initial convex relaxation set as using tells the initial convex relaxation
        /// objective values.
        /// </summary>
        public void InitializeGPoolAlgorithm()
        {
            // Total initialization time is measured from here, including NLP service activation.
            DateTime totalInitStrTime = DateTime.Now;
            DateTime itdurStrTime;
            double itdur;
            if (algProgress != null) {
                algProgress.SetStatusMessage(Strings.InitialGoAlg);
                algProgress.UpdateStatusDisplay();
            }
            // Assign initial algorithm state
            AlgorithmState.BoundMinMaxPassesCompleted = 0;
            AlgNLPData.NLPObjBound = AlgorithmState.NLPObjectiveValue;
            logStream.WriteLine(Strings.AlgorithmInitialization);
            AlgorithmControl.Display(logStream);
            // Activation and base NLP loading are wrapped so any solver failure surfaces as one
            // initialization exception with the original as inner exception.
            if (AlgorithmControl.IntegrateNLPSolver) {
                // Activate and load the base NLP into the NLP solver service
                // only really needs to be done once in the application execution.
                try {
                    logStream.WriteLine();
                    logStream.WriteLine(Strings.ActivatingNLPSolverService + " ...");
                    nlpSolverService.ActivateSolver();
                    string tempMPSfileName;
                    tempMPSfileName = AlgorithmControl.ModelXMPSname + ".mps";
                    nlpSolverService.LoadBaseNLP(xnlpWorkingNLP, tempMPSfileName);
                    nlpSolverService.LogNLPServiceSummary(logStream);
                }
                catch (Exception e) {
                    throw new Exception(Strings.FailureActivatingNLPService, e);
                }
                // Get the initial point for the original NLP variables, and update the
                // NLP service so that it only writes back the values of the original variables.
                // Since there are additional variables, X1, XX, etc., added to the convex relaxation
                // LP for the convenience of creating correct LP modelling constructs, we want to limit the
                // heavier NLP solver back modification back to just the essential variables defining
                // the original nonlinear problem.
                try
                {
                    // We'll use the convex relaxation variable map to get the variables
                    // we'll provide. The map includes slot [0], the NLP objective
                    // representation variable and the added transformation variables,
                    // which are subtracted off here.
                    int optLessTrailerCount = ConvexRlxStructures.VarMapOrigToCnvxRlx.Length - 1
                        - 1//NLP obj val cnvx relax variable
                        - ConvexRlxStructures.GenerationControls.NumAddedTransformationVar;
                    // Passed as null so the service reports only through the name list above.
                    string[] optSubListArray = null;// the XLPVar reporting operates directly on these
                    if (optLessTrailerCount > 0) {
                        AlgNLPData.OriginalNLPVnameSubListArray = new string[optLessTrailerCount];
                        AlgNLPData.InitialPtUpdateArray = new double[optLessTrailerCount];
                        AlgNLPData.UpdatedLowerBoundsArray = new double[optLessTrailerCount];
                        AlgNLPData.UpdatedUpperBoundsArray = new double[optLessTrailerCount];

                        int j = -1;
                        IXLPVariable currVar;
                        // The loop runs one past the original-variable count because the "_ObjVal"
                        // entry sits somewhere inside the range and is skipped, so index j still
                        // ends at optLessTrailerCount-1.
                        for (int i = 1; i < optLessTrailerCount + 2; i++) {
                            currVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[i];
                            // Get the variable names
                            if (currVar.Name.StartsWith("_ObjVal"))
                                continue;
                            // With multi-bilinear row reduction on, "_BLS"/"_TLS" variables are
                            // generated by the relaxation and would overrun the arrays if counted;
                            // the same filter must be kept in every loop that walks this map so
                            // indices line up.
                            if ( ConvexRlxStructures.GenerationControls.PerformMultiBlTermRowsReduction && (currVar.Name.StartsWith("_BLS") || currVar.Name.StartsWith("_TLS")) )
                                continue; // Not in the original model
                            j++;
                            AlgNLPData.OriginalNLPVnameSubListArray[j] = currVar.Name;
                            AlgNLPData.InitialPtUpdateArray[j] = currVar.Value;
                            AlgNLPData.UpdatedUpperBoundsArray[j] = currVar.BoundUpper;
                            AlgNLPData.UpdatedLowerBoundsArray[j] = currVar.BoundLower;
                        }
                        logStream.WriteLine(Strings.SettingUpNLPPartialUpdateList + " ...");
                        nlpSolverService.SetUpdateResultStrategy(AlgNLPData.OriginalNLPVnameSubListArray, optSubListArray);

                        // The best-point arrays are taken from the initial point here so that
                        // later comparisons and UpdateNLPWithBestStartingPointAndBounds have
                        // defined values even if no NLP ever improves.
                        AlgNLPData.UpdateBestPoint(); // We need to initialize the best point
                    }
                }
                catch (Exception e) {
                    throw new Exception(Strings.FailureSettingUpPartialUpdateList, e);
                }
            }
            // Setup and solve the initial convex relaxation
            itdurStrTime = DateTime.Now;
            // Sets up everything excep objective variable bounds which this function does next
            FirstLoadInitializeConvexRelaxationLP();
            // Any halt state other than the normal begin condition means the relaxation LP was not
            // set up; returning leaves AlgorithmInitialized false so SolveCurrentNonlinearProblem
            // and UpdateAndSolveNonlinearProblem will throw.
            if (AlgorithmState.AlgorithmHalt != (int)GPoolAlgorithmState.eGPoolAlgHalt.Run) {
                // Initialization did not complete normally
                return;
            }
            AlgorithmState.CurrentActiveCRRowCount = ConvexRlxStructures.ConvexRelaxationXNLP.NumEquations;
            // Must be set before SolveCurrentNonlinearProblem, which throws when the state is not
            // initialized.
            AlgorithmState.AlgorithmInitialized = true;

            if (AlgorithmControl.PerformInitialNLPSolution) {
                logStream.WriteLine(Strings.SolvingInitialOriginalNLP + " ...");
                if (AlgorithmControl.TimingsLevel > 0) itdurStrTime = DateTime.Now;
                // Counts as the first NLP solve, so a first-NLP multi-start strategy applies here.
                SolveCurrentNonlinearProblem();
                if (AlgorithmState.LastNLPSolutionStatus == 0) {
                    logStream.WriteLine(Strings.InitialNLPSolutionSuccessful + " ...");
                }
                logStream.WriteLine( Strings.InitialNLPObjectiveValue + " = " + AlgorithmState.NLPObjectiveValue);
                if (AlgorithmControl.TimingsLevel > 0) {
                    DateTime itdurEndTime = System.DateTime.Now;
                    // Ticks are 100 ns, so dividing by TICKS_PER_SEC gives seconds; e.g.
                    // 25,000,000 ticks is 2.5 s.
                    itdur = (itdurEndTime.Ticks - itdurStrTime.Ticks) / (double)TICKS_PER_SEC;
                    totalNLPSolveDuration += itdur;
                    logStream.WriteLine();
                    logStream.WriteLine("-- " + string.Format(Strings.TimeForFirstNLP, itdur));
                    logStream.WriteLine();
                }
            }
            double totalInitDur;
            // Set the objective variable bounds for the convex relaxation by setting the 
            // lower bound to that of the current initial NLP bound or better (the minimum
            // starts at 0.0) and using the upper bound as the current dummy very large
            // bound to allow for "bound updates".
            if (ConvexRlxStructures.ConvexRelaxationXNLP.ObjectiveVar.BoundUpper == 100000.0) // Only 1st time
                ApplyUpdatedObjectiveVarUpBound(AlgorithmControl.DefaultCRObjUpperBnd, false);

            if (AlgorithmControl.TimingsLevel > 0) itdurStrTime = System.DateTime.Now;
            // In this branch the full RLT set is switched off first and then reactivated one by
            // one, so the first relaxation solve is looser than in the other branch.
            if (AlgorithmControl.PerformInactiveRLTAnalysisAfterEachBndUpdate)
            {
                // Now we deactivate the full set of RLT constraints in the convex relaxation 
                // of the nonlinear relaxation
                DeactivateFullRLTConstraintSet();

                // Our next step is to see if we can reactive any of the RLT constraints based
                // on the initial relaxed objective bound.  The initial bounds will be updated
                // with each significant NLP bound improvement.
                SolveBaseConvexRelaxation((int)GPoolAlgorithmControl.eCRBaseSolveType.CRDefaultBaseSolveType);

                AlgorithmState.FirstCRObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;

                // This evokes the RLT variable bound analysis on a one by one basis and a 
                // succesive reactivation of RLT constraints
                SuccessiveRLTReactivation();
            } else {
                // Our alternative is to first solve the convex relaxation using all
                // the RLT factors and then move onto RLT variable analysis
                SolveBaseConvexRelaxation((int)GPoolAlgorithmControl.eCRBaseSolveType.CRDefaultBaseSolveType);

                AlgorithmState.FirstCRObjectiveValue = AlgorithmState.ConvexRlxObjectiveValue;
                // Make sure the RLT constraint lock down that we assume in the
                // RLT constraint reactivation analysis
                foreach (ConvexRlxStructures.RLTrowInfo rltRinfo in ConvexRlxStructures.RLTRowInfoList) {
                    rltRinfo.ActiveCR = true;
                    rltRinfo.ActiveBndUpd = false;
                }
                // Reference counts on W variables must be rebuilt after the flags change or later
                // deactivation would use stale counts.
                ResetRefCountWvarsFromRLTConstraints();
                AlgorithmState.CurrentActiveRLTrowCount = ConvexRlxStructures.RLTRowInfoList.Count;
                AlgorithmState.CurrentActiveCErowCount = 0;
            }
            if (AlgorithmControl.TimingsLevel > 0) {
                DateTime itdurEndTime = System.DateTime.Now;
                itdur = (itdurEndTime.Ticks - itdurStrTime.Ticks) / (double)TICKS_PER_SEC;
                totalCRSolveDuration += itdur;
                logStream.WriteLine();
                logStream.WriteLine("-- " + string.Format(Strings.TimeForFirstConvexRelaxationLP, itdur));
                logStream.WriteLine();
            }

            if (algProgress != null) {
                algProgress.RefreshProgressGraph();
            }

            // PIMS-specific
            // Requires the convex relaxation LP to have been loaded in order for the various IDs to match.
            if (AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates) {
                SetupPIMSDetailedQualityBoundUpdating();
            }

            // Create the initial convex relaxation bound update candidate lists
            // This initializes the bound variable database with the current activities of the convex relaxation LP.
            CreateMasterCandidateBoundUpdateList();
            if (AlgorithmControl.TimingsLevel > 0) {
                DateTime itdurEndTime = System.DateTime.Now;
                totalInitDur = (itdurEndTime.Ticks - totalInitStrTime.Ticks) / (double)TICKS_PER_SEC;
                totalAlgorithmDuration += totalInitDur;
                logStream.WriteLine();
                logStream.WriteLine("-- " + string.Format(Strings.TotalTimeAlgInitialization, totalInitDur));
                logStream.WriteLine("-- " + string.Format(Strings.TotalCumulativeAlgTime, totalAlgorithmDuration));
                logStream.WriteLine();
            }
        }//public void InitializeGPoolAlgorithm()

        /// <summary>
        /// Used for a one-time initialization in the case of PIMS,
        /// where the data in _pooltemp.dat is used to get commodity data for 
        /// quality variable bound updates.
        /// 
        /// PIMS has a varity of quality variables that are only marked as integer to
        /// facilitate logical constraints in the (official) LP formulation.  Other variables,
        /// including fixed variables, have a fixed value as a realized by quality * flow,
        /// where this product is represented by a vairable created by the PIMS-SLP solver.
        /// 
        /// After changes in one or more variables rippling down the network, these variables
        /// the quality variables. This can cause a discrepancy in the representation of the
        /// nonlinear flow*quality product represented by the variables.  Algorithmic correction
        /// of this ocmponent of the applications will increase the number of iterations but
        /// will all yield much tighter upper bounds in the problem ennvelope.
        /// </summary>
        protected void SetupPIMSDetailedQualityBoundUpdating()
        {
            string dataFileName = Path.Combine(AlgorithmControl.WorkingDir, AlgorithmControl.ModelXMPSname + "_pooltemp.dat");
            // Without the data file the detailed quality update is switched off for the rest of
            // the run rather than failing.
            if (!File.Exists(dataFileName)) {
                logStream.WriteLine();
                logStream.WriteLine(string.Format(Strings.PoolTempFileNotExist, dataFileName));
                logStream.WriteLine();
                AlgorithmControl.AlgBoundUpdateControls.PerformDetailedQualityBoundUpdates = false;
                return;
            }
            AlgBoundUpdData.AllocFlowQualVarNameLists();
            IXLPVariable crVariable;
            // NOTE : Here we rely on Q for quality and S or B for flow variables
            // ... BY DESIGN
            foreach (IXLPVariable xVar in WorkingNLPProblem.IVariableCollection) {
                // We only want to find quality variables and commodity flow variables
                // that are not fixed.
                // Value 3 represents fixed variables.
                if (xVar.Status == (int)eXmpsVariableStatus.Fixed) continue;
                // Classification relies on the name prefix: Q for quality, S or B for flow; the
                // flow test runs only when Q fails.
                if (xVar.Name.StartsWith("Q")) {
                    // The original variable index is used to fetch the matching relaxation
                    // variable, so the lists hold relaxation variables.
                    crVariable = ConvexRlxStructures.VarMapOrigToCnvxRlx[xVar.Index];
                    AlgBoundUpdData.QualVarList.Add(crVariable);
                } else if (xVar.Name.StartsWith("S") || xVar.Name.StartsWith("B")) {
                    crVariable = ConvexRlxStructures.VarMapOrigToCnvxRlx[xVar.Index];
                    AlgBoundUpdData.FlowVarList.Add(crVariable);
                }
            }

            // Arrays are sized from the lists just built, so this must follow the scan.
            AlgBoundUpdData.AllocQualBndUpdateArrays();
            // Load the quality and the flow Lists into name arrays and setup other arrays.
            int i = 0;
            foreach (IXLPVariable xVar in AlgBoundUpdData.FlowVarList) {
                AlgBoundUpdData.FlowVarNameArray[i++] = xVar.Name;
            }
            i = 0;
            foreach (IXLPVariable xVar in AlgBoundUpdData.QualVarList) {
                AlgBoundUpdData.QualityVarNameArray[i] = xVar.Name;
                AlgBoundUpdData.QualBndWillUpdateArray[i++] = 0;
            }
            int evalRc;
            // Order the flow variables to match the order in in the "_pooltemp.dat" file.
            if (AlgBoundUpdData.QualBoundUpdateEvaluator == null) {
                AlgBoundUpdData.QualBoundUpdateEvaluator = new QualityBoundEvaluator();
                AlgBoundUpdData.QualBoundUpdateEvaluator.LogStream = LogStream;
                evalRc = AlgBoundUpdData.QualBoundUpdateEvaluator.InitializeQualityBoundEvaluator(AlgorithmControl.WorkingDir, AlgorithmControl.ModelXMPSname);
                if (evalRc != 0) throw new Exception(Strings.FailureInitializingQualityBoundUpdateEvaluator);
            }
            // The evaluator fills QualBndWillUpdateArray and ActiveIncidentFlowVarArray in file
            // order: a positive value marks an updatable entry, -1 a fixed quality.
            evalRc = AlgBoundUpdData.QualBoundUpdateEvaluator.SetVariableOrder(AlgBoundUpdData.FlowVarNameArray,
                AlgBoundUpdData.QualityVarNameArray, AlgBoundUpdData.QualBndWillUpdateArray,
                AlgBoundUpdData.ActiveIncidentFlowVarArray);
            if (evalRc != 0) throw new Exception(Strings.FailureSettingVariableOrdering);
            logStream.WriteLine();
            logStream.WriteLine(Strings.QualityVariableBoundsUpdate);
            logStream.WriteLine();
            i = 0;
            foreach (IXLPVariable xVar in AlgBoundUpdData.QualVarList) {
                // Index i tracks the position in QualVarList and must advance on every branch,
                // including the log-only ones.
                if (AlgBoundUpdData.QualBndWillUpdateArray[i] > 0) {
                    // Here we're adding the quality variable to the quality bound update list
                    // which will update its bounds both up and down.
                    BoundUpdateCandidateVarEntry candVarEntry = new BoundUpdateCandidateVarEntry(xVar);
                    candVarEntry.UpdateBoundUp = true;
                    candVarEntry.UpdateBoundLo = true;
                    candVarEntry.UpdateBoundUpCurrPass = candVarEntry.UpdateBoundUp;
                    candVarEntry.UpdateBoundLoCurrPass = candVarEntry.UpdateBoundLo;
                    AlgBoundUpdData.QualTableauBndUpdList.Add(candVarEntry);
                    logStream.WriteLine(" ... " + xVar.Name);
                } else if (AlgBoundUpdData.QualBndWillUpdateArray[i] == -1) {
                    double fixedValue;
                    evalRc = AlgBoundUpdData.QualBoundUpdateEvaluator.GetFixedQualityValue(i, out fixedValue);
                    if (evalRc != 0) {
                        logStream.WriteLine(string.Format(Strings.FailedToFindFixedQualValue, xVar.Name));
                    } else {
                        logStream.WriteLine(string.Format(Strings.QualityVarFixed, xVar.Name, fixedValue));
                    }
                } else {
                    logStream.WriteLine(" ... " + string.Format(Strings.QualityVarNotUpdated, xVar.Name));
                }
                i++;
            }
            logStream.WriteLine();
            logStream.WriteLine(AlgBoundUpdData.QualTableauBndUpdList.Count + " " + Strings.Variables);
            logStream.WriteLine();
            logStream.WriteLine();
            logStream.WriteLine(Strings.FlowVarsIncident);
            if (AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList) {
                logStream.WriteLine(Strings.ActiveBoundUpdateList);
            }
            logStream.WriteLine();
            int incCount = 0;
            i = 0;
            foreach (IXLPVariable xVar in AlgBoundUpdData.FlowVarList) {
                if (AlgBoundUpdData.ActiveIncidentFlowVarArray[i] > 0) {
                    incCount++;
                    // Check if the variable is fixed
                    if (xVar.Status == (int)eXmpsVariableStatus.Fixed || xVar.BoundLower == xVar.BoundUpper) {
                        logStream.WriteLine(" ... " + string.Format(Strings.FixedVariable, xVar.Name));
                        i++;
                        continue;
                    }
                    logStream.WriteLine(" ... " + xVar.Name);
                    if (AlgorithmControl.AlgBoundUpdateControls.QualBndIncidFlowsInCandList) {
                        // Need to add the candidates if we're going to do the real quality bound update
                        BoundUpdateCandidateVarEntry candVarEntry = new BoundUpdateCandidateVarEntry(xVar);
                        candVarEntry.UpdateBoundUp = true;
                        candVarEntry.UpdateBoundLo = true;
                        candVarEntry.UpdateBoundUpCurrPass = candVarEntry.UpdateBoundUp;
                        candVarEntry.UpdateBoundLoCurrPass = candVarEntry.UpdateBoundLo;
                        AlgBoundUpdData.ActiveIncidentFlowCandList.Add(candVarEntry);
                        // Incident flow candidates begin deactivated like the other candidates.
                        xVar.Active = 0; // Like the others start with them deactivated
                    }
                }
                i++;
            }
            logStream.WriteLine();
            logStream.WriteLine(incCount + " " + Strings.Variables);
            logStream.WriteLine();
        }//protected void SetupPIMSDetailedQualityBoundUpdating()

        /// <summary>
        /// A private function for setting up options used when calling
        /// MultiStartSolveNLP on the underlying NLP system.
        /// </summary>
        /// <param name="frstNLP">Is this the first NLP to be solved?</param>
        protected void SetMultiStartOptions(bool frstNLP)
        {
            // Here are the actual options to be passed
            nlpSolverService.SetSolverOption("MS_RANDOMSEED",
                AlgorithmControl.MultiStartRandSeed.ToString());
            nlpSolverService.SetSolverOption("MS_MAXLOCAL",
                AlgorithmControl.MultiStartMaxLocalSave.ToString());
            nlpSolverService.SetSolverOption("MS_RANDOMVAR",
                AlgorithmControl.MultiStarVarToRandomize.ToString());
            nlpSolverService.SetSolverOption("MS_MAXTRIAL",
                AlgorithmControl.MultiStartMaxTrialPoints.ToString());
            nlpSolverService.SetSolverOption("MS_DISTFILTER",
                AlgorithmControl.MultiStartDistFilter.ToString());
            nlpSolverService.SetSolverOption("MS_MERITFILTER",
                AlgorithmControl.MultiStartMeritFilter.ToString());
            nlpSolverService.SetSolverOption("MS_BASINOVERLAP",
                AlgorithmControl.MultiStartBasinOverlap.ToString());
            nlpSolverService.SetSolverOption("MS_BASINDECREASE",
                AlgorithmControl.MultiStartBasinDecrease.ToString());
            nlpSolverService.SetSolverOption("MS_THRESHOLDDECR",
                AlgorithmControl.MultiStartThresholdDecrease.ToString());
            nlpSolverService.SetSolverOption("MS_POINTGEN",
                AlgorithmControl.MultiStartPointDistFunc.ToString());
            nlpSolverService.SetSolverOption("MS_K1",
                AlgorithmControl.MultiStartK1.ToString());
            nlpSolverService.SetSolverOption("MS_K2",
                AlgorithmControl.MultiStartK2.ToString());
            nlpSolverService.SetSolverOption("MS_LINEARMERIT",
                AlgorithmControl.MultiStartLinearMerit.ToString());
            nlpSolverService.SetSolverOption("MS_SHOWPLOT",
                AlgorithmControl.MultiStartShowPlot.ToString());
            nlpSolverService.SetSolverOption("MS_MAXSOLVENOIMP",
                AlgorithmControl.MultiStartMaxSolverNoImprove.ToString());
            nlpSolverService.SetSolverOption("MS_MAXTIME",
                AlgorithmControl.MultiStartMaxSolverTime.ToString());
            nlpSolverService.SetSolverOption("MS_WAITCYCLE",
                AlgorithmControl.MultiStartWaitCycle.ToString());
            nlpSolverService.SetSolverOption("MS_DISTFACTOR",
                AlgorithmControl.MultiStartDistFactor.ToString());
            nlpSolverService.SetSolverOption("MS_COMPAREALG",
                AlgorithmControl.MultiStartCompareAlg.ToString());
            nlpSolverService.SetSolverOption("MS_COMPARETOL",
                AlgorithmControl.MultiStartCompareTol.ToString());

            // Only the solve limit and the progress maxima differ between the first and later
            // NLPs; all other multi-start options are the same.
            if (frstNLP) {
                nlpSolverService.SetSolverOption("MS_MAXSOLVE",
                    AlgorithmControl.MultiStart1stNLPLimit.ToString());
                if (algProgress != null) {
                    algProgress.SetMaxPassProgress(
                        AlgorithmControl.MultiStartMaxTrialPoints);
                    algProgress.SetMaxBndUpdProgress(
                        AlgorithmControl.MultiStart1stNLPLimit);
                }
            } else {
                nlpSolverService.SetSolverOption("MS_MAXSOLVE",
                    AlgorithmControl.MultiStartNon1stNLPLimit.ToString());
                if (algProgress != null) {
                    algProgress.SetMaxPassProgress(
                        AlgorithmControl.MultiStartMaxTrialPoints);
                    algProgress.SetMaxBndUpdProgress(
                        AlgorithmControl.MultiStartNon1stNLPLimit);
                }
            }
        }//protected void SetMultiStartOptions()

        /// <summary>
        /// Solves the current NLP problem according to the GPoolAlgorithm
        /// configuration and status.  This is normally called as the initial
        /// step to determining if the current problem is feasible or solvable and
        /// to load the initial Feasible point and objective function values.
        /// </summary>
        public void SolveCurrentNonlinearProblem()
        {
            // Without an integrated NLP solver this is a silent no-op, so NLPSolveCounter does not
            // advance.
            if (!AlgorithmControl.IntegrateNLPSolver) return;

            if (!AlgorithmState.AlgorithmInitialized) {
                throw new Exception(Strings.SolveNLPUUninitAlgorithmState);
            }
            switch (AlgorithmControl.MultiStartStrategy) {
                case (GPoolAlgorithmControl.eMultiStartStrategy.GONone):
                    if (algProgress != null) {
                        algProgress.SetStatusMessage(Strings.SolvingNLP);
                    }
                    nlpSolverService.SolveNLP();
                    break;
                case (GPoolAlgorithmControl.eMultiStartStrategy.GOFirstNLP):
                    // The first-NLP strategy uses multi-start only on solve zero with a positive
                    // limit; every later solve is a single local solve.
                    if (AlgorithmState.NLPSolveCounter == 0
                        && AlgorithmControl.MultiStart1stNLPLimit > 0) {
                        // For the 1st NLP, use multi-start if a limit is set
                        if (algProgress != null) {
                            algProgress.SetStatusMessage(Strings.RunningMultiStartAlgorithm);
                        }
                        SetMultiStartOptions(true);
                        nlpSolverService.MultiStartSolveNLP();
                        if (algProgress != null) {
                            algProgress.LoadInitialMultiStartObjValues();
                        }
                    }
                    else {
                        if (algProgress != null) {
                            algProgress.SetStatusMessage(Strings.SolvingNLP);
                        }
                        nlpSolverService.SolveNLP();
                    }
                    break;
                case (GPoolAlgorithmControl.eMultiStartStrategy.GOAllNLP):
                    if (AlgorithmState.NLPSolveCounter == 0) {
                        if (AlgorithmControl.MultiStart1stNLPLimit > 0) {
                            if (algProgress != null) {
                                algProgress.SetStatusMessage(Strings.RunningMultiStartAlgorithm);
                            }
                            SetMultiStartOptions(true);
                            nlpSolverService.MultiStartSolveNLP();
                            if (algProgress != null) {
                                algProgress.LoadInitialMultiStartObjValues();
                            }
                        } else {
                            if (algProgress != null) {
                                algProgress.SetStatusMessage(Strings.SolvingNLP);
                            }
                            nlpSolverService.SolveNLP();
                        }
                    } else {
                        // For later solves a zero non-first limit falls back to a single local
                        // solve.
                        if (AlgorithmControl.MultiStartNon1stNLPLimit > 0) {
                            if (algProgress != null) {
                                algProgress.SetStatusMessage(Strings.RunningMultiStartAlgorithm);
                            }
                            SetMultiStartOptions(false);
                            nlpSolverService.MultiStartSolveNLP();
                        } else {
                            if (algProgress != null) {
                                algProgress.SetStatusMessage(Strings.SolvingNLP);
                            }
                            nlpSolverService.SolveNLP();
                        }
                    }
                    break;
            }
            // Results are posted before the counter advances, so a first solve is still seen as
            // solve zero while being processed.
            PostNonlinearProblemResults();
            AlgorithmState.NLPSolveCounter++;
        }//public void SolveCurrentNonlinearProblem()

        /// <summary>
        /// This method begins with the assumption that the nero-th NLP solution has been obtained.
        /// To solve the "next" NLP it would be necessary to update the initial guesses and perhaps
        /// the bounds before performing a solve with the NLP solver service.
        /// This method is functionally the same as SolveCurrentNonlinearProblem with that method
        /// being called internally.
        /// </summary>
        public void UpdateAndSolveNonlinearProblem()
        {
            if (!AlgorithmControl.IntegrateNLPSolver) return;

            if (!AlgorithmState.AlgorithmInitialized) {
                throw new Exception(Strings.UpdateAndSolveNLPUninitAlgState);
            }
            if (algProgress != null) {
                algProgress.SetStatusMessage(Strings.SolvingNLPAtSolutionBounds);
                algProgress.UpdateStatusDisplay();
            }

            UpdateNLPInitialPointAndBounds();
            SolveCurrentNonlinearProblem();
        }//public void UpdateAndSolveNonlinearProblem()

        /// <summary>
        /// Updates the NLP initial guess values and/or the bounds on the main set of nonlinear variables in the 
        /// working NLP model.
        /// </summary>
        public void UpdateNLPInitialPointAndBounds()
        {
            // Get the values of the core NLP variables. This is sensitive to the ordering of the core variable
            // names when the Convex relaxation structures are first created.
            IXLPVariable varCR;
            bool objVarSkipped = false;
            int j = -1;
            // The "_ObjVal" entry is skipped only once; j must produce the same ordering as the
            // arrays built at initialization, which requires the same skips.
            for (int i = 1; i < ConvexRlxStructures.VarMapOrigToCnvxRlx.Length; i++) {
                varCR = ConvexRlxStructures.VarMapOrigToCnvxRlx[i];
                // Get the variable names
                if (!objVarSkipped && varCR.Name.StartsWith("_ObjVal")) {
                    // Caught the objective function variable which should be imbedded
                    // in the main variable list.
                    objVarSkipped = true;
                } else {
                    if (ConvexRlxStructures.GenerationControls.PerformMultiBlTermRowsReduction && (varCR.Name.StartsWith("_BLS") || varCR.Name.StartsWith("_TLS")))
                        continue; // Not in the original model
                    j++;
                    // The arrays must already be allocated by initialization; otherwise this
                    // fails.
                    AlgNLPData.InitialPtUpdateArray[j] = varCR.Value;
                    AlgNLPData.UpdatedLowerBoundsArray[j] = varCR.BoundLower;
                    AlgNLPData.UpdatedUpperBoundsArray[j] = varCR.BoundUpper;
                }
            }
            // Perform updates provided to the NLPService
            if (AlgorithmControl.UpdateNLPwithValues) {
                nlpSolverService.UpdateVariableInitialValues(AlgNLPData.InitialPtUpdateArray);
            }
            if (AlgorithmControl.UpdateNLPwithBounds) {// Handles fixing of variables etc
                // at the change in bounds
                nlpSolverService.UpdateVariableBounds(AlgNLPData.UpdatedLowerBoundsArray, AlgNLPData.UpdatedUpperBoundsArray);
            }
        }//public void UpdateNLPInitialPointAndBounds()

        /// <summary>
        /// When there has been an improvement in the solution of the working NLP (via the NLP Solver service)
        /// this results in a new, improved, best solution and best bounds vector.  An an effect, the final
        /// update of the working NLP with respect to the NLP interface is to
        /// updated the varaible initial values and the bounds on these variables in the working NLP
        /// to the current best guesses.
        /// </summary>
        public void UpdateNLPWithBestStartingPointAndBounds()
        {
            // Nothing is sent unless an NLP solve has improved the objective, since the best
            // arrays would still hold the initial point.
            if (!AlgorithmState.NLPSolutionImproved) {
                return;
            }
            // Perform updates provided to the NLPService
            if (AlgorithmControl.UpdateNLPwithValues) {
                nlpSolverService.UpdateVariableInitialValues(AlgNLPData.BestInitialPtArray);
            }
            if (AlgorithmControl.UpdateNLPwithBounds) {// Handles fixing of variables etc
                // at the change in bounds
                nlpSolverService.UpdateVariableBounds(AlgNLPData.BestLowerBoundsArray, AlgNLPData.BestUpperBoundsArray);
            }
        }//public void UpdateNLPWithBestStartingPointAndBounds()

        /// <summary>
        /// At the end of the algorithm execution, this will re-write the currently updated NLP with
        /// best point values, initial points and lower/upper bounds to an MPS file with the same
        /// stem as the sttarting file.  This makes it easier to see how restricting and/or tightening
        /// the problem representation before NLP local search has a bearing on the quality of solutions.
        /// 
        /// If only the bounds are apperpiately restricted it is possible to fix variables or tighten
        /// bounds on variable in the NLP solver such that its algorithm performs better.
        /// </summary>
        public void UpdateAndWriteNonlinearProblem()
        {
            // The file is rewritten only when a better NLP point was found and rewriting is
            // enabled.
            if (!AlgorithmState.NLPSolutionImproved) {
                return;
            }
            // We have a final modification step that will update the values of the
            // original NLP with values from the final tightened convex relaxation.
            if (!AlgorithmControl.ReWriteXmpsAtSolution) {
                return;
            }
            IXLPVariable crVar, nlpVar;
            IXLPMgr origXNLP = AlgNLPData.XLPOriginalNLP;

            IXLPVariableList nlpVarList = origXNLP.IVariableCollection;
            bool objVarSkipped = false;
            string nlpMPSFilename, bakWriteFilename;
            bool deletedPreviousBackup;
            for (int i = 1; i < ConvexRlxStructures.VarMapOrigToCnvxRlx.Length; i++) {
                crVar = ConvexRlxStructures.VarMapOrigToCnvxRlx[i];
                if (!objVarSkipped && crVar.Name.StartsWith("_ObjVal")) {
                    // Caught the objective function variable which should be imbedded
                    // in the main variable list.
                    objVarSkipped = true;
                } else {
                    if (ConvexRlxStructures.GenerationControls.PerformMultiBlTermRowsReduction && (crVar.Name.StartsWith("_BLS") || crVar.Name.StartsWith("_TLS")))
                        continue; // Not in the original model
                    // Ok, we've only got real CR variables left in the variable list, do the update.
                    if ((nlpVar = nlpVarList.VarNameLookup(crVar.Name)) == null) {
                        throw new Exception(string.Format(Strings.VariableNotFound, crVar.Name));
                    }
                    nlpVar.Value = crVar.Value;
                    nlpVar.BoundLower = crVar.BoundLower;
                    nlpVar.BoundUpper = crVar.BoundUpper;
                }
            }
            nlpMPSFilename = AlgorithmControl.LPModelFileStem + ".mps";
            bakWriteFilename = nlpMPSFilename + ".bak";
            // The model file must already exist; it is backed up and replaced, never created
            // fresh.
            if (!File.Exists(nlpMPSFilename)) {
                throw new Exception(Strings.XMPSFileNotFound);
            }
            deletedPreviousBackup = true;
            if (File.Exists(bakWriteFilename)) {
                try {
                    File.Delete(bakWriteFilename);
                }
                catch (UnauthorizedAccessException) {
                    // Unable to delete previous backup's existing file
                    deletedPreviousBackup = false;
                }
            }
            // File.Move cannot overwrite, so the backup is attempted only when any old backup was
            // removed; a failed move is tolerated because the file is rewritten anyway.
            if (deletedPreviousBackup) {// Otherwise Move can't replace the file
                try {
                    File.Move(nlpMPSFilename, bakWriteFilename);
                }
                catch (IOException) {
                    // Not fatal, the file is overwritten below.
                }
            }
            try {
                try {
                    // Creating and closing the file truncates it and checks write access before
                    // the writer runs; on denial the original bounds stay on disk and only a log
                    // line is written.
                    FileStream ostream = File.Create(nlpMPSFilename);
                    ostream.Close();
                }
                catch (UnauthorizedAccessException) {
                    logStream.WriteLine(Strings.XMPSFileOverwriteError);
                    return;// Without updating MPS file
                }
                IMPSManagerBase tempXMPSmgr = new XMPSManager(origXNLP);
                tempXMPSmgr.MPSFileSpec= nlpMPSFilename;
                tempXMPSmgr.WriteMPSFile();
            }
            catch (Exception exc) {
                // Any write failure is rethrown with only the message text, so the inner exception
                // is not kept.
                throw new Exception(String.Format(Strings.XMPSFileRewriteError, exc.Message));
            }
        }//public void UpdateAndWriteNonlinearProblem()
        #endregion

        #region Protected_Methods
        /// <summary>
        /// This method is responsible for processing the results obtained from
        /// the NLP solver service.  All of the solution approach is internal to the
        /// NLPSolverService object, only the returned status and objective value are
        /// used here; an improved objective updates the best point and the objective
        /// variable lower bound of the convex relaxation.
        /// </summary>
        protected void PostNonlinearProblemResults()
        {
            switch (nlpSolverService.GetSolutionStatus()) {
                // Only a locally optimal solve is handled and it is recorded as success with
                // status 0; any other status leaves the state unchanged.
                case eNLPSolverSolutionStatus.NLPSolveStatusLocalOptimal:
                    AlgorithmState.LastNLPSolutionStatus = 0;
                    AlgorithmState.LastNLPSolutionStatusString = "Optimal";

                    // We rely upon the NLP solver correctly managing the objective value
                    // and return to the algorithm the improved value.
                    double newNLPObjective = nlpSolverService.GetNLPObjectiveValue();
                    // A larger objective is treated as better, so this assumes maximization; equal
                    // values do not count as improvement.
                    if (newNLPObjective > AlgorithmState.NLPObjectiveValue) {
                        AlgorithmState.NLPObjectiveValue = newNLPObjective;
                        AlgorithmState.NLPSolutionImproved = true;
                        AlgNLPData.NLPObjBound = newNLPObjective;

                        // Get the variable values from the NLP solver service
                        nlpSolverService.GetNLPSolutionVariableValues(null, AlgNLPData.InitialPtUpdateArray);

                        // Update the Best Point entries.
                        AlgNLPData.UpdateBestPoint();

                        // Change the objective variable bound so that we are starting our
                        // variables with the correct deactivation status.
                        ApplyUpdatedObjectiveVarLoBound(AlgNLPData.NLPObjBound);
                    }
                    if (algProgress != null) {
                        algProgress.UpdateStatusDisplay();
                    }
                    break;
            }
        }//protected void PostNonlinearProblemResults()

        /// <summary>
        /// Adds cb to Master(All)CandidateScreenList and to 
        /// to PURCi or SELLi if that is the type of variable, and
        /// S### types.
        /// 
        /// Return from this method does not indicate whether or not the current pass
        /// should utilize the candidates, and this decision is done at a later time.
        /// </summary>
        /// <param name="candVarEntry"></param>
        protected void NewMasterCandidateScreenEntry(BoundUpdateCandidateVarEntry candVarEntry)
        {
            AlgBoundUpdData.MasterAllCandidateScreenList.Add(candVarEntry);
            // Every entry goes to the all-candidates list; it also goes to at most one typed list,
            // with PURC checked before SELL and SELL before the generic S prefix, so a SELL name
            // never reaches the S list when SELL screening is on.
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenPURC &&
                candVarEntry.XNLPVar.Name.StartsWith("PURC")) {
                AlgBoundUpdData.MasterPURCiCandidateScreenList.Add(candVarEntry);
                return;
            }
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSELL &&
                candVarEntry.XNLPVar.Name.StartsWith("SELL")) {
                AlgBoundUpdData.MasterSELLiCandidateScreenList.Add(candVarEntry);
                return;
            }
            if (AlgorithmControl.AlgBoundUpdateControls.UpdatePassScreenSxxx &&
                candVarEntry.XNLPVar.Name[0]=='S') {
                AlgBoundUpdData.MasterSxxxiCandidateScreenList.Add(candVarEntry);
                return;
            }
        }//protected void NewMasterCandidateScreenEntry(BoundUpdateCandidateVarEntry candVarEntry)

        /// <summary>
        /// Creates a new candidate entry for the variable and adds it to the master candidate list.
        /// 
        /// Return from this method does not indicate whether or not the current pass
        /// should utilize the candidates, and this decision is done at a later time.
        /// </summary>
        /// <param name="crVarCandidate"></param>
        protected BoundUpdateCandidateVarEntry NewMasterCandidateBoundUpdateEntry(IXLPVariable crVarCandidate)
        {
            // Now make the new entry and add it to the list.
            BoundUpdateCandidateVarEntry candVarEntry = new BoundUpdateCandidateVarEntry(crVarCandidate);

            // Variable bounds are updatable, but unchecked prior to variable specific calculations.
            candVarEntry.UpdateBoundUp = true;
            candVarEntry.UpdateBoundLo = true;

            // Let the CurrPass be defined by the "whole" status
            candVarEntry.UpdateBoundUpCurrPass = candVarEntry.UpdateBoundUp;
            candVarEntry.UpdateBoundLoCurrPass = candVarEntry.UpdateBoundLo;

            AlgBoundUpdData.AddToMasterCandidateList(candVarEntry);

            return candVarEntry;
        }//protected BoundUpdateCandidateVarEntry NewMasterCandidateBoundUpdateEntry(IXLPVariable crVarCandidate)
        #endregion
    }//public class GPoolAlgorithm : IGPoolAlgorithm
}//namespace PimsGOalgorithm
