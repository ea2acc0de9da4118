using System;
using PimsGOxlp;
using System.Collections.Generic;
using System.IO;

namespace PimsGOalgorithm
{
  /// <summary>
  /// Responsible for determining which variables will be subjected to bound update methods
  ///   and for determining the order to perform the bound update for each. This list of variables
  ///   is the candidate variable list from which pooling problem variables will be selected to be
  ///   included in the concurrent liner program subproblem.
  ///   </summary>
  public class GPoolAlgBoundUpdControl
  {
    #region Enums
    /// <summary>
    ///   Denotes the priority of the filtering criteria that determine which variables 
    ///       are selected from the candidate list of variables. 
    /// </summary>
    public enum UpdateSelectionFilterType
    {
      /// <summary>
      ///   select variables based upon the largest estimated (relative)
      ///   reduction in bounds
      /// </summary>
      eLargestBndReduction = 0,

      /// <summary>
      ///   select variables with the largest (normalized) contribution to the (linear)
      ///   objective function.
      /// </summary>
      eObjContribution = 1,

      /// <summary>
      ///   select variables based upon their relative bound gradient
      /// </summary>
      eBoundGradient = 2,

      /// <summary>
      ///   all variables currently included in the active relaxed sub-problem 
      ///   will be selected for bound updating. 
      /// </summary>
      eVarsInActiveRLT = 3,

      /// <summary>
      ///   all variable bilinear term variables included in the active relaxed sub-problem 
      ///   with constraints including the variable will be selected for bound updating. 
      /// </summary>
      eVarsInActiveRLTandCE = 4,

      /// <summary>
      ///   only quality type variables will be selected for bound updating. 
      /// </summary>
      eQVarsOnly = 5,

      /// <summary>
      ///   only flow type variables will be selected for bound updating. 
      /// </summary>
      eFlowVarsOnly = 6,

      /// <summary>
      ///   only "bilinear product" variables will be selected for bound updating. 
      /// </summary>
      eQSPGVarsOnly = 7,
    }
    #endregion Enums

    #region Constructors
    /// <summary>
    /// Constructs a GPoolAlgBoundUpdControl.
    /// </summary>
    public GPoolAlgBoundUpdControl()
    {
      // make sure the culture information is correct
      System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

      // The arrays must exist before PopulateInternalDefaultArrays runs, because every setter
      // writes its value into the active array only when that array is not null. The lengths come
      // from the static index chain: 20 int slots (indices 0 to 19) and 4 double slots (indices 0
      // to 3).
      defIOptArray = new int[IntOptArrayLength];
      defDOptArray = new double[DbleOptArrayLength];

      PopulateInternalDefaultArrays();
      // The cache copies the arrays element by element. Later writes through the setters do not
      // reach it, so RestoreInitialParams can still return to these values.
      CacheInitialArrays(defIOptArray, defDOptArray);
    }

    /// <summary>
    /// Constructs a GPoolAlgBoundUpdControl.
    /// </summary>
    public GPoolAlgBoundUpdControl(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray,
      double[] dblDefOptArray)
    { 
      // make sure the culture information is correct
      System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

      // The caller keeps ownership of all four arrays. Setters on this object write straight into
      // the active arrays that are passed here, so those changes are visible to the caller.
      SetActiveAndDefaultOptionsArrays(intOptArray, intDefOptArray, dblOptArray, dblDefOptArray);
    }
    #endregion Constructors

    #region Public Methods
    /// <summary>
    /// Sets Active and Default option array references.
    /// </summary>
    /// <param name="intOptArray"></param>
    /// <param name="intDefOptArray"></param>
    /// <param name="dblOptArray"></param>
    /// <param name="dblDefOptArray"></param>
    public void SetActiveAndDefaultOptionsArrays(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray,
      double[] dblDefOptArray)
    {
      // The default arrays are stored as references, not copies. SetParamsToDefaults reads
      // whatever they hold at the time it is called.
      defIOptArray = intDefOptArray;
      defDOptArray = dblDefOptArray;
      SetActiveOptionsArrays(intOptArray, dblOptArray);
      // The cache is taken after SetActiveOptionsArrays has written the values back into the
      // active arrays. The values are unchanged, because they were read from those same slots.
      // Passing null arrays throws here, or earlier in SetOptionsFromArrays.
      CacheInitialArrays(actIOptArray, actDOptArray);
    }

    /// <summary>
    /// Sets reference to the active option arrays.
    /// </summary>
    /// <param name="intOptArray"></param>
    /// <param name="dblOptArray"></param>
    public void SetActiveOptionsArrays(int[] intOptArray, double[] dblOptArray)
    {
      actDOptArray = dblOptArray;
      actIOptArray = intOptArray;

      // This loads the option values from the new arrays and writes each one back to its own slot.
      // A null array, or one shorter than IntOptArrayLength or DbleOptArrayLength, throws on the
      // first access.
      SetOptionsFromArrays(actIOptArray, actDOptArray);
    }

