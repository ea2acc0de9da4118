using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using PimsGOxlp;
using PimsGOalgorithm;

namespace PimsGOalgorithm
{
  /// <summary>
  /// Holds the algorithm settings both as typed fields and as entries in a shared int array and a
  /// shared double array. Each setter writes the field and, once an active array is attached, the
  /// matching array slot, so the two views stay in step.
  /// </summary>
  public class GPoolAlgorithmControl
  {
    public enum eCRMatrixUpdateMode { Incremental = 0, IncrementalBndsOnly = 1, Batch = 2, DoNotUpdate = 3 };

    public enum eMultiStartStrategy { Standalone = 0, GONone = 1, GOFirstNLP = 2, GOAllNLP = 3};

    public enum eCRBaseSolveType { CRDefaultBaseSolveType = 0 };

    public enum eLPAlgorithmBoundUpdates { Primal = 1, Dual = 2 };

    eCRMatrixUpdateMode updateCRMatrixMode;            // what method, if any, to use for updating the CR LP

    double lpBoundViolationTolerance = 1e-3;
    double lpBoundUpdateRelaxTolFactor;                // Used to relax CR objective tolerance for bound updates

    int timingsLevel = 1;                              // A no. from 0 to some value, indicating detail of No. of timing statistics display.  Should  be > 0 if this is an issue.
    double bestNLPObjective = -1e30;                   // initialize the value of the best found objective

    double nlpResolveTol = 1;                      // Value of +/- true objective for problems solved exactly for up to  maxNLPIter. May be +ve or -ve depending on whether problem infeasible or not.  May need to set this much tighter if need more accurate solution

    double multiPassStopTol = 1e-4;                    // Convergence tolerance on solution error compared to known optimal.  Uses nlpResolveTol if negative.  Can be -ve or +ve
    double asymptoticCRObjValTol = 5e-2;               // tolerance to decide if CR objective has converged sufficiently.  Uses UINT_TOLERANCE if negative.
    double optGapStopTol = 1;                          // Optimality gap for global optimization to be achieved. Should be -ve or +ve to determine whether objective is inf or sup
    double noSuccCRObjValImproveTol = 0.1;             // decrease in the CR objective, relative to the best found objective, to indicate unsuccessful update

    int nPassDelayB4CRasymptotecheck = 5;              // After so many passes, start comparing the new revised LB with previous values
    int crInactiveRLTAnalysisRepeat = 20;            // After each attempt to solve the the original NLP (globally) repeat Inactive constraint analysis until criteria  satisfied this many times.

    /// <summary>
    /// Fixed array lengths. The int slots used are 0 to 41 and the double slots 0 to 15, each taken
    /// by exactly one option, so adding an option means growing these sizes and choosing an unused
    /// index.
    /// </summary>
    const int IOPT_ARRAY_SIZE = 42;
    const int DOPT_ARRAY_SIZE = 16;

    bool useNLPSolverService = true;                   // By default we utilize same integrated NLP solver with derivatives to locally solve NLP feasible subproblems
    int nlpReSolveFreq = 1;                            // Re-Solving the NLP with computed LP values is computationally intensive so can do it less frequently. 0  is never. 1 is every pass after base. 200 starts at 100
    int cnvxRlxReSolveFreq = 1;                        // Re-Solving the CR with modified bounds at the new solution point is caused by bound changes due to Obj. value or active constraints
    bool doInitialNLPSolve = true;                     // Do an initial solve of the original NLP before the algorithm starts so that the objective value can be initialized with the best value.
    bool doMinSolveBaseCR = false;                     // Normally must form the convex min form for the convex relaxation.  This option guarantees that the convex relaxation is solvable without adding more constraints.
    bool updateNLPValues = true;                       // when re-solving the NLP with the integrated NLP Solver service, should the GlobalOptPhase1 and GlobalOptPhase2 subproblems be updated with exact values of current iterate
    bool updateNLPBounds = true;                       // when re-solving the NLP with the integrated NLP Solver service, should the GlobalOptPhase1 and GlobalOptPhase2 subproblems be updated with current values of bounds, which have been updated due to RLTs
    bool logBoundUpdateEdits = false;                   // When true the cap and rap files with the bound edits carried out will be saved.
    bool logRLTDrops = false;

    int algLPBaseCR = (int)PimsLpMatrix.eSltnAlg.Barrier; // Either Primal, Dual or Barrier, depending on the LP algorithm to be used for the first solution of the CR.
    int algLPBoundUpdates = (int)PimsLpMatrix.eSltnAlg.Barrier;  // Either Primal or Dual, depending on the LP algorithm to be used for solving the restricted CR after bound updates.  Barrier is always used for initial solution.
    bool reWriteXmps = false;                          // Recommended if results are acceptable.  Re-write the xmps for the reformulated problems
    bool applyUpperBoundCRobj = true;                  // If true set the objective ub for the CR will be based upon the default below and updated after an exact soln of the upper bound NLP is found. This can prevent unbounded downward directions of the convex relaxation for problems far from convex.
    double defaultCRobjUpperBnd = 1e7;                 // This is the default setting and appliesif the option applyUpperBoundCRobj is selected and the NLP still unsolved.
    bool bndUpdInactiveRLTAnalysis = false;            // After each bound update repeat the inactive bounds/rlts analysis if it did not occur last iteration
    bool rltViolStrict = false;                        // Flag indicating whether to use strict (true) or very loose (false) criterion to decide when RLTs should be deactivated
    bool ceViolStrict;                                 // Flag indicating whether to use strict (true) or very loose (false) criterion to decide when complementarity relations should be deactivated

    int passRLTdeactivatestrategy;                     // When testing for inactive constraints use a strategy of deactivating those with large slacks, by defect
    int succReDeactivationstrategy;                    // need to decide which strategy to deactivate those whose slack decreases after reactivation
    bool selectiveCEdeactivation = true;               // should be enforce that at least ntermvar -1 always remain in the CR and CE analysis is not used in the base algorithm.

    eMultiStartStrategy multistartStrategy = eMultiStartStrategy.GOFirstNLP; // default multistart strategy in standlone solver (automatically reset if using with GO)
    int msNSolve1stNLP = 20;                            // Maximum nlp local searches to be carried out at the first nlp   (-1 for unlimited)
    int msNSolveNon1stNLP;                              // Maximum nlp local searches to be carried out at all following nlps  if there was an improvement later
    int msMaxLocal = 10;                                // Can be used to limit a large no of output files and takes precedence when no of starts is large.  Typically total no to save allowed (-1 for all)
    int msRandSeed = 123456789;                         // Initial seed value for Random number Generator. Suggested 123456789.  Use same seed for each close benchmarking
    int msRandomVar;                                    // Option selecting which variables are randomized when generating start points
    int msPointGen;                                     // Option selecting the point generation / distance function
    int msK1 = 400;                                     // Size parameter for generating Halton sequence
    int msK2 = 10;                                      // User dependant setting for generating Halton sequence
    int msMaxTrialPoints = 1000;                        // Max number of quasi-random points to be generated  at each iteration.
    int msDistFilter = 2;                               // Distance based filter to determine whether a newly generated trail point is used as a new starting point.  Options are 0 = none, 1 = l-infinity, 2= euclidean
    int msMeritFilter = 2;                              // Boolean indicating whether merit filter  'cuts-off' points with infeasibility above threshold
    int msBasinOverlap = 1;                             // Boolean indicating whether basins allowed to overlap and local optima further care taken when proximity approached.  Otherwise ignored if another optimum nearby.
    int msMaxSolverCallNoImp = 20;                      // Max number of starting points allowed to be generated before an improved solution is found
    int msWaitCycle = 20;                               // Determines length of cycle for increasing threshold distance- typically of the order 20-50
    int msMaxSolverTime = 1000;                            // Maximum time allowed for local solution before another starting point is generated
    int msCompareAlg = 2;                               // Option for determining determining what new points should be accepted within the record of  locally optimal solutions
    double msBasinDecrease = 0.2;                       // Percentage descrease in the algorithm relative to domain size at the end of each cycle
    double msDistFactor = 1.0;                          // To reduce distance further after each entire cycle (halving of all the components of distance threshold distance).
    double msThresholdDecr = 0.2;                       // threhold decrease after each cycle, so that distances are reduced by (i) half or (ii) x% of current point dist distance from farthest corner, depending on whether current point better locally optimal solution.
    double msCompareTol = 1e-3;                         // Comparison tolerance for determining whether an approximate KKT point and a Nash point satisfy an inequality of equation (i.e. whether one better than other)
    int msLinearMerit;                                  // Option to take the linear sum of maximum norm of the decision variables and the objective function value (must be normalized)
    int msShowPlot = 1;                                 // Display the plots of the newly generated points and distance filter
    double msMinPlotValue = -1e6;                      // Minimum y value for plotting (to make graphics reasonable when obj -ve)
    double msYAxisMinFixed = 0.0;                      // For multi-start, should the y-axis for plotting the improving decision and merit function sequences be shifted away from 0
    double msYAxisMinValue = 0.0;                      // If shifting the y-axis, how much should it be moved

