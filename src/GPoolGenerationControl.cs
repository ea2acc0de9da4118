/*
 * Holds the option settings that steer convex relaxation generation, keeping most options both as
 * a typed property and as a slot in an int or double options array. Property setters write through
 * to the active arrays whenever they are attached, and SetOptionsFromArrays reads the other way,
 * so the two views stay in step. Two more array pairs are kept: defaults, built from the field
 * initializers by the parameterless constructor or supplied by the caller, and a copied snapshot
 * of the starting values. RestoreInitialParams and SetParamsToDefaults reload the properties from
 * those pairs, which also overwrites the active arrays. Caller-supplied arrays are held by
 * reference, so slotted setters change the caller's array in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;


namespace PimsGOalgorithm
{
    public class GPoolGenerationControl
    {
        #region public definitions
        /// <summary>
        /// Underlying values follow declaration order, so MrltIII is 2 and MrltII is 3; the int
        /// stored at IdxI_MultiBilinearTermRowStrategy is cast straight to this type, and a number
        /// outside 0 to 3 yields an unnamed value rather than an error.
        /// </summary>
        public enum eMRLTStrategy
        {
                                                                // Terms in sets for RLT defining row: 
            MrltNone = 0,                                       // No multilinear term reduction applied. Multilinear terms remain as is.
            MrltI,                                              // Alternative I (S_i union S)
            MrltIII,                                            // Alternative III (S_i)   
            MrltII                                              // Alternative II (S_i union S_i)

        };

        public enum eCRMatrixGenMode
        {
            EnvelopesOnly = 0,                                  // Exclusively convex bilinear/trilinear envelope constraints.
            RLTAugmented = 1,
            MRLTAugmented = 2
        };

        /// <summary>
        /// Defines the trilinear to multilinear reductions techniques that have been implemented.
        /// </summary>
        public enum eTrilinerityRLTStrategy
        {
            TrltI                                               // Guarantees MRLT rows with restricted multiplicand factors are type I (aka triangle) bilinear envelopes

        };
        #endregion

        #region public constructors
        /// <summary>
        /// Builds the default arrays from the field initializers and snapshots them as the initial
        /// values. No active arrays are attached afterwards, so property setters only change fields
        /// until SetActiveOptionsArrays or SetActiveAndDefaultOptionsArrays is called, and the
        /// parameterless SetOptionsFromArrays does nothing.
        /// </summary>
        public GPoolGenerationControl()
        {
            // Sets the UI culture of the whole calling thread, not just of this object, to that
            // thread's formatting culture.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            // Freshly allocated arrays hold zeros; PopulateInternalDefaultArrays then writes every
            // one of the 21 int and 3 double slots.
            defIOptArray = new int[ioptArrayLength];
            defDOptArray = new double[doptArrayLength];
            // Must run before CacheInitialArrays, because the snapshot copies whatever these
            // arrays hold; here the initial and default values are therefore identical, e.g. int
            // slot 13 holds 2 and double slot 1 holds 100000.
            PopulateInternalDefaultArrays();
            CacheInitialArrays(defIOptArray, defDOptArray);
        }

        /// <summary>
        /// Adopts the caller's arrays as the active and default settings; they are kept by
        /// reference, so later property changes show up in the caller's active arrays.
        /// </summary>
        public GPoolGenerationControl(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray, double[] dblDefOptArray)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            SetActiveAndDefaultOptionsArrays(intOptArray, intDefOptArray, dblOptArray, dblDefOptArray);
        }
        #endregion

        #region public routines

        /// <summary>
        /// The int arrays need at least IntOptArrayLength (21) entries and the double arrays at
        /// least DbleOptArrayLength (3), since slots up to 20 and 2 are read. Defaults are stored
        /// first, then the properties are loaded from the active pair, and only then is the active
        /// pair copied into the snapshot, so RestoreInitialParams later returns to these starting
        /// values even after setters have edited the active arrays.
        /// </summary>
        public void SetActiveAndDefaultOptionsArrays(int[] intOptArray, int[] intDefOptArray, double[] dblOptArray, double[] dblDefOptArray)
        {
            // Stored by reference without copying; if the same array is passed as active and
            // default, setters will alter the defaults too.
            defIOptArray = intDefOptArray;
            defDOptArray = dblDefOptArray;
            SetActiveOptionsArrays(intOptArray, dblOptArray);
            CacheInitialArrays(actIOptArray, actDOptArray);
        }

        /// <summary>
        /// Attaches new active arrays and loads every slotted property from them; the initial
        /// snapshot is left as it was. Because each setter writes its value back into the slot it
        /// was just read from, the arrays end up unchanged.
        /// </summary>
        public void SetActiveOptionsArrays(int[] intOptArray, double[] dblOptArray)
        {
            actDOptArray = dblOptArray;
            actIOptArray = intOptArray;
            SetOptionsFromArrays(actIOptArray, actDOptArray);
        }

        public int[] ActiveIntOptionsArray { get { return actIOptArray; } }
        public double[] ActiveDbleOptionsArray { get { return actDOptArray; } }

        public int[] DefaultIntOptionsArray { get { return defIOptArray; } }
        public double[] DefaultDbleOptionsArray { get { return defDOptArray; } }

        /// <summary>
        /// Use after editing the active arrays directly to bring the properties back in step; it
        /// returns without effect while either active array is null, as after the parameterless
        /// constructor.
        /// </summary>
        public void SetOptionsFromArrays()
        {
            if (actDOptArray == null || actIOptArray == null)
                return;
            SetOptionsFromArrays(actIOptArray, actDOptArray);
        }

        /// <summary>
        /// Reads from the given arrays while each property setter writes into the active arrays, so
        /// passing the default or snapshot arrays copies their values into the active ones as well.
        /// An int slot counts as true only when it holds exactly 1; 0, 2 or -1 all give false.
        /// Properties without a slot, such as ModelNameRoot, WorkingDir and InitialConfidence, are
        /// not touched.
        /// </summary>
        private void SetOptionsFromArrays(int[] ioptArray, double[] doptArray)
        {
            TransformOriginal = (ioptArray[GPoolGenerationControl.IdxI_TransformOriginal] == 1);
            PerformGenLinSubstitutions = (ioptArray[GPoolGenerationControl.IdxI_PerformGenLinSubstitutions] == 1);
            PerformRBALSubstitutions = (ioptArray[GPoolGenerationControl.IdxI_PerformRBALSubstitutions] == 1);
            PerformNLReplacements = (ioptArray[GPoolGenerationControl.IdxI_PerformNLReplacements] == 1);
            PerformSingletonRowEliminations = (ioptArray[GPoolGenerationControl.IdxI_PerformSingletonRowEliminations] == 1);
            PerformFixedVariableEliminations = (ioptArray[GPoolGenerationControl.IdxI_PerformFixedVariableEliminations] == 1);
            PerformRangeRowSplitting = (ioptArray[GPoolGenerationControl.IdxI_PerformRangeRowSplitting] == 1);
            PerformMultiBlTermRowsReduction = (ioptArray[GPoolGenerationControl.IdxI_PerformMultiBlTermRowsReduction] == 1);
            PerformTrilinearReductionToBilinear = (ioptArray[GPoolGenerationControl.IdxI_PerformTrilinearReductionToBilinear] == 1);
            PerformPinchedQualityBndAnalysis = (ioptArray[GPoolGenerationControl.IdxI_PerformPinchedQualityBndAnalysis] == 1);

            MaximumBoundMagnitude = doptArray[GPoolGenerationControl.IdxD_MaximumBoundMagnitude];
            // Unchecked cast: a stored 3 becomes MrltII and a stored 2 becomes MrltIII.
            MultiBilinearTermRowStrategy = (GPoolGenerationControl.eMRLTStrategy)ioptArray[GPoolGenerationControl.IdxI_MultiBilinearTermRowStrategy];
            MRLTFullQSetMultiply = (ioptArray[GPoolGenerationControl.IdxI_MRLTFullQSetMultiply] == 1);

            // These three are multi-valued levels copied as plain ints, unlike the 0/1 switches
            // around them.
            GenRLTOriginalRows = ioptArray[GPoolGenerationControl.IdxI_GenRLTOriginalRows];
            GenRLTCollateralLinear = ioptArray[GPoolGenerationControl.IdxI_GenRLTCollateralLinear];
            RLTFilteredGenLevel = ioptArray[GPoolGenerationControl.IdxI_RLTFilteredGenLevel];

            InitialNLPObjLowerBound = doptArray[GPoolGenerationControl.IdxD_InitialNLPObjLowerBound];
            TimingsLevel = ioptArray[GPoolGenerationControl.IdxI_TimingsLevel];
            SummaryLevel = ioptArray[GPoolGenerationControl.IdxI_SummaryLevel];

            StopAfterCRBuild = (ioptArray[GPoolGenerationControl.IdxI_StopAfterCRBuild] == 1);

            AllowObjectiveInRLTGen = (ioptArray[GPoolGenerationControl.IdxI_AllowObjectiveInRLTGen] == 1);
            IncludeWVarBounds = ioptArray[GPoolGenerationControl.IdxI_IncludeWVarBounds];
            RelaxConvexEnvelopeRhs = (ioptArray[GPoolGenerationControl.IdxI_RelaxConvexEnvelopeRhs] == 1);
            ConvexEnvelopeRHSEpsFactor = doptArray[GPoolGenerationControl.IdxD_ConvexEnvelopeRHSEpsFactor];
            
        }
        #endregion

        #region control settings
        /// <summary>
        /// Fills the default arrays by assigning each slotted property to itself: the getter
        /// returns the field's initializer value and the setter writes it into the array
        /// temporarily installed as active. Example: TransformOriginal starts true, so default int
        /// slot 0 becomes 1; multiBLTRowStrategy starts as MrltI, so slot 10 becomes 1;
        /// InitialNLPObjLowerBound puts -1.0E30 in double slot 0.
        /// </summary>
        private void PopulateInternalDefaultArrays()
        {
            // Save the current active references so they can be put back at the end; at
            // construction they are null.
            int[] ioptArray = actIOptArray;
            double[] doptArray = actDOptArray;

            // Point the active references at the defaults so the setters below target them.
            actIOptArray = defIOptArray;
            actDOptArray = defDOptArray;

            // Each self-assignment is a write-through; dropping one would leave that default slot
            // at 0.
            TransformOriginal = TransformOriginal;
            PerformGenLinSubstitutions = PerformGenLinSubstitutions;
            PerformRBALSubstitutions = PerformRBALSubstitutions;
            PerformNLReplacements = PerformNLReplacements;
            PerformSingletonRowEliminations = PerformSingletonRowEliminations;
            PerformFixedVariableEliminations = PerformFixedVariableEliminations;
            PerformRangeRowSplitting = PerformRangeRowSplitting;
            PerformMultiBlTermRowsReduction = PerformMultiBlTermRowsReduction;
            PerformTrilinearReductionToBilinear = PerformTrilinearReductionToBilinear;
            PerformPinchedQualityBndAnalysis = PerformPinchedQualityBndAnalysis;

            MaximumBoundMagnitude = MaximumBoundMagnitude;
            MultiBilinearTermRowStrategy = MultiBilinearTermRowStrategy;
            MRLTFullQSetMultiply = MRLTFullQSetMultiply;

            GenRLTOriginalRows = GenRLTOriginalRows;
            GenRLTCollateralLinear = GenRLTCollateralLinear;
            RLTFilteredGenLevel = RLTFilteredGenLevel;

            InitialNLPObjLowerBound = InitialNLPObjLowerBound;
            TimingsLevel = TimingsLevel;
            SummaryLevel = SummaryLevel;

            StopAfterCRBuild = StopAfterCRBuild;

            AllowObjectiveInRLTGen = AllowObjectiveInRLTGen;
            IncludeWVarBounds = IncludeWVarBounds;
            RelaxConvexEnvelopeRhs = RelaxConvexEnvelopeRhs;
            ConvexEnvelopeRHSEpsFactor = ConvexEnvelopeRHSEpsFactor;

            // Put the saved references back so later setters no longer write into the defaults.
            actIOptArray = ioptArray;
            actDOptArray = doptArray;
        }

        /// <summary>
        /// Takes copies rather than references, so later writes to the active arrays through
        /// setters do not reach the snapshot; both arguments must be non-null.
        /// </summary>
        private void CacheInitialArrays(int[] intOptArray, double[] dblOptArray)
        {
            initialIOptArrayCache = new int[intOptArray.Length];
            initialDOptArrayCache = new double[dblOptArray.Length];

            intOptArray.CopyTo(initialIOptArrayCache, 0);
            dblOptArray.CopyTo(initialDOptArrayCache, 0);
        }

        /// <summary>
        /// Reloads properties from the snapshot taken at construction or by the last
        /// SetActiveAndDefaultOptionsArrays call and, when active arrays are attached, overwrites
        /// them with the snapshot values.
        /// </summary>
        public void RestoreInitialParams()
        {
            SetOptionsFromArrays(/* from */ initialIOptArrayCache, initialDOptArrayCache);
        }

        /// <summary>
        /// Reloads from the default arrays; with caller-supplied defaults this reads the caller's
        /// current contents, since they were never copied.
        /// </summary>
        public void SetParamsToDefaults()
        {
            SetOptionsFromArrays(/* from */ defIOptArray, defDOptArray);
        }

        /// <summary>
        /// Private copies, written only by CacheInitialArrays.
        /// </summary>
        private int[] initialIOptArrayCache = null;
        private double[] initialDOptArrayCache = null;

        private int[] defIOptArray = null;
        private double[] defDOptArray = null;

        /// <summary>
        /// Stay null after the parameterless constructor; every slotted setter tests for null
        /// before writing here.
        /// </summary>
        private int[] actIOptArray = null;
        private double[] actDOptArray = null;
        #endregion

        #region ioptArray and doptArray
        public string ModelNameRoot { get { return mdlNameRoot; } set { mdlNameRoot = value; } }

        /// <summary>
        /// Each slotted setter updates its field and, when an active array is attached, the
        /// matching slot, storing booleans as 1 or 0. Getters read only the field, so direct edits
        /// to the arrays appear here only after SetOptionsFromArrays.
        /// </summary>
        public int TimingsLevel { get { return timingsLevel; } set { timingsLevel = value; if (actIOptArray != null) actIOptArray[IdxI_TimingsLevel] = value; } }
        public int SummaryLevel { get { return summaryLevel; } set { summaryLevel = value; if (actIOptArray != null) actIOptArray[IdxI_SummaryLevel] = value; } }
        public double MaximumBoundMagnitude { get { return maxVarBoundMagnitude; } set { maxVarBoundMagnitude = value; if (actDOptArray != null) actDOptArray[IdxD_MaximumBoundMagnitude] = value; } }

        public bool TransformOriginal { get { return bTransformOriginal; } set { bTransformOriginal = value; if (actIOptArray != null) actIOptArray[IdxI_TransformOriginal] = (value == true) ? 1 : 0; } }
        public bool PerformGenLinSubstitutions { get { return bGenLinSubstitutions; } set { bGenLinSubstitutions = value; if (actIOptArray != null) actIOptArray[IdxI_PerformGenLinSubstitutions] = (value == true) ? 1 : 0; } }
        public bool PerformRBALSubstitutions { get { return bRBALSubstitutions; } set { bRBALSubstitutions = value; if (actIOptArray != null) actIOptArray[IdxI_PerformRBALSubstitutions] = (value == true) ? 1 : 0; } }
        public bool PerformNLReplacements { get { return bNLReplacements; } set { bNLReplacements = value; if (actIOptArray != null) actIOptArray[IdxI_PerformNLReplacements] = (value == true) ? 1 : 0; } }
        public bool PerformSingletonRowEliminations { get { return bSingletonRowEliminate; } set { bSingletonRowEliminate = value; if (actIOptArray != null) actIOptArray[IdxI_PerformSingletonRowEliminations] = (value == true) ? 1 : 0; } }
        public bool PerformFixedVariableEliminations { get { return bFixedVarEliminate; } set { bFixedVarEliminate = value; if (actIOptArray != null) actIOptArray[IdxI_PerformFixedVariableEliminations] = (value == true) ? 1 : 0; } }
        public bool PerformRangeRowSplitting { get { return bSplitRangeRows; } set { bSplitRangeRows = value; if (actIOptArray != null) actIOptArray[IdxI_PerformRangeRowSplitting] = (value == true) ? 1 : 0; } }
        public bool PerformMultiBlTermRowsReduction { get { return bReduceMultiBilinearToSingleBilinear; } set { bReduceMultiBilinearToSingleBilinear = value; if (actIOptArray != null) actIOptArray[IdxI_PerformMultiBlTermRowsReduction] = (value == true) ? 1 : 0; } }
        public bool PerformTrilinearReductionToBilinear { get { return bReduceTrilinearTermsToBilinear; } set { bReduceTrilinearTermsToBilinear = value; if (actIOptArray != null) actIOptArray[IdxI_PerformTrilinearReductionToBilinear] = (value == true) ? 1 : 0; } }
        public bool PerformPinchedQualityBndAnalysis { get { return bPinchedQualityBndAnalysis; } set { bPinchedQualityBndAnalysis = value; if (actIOptArray != null) actIOptArray[IdxI_PerformPinchedQualityBndAnalysis] = (value == true) ? 1 : 0; } }

        public double InitialNLPObjLowerBound { get { return initNLPlowerbnd; } set { initNLPlowerbnd = value; if (actDOptArray != null) actDOptArray[IdxD_InitialNLPObjLowerBound] = value; } }
        public bool AllowObjectiveInRLTGen { get { return bObjRowInRLT; } set { bObjRowInRLT = value; if (actIOptArray != null) actIOptArray[IdxI_AllowObjectiveInRLTGen] = (value == true) ? 1 : 0; } }
        public int IncludeWVarBounds { get { return iWvarBounds; } set { iWvarBounds = value; if (actIOptArray != null) actIOptArray[IdxI_IncludeWVarBounds] = value; } }

        public bool RelaxConvexEnvelopeRhs { get { return rlxConvexEnvelopeRhs; } set { rlxConvexEnvelopeRhs = value; if (actIOptArray != null) actIOptArray[IdxI_RelaxConvexEnvelopeRhs] = (value == true) ? 1 : 0; } }
        public double ConvexEnvelopeRHSEpsFactor { get { return cnvxEnvelopeRhsEpsFactor; } set { cnvxEnvelopeRhsEpsFactor = value; if (actDOptArray != null) actDOptArray[IdxD_ConvexEnvelopeRHSEpsFactor] = value; } }

        public int GenRLTOriginalRows { get { return iGenRLTOriginalRows; } set { iGenRLTOriginalRows = value; if (actIOptArray != null) actIOptArray[IdxI_GenRLTOriginalRows] = value; } }
        public int GenRLTCollateralLinear { get { return iGenRLTCollateralLinear; } set { iGenRLTCollateralLinear = value; if (actIOptArray != null) actIOptArray[IdxI_GenRLTCollateralLinear] = value; } }

        /// <summary>
        /// Stored as the enum's underlying int, e.g. MrltIII writes 2.
        /// </summary>
        public eMRLTStrategy MultiBilinearTermRowStrategy { get { return multiBLTRowStrategy; } set { multiBLTRowStrategy = value; if (actIOptArray != null) actIOptArray[IdxI_MultiBilinearTermRowStrategy] = (int)value; } }
        public bool MRLTFullQSetMultiply { get { return multiBLTRowFullQmult; } set { multiBLTRowFullQmult = value; if (actIOptArray != null) actIOptArray[IdxI_MRLTFullQSetMultiply] = (value == true) ? 1 : 0; } }

        public int RLTFilteredGenLevel { get { return iGenRLTFilteredLinear; } set { iGenRLTFilteredLinear = value; if (actIOptArray != null) actIOptArray[IdxI_RLTFilteredGenLevel] = value; } }

        /// <summary>
        /// This property and NumAddedTransformationEqn, QBndEvaluator, WorkingDir,
        /// InitialConfidence and ModelNameRoot have no array slot, so RestoreInitialParams and
        /// SetParamsToDefaults leave them unchanged.
        /// </summary>
        public int NumAddedTransformationVar { get { return numAddedTrnfVar; } set { numAddedTrnfVar = value; } }
        public int NumAddedTransformationEqn { get { return numAddedTrnfEqn; } set { numAddedTrnfEqn = value; } }
        public IQualityBoundEvaluator QBndEvaluator { get { return qualBndEvaluator; } set { qualBndEvaluator = value; } }
        public string WorkingDir { get { return wrkDirSpec; } set { wrkDirSpec = value; } }
        public bool StopAfterCRBuild { get { return stopAfterCRBuild; } set { stopAfterCRBuild = value; if (actIOptArray != null) actIOptArray[IdxI_StopAfterCRBuild] = (value == true) ? 1 : 0; } }
        public double InitialConfidence { get { return dInitConfidence; } set { dInitConfidence = value; } }
        #endregion

        /// <summary>
        /// Writes a blank line, a title, a blank line, then one line per listed option, each formed
        /// from a format string in Strings and the current property value and indented by one
        /// space, and a closing blank line. Only the options written below appear. The caller owns
        /// the stream; it is neither flushed nor closed here.
        /// </summary>
        public void Display(StreamWriter os)
        {
            os.WriteLine();
            os.WriteLine(Strings.ConvexRelaxationGenerationControlsTitle);
            os.WriteLine();
            os.WriteLine(" " + string.Format(Strings.ModelNameRoot, ModelNameRoot));
            os.WriteLine(" " + string.Format(Strings.WorkingDir, WorkingDir));
            os.WriteLine(" " + string.Format(Strings.TransformOriginal, TransformOriginal));
            os.WriteLine(" " + string.Format(Strings.PerformFixedVariableEliminations, PerformFixedVariableEliminations));
            os.WriteLine(" " + string.Format(Strings.PerformGenLinSubstitutions, PerformGenLinSubstitutions));
            os.WriteLine(" " + string.Format(Strings.PerformMultiBlTermRowsReduction, PerformMultiBlTermRowsReduction));
            os.WriteLine(" " + string.Format(Strings.PerformNLReplacements, PerformNLReplacements));
            os.WriteLine(" " + string.Format(Strings.PerformRBALSubstitutions, PerformRBALSubstitutions));
            os.WriteLine(" " + string.Format(Strings.PerformSingletonRowEliminations, PerformSingletonRowEliminations));
            os.WriteLine(" " + string.Format(Strings.PerformTrilinearReductionToBilinear, PerformTrilinearReductionToBilinear));
            os.WriteLine(" " + string.Format(Strings.PerformRangeRowSplitting, PerformRangeRowSplitting));
            os.WriteLine(" " + string.Format(Strings.PerformPinchedQualityBndAnalysis, PerformPinchedQualityBndAnalysis));

            os.WriteLine(" " + string.Format(Strings.GenRLTOriginalRows, GenRLTOriginalRows));
            os.WriteLine(" " + string.Format(Strings.GenRLTCollateralLinear, GenRLTCollateralLinear));
            os.WriteLine(" " + string.Format(Strings.MultiBilinearTermRowStrategy, MultiBilinearTermRowStrategy));
            os.WriteLine(" " + string.Format(Strings.MRLTFullQSetMultiply, MRLTFullQSetMultiply));

            os.WriteLine(" " + string.Format(Strings.RelaxConvexEnvelopeRhs, RelaxConvexEnvelopeRhs));
            os.WriteLine(" " + string.Format(Strings.ConvexEnvelopeRHSEpsFactor, ConvexEnvelopeRHSEpsFactor));
            os.WriteLine(" " + string.Format(Strings.IncludeWVarBounds, IncludeWVarBounds));
            os.WriteLine(" " + string.Format(Strings.AllowObjectiveInRLTGen, AllowObjectiveInRLTGen));
            os.WriteLine(" " + string.Format(Strings.SummaryLevel, SummaryLevel));
            
            os.WriteLine();
        }

        #region private member definitions
        /// <summary>
        /// Initializers are the built-in defaults that PopulateInternalDefaultArrays copies into
        /// the default arrays; fields without one start as false or 0, so their default slots hold
        /// 0.
        /// </summary>
        private bool bTransformOriginal = true;
        private bool bGenLinSubstitutions = true;
        private bool bRBALSubstitutions;
        private bool bNLReplacements;
        private bool bSingletonRowEliminate = true;
        private bool bFixedVarEliminate = true;
        private bool bSplitRangeRows;
        private bool bReduceMultiBilinearToSingleBilinear;
        private bool bReduceTrilinearTermsToBilinear;
        private bool bPinchedQualityBndAnalysis;
        private double maxVarBoundMagnitude = 100000.0d;

        private eMRLTStrategy multiBLTRowStrategy = eMRLTStrategy.MrltI;
        private bool multiBLTRowFullQmult;

        private int iGenRLTOriginalRows = 1;
        private int iGenRLTCollateralLinear = 2;
        private int iGenRLTFilteredLinear;

        // Solver run options
        private double initNLPlowerbnd = -1.0E30;
        private int timingsLevel = 1;
        private int summaryLevel = 1;
        
        private string mdlNameRoot = "UnknownMdlName";
        private int numAddedTrnfVar;
        private int numAddedTrnfEqn;

        private IQualityBoundEvaluator qualBndEvaluator = null;
        private string wrkDirSpec = null;


        private bool stopAfterCRBuild = false;

        // If true, forms an RLT row defining equation from the objective.
        // If false, will form an objective cut inequality during RLT matrix generation.
        private bool bObjRowInRLT = true;

        // 0 - routine determines lower bound op. 1 - solve the interval subproblems for lower bounds. 2 - standard bounds. 3 - none
        private int iWvarBounds = 2;

        // Relax the convex envelopes' rhs in support of algorithm kernels desire to ban strictly binding cuts
        private bool rlxConvexEnvelopeRhs = false;
        /// <summary>
        /// Kept in double slot 2, separate from the 0/1 switch RelaxConvexEnvelopeRhs in int slot
        /// 20.
        /// </summary>
        private double cnvxEnvelopeRhsEpsFactor = 0.001; 

        private double dInitConfidence = 0.8;
        #endregion

        #region ioptArray and doptArray
        /// <summary>
        /// Minimum lengths callers must allocate for the int and double options arrays.
        /// </summary>
        public static int IntOptArrayLength { get { return ioptArrayLength; } }
        public static int DbleOptArrayLength { get { return doptArrayLength; } }

        public static int IdxI_TimingsLevel { get { return idxI_timingsLevel; } }
        public static int IdxI_SummaryLevel { get { return idxI_summaryLevel; } }
        public static int IdxD_MaximumBoundMagnitude { get { return idxD_maxVarBoundMagnitude; } }

        public static int IdxI_TransformOriginal { get { return idxI_bTransformOriginal; } }
        public static int IdxI_PerformGenLinSubstitutions { get { return idxI_bGenLinSubstitutions; } }
        public static int IdxI_PerformRBALSubstitutions { get { return idxI_bRBALSubstitutions; } }
        public static int IdxI_PerformNLReplacements { get { return idxI_bNLReplacements; } }
        public static int IdxI_PerformSingletonRowEliminations { get { return idxI_bSingletonRowEliminate; } }
        public static int IdxI_PerformFixedVariableEliminations { get { return idxI_bFixedVarEliminate; } }
        public static int IdxI_PerformRangeRowSplitting { get { return idxI_bSplitRangeRows; } }
        public static int IdxI_PerformMultiBlTermRowsReduction { get { return idxI_bReduceMultiBilinearToSingleBilinear; } }
        public static int IdxI_PerformTrilinearReductionToBilinear { get { return idxI_bReduceTrilinearTermsToBilinear; } }
        public static int IdxI_PerformPinchedQualityBndAnalysis { get { return idxI_bPinchedQualityBndAnalysis; } }

        public static int IdxD_InitialNLPObjLowerBound { get { return idxD_initNLPlowerbnd; } }
        public static int IdxI_AllowObjectiveInRLTGen { get { return idxI_bObjRowInRLT; } } public static int IdxI_IncludeWVarBounds { get { return idxI_iWvarBounds; } }
        public static int IdxI_RelaxConvexEnvelopeRhs { get { return idxI_rlxConvexEnvelopeRhs; } }
        public static int IdxD_ConvexEnvelopeRHSEpsFactor { get { return idxD_cnvxEnvelopeRhsEpsFactor; } }
        public static int IdxI_GenRLTOriginalRows { get { return idxI_iGenRLTOriginalRows; } }
        public static int IdxI_GenRLTCollateralLinear { get { return idxI_iGenRLTCollateralLinear; } }

        public static int IdxI_MultiBilinearTermRowStrategy { get { return idxI_multiBLTRowStrategy; } }
        public static int IdxI_MRLTFullQSetMultiply { get { return idxI_multiBLTRowFullQmult; } }
        public static int IdxI_RLTFilteredGenLevel { get { return idxI_iGenRLTFilteredLinear; } }

        public static int IdxI_StopAfterCRBuild { get { return idxI_stopAfterCRBuild; } }

        /// <summary>
        /// Slot positions: each must be unique within its array and below the matching length.
        /// Adding an option takes a new index, a larger length, a write-through setter, a read in
        /// SetOptionsFromArrays and a self-assignment in PopulateInternalDefaultArrays.
        /// </summary>
        private static int idxI_bTransformOriginal = 0;
        private static int idxI_bGenLinSubstitutions = 1;
        private static int idxI_bRBALSubstitutions = 2;
        private static int idxI_bNLReplacements = 3;
        private static int idxI_bSingletonRowEliminate = 4;
        private static int idxI_bFixedVarEliminate = 5;
        private static int idxI_bSplitRangeRows = 6;
        private static int idxI_bReduceMultiBilinearToSingleBilinear = 7;
        private static int idxI_bReduceTrilinearTermsToBilinear = 8;
        private static int idxI_bPinchedQualityBndAnalysis = 9;
        private static int idxI_multiBLTRowStrategy = 10;
        private static int idxI_multiBLTRowFullQmult = 11;
        private static int idxI_iGenRLTOriginalRows = 12;
        private static int idxI_iGenRLTCollateralLinear = 13;
        private static int idxI_iGenRLTFilteredLinear = 14;
        private static int idxI_timingsLevel = 15;
        private static int idxI_summaryLevel = 16;
        private static int idxI_stopAfterCRBuild = 17;
        private static int idxI_bObjRowInRLT = 18; private static int idxI_iWvarBounds = 19;

        private static int idxI_rlxConvexEnvelopeRhs = 20;

        /// <summary>
        /// Double slots are numbered separately from int slots, so index 0 here is unrelated to int
        /// index 0.
        /// </summary>
        private static int idxD_initNLPlowerbnd = 0;
        private static int idxD_maxVarBoundMagnitude = 1;
        private static int idxD_cnvxEnvelopeRhsEpsFactor = 2;

        /// <summary>
        /// One past the highest int slot, 20.
        /// </summary>
        private static int ioptArrayLength = 21; 
        /// <summary>
        /// Covers double slots 0 to 2.
        /// </summary>
        private static int doptArrayLength = 3;
        #endregion
    }
}