    /// <summary>
    /// Gets a reference to the active int option array.
    /// </summary>
    public int[] ActiveIntOptionsArray
    {
      get
      {
        return actIOptArray;
      }
    }

    /// <summary>
    /// Gets a reference to the active double option array.
    /// </summary>
    public double[] ActiveDbleOptionsArray
    {
      get
      {
        return actDOptArray;
      }
    }

    /// <summary>
    /// Gets a reference to the default int option array.
    /// </summary>
    public int[] DefaultIntOptionsArray
    {
      get
      {
        return defIOptArray;
      }
    }

    /// <summary>
    /// Gets a reference to the default double option array.
    /// </summary>
    public double[] DefaultDbleOptionsArray
    {
      get
      {
        return defDOptArray;
      }
    }

    /// <summary>
    /// Set the values in the internal options variables from the option arrays.
    /// </summary>
    public void SetOptionsFromArrays()
    {
      // The method silently does nothing until both active arrays have been set. This avoids a
      // NullReferenceException on an instance whose arrays were never assigned.
      if ((actDOptArray == null) || (actIOptArray == null))
      { return; }

      SetOptionsFromArrays(actIOptArray, actDOptArray);
    }

    /// <summary>
    /// Each value goes through its public setter, so it is mirrored into the active arrays; the
    /// source arrays may be the active arrays themselves. A flag is true only when its slot holds
    /// exactly 1. For example, a slot holding 2 or -1 reads back as false and is then stored as 0.
    /// The enum cast does not range-check: an out-of-range int becomes an undefined
    /// UpdateSelectionFilterType value.
    /// </summary>
    private void SetOptionsFromArrays(int[] ioptArray, double[] doptArray)
    {
      NumberBoundUpdatePasses = ioptArray[IdxI_NumberBoundUpdatePasses];
      MaxCandidateVarListSizePct = ioptArray[IdxI_MaxCandidateVarListSizePct];
      MaxCandidateVarListSize = ioptArray[IdxI_MaxCandidateVarListSize];
      // The int slot is cast straight to the enum. The slot values must match the numeric values
      // of UpdateSelectionFilterType (0 to 7).
      FilterCriterionPriority = (UpdateSelectionFilterType)ioptArray[IdxI_FilterCriterionPriority];

      CombineUpdateSelectionCriteria = ioptArray[IdxI_CombineUpdateSelectionCriteria] == 1;
      PadActiveSelectionListToMax = ioptArray[IdxI_PadActiveSelectionListToMax] == 1;
      UpdatePassScreenAll = ioptArray[IdxI_UpdatePassScreenAll] == 1;
      UpdatePassScreenPURC = ioptArray[IdxI_UpdatePassScreenPURC] == 1;
      UpdatePassScreenSELL = ioptArray[IdxI_UpdatePassScreenSELL] == 1;
      UpdatePassScreenSxxx = ioptArray[IdxI_UpdatePassScreenSxxx] == 1;
      UpdatePassScreenWvar = ioptArray[IdxI_UpdatePassScreenWvar] == 1;

      OriginalModeCandidateList = ioptArray[IdxI_OriginalModeCandidateList] == 1;
      DropInactiveNRLT = ioptArray[IdxI_DropInactiveNRLT] == 1;
      DropInactiveLRLT = ioptArray[IdxI_DropInactiveLRLT] == 1;
      PerformDetailedQualityBoundUpdates = ioptArray[IdxI_PerformDetailedQualityBoundUpdates] == 1;
      QualBndIncidFlowsInCandList = ioptArray[IdxI_QualBndIncidFlowsInCandList] == 1;
      RLTDroppingCEstrategy = ioptArray[IdxI_RLTDroppingCEstrategy];
      IncludeMRLTVarsAsCandidates = ioptArray[IdxI_IncludeMRLTVarsAsCandidates] == 1;
      RefreshActiveRLTVarCandListEachPass = ioptArray[IdxI_RefreshActiveRLTVarCandListEachPass] == 1;
      RefreshActiveRLTConstraintSetBndUpd = ioptArray[IdxI_RefreshActiveRLTConstraintSetBndUpd] == 1;

      LargestBndReductionCriterionThreshold = doptArray[IdxD_LargestBndReductionCriterionThreshold];
      ObjContributionCriterionThreshold = doptArray[IdxD_ObjContributionCriterionThreshold];
      MinBoundRangeCriterionThreshold = doptArray[IdxD_MinBoundRangeCriterionThreshold];
      BoundGradientCriterionThreshold = doptArray[IdxD_BoundGradientCriterionThreshold];
    }