    int[] defIOptArray;                                // Default int option array
    double[] defDOptArray;                             // Default double option array
    int[] actIOptArray;                                // The active int option array
    double[] actDOptArray;                             // The active double option array

    int[] initialIOptArrayCache;                // A cache of the initial settings for the double option array
    double[] initialDOptArrayCache;             // A cache of the initial settings for the double option array

    string lpFileNameStem = "UnknownMdlName";          // Path, if any, and file name of the original xmps read file.  (For writing purposes only to identoify readonly files)
    string xmpsModelName;                              // The name of the input model xmps
    string algWorkingDir;                              // The directory containing the algorithms configurable and model writing files.
    string algSystemDir;                               // The directory containing the mps input file, defaults to 'algWorkingDir'.

    // This constructor is mainly for internal use by call-back method. Note: The option arrays are separate from the algorithm control options
    public GPoolAlgorithmControl()
    {
      // Makes resource lookups in the Strings tables follow the same culture as number formatting
      // on this thread.
      Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

      if (nlpReSolveFreq > 0)                           // Why have an integrated processing environment if not using it?
        useNLPSolverService = true;

      // The bound update controls are created here and in the other constructor, because
      // SetParamsToDefaults and Display both use them without a null check.
      algBndUpdControls = new GPoolAlgBoundUpdControl();

      // The active arrays are still null at this point, so the setters called while populating
      // defaults touch only the fields and these default arrays.
      defIOptArray = new int[IOPT_ARRAY_SIZE];         // Default int option array
      defDOptArray = new double[DOPT_ARRAY_SIZE];      // Default double option array

      // Must run after the default arrays are allocated and before caching, otherwise the cache
      // would copy zeros.
      PopulateInternalDefaultArrays();
      // With no external arrays, the initial cache is a snapshot of the built-in defaults.
      CacheInitialArrays(defIOptArray, defDOptArray);
    }

    // This constructor is mainly for connecting to the Galahad and 'xpPimsGOalg' implementation
    public GPoolAlgorithmControl(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray, double[] dblDefOptArray)
    {
      Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

      // The field initializers are overwritten here by whatever the caller's arrays hold. The
      // arrays are kept by reference, not copied, so later writes by either side are seen by both.
      SetActiveAndDefaultOptionsArrays(intOptArray, intDefOptArray, dblOptArray, dblDefOptArray);

      // Checked after the arrays are read, so it tests the frequency that came from the caller
      // rather than the initializer.
      if (nlpReSolveFreq > 0)                           // Why have an integrated processing environment if not using it?
        useNLPSolverService = true;

      algBndUpdControls = new GPoolAlgBoundUpdControl();
    }

    // Set the arrays when sufficient information coming from first time initialization.
    public void SetActiveAndDefaultOptionsArrays(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray, double[] dblDefOptArray)
    {
      // Stored by reference. SetParamsToDefaults later reads these caller-owned arrays.
      defIOptArray = intDefOptArray;
      defDOptArray = dblDefOptArray;

      SetActiveOptionsArrays(intOptArray, dblOptArray);

      // Caches a copy of the active values as first supplied, for RestoreInitialParams.
      CacheInitialArrays(actIOptArray, actDOptArray);
    }

    /// <summary>
    /// Attaches new active arrays and loads every option from them. Both arrays must hold at least
    /// IntOptArrayLength and DbleOptArrayLength entries, or an index will be out of range.
    /// </summary>
    public void SetActiveOptionsArrays(int[] intOptArray, double[] dblOptArray)
    {
      actDOptArray = dblOptArray;
      actIOptArray = intOptArray;

      SetOptionsFromArrays(actIOptArray, actDOptArray);   // When a new options file is read
    }

    // Used to get the main options arrays

    public int[] ActiveIntOptionsArray
    { get { return actIOptArray; } }

    public double[] ActiveDbleOptionsArray
    { get { return actDOptArray; } }

    public int[] DefaultIntOptionsArray
    { get { return defIOptArray; } }

    public double[] DefaultDbleOptionsArray
    { get { return defDOptArray; } }



    /*******************  START OF Class GPoolAlgorithmControl public 'set' methods*******************************/

    // Sets options from active arrays to be read first time
    public void SetOptionsFromArrays()
    {
      // Does nothing until both active arrays have been supplied.
      if (actDOptArray == null || actIOptArray == null)
        return;

      SetOptionsFromArrays(actIOptArray, actDOptArray);
    }

