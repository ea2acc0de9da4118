using System;
using System.Threading;
using System.IO;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Structure for containing candidate variable information for bound updates
	/// </summary>
	public class BoundUpdateCandidateVarEntry : IComparable
	{
		#region Add New Definitions Here
            public enum eCandSortBasis { eBndRedFactor=0,eOrigRange,eUpdRange,eRangeMidPointMag,eAbsUpDeltaK,eAbsLoDeltaK,eRelUpDeltaK,eRelLoDeltaK,eRowObjContrFactor,eColObjContrFactor,
										eLoBndGradFactor,eUpBndGradFactor,eCombBndGradFactor};
			public enum eMatrixUpdateStatus { UpdateNotRequired=0,UpdateApplied,UpdatePending,DoNotUpdate};
		#endregion Add New Definitions Here

		#region Data Members here
		#region Add New Data Members Here
			protected IXLPVariable candXLPVar;
			protected double boundLoInitial; //initial low bound (at start of algorithm)
			protected double boundUpInitial; //initial high bound (at start of algorithm)
			protected double boundLoLast; //last low bound (from previous iteration)
			protected double boundUpLast; //last up bound (from previous iteration)
			protected double boundLoCurr; //current (updated low bound)
			protected double boundUpCurr; //current (updated upper bound)
			
			protected bool updateBoundLo = true; //true if low bound is to be updated for appropriate priority
			protected bool updateBoundUp = true;
			protected bool updateBoundLoCurrPass = true; //true if low bound is to be updated for any priority in current pass
			protected bool updateBoundUpCurrPass = true;
			protected eMatrixUpdateStatus matUpdateStatus = eMatrixUpdateStatus.UpdateNotRequired; //status of revised bounds and matrix update process
			protected int lpStatusUpBound = 0; //lp status for update upper bound
			protected int lpStatusLoBound = 0; //lp status for update lower bound

            protected bool includeActive = true; //explot knowledge of earlier narrowings by including only active variables in LP models, but leave most other information
            protected bool candPinched = false; //true if upper and lower bounds for candidate variable are pinched
			private int masterIndex = 0; //master index in list
			private int activeIndex = 0; //index in list of active variables this iteration
            private double rowPricingWt = 0;   //value of multiplier of row equation
			private double colPricingWt = 0;   //value of multiplier of column during pricing prior to bound change
			private double lastActiveRelBndReducFact = 0; //last iterations bound reduction factor if variable was active
			private double loBndGradFactor = 0; //last computed lower bound sensitivity to objective  - 0 if not determined.		
			private double upBndGradFactor = 0; //last computed upper bound sensitivity to objective  - 0 if not determined.
			private eCandSortBasis currSortBasis = eCandSortBasis.eBndRedFactor;	
		#endregion Add New Data Members Here

		#endregion Data Members here

		#region Interface Implementation here
		#region Add New Interface Methods Here
            /// <summary>
            /// Constructor
            /// </summary>
            public BoundUpdateCandidateVarEntry(IXLPVariable candVar)
            {
                // Setting the UI culture to the current culture on the calling thread makes
                // localized strings follow the same culture as number formatting.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                candXLPVar = candVar;
                // All three bound pairs start from the variable's bounds at construction, so every
                // delta property is zero until a bound is first set.
                boundLoInitial = candVar.BoundLower;
                boundUpInitial = candVar.BoundUpper;
                boundUpCurr = boundUpInitial;
                boundLoCurr = boundLoInitial;
                boundUpLast = boundUpInitial;
                boundLoLast = boundLoInitial;
                matUpdateStatus = eMatrixUpdateStatus.UpdateNotRequired;
                includeActive = true;
            }
		#endregion Add New Methods here
        #endregion Interface Implementation here

        #region Virtual Method Implementation goes here
		#endregion Virtual Method Implementation goes here

		#region Base Class Implementation Goes Here
		#region Add New Base Class Methods Here
			public IXLPVariable XNLPVar
			{
				get{return candXLPVar;}
			}
            public bool IncludeInPass		//actively being examined
            {
                get {return includeActive;}
                set {includeActive = value;}
            }
            public bool CandidatePinched		//true if pinched
            {
                get {return candPinched;}
                set {candPinched = value;}
            }
            public double BoundLoInitial		//gets/puts
            {
                get {return boundLoInitial;}
                set { boundLoInitial = value; }
            }
			public double BoundUpInitial		//gets/puts
			{
                get { return boundUpInitial; }
                set { boundUpInitial = value; }
            }
            public double BoundLoCurr			//gets/puts
            {
                get { return boundLoCurr; }
                // The setter always moves the old current value into last, even when the new value
                // equals it, so each assignment resets the delta baseline.
                set
                {
                    boundLoLast = boundLoCurr;
                    // A lower bound at or above the upper bound is clamped to the upper bound and
                    // the entry is marked pinched. For example, with upper 5, setting 7 gives
                    // lower 5 and pinched true.
                    if (value >= boundUpCurr) 
                    {
                        boundLoCurr = BoundUpCurr;
                        candPinched = true;
                    }
                    else
                        boundLoCurr = value;
                }
            }
			public double BoundUpCurr			//gets/puts
			{
                get {return boundUpCurr;}
                set
                {
                    boundUpLast = boundUpCurr;
                    // This mirrors the lower bound setter: an upper bound at or below the lower
                    // bound collapses to it and sets pinched.
                    if (value <= boundLoCurr) 
                    {
                        boundUpCurr = BoundLoCurr;
                        candPinched = true;
                    }
                    else
                        boundUpCurr = value;
                }
            }
            /// <summary>
            /// This is positive when the upper bound moved down since the last assignment. For
            /// example, last 10 and current 8 give 2.
            /// </summary>
            public double BoundUpDelta			//read only
            {
                get {return boundUpLast - boundUpCurr;}
            }
			public double BoundLoDelta			//read only
			{
				// This is positive when the lower bound moved up, so a tightening on either side
				// reads as a positive delta.
				get {return boundLoCurr - boundLoLast;}
			}
            public double BoundUpDeltaRelative			//read only
            {
                // The 1e-06 keeps the division finite once the range is pinched to zero. The
                // divisor is the current range, not the last one.
                get {return (boundUpLast - boundUpCurr)/(this.CurrentBoundRange + 1e-06);}
            }
            public double BoundLoDeltaRelative			//read only
            {
                get {return (boundLoCurr - boundLoLast) / (this.CurrentBoundRange + 1e-06);}
            }
            public double BoundLoLast			//read only, from prev iteration
            {
                get { return boundLoLast;}
            }
			public double BoundUpLast			//read only, from prev iteration
			{
				get {return boundUpLast;}
			}
            public bool UpdateBoundLo			//get/put
            {
                get{return updateBoundLo;}
                set{updateBoundLo = value;}
            }
			public bool UpdateBoundUp			//get/put
			{
				get{return updateBoundUp;}
				set{updateBoundUp = value;}
			}
			public bool UpdateBoundLoCurrPass			//get/put
			{
				get {return updateBoundLoCurrPass;}
				set {updateBoundLoCurrPass = value;}
			}
			public bool UpdateBoundUpCurrPass			//get/put
			{
				get {return updateBoundUpCurrPass;}
				set {updateBoundUpCurrPass = value;}
			}
            public eMatrixUpdateStatus MatrixUpdateStatus			//get/put
            {
                get { return matUpdateStatus; }
                set { matUpdateStatus = value; }
            }
            public int LPStatusBoundUp			//get/put
            {
                get { return lpStatusUpBound; }
                set { lpStatusUpBound = value; }
            }
			public int LPStatusBoundLo			//get/put
			{
                get { return lpStatusLoBound; }
                set { lpStatusLoBound = value; }
            }
            public int MasterListIndex			//get/put, index in master list of candidates
            {
                get { return masterIndex; }
                set { masterIndex = value; }
            }
			public int ActiveListIndex			//get/put, index in list of active candidates of this variable
			{
                get { return activeIndex; }
                set { activeIndex = value; }
            }
			public double StartingBoundRange			//read only
			{
				// The range is clamped at zero, so reversed initial bounds report 0 rather than a
				// negative width.
				get{return Math.Max(0,boundUpInitial-boundLoInitial);}
			}
            public double CurrentBoundRange			//read only
			{
				get{return Math.Max(0,boundUpCurr - boundLoCurr);}
			}
            public double CurrentBoundRangeRelativePct	//read only, relative to median
            {
                // This gives the range as a percent of the absolute midpoint, with 0.0001 guarding
                // a zero midpoint. For example, bounds 90..110 give 20/100*100 = 20.
                get { return (this.CurrentBoundRange / (System.Math.Abs(this.CurrentBoundRangeMidPoint) + 0.0001)) * 100; }
            }
			public double CurrentBoundRangeMidPoint			//read only
			{
				// The midpoint is the lower bound plus half the clamped range, so it equals the
				// lower bound when pinched.
				get{return Math.Max(0,boundUpCurr-boundLoCurr)/2 + boundLoCurr;}
			}
			public double BoundRangeLast			//read only
			{
				get{return Math.Max(0,boundUpLast - boundLoLast);}
			}
			public double RowPricingWeight			//read/write, multiplier of row
			{
				get{return rowPricingWt;}
				set{rowPricingWt = value;}
			}
			public double ColumnPricingWeight			//read/write, multiplier of variable
			{
				get{return colPricingWt;}
				set{colPricingWt = value;}

			}
            public double RelativeBoundReductionFactor			//read only
			{
                // The +1 keeps the denominator nonzero for a zero last range. For example, last 10
                // and current 4 give |4-10|/11 ≈ 0.545.
                get { return System.Math.Abs((CurrentBoundRange - BoundRangeLast) / (BoundRangeLast + 1)); }
            }
            public double LastActiveRelBndReductionFactor			//get/put
            {
                get { return lastActiveRelBndReducFact; }
                set { lastActiveRelBndReducFact = value; }
            }
            public double UpperBndGradFactor			//get/put
            {
                get { return upBndGradFactor; }
                set { upBndGradFactor = value; }
            }
            public double LowerBndGradFactor			//get/put
            {
                get { return loBndGradFactor; }
                set { loBndGradFactor = value; }
            }
			public double CombinedBndGradFactor			//read only
			{
                // A value of 0 in either factor means it was not determined, so the sum can
                // reflect only one side.
                get { return loBndGradFactor + upBndGradFactor; }
            }

			
			//diagnostic writeup
			public override string ToString()
            {
                return string.Format(Strings.BoundUpdateCandidateValues, XNLPVar.Name, boundLoInitial.ToString(),boundUpInitial.ToString(),boundLoCurr.ToString(),boundUpCurr.ToString());
            }
			#region Sorting Criteria
			public eCandSortBasis SortBasis
			{
				get{return currSortBasis;}
				set{currSortBasis = value;}
			}
			/// <summary>
			/// This orders entries ascending by the attribute chosen in this entry's SortBasis, not
			/// the other entry's. All entries in one sort should share a basis, or the ordering is
			/// inconsistent. Any enum value not matched here compares as equal.
			/// </summary>
			int IComparable.CompareTo(object obj)			//compares based on selected sorting criterion
			{
				// The cast throws if obj is not a BoundUpdateCandidateVarEntry.
				BoundUpdateCandidateVarEntry other = (BoundUpdateCandidateVarEntry)obj;
				double localCompAttr,otherCompAttr;
				switch (currSortBasis)
				{
					case eCandSortBasis.eRowObjContrFactor:
						localCompAttr = RowPricingWeight;
						otherCompAttr = other.RowPricingWeight;
						break;
					case eCandSortBasis.eBndRedFactor:
						localCompAttr = RelativeBoundReductionFactor;
						otherCompAttr = other.RelativeBoundReductionFactor;
						break;
					case eCandSortBasis.eCombBndGradFactor:
						localCompAttr = CombinedBndGradFactor;
						otherCompAttr = other.CombinedBndGradFactor;
						break;
					case eCandSortBasis.eLoBndGradFactor:
						localCompAttr = LowerBndGradFactor;
						otherCompAttr = other.LowerBndGradFactor;
						break;
					case eCandSortBasis.eUpBndGradFactor:
						localCompAttr = UpperBndGradFactor;
						otherCompAttr = other.UpperBndGradFactor;
						break;
					case eCandSortBasis.eOrigRange:
						localCompAttr = StartingBoundRange;
						otherCompAttr = other.StartingBoundRange;
						break;
					case eCandSortBasis.eUpdRange:
						localCompAttr = CurrentBoundRange;
						otherCompAttr = other.CurrentBoundRange;
						break;
					case eCandSortBasis.eAbsUpDeltaK:
						localCompAttr = BoundUpDelta;
						otherCompAttr = other.BoundUpDelta;
						break;
					case eCandSortBasis.eAbsLoDeltaK:
						localCompAttr = BoundLoDelta;
						otherCompAttr = other.BoundLoDelta;
						break;
					case eCandSortBasis.eRelUpDeltaK:
                        localCompAttr = BoundUpDeltaRelative;
                        otherCompAttr = other.BoundUpDeltaRelative;
						break;
					case eCandSortBasis.eRelLoDeltaK:
                        localCompAttr = BoundLoDeltaRelative;
                        otherCompAttr = other.BoundLoDeltaRelative;
						break;
					case eCandSortBasis.eColObjContrFactor:
						localCompAttr = ColumnPricingWeight;
						otherCompAttr = other.ColumnPricingWeight;
						break;					
					case eCandSortBasis.eRangeMidPointMag:
						localCompAttr = CurrentBoundRangeMidPoint;
						otherCompAttr = other.CurrentBoundRangeMidPoint;
						break;
					default:
						localCompAttr = 0;
						otherCompAttr = 0;
						break;
				}
				// Comparing NaN values falls through to 0, so NaN entries compare equal to
				// everything.
				if (localCompAttr > otherCompAttr)
				{
					return 1;
				}
				else if (localCompAttr < otherCompAttr)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
			#endregion Sorting Criteria

            public void Display(StreamWriter os)
			{

			}
			/// <summary>
			/// This applies the same clamp-and-pinch rule as the setter but leaves boundLoLast
			/// untouched, so the deltas keep their previous baseline.
			/// </summary>
			public void ResetBoundLoCurr(double newBndVal)
			{
                if (newBndVal >= boundUpCurr)
                {
                    boundLoCurr = BoundUpCurr;
                    candPinched = true;
                }
                else
			        boundLoCurr = newBndVal;
			}
			/// <summary>
			/// The upper bound counterpart also leaves boundUpLast unchanged.
			/// </summary>
			public void ResetBoundUpCurr(double newBndVal)
			{
                if (newBndVal <= boundLoCurr)
                {
                    boundUpCurr = BoundLoCurr;
                    candPinched = true;
                }
                else
			        boundUpCurr = newBndVal;
			}
		#endregion Add New Base Class Methods Here
		#endregion Base Class Implementation goes Here

	}
}