    /// <summary>
    /// This copies the field initializers into the default arrays. The active arrays are first
    /// pointed at the defaults. Each self-assignment then runs a setter, and the setter stores the
    /// field's initial value into its slot. Removing a line leaves that slot at 0. For example,
    /// NumberBoundUpdatePasses would then read 0 instead of 20 after a restore.
    /// </summary>
    private void PopulateInternalDefaultArrays()
    {
      // switch the active options arrays to the defaults and then repopulate
      int[] ioptArray = actIOptArray;
      double[] doptArray = actDOptArray;
      actIOptArray = defIOptArray;
      actDOptArray = defDOptArray;

      // repopulate the arrays with their internal default values
      NumberBoundUpdatePasses = NumberBoundUpdatePasses;
      MaxCandidateVarListSizePct = MaxCandidateVarListSizePct;
      MaxCandidateVarListSize = MaxCandidateVarListSize;
      FilterCriterionPriority = FilterCriterionPriority;

      CombineUpdateSelectionCriteria = CombineUpdateSelectionCriteria;
      PadActiveSelectionListToMax = PadActiveSelectionListToMax;
      UpdatePassScreenAll = UpdatePassScreenAll;
      UpdatePassScreenPURC = UpdatePassScreenPURC;
      UpdatePassScreenSELL = UpdatePassScreenSELL;
      UpdatePassScreenSxxx = UpdatePassScreenSxxx;
      UpdatePassScreenWvar = UpdatePassScreenWvar;

      OriginalModeCandidateList = OriginalModeCandidateList;
      DropInactiveNRLT = DropInactiveNRLT;
      DropInactiveLRLT = DropInactiveLRLT;
      PerformDetailedQualityBoundUpdates = PerformDetailedQualityBoundUpdates;
      QualBndIncidFlowsInCandList = QualBndIncidFlowsInCandList;
      RLTDroppingCEstrategy = RLTDroppingCEstrategy;
      IncludeMRLTVarsAsCandidates = IncludeMRLTVarsAsCandidates;
      RefreshActiveRLTVarCandListEachPass = RefreshActiveRLTVarCandListEachPass;
      RefreshActiveRLTConstraintSetBndUpd = RefreshActiveRLTConstraintSetBndUpd;

      LargestBndReductionCriterionThreshold = LargestBndReductionCriterionThreshold;
      ObjContributionCriterionThreshold = ObjContributionCriterionThreshold;
      MinBoundRangeCriterionThreshold = MinBoundRangeCriterionThreshold;
      BoundGradientCriterionThreshold = BoundGradientCriterionThreshold;
      actIOptArray = ioptArray;
      actDOptArray = doptArray;
    }

    /// <summary>
    /// Both arrays must be non-null. The copies are sized from the given arrays rather than from
    /// the static lengths.
    /// </summary>
    private void CacheInitialArrays(int[] intOptArray, double[] dblOptArray)
    {
      initialIOptArrayCache = new int[intOptArray.Length];
      initialDOptArrayCache = new double[dblOptArray.Length];

      intOptArray.CopyTo(initialIOptArrayCache, 0);
      dblOptArray.CopyTo(initialDOptArrayCache, 0);
    }

    /// <summary>
    /// Restores the options with the initial set of options.
    /// </summary>
    public void RestoreInitialParams()
    {
      // Values are read from the cache and written only into the active arrays, never back into
      // the cache. Restoring can therefore be repeated and always gives the same values.
      // PimsQualBndTableauFileSpec is not part of the arrays, so it is not restored.
      SetOptionsFromArrays(initialIOptArrayCache, initialDOptArrayCache);
    }

    /// <summary>
    /// Sets the active settings to the default settings.
    /// </summary>
    public void SetParamsToDefaults()
    {
      // Reads the current contents of the default arrays.
      SetOptionsFromArrays(defIOptArray, defDOptArray);
    }
    #endregion Public Methods