    // Extractions from integrated option arrays
    private void SetOptionsFromArrays(int[] ioptArray, double[] doptArray)
    {

      // The int is cast without a range check, so a value outside 0 to 3 gives an unnamed enum
      // value, which Display prints as a number.
      CRMatrixUpdateMode               = (eCRMatrixUpdateMode) ioptArray[IdxI_CRMatrixUpdateMode];

      LPBoundViolationTol              =                       doptArray[IdxD_LPBoundViolationTol];

      TimingsLevel                     =                       ioptArray[IdxI_TimingsLevel]; // Validated in the ini file reader

      InitialNLPObjBound               =                       doptArray[IdxD_InitialNLPObjBound];
      NLPResolveTolerance              =                       doptArray[IdxD_NLPResolveTolerance];
      MultiPassStopTolerance           =                       doptArray[IdxD_MultiPassStopTolerance];

      RelativeDeltaCRObjValTol         =                       doptArray[IdxD_RelativeDeltaCRObjValTol];
      NumPassBeforeCRObjDeltaCheck     =                       ioptArray[IdxI_NumPassBeforeCRObjDeltaCheck];

      LPAlgorithmBaseCR                =                       ioptArray[IdxI_LPAlgorithmBaseCR];
      LPAlgorithmBoundUpdates          =                       ioptArray[IdxI_LPAlgorithmBoundUpdates];

      NLPReSolveUpdatePassFrequency    =                       ioptArray[IdxI_NLPReSolveUpdatePassFrequency];
      ConvexRlxReSolveUpdatePassFrequency = ioptArray[IdxI_ConvexRlxReSolveUpdatePassFrequency];

      LPBoundUpdateObjRelaxFactor      =                       doptArray[IdxD_LPBoundUpdateObjRelaxFactor];

      // Flags are stored as 1 or 0, and only 1 reads as true, so any other stored value (for
      // example 2 or -1) reads as false.
      LogBoundUpdateMatrixEdits        =                       ioptArray[IdxI_LogBoundUpdateMatrixEdits] == 1;
      LogRLTDropping                   =                       ioptArray[IdxI_LogRLTDropping] == 1;

      OptimalityGapStopTolerance       =                       doptArray[IdxD_OptimalityGapStopTolerance];

      PerformInitialNLPSolution        =                       ioptArray[IdxI_PerformInitialNLPSolution] == 1;  // Note 'ToBool'
      SolveMinCaseBaseCR               =                       ioptArray[IdxI_SolveMinCaseBaseCR] == 1;
      IntegrateNLPSolver               =                       ioptArray[IdxI_IntegrateNLPSolver] == 1;
      UpdateNLPwithValues              =                       ioptArray[IdxI_UpdateNLPwithValues] == 1;
      UpdateNLPwithBounds              =                       ioptArray[IdxI_UpdateNLPwithBounds] == 1;

      ReWriteXmpsAtSolution            =                       ioptArray[IdxI_ReWriteXmpsAtSolution] == 1;

      RelativeDeltaSuccCRObjValTol     =                       doptArray[IdxD_RelativeDeltaSuccCRObjValTol];

      PostCRInactiveRLTAnalysisRepeat  =                       ioptArray[IdxI_PostCRInactiveRLTAnalysisRepeat];
      PerformInactiveRLTAnalysisAfterEachBndUpdate = ioptArray[IdxI_PerformInactiveRLTAnalysisAfterEachBndUpdate] == 1;  // Note 'ToBool'
      RLTviolationTestStrict           =                       ioptArray[IdxI_RLTviolationTestStrict] == 1;
      CEviolationTestStrict            =                       ioptArray[IdxI_CEviolationTestStrict] == 1;
      CRselectiveCEdeactivation        =                       ioptArray[IdxI_CRselectiveCEdeactivation] == 1;

      ApplyCRObjUpperBnd               =                       ioptArray[IdxI_ApplyCRObjUpperBnd] == 1;
      DefaultCRObjUpperBnd             =                       doptArray[IdxD_DefaultCRObjUpperBnd];

      CRPartialDeactivationStrategy    =                       ioptArray[IdxI_CRPartialDeactivationStrategy];
      CRSuccRLTReDeactivationStrategy  =                       ioptArray[IdxI_CRSuccRLTReDeactivationStrategy];

      // Cast without a range check, so only 0 to 3 map to named strategies.
      MultiStartStrategy               = (eMultiStartStrategy) ioptArray[IdxI_MultiStartStrategy];

      MultiStart1stNLPLimit            =                       ioptArray[IdxI_MultiStart1stNLPLimit];

      MultiStartNon1stNLPLimit         =                       ioptArray[IdxI_MultiStartNon1stNLPLimit];
      MultiStartMaxLocalSave           =                       ioptArray[IdxI_MultiStartMaxLocalSave];

      MultiStartRandSeed               =                       ioptArray[IdxI_MultiStartRandSeed];
      MultiStarVarToRandomize          =                       ioptArray[IdxI_MultiStarVarToRandomize];
      MultiStartPointDistFunc          =                       ioptArray[IdxI_MultiStartPointDistFunc];
      MultiStartK1                     =                       ioptArray[IdxI_MultiStartK1];
      MultiStartK2                     =                       ioptArray[IdxI_MultiStartK2];
      MultiStartMaxTrialPoints         =                       ioptArray[IdxI_MultiStartMaxTrialPoints];

      MultiStartDistFilter             =                       ioptArray[IdxI_MultiStartDistFilter];
      MultiStartMeritFilter            =                       ioptArray[IdxI_MultiStartMeritFilter];
      MultiStartDistFactor             =                       doptArray[IdxD_MultiStartDistFactor];

      MultiStartBasinOverlap           =                       ioptArray[IdxI_MultiStartBasinOverlap];
      MultiStartBasinDecrease          =                       doptArray[IdxD_MultiStartBasinDecrease];
      MultiStartThresholdDecrease      =                       doptArray[IdxD_MultiStartThresholdDecrease];

      MultiStartCompareAlg             =                       ioptArray[IdxI_MultiStartCompareAlg];
      MultiStartCompareTol             =                       doptArray[IdxD_MultiStartCompareTol];

      MultiStartLinearMerit            =                       ioptArray[IdxI_MultiStartLinearMerit];
      MultiStartShowPlot               =                       ioptArray[IdxI_MultiStartShowPlot];

      MultiStartMaxSolverNoImprove     =                       ioptArray[IdxI_MultiStartMaxSolverNoImprove];

      MultiStartWaitCycle              =                       ioptArray[IdxI_MultiStartWaitCycle];
      MultiStartMaxSolverTime          =                       ioptArray[IdxI_MultiStartMaxSolverTime];

      MultiStartMinPlotValue           =                       doptArray[IdxD_MultiStartMinPlotValue];

      MultiStartYAxisMinFixed          =                       doptArray[IdxD_MultiStartYAxisMinFixed];
      MultiStartYAxisMinValue          =                       doptArray[IdxD_MultiStartYAxisMinValue];
    }

    /// <summary>
    /// Fills the default arrays from the field initializers. The active array references are
    /// swapped for the default ones so that each self-assignment below runs its setter and writes
    /// the current field value into the default slot. The swap must be undone at the end.
    /// </summary>
    private void PopulateInternalDefaultArrays()   // These would not change in an active sense
    {
      // Saved so the real active arrays, which may be null, can be put back afterwards.
      int[] actTmpIOptArray = actIOptArray;           // Swap them out for the defaults
      double[] actTmpDOptArray = actDOptArray;

      actIOptArray = defIOptArray;
      actDOptArray = defDOptArray;

      // Special option
      CRMatrixUpdateMode               = CRMatrixUpdateMode;

      // Bound like things
      LPBoundViolationTol              = LPBoundViolationTol;

      // Integer options
      TimingsLevel                     = TimingsLevel;

      // Like tolerances
      InitialNLPObjBound               = InitialNLPObjBound;
      NLPResolveTolerance              = NLPResolveTolerance;
      MultiPassStopTolerance           = MultiPassStopTolerance;

      RelativeDeltaCRObjValTol         = RelativeDeltaCRObjValTol;
      NumPassBeforeCRObjDeltaCheck     = NumPassBeforeCRObjDeltaCheck;

      LPAlgorithmBaseCR                = LPAlgorithmBaseCR;
      LPAlgorithmBoundUpdates          = LPAlgorithmBoundUpdates;

      NLPReSolveUpdatePassFrequency    = NLPReSolveUpdatePassFrequency;
      ConvexRlxReSolveUpdatePassFrequency = ConvexRlxReSolveUpdatePassFrequency;

      LPBoundUpdateObjRelaxFactor      = LPBoundUpdateObjRelaxFactor;

      LogBoundUpdateMatrixEdits        = LogBoundUpdateMatrixEdits;
      LogRLTDropping                   = LogRLTDropping;

      OptimalityGapStopTolerance       = OptimalityGapStopTolerance;

      PerformInitialNLPSolution        = PerformInitialNLPSolution;
      SolveMinCaseBaseCR               = SolveMinCaseBaseCR;
      IntegrateNLPSolver               = IntegrateNLPSolver;
      UpdateNLPwithValues              = UpdateNLPwithValues;
      UpdateNLPwithBounds              = UpdateNLPwithBounds;

      ReWriteXmpsAtSolution            = ReWriteXmpsAtSolution;

      RelativeDeltaSuccCRObjValTol     = RelativeDeltaSuccCRObjValTol;

      PostCRInactiveRLTAnalysisRepeat  = PostCRInactiveRLTAnalysisRepeat;
      PerformInactiveRLTAnalysisAfterEachBndUpdate = PerformInactiveRLTAnalysisAfterEachBndUpdate;
      RLTviolationTestStrict           = RLTviolationTestStrict;
      CEviolationTestStrict            = CEviolationTestStrict;
      CRselectiveCEdeactivation        = CRselectiveCEdeactivation;

      ApplyCRObjUpperBnd               = ApplyCRObjUpperBnd;
      DefaultCRObjUpperBnd             = DefaultCRObjUpperBnd;

      CRPartialDeactivationStrategy    = CRPartialDeactivationStrategy;
      CRSuccRLTReDeactivationStrategy  = CRSuccRLTReDeactivationStrategy;

      MultiStartStrategy               = MultiStartStrategy;

      MultiStart1stNLPLimit            = MultiStart1stNLPLimit;

      MultiStartNon1stNLPLimit         = MultiStartNon1stNLPLimit;
      MultiStartMaxLocalSave           = MultiStartMaxLocalSave;

      MultiStartRandSeed               = MultiStartRandSeed;
      MultiStarVarToRandomize          = MultiStarVarToRandomize;
      MultiStartPointDistFunc          = MultiStartPointDistFunc;
      MultiStartK1                     = MultiStartK1;
      MultiStartK2                     = MultiStartK2;
      MultiStartMaxTrialPoints         = MultiStartMaxTrialPoints;

      MultiStartDistFilter             = MultiStartDistFilter;
      MultiStartMeritFilter            = MultiStartMeritFilter;
      MultiStartDistFactor             = MultiStartDistFactor;

      MultiStartBasinOverlap           = MultiStartBasinOverlap;
      MultiStartBasinDecrease          = MultiStartBasinDecrease;
      MultiStartThresholdDecrease      = MultiStartThresholdDecrease;

      MultiStartCompareAlg             = MultiStartCompareAlg;
      MultiStartCompareTol             = MultiStartCompareTol;

      MultiStartLinearMerit            = MultiStartLinearMerit;
      MultiStartShowPlot               = MultiStartShowPlot;

      MultiStartMaxSolverNoImprove     = MultiStartMaxSolverNoImprove;

      MultiStartWaitCycle              = MultiStartWaitCycle;
      MultiStartMaxSolverTime          = MultiStartMaxSolverTime;

      MultiStartMinPlotValue           = MultiStartMinPlotValue;

      MultiStartYAxisMinFixed          = MultiStartYAxisMinFixed;
      MultiStartYAxisMinValue          = MultiStartYAxisMinValue;

      // Without this restore, later setters would keep writing into the defaults.
      actIOptArray = actTmpIOptArray;       // restore them
      actDOptArray = actTmpDOptArray;

      return;
    }

    /// <summary>
    /// Copies the values rather than keeping references, so later setter writes to the active
    /// arrays leave the cache unchanged. Throws if either array is null.
    /// </summary>
    private void CacheInitialArrays(int[] intOptArray, double[] dblOptArray)
    {
      initialIOptArrayCache = new int[intOptArray.Length];
      initialDOptArrayCache = new double[dblOptArray.Length];

      intOptArray.CopyTo(initialIOptArrayCache, 0);
      dblOptArray.CopyTo(initialDOptArrayCache, 0);

      return;
    }

    /// <summary>
    /// Reloads the values cached at construction or at the last SetActiveAndDefaultOptionsArrays
    /// call. Through the setters this also rewrites the active arrays.
    /// </summary>
    public void RestoreInitialParams()
    {
      SetOptionsFromArrays(initialIOptArrayCache, initialDOptArrayCache);

      return;
    }

    /// <summary>
    /// The default values pass through the setters, so they are also written into the active arrays
    /// when those are attached. The initial cache is not touched.
    /// </summary>
    public void SetParamsToDefaults()    // This only play to the internal arrays so any active or initial arrays are left unchanged
    {
      SetOptionsFromArrays(defIOptArray, defDOptArray);

      algBndUpdControls.SetParamsToDefaults();

      return;
    }

    /*********** Settings for bound updates controls*************/

    GPoolAlgBoundUpdControl algBndUpdControls;        // Controls transition points for bound updates.  Used reference rather than pointer for easier intial declaration, esp. with call by backs

    public GPoolAlgBoundUpdControl AlgBoundUpdateControls
    { get { return algBndUpdControls; } }

    /*********** Settings special update options*************/

    /*********************  CR Matrix updates *************/

    public eCRMatrixUpdateMode CRMatrixUpdateMode
    { get { return updateCRMatrixMode; }
      set { updateCRMatrixMode = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_CRMatrixUpdateMode] = (int) value;
      }
    }

    public static int IdxI_CRMatrixUpdateMode
    { get { return idxI_updateCRMatrixMode; } }

    /// <summary>
    /// Static and shared by all instances. Each index below must stay unique within its array, and
    /// these numbers are the layout the external option arrays use.
    /// </summary>
    static int idxI_updateCRMatrixMode = 1;

    /************ Actual Bound violation tolerance ***************/

    public double LPBoundViolationTol
    { get { return lpBoundViolationTolerance; }
      set { lpBoundViolationTolerance = value;

            if (actDOptArray != null)
              actDOptArray[IdxD_LPBoundViolationTol] = value;
      }
    }

    public static int IdxD_LPBoundViolationTol
    { get { return idxD_lpBoundViolationTolerance; } }

    /// <summary>
    /// Slot 0 of the double array. The double indices run 0 to 15.
    /// </summary>
    static int idxD_lpBoundViolationTolerance = 0;

    /************ Timings statistics level ***************/