    #region Properties
    /// <summary>
    /// Every option setter below follows the same pattern. It updates the field and, when the
    /// matching active array exists, stores the value at that option's fixed index. Booleans are
    /// stored as 1 or 0, and the enum is stored as its int value.
    /// </summary>
    private int numBoundUpdatePasses = 20;
    /// <summary>
    /// Gets or sets the number of bound updating passes to make over the candidate list.
    /// </summary>
    public int NumberBoundUpdatePasses
    {
      get
      {
        return numBoundUpdatePasses;
      }
      set
      {
        numBoundUpdatePasses = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_numBoundUpdatePasses] = value; }
      }
    }

    /// <summary>
    /// Gets or sets the maximum size of the candidate variable list as a percentage.
    /// </summary>
    private int maxCandVarsInListPct = 100;
    public int MaxCandidateVarListSizePct
    {
      get
      {
        return maxCandVarsInListPct;
      }
      set
      {
        maxCandVarsInListPct = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_maxCandVarsInListPct] = value; }
      }
    }

    /// <summary>
    /// Gets or sets the maximum number of candidate variables in each pass of the candidate variable list.
    /// </summary>
    private int maxCandVarsInList;
    public int MaxCandidateVarListSize
    {
      get
      {
        return maxCandVarsInList;
      }
      set
      {
        maxCandVarsInList = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_maxCandVarsInList] = value; }
      }
    }

    /// <summary>
    /// Gets or sets the priority of the filtering criterion that determine which varaibles are selected
    ///       from the candidate list of variables. Note: this property becomes the highest priority 
    ///       criterion if <see cref="CombineUpdateSelectionCriteria"/> is true.
    /// </summary>
    private UpdateSelectionFilterType updateSelection1stPriority = UpdateSelectionFilterType.eVarsInActiveRLT;
    public UpdateSelectionFilterType FilterCriterionPriority
    {
      get
      {
        return updateSelection1stPriority;
      }
      set
      {
        updateSelection1stPriority = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_updateSelection1stPriority] = (int)value; }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not the selection criteria are combined as
    ///     opposed to being used in a hierarchical manner. 
    /// </summary>
    private bool combineSelectionCriteria;
    public bool CombineUpdateSelectionCriteria
    {
      get
      {
        return combineSelectionCriteria;
      }
      set
      {
        combineSelectionCriteria = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_combineSelectionCriteria] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not the active tightening list should
    ///     be padded to its maximum size based upon high priority criteria.
    /// </summary>
    private bool padActiveList;
    public bool PadActiveSelectionListToMax
    {
      get
      {
        return padActiveList;
      }
      set
      {
        padActiveList = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_padActiveList] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to perform the screening 
    ///    related to all 
    /// </summary>
    private bool ScreeningUpdateAll = true;
    public bool UpdatePassScreenAll
    {
      get
      {
        return ScreeningUpdateAll;
      }
      set
      {
        ScreeningUpdateAll = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_ScreeningUpdateAll] = value ? 1 : 0; }
      }
    }

    private bool ScreeningUpdatePURCi = true;
    public bool UpdatePassScreenPURC
    {
      get
      {
        return ScreeningUpdatePURCi;
      }
      set
      {
        ScreeningUpdatePURCi = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_ScreeningUpdatePURCi] = value ? 1 : 0; }
      }
    }

    private bool ScreeningUpdateSELLi = true;
    public bool UpdatePassScreenSELL
    {
      get
      {
        return ScreeningUpdateSELLi;
      }
      set
      {
        ScreeningUpdateSELLi = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_ScreeningUpdateSELLi] = value ? 1 : 0; }
      }
    }

    private bool ScreeningUpdateSxxxi = true;
    public bool UpdatePassScreenSxxx
    {
      get
      {
        return ScreeningUpdateSxxxi;
      }
      set
      {
        ScreeningUpdateSxxxi = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_ScreeningUpdateSxxxi] = value ? 1 : 0; }
      }
    }

    private bool ScreeningUpdateWvars = true;
    public bool UpdatePassScreenWvar
    {
      get
      {
        return ScreeningUpdateWvars;
      }
      set
      {
        ScreeningUpdateWvars = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_ScreeningUpdateWvars] = value ? 1 : 0; }
      }
    }


    /// <summary>
    ///   Gets or sets the threshold value considered when using
    ///         <see cref="UpdateSelectionFilterType.eLargestBndReduction"/> filtering. [0,1]
    /// </summary>
    private double largestBndReductionThresh;
    public double LargestBndReductionCriterionThreshold
    {
      get
      {
        return largestBndReductionThresh;
      }
      set
      {
        largestBndReductionThresh = value;
        if (actDOptArray != null)
        { actDOptArray[idxD_largestBndReductionThresh] = value; }
      }
    }

    /// <summary>
    ///   Gets or sets the threshold value considered when using
    ///         <see cref="UpdateSelectionFilterType.eObjContribution"/> filtering. [0,1]
    /// </summary>
    private double objContributionThresh;
    public double ObjContributionCriterionThreshold
    {
      get
      {
        return objContributionThresh;
      }
      set
      {
        objContributionThresh = value;
        if (actDOptArray != null)
        { actDOptArray[idxD_objContributionThresh] = value; }
      }
    }


    /// <summary>
    ///   Gets or sets the minimum variable range threshold value to consider when bounds
    ///     are being updated and when using <see cref="UpdateSelectionFilterType.eLargestBndReduction"/> 
    ///     filtering. [0,..]
    /// </summary>
    private double boundRangeThresh;
    public double MinBoundRangeCriterionThreshold
    {
      get
      {
        return boundRangeThresh;
      }
      set
      {
        boundRangeThresh = value;
        if (actDOptArray != null)
        { actDOptArray[idxD_boundRangeThresh] = value; }
      }
    }

    /// <summary>
    ///   Gets or sets the threshold relative bound gradient value to consider when bound
    ///     tightening and when using <see cref="UpdateSelectionFilterType.eBoundGradient"/> 
    ///     filtering. [0,..]
    /// </summary>
    private double boundGradientThresh;
    public double BoundGradientCriterionThreshold
    {
      get
      {
        return boundGradientThresh;
      }
      set
      {
        boundGradientThresh = value;
        if (actDOptArray != null)
        { actDOptArray[idxD_boundGradientThresh] = value; }
      }
    }



    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to use original algorithm mode
    ///       when defining the candidate variable list for updating bounds. 
    /// </summary>
    private bool origCandidateListMode;
    public bool OriginalModeCandidateList
    {
      get
      {
        return origCandidateListMode;
      }
      set
      {
        origCandidateListMode = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_origCandidateListMode] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to pass along the list of 
    ///   bilinear term variables or alter the candidate variable list to retain only active
    ///   variables as candidates for bound updates. 
    /// </summary>
    private bool passDropInactiveNRLT;
    public bool DropInactiveNRLT
    {
      get
      {
        return passDropInactiveNRLT;
      }
      set
      {
        passDropInactiveNRLT = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_passDropInactiveNRLT] = value ? 1 : 0; }
      }
    }

    private bool passDropInactiveLRLT = true;
    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to pass along the list of 
    ///   products (of single-unit capacity) or alter the candidate variable list to retain only active
    ///   variables as candidates for bound updates. 
    /// </summary>
    public bool DropInactiveLRLT
    {
      get
      {
        return passDropInactiveLRLT;
      }
      set
      {
        passDropInactiveLRLT = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_passDropInactiveLRLT] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to perform detailed quality
    ///    variable bound updates (as opposed to lower/upper bound updates for each
    ///    pool quality variable).
    /// </summary>
    private bool qualityVarBoundDetailed;
    public bool PerformDetailedQualityBoundUpdates
    {
      get
      {
        return qualityVarBoundDetailed;
      }
      set
      {
        qualityVarBoundDetailed = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_qualityVarBoundDetailed] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// This option lives only in the field. It is not stored in any options array, so it is not
    /// affected by RestoreInitialParams, SetParamsToDefaults or the array constructor. It stays
    /// null until it is set, and Display then prints an empty value.
    /// </summary>
    private string pimsQualBndTableaufile;
    /// <summary>
    /// Gets or sets the pims tableau file to use for performing quality variable bound updates.
    /// </summary>
    public string PimsQualBndTableauFileSpec
    {
      get
      {
        return pimsQualBndTableaufile;
      }
      set
      {
        pimsQualBndTableaufile = value;
      }
    }

    private bool qualBndFlowVarsAreCandidates = true;
    /// <summary>
    /// Gets or sets a boolean value indicating whether or not the flow variables incident to
    ///    quality bound updates are included in the candidate list.
    /// </summary>
    public bool QualBndIncidFlowsInCandList
    {
      get
      {
        return qualBndFlowVarsAreCandidates;
      }
      set
      {
        qualBndFlowVarsAreCandidates = value;
        if (actIOptArray != null)
        {
          actIOptArray[idxI_qualBndFlowVarsAreCandidates] = value ? 1 : 0;
        }
      }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether or not to include relaxed RLT variables
    /// that are not bilinear products in the pools as candidates for bound updates.
    /// </summary>
    private bool includeMRLTblsVarsAsCandidates;
    public bool IncludeMRLTVarsAsCandidates
    {
      get
      {
        return includeMRLTblsVarsAsCandidates;
      }
      set
      {
        includeMRLTblsVarsAsCandidates = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_includeMRLTblsVarsAsCandidates] = value ? 1 : 0; }
      }
    }

    /// <summary>
    /// Stored unchanged as an int. The setter and SetOptionsFromArrays do not validate its range.
    /// </summary>
    private int bndUpdRLTdroppingCEstrategy = 1;
    /// <summary>
    /// Gets or sets the RLT constraint dropping method.
    /// </summary>
    public int RLTDroppingCEstrategy
    {
      get
      {
        return bndUpdRLTdroppingCEstrategy;
      }
      set
      {
        bndUpdRLTdroppingCEstrategy = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_bndUpdRLTdroppingCEstrategy] = value; }
      }
    }

    private bool refreshActiveRLTVarCandList = false;
    /// <summary>
    /// Gets or sets a boolean indicating whether or not the active RLT constraint variable 
    ///    candidate list should be refreshed each pass of bound update attempts.
    /// </summary>
    public bool RefreshActiveRLTVarCandListEachPass
    {
      get
      {
        return refreshActiveRLTVarCandList;
      }
      set
      {
        refreshActiveRLTVarCandList = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_refreshActiveRLTVarCandList] = value ? 1 : 0; }
      }
    }

    private bool refreshActiveRLTConstraintsinBU = false;
    /// <summary>
    /// Gets or sets a boolean indicating whether or not the active RLT constraint
    ///    candidate list should be refreshed each pass of bound update attempts.
    /// </summary>
    public bool RefreshActiveRLTConstraintSetBndUpd
    {
      get
      {
        return refreshActiveRLTConstraintsinBU;
      }
      set
      {
        refreshActiveRLTConstraintsinBU = value;
        if (actIOptArray != null)
        { actIOptArray[idxI_refreshActiveRLTConstraintsinBU] = value ? 1 : 0; }
      }
    }
    #endregion Properties

    #region Output
    /// <summary>
    ///   Outputs a string description of this object to the 
    ///     indicated output stream.
    ///     </summary> 
    ///     <param name="os">
    ///       A string describing this class is output to this stream.
    ///       </param> 
    public void Display(System.IO.StreamWriter os)
    {
      // Writes one "name = value" line per option under a title line. Booleans and the enum are
      // printed with their default ToString text.
      os.WriteLine();
      os.WriteLine(Strings.AlgorithmBoundSummaryTitle);
      os.WriteLine();

      // display the parameters that describe the candidate bound updating list composition
      os.WriteLine(" " + Strings.NumberBoundUpdatePasses + " = " + NumberBoundUpdatePasses);
      os.WriteLine(" " + Strings.MaxCandidateVarListSizePct + " = " + MaxCandidateVarListSizePct);
      os.WriteLine(" " + Strings.MaxCandidateVarListSize + " = " + MaxCandidateVarListSize);
      os.WriteLine(" " + Strings.FilterCriterionPriority + " = " +
        FilterCriterionPriority);
      os.WriteLine(" " + Strings.CombineUpdateSelectionCriteria + " = " +
        CombineUpdateSelectionCriteria);
      os.WriteLine(" " + Strings.PadActiveSelectionListToMax + " = " +
        PadActiveSelectionListToMax);

      os.WriteLine(" " + Strings.RefreshActiveRLTVarCandListEachPass + " = " +
        RefreshActiveRLTVarCandListEachPass);
      os.WriteLine(" " + Strings.RefreshActiveRLTConstraintSetBndUpd + " = " +
        RefreshActiveRLTConstraintSetBndUpd);
      
      // now the thresholds
      os.WriteLine(" " + Strings.LargestBndReductionCriterionThreshold + " = " +
        LargestBndReductionCriterionThreshold);
      os.WriteLine(" " + Strings.ObjContributionCriterionThreshold + " = " +
        ObjContributionCriterionThreshold);
      os.WriteLine(" " + Strings.MinBoundRangeCriterionThreshold + " = " +
        MinBoundRangeCriterionThreshold);

      // now the detail attempted bound update parameters
      os.WriteLine(" " + Strings.PerformDetailedQualityBoundUpdates + " = " +
        PerformDetailedQualityBoundUpdates);
      os.WriteLine(" " + Strings.PimsQualBndTableauFileSpec + " = " +
        PimsQualBndTableauFileSpec);
      os.WriteLine(" " + Strings.QualBndIncidFlowsInCandList + " = " +
        QualBndIncidFlowsInCandList);

      // now the screening parameters
      os.WriteLine(" " + Strings.UpdatePassScreenAll + " = " + UpdatePassScreenAll);
      os.WriteLine(" " + Strings.UpdatePassScreenPURC + " = " + UpdatePassScreenPURC);
      os.WriteLine(" " + Strings.UpdatePassScreenSELL + " = " + UpdatePassScreenSELL);
      os.WriteLine(" " + Strings.UpdatePassScreenSxxx + " = " + UpdatePassScreenSxxx);
      os.WriteLine(" " + Strings.UpdatePassScreenWvar + " = " + UpdatePassScreenWvar);

      os.WriteLine(" " + Strings.DropInactiveLRLT + " = " +
        DropInactiveLRLT);
      os.WriteLine(" " + Strings.DropInactiveNRLT + " = " +
        DropInactiveNRLT);
      os.WriteLine(" " + Strings.OriginalModeCandidateList + " = " +
        OriginalModeCandidateList);
      os.WriteLine(" " + Strings.IncludeMRLTVarsAsCandidates + " = " +
        IncludeMRLTVarsAsCandidates);
      os.WriteLine(" " + Strings.RLTDroppingCEstrategy + " = " +
        RLTDroppingCEstrategy);

      os.WriteLine();
    }
    #endregion Output

    #region Member Variables
    // the default, active and initially cached options arrays
    private int[] defIOptArray;
    private double[] defDOptArray;
    private int[] actIOptArray;
    private double[] actDOptArray;
    private int[] initialIOptArrayCache;
    private double[] initialDOptArrayCache;

    #region Static Options Members
    // the array indices used to store the int options
    private static int idxI_numBoundUpdatePasses = 0;
    private static int idxI_maxCandVarsInListPct = idxI_numBoundUpdatePasses + 1;
    private static int idxI_maxCandVarsInList = idxI_maxCandVarsInListPct + 1;

    private static int idxI_ScreeningUpdateAll = idxI_maxCandVarsInList + 1;
    private static int idxI_ScreeningUpdatePURCi = idxI_ScreeningUpdateAll + 1;
    private static int idxI_ScreeningUpdateSELLi = idxI_ScreeningUpdatePURCi + 1;
    private static int idxI_ScreeningUpdateSxxxi = idxI_ScreeningUpdateSELLi + 1;
    private static int idxI_ScreeningUpdateWvars = idxI_ScreeningUpdateSxxxi + 1;

    private static int idxI_updateSelection1stPriority = idxI_ScreeningUpdateWvars + 1;
    private static int idxI_combineSelectionCriteria = idxI_updateSelection1stPriority + 1;
    private static int idxI_padActiveList = idxI_combineSelectionCriteria + 1;
    private static int idxI_origCandidateListMode = idxI_padActiveList + 1;
    private static int idxI_passDropInactiveNRLT = idxI_origCandidateListMode + 1;
    private static int idxI_passDropInactiveLRLT = idxI_passDropInactiveNRLT + 1;
    private static int idxI_qualityVarBoundDetailed = idxI_passDropInactiveLRLT + 1;
    private static int idxI_qualBndFlowVarsAreCandidates = idxI_qualityVarBoundDetailed + 1;
    private static int idxI_includeMRLTblsVarsAsCandidates = idxI_qualBndFlowVarsAreCandidates + 1;
    private static int idxI_bndUpdRLTdroppingCEstrategy = idxI_includeMRLTblsVarsAsCandidates + 1;
    private static int idxI_refreshActiveRLTVarCandList = idxI_bndUpdRLTdroppingCEstrategy + 1;
    private static int idxI_refreshActiveRLTConstraintsinBU = idxI_refreshActiveRLTVarCandList + 1;
    /// <summary>
    /// The int array length is always the last int index plus one, 20 with the current list. Any
    /// new int option must be chained in before this line.
    /// </summary>
    private static int ioptArrayLength = idxI_refreshActiveRLTConstraintsinBU + 1;

    // the double options array indices used to store the double attaribute options
    private static int idxD_largestBndReductionThresh = 0;
    private static int idxD_objContributionThresh = idxD_largestBndReductionThresh + 1;
    private static int idxD_boundRangeThresh = idxD_objContributionThresh + 1;
    private static int idxD_boundGradientThresh = idxD_boundRangeThresh + 1;
    /// <summary>
    /// Four double options give a length of 4.
    /// </summary>
    private static int doptArrayLength = idxD_boundGradientThresh + 1;
    #endregion Static Options Members

    /// <summary>
    /// Gets the active length of the integer options array.
    /// </summary>
    public static int IntOptArrayLength
    {
      // Callers use this length to size int arrays that they pass to the array constructor or to
      // SetActiveOptionsArrays.
      get
      {
        return ioptArrayLength;
      }
    }

    /// <summary>
    /// Gets the active length of the double options array.
    /// </summary>
    public static int DbleOptArrayLength
    {
      get
      {
        return doptArrayLength;
      }
    }

    /// <summary>
    /// Gets the active index for the NumberBoundUpdatePasses parameter.
    /// </summary>
    public static int IdxI_NumberBoundUpdatePasses
    {
      // The public index getters let callers fill or read an options array at the same positions
      // this class uses.
      get
      {
        return idxI_numBoundUpdatePasses;
      }
    }

    /// <summary>
    /// Gets the active index for the MaxCandidateVarListSizePct parameter.
    /// </summary>
    public static int IdxI_MaxCandidateVarListSizePct
    {
      get
      {
        return idxI_maxCandVarsInListPct;
      }
    }

    /// <summary>
    /// Gets the active index for the MaxCandidateVarListSize parameter.
    /// </summary>
    public static int IdxI_MaxCandidateVarListSize
    {
      get
      {
        return idxI_maxCandVarsInList;
      }
    }

    /// <summary>
    /// Gets the active index for the FilterCriterionPriority parameter.
    /// </summary>
    public static int IdxI_FilterCriterionPriority
    {
      get
      {
        return idxI_updateSelection1stPriority;
      }
    }

    /// <summary>
    /// Gets the active index for the CombineUpdateSelectionCriteria parameter.
    /// </summary>
    public static int IdxI_CombineUpdateSelectionCriteria
    {
      get
      {
        return idxI_combineSelectionCriteria;
      }
    }

    /// <summary>
    /// Gets the active index for the PadActiveSelectionListToMax parameter.
    /// </summary>
    public static int IdxI_PadActiveSelectionListToMax
    {
      get
      {
        return idxI_padActiveList;
      }
    }


    /// <summary>
    /// Get's the active index for the UpdatePassScreenAll
    /// </summary>
    public static int IdxI_UpdatePassScreenAll
    {
      get
      {
        return idxI_ScreeningUpdateAll;
      }
    }


    public static int IdxI_UpdatePassScreenPURC
    {
      get
      {
        return idxI_ScreeningUpdatePURCi;
      }
    }

    public static int IdxI_UpdatePassScreenSELL
    {
      get
      {
        return idxI_ScreeningUpdateSELLi;
      }
    }

    public static int IdxI_UpdatePassScreenSxxx
    {
      get
      {
        return idxI_ScreeningUpdateSxxxi;
      }
    }

    public static int IdxI_UpdatePassScreenWvar
    {
      get
      {
        return idxI_ScreeningUpdateWvars;
      }

    }

    /// <summary>
    /// Gets the active index for the LargestBndReductionCriterionThreshold parameter.
    /// </summary>
    public static int IdxD_LargestBndReductionCriterionThreshold
    {
      get
      {
        return idxD_largestBndReductionThresh;
      }
    }

    /// <summary>
    /// Gets the active index for the ObjContributionCriterionThreshold parameter.
    /// </summary>
    public static int IdxD_ObjContributionCriterionThreshold
    {
      get
      {
        return idxD_objContributionThresh;
      }
    }

    /// <summary>
    /// Gets the active index for the MinBoundRangeCriterionThreshold parameter.
    /// </summary>
    public static int IdxD_MinBoundRangeCriterionThreshold
    {
      get
      {
        return idxD_boundRangeThresh;
      }
    }
    /// <summary>
    /// Gets the active index for the BoundGradientCriterionThreshold parameter.
    /// </summary>
    public static int IdxD_BoundGradientCriterionThreshold
    {
      get
      {
        return idxD_boundGradientThresh;
      }
    }

    /// <summary>
    /// Gets the active index for the OriginalModeCandidateList parameter.
    /// </summary>
    public static int IdxI_OriginalModeCandidateList
    {
      get
      {
        return idxI_origCandidateListMode;
      }
    }

    /// <summary>
    /// Gets the active index for the DropInactiveNRLT parameter.
    /// </summary>
    public static int IdxI_DropInactiveNRLT
    {
      get
      {
        return idxI_passDropInactiveNRLT;
      }
    }


    /// <summary>
    /// Gets the active index for the DropInactiveLRLT parameter.
    /// </summary>
    public static int IdxI_DropInactiveLRLT
    {
      get
      {
        return idxI_passDropInactiveLRLT;
      }
    }

    /// <summary>
    /// Gets the active index for the PerformDetailedQualityBoundUpdates parameter.
    /// </summary>
    public static int IdxI_PerformDetailedQualityBoundUpdates
    {
      get
      {
        return idxI_qualityVarBoundDetailed;
      }
    }

    /// <summary>
    /// Gets the active index for the QualBndIncidFlowsInCandList parameter.
    /// </summary>
    public static int IdxI_QualBndIncidFlowsInCandList
    {
      get
      {
        return idxI_qualBndFlowVarsAreCandidates;
      }
    }

    /// <summary>
    /// Gets the active index for the RLTDroppingCEstrategy parameter.
    /// </summary>
    public static int IdxI_RLTDroppingCEstrategy
    {
      get
      {
        return idxI_bndUpdRLTdroppingCEstrategy;
      }
    }

    /// <summary>
    /// Gets the active index for the IncludeMRLLTVarsAsCandidates parameter.
    /// </summary>
    public static int IdxI_IncludeMRLTVarsAsCandidates
    {
      get
      {
        return idxI_includeMRLTblsVarsAsCandidates;
      }
    }

    /// <summary>
    /// Gets the active index for the RefreshActiveRLTVarCandListEachPass parameter.
    /// </summary>
    public static int IdxI_RefreshActiveRLTVarCandListEachPass
    {
      get
      {
        return idxI_refreshActiveRLTVarCandList;
      }
    }
    
    /// <summary>
    /// Gets the active index for the RefreshActiveRLTConstraintSetBndUpd parameter.
    /// </summary>
    public static int IdxI_RefreshActiveRLTConstraintSetBndUpd
    {
      get
      {
        return idxI_refreshActiveRLTConstraintsinBU;
      }
    }
    #endregion Member Variables
  }
}