    public int TimingsLevel
    { get { return timingsLevel; }
      set { timingsLevel = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_TimingsLevel] = value;
      }
    }

    public static int IdxI_TimingsLevel
    { get { return idxI_timingsLevel; } }

    /// <summary>
    /// Slot 0 of the int array. The int indices run 0 to 41.
    /// </summary>
    static int idxI_timingsLevel = 0;

    /************ Dependent on Model parameters ***************/

    /******** Initial guess at objective value. ***********/

    public double InitialNLPObjBound
    { get { return bestNLPObjective; }
      set { bestNLPObjective = value;

            if (actDOptArray != null)
              actDOptArray[IdxD_InitialNLPObjBound] = value;
      }
    }

    public static int IdxD_InitialNLPObjBound
    { get { return idxD_bestNLPObjective; } }

    static int idxD_bestNLPObjective = 2;

    /****** local nlp resolving tolerance ********/

    public double NLPResolveTolerance
    { get { return nlpResolveTol; }
    set { nlpResolveTol = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_NLPResolveTolerance] = value;
    }
    }

    public static int IdxD_NLPResolveTolerance
    { get { return idxD_nlpResolveTol; } }

    static int idxD_nlpResolveTol = 3;

    /******** Multi Pass stopping tolerance *********/

    public double MultiPassStopTolerance
    { get { return multiPassStopTol; }
    set { multiPassStopTol = value;

          if (actDOptArray != null)
             actDOptArray[IdxD_MultiPassStopTolerance] = value;
      }
    }

    public static int IdxD_MultiPassStopTolerance
    { get { return idxD_multiPassStopTol; } }

    static int idxD_multiPassStopTol = 4;

    /** Change in CR objective after subsequent passes counting from valid sets of improved solutions of the CR *** */

    public double RelativeDeltaCRObjValTol
    { get { return asymptoticCRObjValTol; }
    set { asymptoticCRObjValTol = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_RelativeDeltaCRObjValTol] = value;
      }
    }

    public static int IdxD_RelativeDeltaCRObjValTol
    { get { return idxD_asymptoticCRObjValTol; } }

    static int idxD_asymptoticCRObjValTol = 5;

    /********** No of passes b4 convergence test is enabled at all, after base to allow for dependence on NLP re-solving. *****/

    public int NumPassBeforeCRObjDeltaCheck
    { get { return nPassDelayB4CRasymptotecheck; }
    set { nPassDelayB4CRasymptotecheck = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_NumPassBeforeCRObjDeltaCheck] = value;
    }
    }

    public static int IdxI_NumPassBeforeCRObjDeltaCheck
    { get { return idxI_nPassDelayB4CRasymptotecheck; } }

    static int idxI_nPassDelayB4CRasymptotecheck = 2;

    /************ LP algorithm for solving the convex relaxation **********/

    public int LPAlgorithmBaseCR
    { get { return algLPBaseCR; }
      set { algLPBaseCR = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_LPAlgorithmBaseCR] = value;
      }
    }

    public static int IdxI_LPAlgorithmBaseCR
    { get { return idxI_algLPBaseCR; } }

    static int idxI_algLPBaseCR = 3;

    /********* LP after bound updates *******/

    public int LPAlgorithmBoundUpdates
    { get { return algLPBoundUpdates; }
      set { algLPBoundUpdates = value;

            if (actIOptArray != null)
            actIOptArray[IdxI_LPAlgorithmBoundUpdates] = value;
      }
    }

    public static int IdxI_LPAlgorithmBoundUpdates
    { get { return idxI_algLPBoundUpdates; } }

    static int idxI_algLPBoundUpdates = 4;

    /************* NLP resolving *******************/

    public int NLPReSolveUpdatePassFrequency
    { get { return nlpReSolveFreq; }
    set { nlpReSolveFreq = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_NLPReSolveUpdatePassFrequency] = value;

          if (nlpReSolveFreq > 0)     // can only activate the use of the NLPSolverService if the NLP is to be resolved during passes.
          {
            useNLPSolverService = true;
          }
      }
    }

    public static int IdxI_NLPReSolveUpdatePassFrequency
    { get { return idxI_nlpReSolveFreq; } }

    static int idxI_nlpReSolveFreq = 5;

    /********** CR Resolving ********/

    public int ConvexRlxReSolveUpdatePassFrequency
    { get { return cnvxRlxReSolveFreq; }
    set { cnvxRlxReSolveFreq = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_ConvexRlxReSolveUpdatePassFrequency] = value;
      }
    }

    public static int IdxI_ConvexRlxReSolveUpdatePassFrequency
    { get { return idxI_cnvxRlxReSolveFreq; } }

    static int idxI_cnvxRlxReSolveFreq = 6;

    /******* Tolerance for obj's convex relaxation during the bnd updates to cater for roundoff etc ****** */

    public bool LogBoundUpdateMatrixEdits
    { get { return logBoundUpdateEdits; }
      set { logBoundUpdateEdits = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_LogBoundUpdateMatrixEdits] = value? 1:0;
      }
    }

    public static int IdxI_LogBoundUpdateMatrixEdits
    { get { return idxI_logBoundUpdateEdits; } }

    static int idxI_logBoundUpdateEdits = 7;

    public bool LogRLTDropping
    { get { return logRLTDrops; }
      set { logRLTDrops = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_LogRLTDropping] = value ? 1 : 0;
      }
    }

    public static int IdxI_LogRLTDropping
    { get { return idxI_logRLTDrops; } }

    static int idxI_logRLTDrops = 8;

    public double LPBoundUpdateObjRelaxFactor
    { get { return lpBoundUpdateRelaxTolFactor; }
      set { lpBoundUpdateRelaxTolFactor = value;

            if (actDOptArray !=null)
              actDOptArray[IdxD_LPBoundUpdateObjRelaxFactor] = value;
      }
    }

    public static int IdxD_LPBoundUpdateObjRelaxFactor
    { get { return idxD_lpBoundUpdateRelaxTolFactor; } }

    static int idxD_lpBoundUpdateRelaxTolFactor = 1;

    /************** Optimality gap tolerance for deciding to stop *************/

    public double OptimalityGapStopTolerance
    { get { return optGapStopTol; }
    set { optGapStopTol = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_OptimalityGapStopTolerance] = value;
      }
    }

    public static int IdxD_OptimalityGapStopTolerance
    { get { return idxD_optGapStopTol; } }

    static int idxD_optGapStopTol = 6;

    /************* Integrate an NLPSolver ************/

    public bool PerformInitialNLPSolution
    { get { return doInitialNLPSolve; }
      set { doInitialNLPSolve = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_PerformInitialNLPSolution] = value ? 1 : 0;
      }
    }

    public static int IdxI_PerformInitialNLPSolution
    { get { return idxI_doInitialNLPSolve; } }

    static int idxI_doInitialNLPSolve = 9;

    /***** ensure convexification *****/

    public bool SolveMinCaseBaseCR
    { get { return doMinSolveBaseCR; }
      set { doMinSolveBaseCR = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_SolveMinCaseBaseCR] = value ? 1 : 0;
      }
    }

    public static int IdxI_SolveMinCaseBaseCR
    { get { return idxI_doMinSolveBaseCR; } }

    static int idxI_doMinSolveBaseCR = 10;

    /******* Integrated NLPSolver Options *******/

    public bool IntegrateNLPSolver
    { get { return useNLPSolverService; }
      set { useNLPSolverService = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_IntegrateNLPSolver] = value ? 1 : 0;
      }
    }

    public static int IdxI_IntegrateNLPSolver
    { get { return idxI_useNLPSolverService; } }

    static int idxI_useNLPSolverService = 11;

    public bool UpdateNLPwithValues
    { get { return updateNLPValues; }
      set { updateNLPValues = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_UpdateNLPwithValues] = value ? 1 : 0;
      }
    }

    public static int IdxI_UpdateNLPwithValues
    { get { return idxI_updateNLPValues; } }

    static int idxI_updateNLPValues = 12;

    public bool UpdateNLPwithBounds
    { get { return updateNLPBounds; }
      set { updateNLPBounds = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_UpdateNLPwithBounds] = value ? 1 : 0;
      }
    }

    public static int IdxI_UpdateNLPwithBounds
    { get { return idxI_updateNLPBounds; } }

    static int idxI_updateNLPBounds = 13;

    /*********** File Input/Output data etc. ********/

    public string LPModelFileStem
    { get { return lpFileNameStem; }
      // The file and directory settings below have no array slot and are not reset by
      // SetParamsToDefaults or RestoreInitialParams.
      set { lpFileNameStem = value; }
    }

    public string ModelXMPSname
    { get { return xmpsModelName; }
      set { xmpsModelName = value; }
    }

    public string WorkingDir
    {
      get { return algWorkingDir; }
      set { algWorkingDir = value; }
    }

    public string SystemDir
    {
      get { return algSystemDir; }
      set { algSystemDir = value; }
    }

    public bool ReWriteXmpsAtSolution
    { get { return reWriteXmps; }
      set { reWriteXmps = value; if (actIOptArray != null) actIOptArray[IdxI_ReWriteXmpsAtSolution] = value ? 1 : 0; }
    }

    public static int IdxI_ReWriteXmpsAtSolution
    { get { return idxI_reWriteXmps; } }

    static int idxI_reWriteXmps = 14;

    /********** Inactive LP variables options *******/

    public double RelativeDeltaSuccCRObjValTol
    { get { return noSuccCRObjValImproveTol; }
      set { noSuccCRObjValImproveTol = value;

            if (actDOptArray != null)
              actDOptArray[IdxD_RelativeDeltaSuccCRObjValTol] = value;
      }
    }

    public static int IdxD_RelativeDeltaSuccCRObjValTol
    { get { return idxD_noSuccCRObjValImproveTol; } }

    static int idxD_noSuccCRObjValImproveTol = 7;

    public int PostCRInactiveRLTAnalysisRepeat
    { get { return crInactiveRLTAnalysisRepeat; }
      set { crInactiveRLTAnalysisRepeat = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_PostCRInactiveRLTAnalysisRepeat] = value;
      }
    }

    public static int IdxI_PostCRInactiveRLTAnalysisRepeat
    { get { return idxI_crInactiveRLTAnalysisRepeat; } }

    static int idxI_crInactiveRLTAnalysisRepeat = 15;

    public bool PerformInactiveRLTAnalysisAfterEachBndUpdate
    { get { return bndUpdInactiveRLTAnalysis; }
      set { bndUpdInactiveRLTAnalysis = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_PerformInactiveRLTAnalysisAfterEachBndUpdate] = value ? 1 : 0;
      }
    }

    public static int IdxI_PerformInactiveRLTAnalysisAfterEachBndUpdate
    { get { return idxI_bndUpdInactiveRLTAnalysis; } }

    static int idxI_bndUpdInactiveRLTAnalysis = 16;

    public bool RLTviolationTestStrict
    { get { return rltViolStrict; }
      set { rltViolStrict = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_RLTviolationTestStrict] = value ? 1 : 0;
      }
    }

    public static int IdxI_RLTviolationTestStrict
    { get { return idxI_rltViolStrict; } }

    static int idxI_rltViolStrict = 17;

    public bool CEviolationTestStrict
    { get { return ceViolStrict; }
      set { ceViolStrict = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_CEviolationTestStrict] = value ? 1 : 0;
      }
    }

    public static int IdxI_CEviolationTestStrict
    { get { return idxI_ceViolStrict; } }

    static int idxI_ceViolStrict = 18;

    public bool CRselectiveCEdeactivation
    { get { return selectiveCEdeactivation; }
      set { selectiveCEdeactivation = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_CRselectiveCEdeactivation] = value ? 1 : 0;
      }
    }

    public static int IdxI_CRselectiveCEdeactivation
    { get { return idxI_selectiveCEdeactivation; } }

    static int idxI_selectiveCEdeactivation = 19;

    public bool ApplyCRObjUpperBnd
    { get { return applyUpperBoundCRobj; }
      set { applyUpperBoundCRobj = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_ApplyCRObjUpperBnd] = value ? 1 : 0;
      }
    }

    public static int IdxI_ApplyCRObjUpperBnd
    { get { return idxI_applyUpperBoundCRobj; }  }

    static int idxI_applyUpperBoundCRobj = 20;

    public double DefaultCRObjUpperBnd
    { get { return defaultCRobjUpperBnd; }
      set { defaultCRobjUpperBnd = value;

            if (actDOptArray !=null)
              actDOptArray[IdxD_DefaultCRObjUpperBnd] = value;
      }
    }

    public static int IdxD_DefaultCRObjUpperBnd
    { get { return idxD_defaultCRobjUpperBnd; } }

    static int idxD_defaultCRobjUpperBnd = 8;

    /************** RLT deactivation strategies *******/

    public int CRPartialDeactivationStrategy
    {
      get { return passRLTdeactivatestrategy; }
      set { passRLTdeactivatestrategy = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_CRPartialDeactivationStrategy] = value;
      }
    }

    public static int IdxI_CRPartialDeactivationStrategy
    { get { return idxI_passRLTdeactivatestrategy; } }

    static int idxI_passRLTdeactivatestrategy = 21;

    public int CRSuccRLTReDeactivationStrategy
    {
      get { return succReDeactivationstrategy; }
      set { succReDeactivationstrategy = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_CRSuccRLTReDeactivationStrategy] = value;
      }
    }

    public static int IdxI_CRSuccRLTReDeactivationStrategy
    { get { return idxI_succReDeactivationstrategy; } }

    static int idxI_succReDeactivationstrategy = 22;


    /***************** Multistart Controls  options ************************/

    public eMultiStartStrategy MultiStartStrategy
    { get { return multistartStrategy; }
      set { multistartStrategy = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStartStrategy] = (int) value;
      }
    }

    public static int IdxI_MultiStartStrategy
    {get { return idxI_multistartStrategy; }}

    static int idxI_multistartStrategy = 23;

    public int MultiStart1stNLPLimit
    { get { return msNSolve1stNLP; }
      set { msNSolve1stNLP = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStart1stNLPLimit] = value;
      }
    }

    public static int IdxI_MultiStart1stNLPLimit
    { get { return idxI_msNSolve1stNLP; }}

    static int idxI_msNSolve1stNLP = 24;


    public int MultiStartNon1stNLPLimit
    { get { return msNSolveNon1stNLP; }
      set { msNSolveNon1stNLP = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStartNon1stNLPLimit] = value;
      }
    }

    public static int IdxI_MultiStartNon1stNLPLimit
    { get { return idxI_msNSolveNon1stNLP; }}

    static int idxI_msNSolveNon1stNLP = 25;


    public int MultiStartMaxLocalSave
    { get { return msMaxLocal; }
    set { msMaxLocal = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartMaxLocalSave] = value;
      }
    }

    public static int IdxI_MultiStartMaxLocalSave
    { get { return idxI_msMaxLocal; }}

    /// <summary>
    /// The multistart int slots are not in declaration order; check the full set before reusing a
    /// number.
    /// </summary>
    static int idxI_msMaxLocal = 31;


    public int MultiStartRandSeed
    { get { return msRandSeed; }
    set { msRandSeed = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartRandSeed] = value;
    }
    }

    public static int IdxI_MultiStartRandSeed
    { get { return idxI_msRandSeed; } }

    static int idxI_msRandSeed = 28;


    public int MultiStarVarToRandomize
    { get { return msRandomVar; }
    set { msRandomVar = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStarVarToRandomize] = value;
    }
    }

    public static int IdxI_MultiStarVarToRandomize
    { get { return idxI_msRandomVar; } }

    static int idxI_msRandomVar = 30;


    public int MultiStartPointDistFunc
    { get { return msPointGen; }
    set { msPointGen = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartPointDistFunc] = value;
    }
    }

    public static int IdxI_MultiStartPointDistFunc
    { get { return idxI_msPointGen; } }

    static int idxI_msPointGen = 29;


    public int MultiStartK1
    { get { return msK1; }
    set { msK1 = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartK1] = value;
    }
    }

    public static int IdxI_MultiStartK1
    {get { return idxI_msK1; }}

    static int idxI_msK1 = 36;


    public int MultiStartK2
    { get { return msK2; }
    set { msK2 = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartK2] = value;
    }
    }

    public static int IdxI_MultiStartK2
    { get { return idxI_msK2; } }

    static int idxI_msK2 = 37;


    public int MultiStartMaxTrialPoints
    { get { return msMaxTrialPoints; }
      set { msMaxTrialPoints = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStartMaxTrialPoints] = value;
      }
    }

    public static int IdxI_MultiStartMaxTrialPoints
    { get { return idxI_msMaxTrialPoints; } }

    static int idxI_msMaxTrialPoints = 32;



    public int MultiStartDistFilter
    { get { return msDistFilter; }
    set { msDistFilter = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartDistFilter] = value;
    }
    }

    public static int IdxI_MultiStartDistFilter
    { get { return idxI_msDistFilter; }}

    static int idxI_msDistFilter = 34;

    public int MultiStartMeritFilter
    { get { return msMeritFilter; }
    set { msMeritFilter = value;

          if (actIOptArray != null)
           actIOptArray[IdxI_MultiStartMeritFilter] = value;
    }
    }

    public static int IdxI_MultiStartMeritFilter
    { get { return idxI_msMeritFilter; }}

    static int idxI_msMeritFilter = 33;

    public double MultiStartDistFactor
    { get { return msDistFactor; }
    set { msDistFactor = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_MultiStartDistFactor] = value;
      }
    }

    public static int IdxD_MultiStartDistFactor
    { get { return idxD_msDistFactor; }}

    static int idxD_msDistFactor = 9;


    public int MultiStartBasinOverlap
    { get { return msBasinOverlap; }
    set { msBasinOverlap = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartBasinOverlap] = value;
    }
    }

    public static int IdxI_MultiStartBasinOverlap
    { get { return idxI_msBasinOverlap; } }

    static int idxI_msBasinOverlap = 35;


    public double MultiStartBasinDecrease
    { get { return msBasinDecrease; }
    set { msBasinDecrease = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_MultiStartBasinDecrease] = value;
    }
    }

    public static int IdxD_MultiStartBasinDecrease
    { get { return idxD_msBasinDecrease; }}

    static int idxD_msBasinDecrease = 10;


    public double MultiStartThresholdDecrease
    { get { return msThresholdDecr; }
    set { msThresholdDecr = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_MultiStartThresholdDecrease] = value;
     }
    }

    public static int IdxD_MultiStartThresholdDecrease
    { get { return idxD_msThresholdDecr; }}

    static int idxD_msThresholdDecr = 11;


    public int MultiStartCompareAlg
    { get { return msCompareAlg; }
    set { msCompareAlg = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartCompareAlg] = value;
    }
    }

    public static int IdxI_MultiStartCompareAlg
    {get { return idxI_msCompareAlg; }}

    static int idxI_msCompareAlg = 39;


    public double MultiStartCompareTol
    { get { return msCompareTol; }
    set { msCompareTol = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_MultiStartCompareTol] = value;
    }
    }

    public static int IdxD_MultiStartCompareTol
    { get { return idxD_msCompareTol; } }

    static int idxD_msCompareTol = 12;


    public int MultiStartMaxSolverNoImprove
    { get { return msMaxSolverCallNoImp; }
    set { msMaxSolverCallNoImp = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartMaxSolverNoImprove] = value;
    }
    }

    public static int IdxI_MultiStartMaxSolverNoImprove
    { get { return idxI_msMaxSolverCallNoImp; } }

    static int idxI_msMaxSolverCallNoImp = 27;


    public int MultiStartWaitCycle
    { get { return msWaitCycle; }
    set { msWaitCycle = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartWaitCycle] = value;
    }
    }

    public static int IdxI_MultiStartWaitCycle
    { get { return idxI_msWaitCycle; }}

    static int idxI_msWaitCycle = 38;


    public int MultiStartMaxSolverTime
    { get { return msMaxSolverTime; }
    set { msMaxSolverTime = value;

          if (actIOptArray != null)
            actIOptArray[IdxI_MultiStartMaxSolverTime] = value;
      }
    }

    public static int IdxI_MultiStartMaxSolverTime
    { get { return idxI_msMaxSolverTime; } }

    static int idxI_msMaxSolverTime = 26;


    public int MultiStartLinearMerit
    { get { return msLinearMerit; }
      set { msLinearMerit = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStartLinearMerit] = value;
      }
    }

    public static int IdxI_MultiStartLinearMerit
    { get { return idxI_msLinearMerit; } }

    static int idxI_msLinearMerit = 40;


    public int MultiStartShowPlot
    { get { return msShowPlot; }
      set { msShowPlot = value;

            if (actIOptArray != null)
              actIOptArray[IdxI_MultiStartShowPlot] = value;
      }
    }

    public static int IdxI_MultiStartShowPlot
    { get { return idxI_msShowPlot; } }

    static int idxI_msShowPlot = 41;


    public double MultiStartMinPlotValue
    { get { return msMinPlotValue; }
    set { msMinPlotValue = value;

          if (actDOptArray != null)
            actDOptArray[IdxD_MultiStartMinPlotValue] = value;
    }
    }

    public static int IdxD_MultiStartMinPlotValue
    { get { return idxD_msMinPlotValue; } }

    static int idxD_msMinPlotValue = 13;


    public double MultiStartYAxisMinFixed
    { get { return msYAxisMinFixed; }
      set { msYAxisMinFixed = value;

            if (actDOptArray != null)
              actDOptArray[IdxD_MultiStartYAxisMinFixed] = value;
      }
    }

    public static int IdxD_MultiStartYAxisMinFixed
    { get { return idxD_msYAxisMinFixed; } }

    static int idxD_msYAxisMinFixed = 14;


    public double MultiStartYAxisMinValue
    { get { return msYAxisMinValue; }
      set { msYAxisMinValue = value;

            if (actDOptArray != null)
              actDOptArray[IdxD_MultiStartYAxisMinValue] = value;
      }
    }

    public static int IdxD_MultiStartYAxisMinValue
    { get { return idxD_msYAxisMinValue; } }

    static int idxD_msYAxisMinValue = 15;

    public static int IntOptArrayLength
    { get { return IOPT_ARRAY_SIZE; } }

    public static int DbleOptArrayLength
    { get { return DOPT_ARRAY_SIZE; } }

    /***********  Display Options *************/

    public void Display(StreamWriter os)
    {
      /*
       * These are the current default values of options which may have been overwritten
       */

      os.WriteLine();
      os.WriteLine(Strings.AlgOptionsSummaryTitle);
      os.WriteLine();

      os.WriteLine(" " + string.Format(Strings.ModelNameRoot, LPModelFileStem));
      os.WriteLine(" " + string.Format(Strings.WorkingDir, WorkingDir));
      os.WriteLine(" " + string.Format(Strings.SystemDir, SystemDir));
      os.WriteLine(" " + string.Format(Strings.ModelXMPSname, ModelXMPSname));

      os.WriteLine(" " + string.Format(Strings.BoundUpdateLPRevStrategy, CRMatrixUpdateMode.ToString()));
      os.WriteLine(" "+string.Format(Strings.ConvexRlxReSolveUpdatePassFrequency, ConvexRlxReSolveUpdatePassFrequency));

      os.Write(" "+Strings.AlgConvexRelaxationLP+" = ");
      // Any value other than Primal or Dual, including out-of-range numbers, is reported as
      // Barrier.
      if (LPAlgorithmBaseCR == (int)PimsLpMatrix.eSltnAlg.Primal)
      {
        os.WriteLine(Strings.Primal);
      }
      else if (LPAlgorithmBaseCR == (int)PimsLpMatrix.eSltnAlg.Dual)
      {
        os.WriteLine(Strings.Dual);
      }
      else
      {
        os.WriteLine(Strings.Barrier);
      }

      os.Write(" "+Strings.AlgorithmforBoundUpdateLPs+" = ");
      // As above, anything not Primal or Dual is shown as Barrier.
      if (LPAlgorithmBoundUpdates == (int)PimsLpMatrix.eSltnAlg.Primal)
      {
        os.WriteLine(Strings.Primal);
      }
      else if (LPAlgorithmBoundUpdates == (int)PimsLpMatrix.eSltnAlg.Dual)
      {
        os.WriteLine(Strings.Dual);
      }
      else
      {
        os.WriteLine(Strings.Barrier);
      }

      os.WriteLine(" " + string.Format(Strings.InitialNLPObjBound, InitialNLPObjBound));
      os.WriteLine(" " + string.Format(Strings.IntegrateNLPSolver, IntegrateNLPSolver));
      os.WriteLine(" " + string.Format(Strings.PerformInitialNLPSolution, PerformInitialNLPSolution));

      os.WriteLine(" " + string.Format(Strings.NLPResolveTolerance, NLPResolveTolerance));

      os.WriteLine(" " + string.Format(Strings.UpdateNLPwithValues, UpdateNLPwithValues));
      os.WriteLine(" " + string.Format(Strings.UpdateNLPwithBounds, UpdateNLPwithBounds));
      os.WriteLine(" " + string.Format(Strings.NLPReSolveUpdatePassFrequency, NLPReSolveUpdatePassFrequency));

      os.WriteLine(" " + string.Format(Strings.ConvexRlxReSolveUpdatePassFrequency, ConvexRlxReSolveUpdatePassFrequency));

      os.WriteLine(" " + string.Format(Strings.ReWriteXmpsAtSolution, ReWriteXmpsAtSolution));

      os.WriteLine(" " + string.Format(Strings.LPBoundUpdateObjRelaxFactor, LPBoundUpdateObjRelaxFactor));
      os.WriteLine(" " + string.Format(Strings.LPBoundViolationTol, LPBoundViolationTol));

      os.WriteLine(" " + string.Format(Strings.MultiPassStopTolerance, MultiPassStopTolerance));
      os.WriteLine(" " + string.Format(Strings.OptimalityGapStopTolerance, OptimalityGapStopTolerance));

      os.WriteLine(" " + string.Format(Strings.RelativeDeltaCRObjValTol, RelativeDeltaCRObjValTol));
      os.WriteLine(" " + string.Format(Strings.RelativeDeltaSuccCRObjValTol, RelativeDeltaSuccCRObjValTol));
      os.WriteLine(" " + string.Format(Strings.NumPassBeforeCRObjDeltaCheck, NumPassBeforeCRObjDeltaCheck));

      os.WriteLine(" " + string.Format(Strings.PostCRInactiveRLTAnalysisRepeat, PostCRInactiveRLTAnalysisRepeat));
      os.WriteLine(" " + string.Format(Strings.PerformInactiveRLTAnalysisAfterEachBndUpdate, PerformInactiveRLTAnalysisAfterEachBndUpdate));
      os.WriteLine(" " + string.Format(Strings.RLTviolationTestStrict, RLTviolationTestStrict));
      os.WriteLine(" " + string.Format(Strings.CEviolationTestStrict, CEviolationTestStrict));
      os.WriteLine(" " + string.Format(Strings.CRselectiveCEdeactivation, CRselectiveCEdeactivation));

      os.WriteLine(" " + string.Format(Strings.ApplyCRObjUpperBnd, ApplyCRObjUpperBnd));
      os.WriteLine(" " + string.Format(Strings.DefaultCRObjUpperBnd, DefaultCRObjUpperBnd));

      os.WriteLine(" " + string.Format(Strings.CRPartialDeactivationStrategy, CRPartialDeactivationStrategy));

      os.WriteLine(" " + string.Format(Strings.MultiStartStrategy, MultiStartStrategy));
      os.WriteLine(" " + string.Format(Strings.MultiStart1stNLPLimit, MultiStart1stNLPLimit));
      os.WriteLine(" " + string.Format(Strings.MultiStartNon1stNLPLimit, MultiStartNon1stNLPLimit));
      os.WriteLine(" " + string.Format(Strings.MultiStartMaxLocalSave, MultiStartMaxLocalSave));
      os.WriteLine(" " + string.Format(Strings.MultiStartRandSeed, MultiStartRandSeed));
      os.WriteLine(" " + string.Format(Strings.MultiStarVarToRandomize, MultiStarVarToRandomize));
      os.WriteLine(" " + string.Format(Strings.MultiStartPointDistFunc, MultiStartPointDistFunc));
      os.WriteLine(" " + string.Format(Strings.MultiStartK1, MultiStartK1));
      os.WriteLine(" " + string.Format(Strings.MultiStartK2, MultiStartK2));
      os.WriteLine(" " + string.Format(Strings.MultiStartMaxTrialPoints, MultiStartMaxTrialPoints));

      os.WriteLine(" " + string.Format(Strings.MultiStartDistFilter, MultiStartDistFilter));
      os.WriteLine(" " + string.Format(Strings.MultiStartMeritFilter, MultiStartMeritFilter));
      os.WriteLine(" " + string.Format(Strings.MultiStartDistFactor, MultiStartDistFactor));

      os.WriteLine(" " + string.Format(Strings.MultiStartBasinOverlap, MultiStartBasinOverlap));
      os.WriteLine(" " + string.Format(Strings.MultiStartBasinDecrease, MultiStartBasinDecrease));
      os.WriteLine(" " + string.Format(Strings.MultiStartThresholdDecrease, MultiStartThresholdDecrease));

      os.WriteLine(" " + string.Format(Strings.MultiStartCompareAlg, MultiStartCompareAlg));
      os.WriteLine(" " + string.Format(Strings.MultiStartCompareTol, MultiStartCompareTol));

      os.WriteLine(" " + string.Format(Strings.MultiStartLinearMerit, MultiStartLinearMerit));
      os.WriteLine(" " + string.Format(Strings.MultiStartShowPlot, MultiStartShowPlot));

      os.WriteLine(" " + string.Format(Strings.MultiStartMaxSolverNoImprove, MultiStartMaxSolverNoImprove));
      os.WriteLine(" " + string.Format(Strings.MultiStartMaxSolverTime, MultiStartMaxSolverTime));

      os.WriteLine(" " + string.Format(Strings.MultiStartWaitCycle, MultiStartWaitCycle));

      os.WriteLine(" " + string.Format(Strings.MultiStartMinPlotValue, MultiStartMinPlotValue));

      os.WriteLine(" " + string.Format(Strings.MultiStartYAxisMinFixed, MultiStartYAxisMinFixed));
      os.WriteLine(" " + string.Format(Strings.MultiStartYAxisMinValue, MultiStartYAxisMinValue));
      os.WriteLine(" " + string.Format(Strings.LogBoundUpdateMatrixEdits, LogBoundUpdateMatrixEdits));
      os.WriteLine(" " + string.Format(Strings.LogRLTDropping, LogRLTDropping));
      os.WriteLine(" " + string.Format(Strings.TimingsLevel, TimingsLevel));

      // Relies on the bound update controls having been created by a constructor.
      AlgBoundUpdateControls.Display(os);   // Write out also the bound update controls to the screen
    }

    public static int NumIntMultiStartOptionEntries
    { get  { return numIntMSEntries; } }


    public static int NumDblMultiStartOptionEntries
    { get  { return numDblMSEntries; } }

    /// <summary>
    /// These counts are set by hand, not derived from the index fields, so they must be kept in
    /// step when multistart options are added or removed.
    /// </summary>
    static int numIntMSEntries = 18;      // These must be updated if any more options are added above.
    static int numDblMSEntries = 7;
  }
}
