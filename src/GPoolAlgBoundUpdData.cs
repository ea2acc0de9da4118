/*
 * Holds the shared working data for bound-update passes: a master list of
 * BoundUpdateCandidateVarEntry candidates and an active subset, with each entry stamped with its
 * 1-based position, plus parallel master and active screening lists that callers fill through the
 * getters. For quality bounds, callers call AllocFlowQualVarNameLists, fill the flow and quality
 * variable lists, call AllocQualBndUpdateArrays, and set an evaluator before calling
 * ReEvaluatePIMSQualityBounds. Flags in QualBndWillUpdateArray select which quality variables are
 * changed. ReEvaluatePIMSQualityBounds copies the current bounds into pre-sized arrays, runs the
 * evaluator, and tightens the flagged quality variables from its results.
 */
using System;
using System.Collections;
using System.Threading;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Summary description for GPoolAlgBoundUpdData.
    /// </summary>
    public class GPoolAlgBoundUpdData
    {
		// ArrayList's containing candidate variables/candidate variable-constraint
		// combinations for performing upd vbl bounds. "M"-master, "A"-active,
		// "QE"-./QueryEvaluateQuality, "PURC"-Upd by P*U_ij/R_ij>Cij,
		// "SELLSBUY"-Upd by sell_ij=buy_ij, "Sxxx"-Upd by |xxx -sxxx|/xxx>tolerance

		private ArrayList masterBndUpdCandList;
		private ArrayList activeBndUpdCandList;
		private ArrayList masterAllCandScreenList;
		private ArrayList masterPURCiCandScreenList;
		private ArrayList masterSELLiCandScreenList;
		private ArrayList masterSxxxiCandScreenList;
		private ArrayList masterRevisionWorkingList;
	    private ArrayList masterOrigWvarScreenList;
	    private ArrayList masterRLTWvarScreenList;

		private ArrayList activeAllCandScreenList;
		private ArrayList activePURCiCandScreenList;
		private ArrayList activeSELLiCandScreenList;
		private ArrayList activeSxxxiCandScreenList;
		private ArrayList activeOrigWvarScreenList;
		private ArrayList activeRLTWvarScreenList;
		
		/// <summary>
		/// Callers keep these counts through the setters, and nothing here changes them when the
		/// lists change; NumTotalBndUpdateCandidates returns their sum.
		/// </summary>
		private int nLowerBoundUpdCand;
		private int nUpperBoundUpdCand;

		// ArrayList's containing candidate variables
		// for purpose of quality bounds updating.
		// The ArrayList references are ported into the
		// quality bound evaluation object.

		private ArrayList flowVarList;
		private ArrayList qualVarList;
		private string[] flowVarNames;
		private string[] qualVarNames;
		private int[] willUpdQualVarBnds;
		private int[] activeIncidFlowVars;
		private ArrayList activeIncidFlowVarUpdCandList;
		private ArrayList qualTableauBndUpdList;

	// for guys passed "by reference" into quality bound update evaluator
	// just keep pre-allocated." Allocation occurs when Quality Bound
	// Update Evaluator obejct is selected.

		private double[] flowVarUpBnds;
		private double[] flowVarLoBnds;
		private double[] qualVarUpBnds;
		private double[] qualVarLoBnds;

		private IQualityBoundEvaluator qualBndEvaluator;

        public GPoolAlgBoundUpdData()
        {
			// set culture info doesn't effect current thread
			// in instance with UK language

			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

			masterBndUpdCandList     = new ArrayList();
			activeBndUpdCandList     = new ArrayList();

			masterRevisionWorkingList = new ArrayList();
			masterAllCandScreenList		= new ArrayList();
			masterPURCiCandScreenList   = new ArrayList();
			masterSELLiCandScreenList   = new ArrayList();
			masterSxxxiCandScreenList   = new ArrayList();
            masterOrigWvarScreenList    = new ArrayList();
            masterRLTWvarScreenList     = new ArrayList();

			activeAllCandScreenList		= new ArrayList();
			activePURCiCandScreenList   = new ArrayList();
			activeSELLiCandScreenList   = new ArrayList();
			activeSxxxiCandScreenList   = new ArrayList();
            activeOrigWvarScreenList    = new ArrayList();
            activeRLTWvarScreenList     = new ArrayList();
        }

		// standard accessors

		public ArrayList MasterBoundUpdCandidateList
		{ get { return masterBndUpdCandList; } }

		public ArrayList ActiveBoundUpdCandidateList
		    { get { return activeBndUpdCandList; } }

		public ArrayList MasterAllCandidateScreenList
		{ get { return masterAllCandScreenList; } }

		public ArrayList MasterPURCiCandidateScreenList
		{ get { return masterPURCiCandScreenList; } }

		public ArrayList MasterSELLiCandidateScreenList
		{ get { return masterSELLiCandScreenList; } }

		public ArrayList MasterSxxxiCandidateScreenList
		{ get { return masterSxxxiCandScreenList; } }

		public ArrayList MasterRevisionWorkingList
		{ get { return masterRevisionWorkingList; } }
	
		public ArrayList MasterOrigWvarScreenList
		{ get { return masterOrigWvarScreenList; } }

		public ArrayList MasterRLTWvarScreenList
		{ get { return masterRLTWvarScreenList; } }

		public ArrayList ActiveAllCandidateScreenList
		{ get { return activeAllCandScreenList; } }

		public ArrayList ActivePURCiCandidateScreenList
		{ get { return activePURCiCandScreenList; } }

		public ArrayList ActiveSELLiCandidateScreenList
		{ get { return activeSELLiCandScreenList; } }

		public ArrayList ActiveSxxxiCandidateScreenList
		{ get { return activeSxxxiCandScreenList; } }

		public ArrayList ActiveOrigWvarScreenList
		{ get { return activeOrigWvarScreenList; } }

		public ArrayList ActiveRLTWvarScreenList
		{ get { return activeRLTWvarScreenList; } }

		public int NumTotalBndUpdateCandidates
		{ get { return nLowerBoundUpdCand + nUpperBoundUpdCand; } }

		public int NumLoBndUpdateCandidates
		{ get { return nLowerBoundUpdCand; }
			set { nLowerBoundUpdCand = value; } }

		public int NumUpBndUpdateCandidates
		{ get { return nUpperBoundUpdCand; }
			set { nUpperBoundUpdCand = value; } }

		// common methods

		public void SetMasterListSortBasis
		         (BoundUpdateCandidateVarEntry.eCandSortBasis sortBasis)

		{
			// The foreach casts every element, so a master list entry of any other type throws
			// InvalidCastException here.
			foreach(BoundUpdateCandidateVarEntry cVar in MasterBoundUpdCandidateList)
			{	cVar.SortBasis = sortBasis; }
		}

		public void SetActiveListSortBasis
		         (BoundUpdateCandidateVarEntry.eCandSortBasis sortBasis)
		{
			foreach(BoundUpdateCandidateVarEntry cVar in ActiveBoundUpdCandidateList)
			{	cVar.SortBasis = sortBasis; }
		}

		public void ResetMasterBoundUpdateList()
		{
			// 0 marks an entry as outside the active list, because AddToActiveCandidateList
			// numbers entries from 1.
			foreach(BoundUpdateCandidateVarEntry cVar in MasterBoundUpdCandidateList)
			{  cVar.ActiveListIndex = 0; }
		}

		public void ClearActiveBoundUpdateList()
		{
			// Indices are reset before the clear so that no master entry keeps a position in the
			// emptied active list.
			ResetMasterBoundUpdateList();
			ActiveBoundUpdCandidateList.Clear();
		}

		public void AddToMasterCandidateList(BoundUpdateCandidateVarEntry cVar)
		{
			MasterBoundUpdCandidateList.Add(cVar);
			// The index is the count after adding, so it is 1-based: the first entry gets 1 and
			// the third gets 3. Adding the same entry twice lists it twice, and it keeps the later
			// index.
			cVar.MasterListIndex = MasterBoundUpdCandidateList.Count;
		}

		public void AddToActiveCandidateList(BoundUpdateCandidateVarEntry cVar)
		{
			ActiveBoundUpdCandidateList.Add(cVar);
			// Uses the same 1-based numbering as the master list; one entry can hold both a master
			// index and an active index.
			cVar.ActiveListIndex = ActiveBoundUpdCandidateList.Count;
		}

	// ****************************************************************

		public ArrayList FlowVarList			{ get { return flowVarList; } }

		public ArrayList QualVarList			{ get { return qualVarList; } }

		public ArrayList QualTableauBndUpdList	{ get { return qualTableauBndUpdList; } }

		public string[] FlowVarNameArray        { get { return flowVarNames; } }

		public string[] QualityVarNameArray		{ get { return qualVarNames; } }

		public int[] QualBndWillUpdateArray		{ get { return willUpdQualVarBnds; } }

		public int[] ActiveIncidentFlowVarArray	{ get { return activeIncidFlowVars; } }

		public ArrayList ActiveIncidentFlowCandList	{ get { return activeIncidFlowVarUpdCandList; } }

		public void AllocFlowQualVarNameLists()
		{
		// coordinates very order dependent requirement of qual bnd

			flowVarList	     = new ArrayList();
			qualVarList      = new ArrayList();
			qualTableauBndUpdList  = new ArrayList();
		}

		public void AllocQualBndUpdateArrays()
		{
			// Array sizes are fixed from the list counts at this moment, so the lists must be
			// fully populated first; items added later would push the copy loops in
			// ReEvaluatePIMSQualityBounds past the array ends.
			if(flowVarList != null) { flowVarNames = new string[flowVarList.Count]; }

			if(qualVarList != null)
			{
				// important to allocate these coordinated members in this maganer

				qualVarNames				 = new string[qualVarList.Count];
				willUpdQualVarBnds			 = new int[qualVarList.Count];
				activeIncidFlowVars			 = new int[flowVarList.Count];
				activeIncidFlowVarUpdCandList = new ArrayList();

				flowVarLoBnds = new double[flowVarList.Count];
				flowVarUpBnds = new double[flowVarList.Count];

				qualVarLoBnds = new double[qualVarList.Count];
				qualVarUpBnds = new double[qualVarList.Count];
			}

		// POOL algorithm structures with SAME TICK LIST indices needed to
		// formuate the problem passed to quality bound update evaluator
		// are NOT allocated by this method. Caller does this when it
		// allocates POOL structures with appropriate initialization.

		}

		// quality bounds evaluator for quality bounds update method

		public IQualityBoundEvaluator QualBoundUpdateEvaluator
		{ get { return qualBndEvaluator; } set { qualBndEvaluator = value; } }

		public void ReEvaluatePIMSQualityBounds()
		{
			int i, error;

			// The evaluator must be assigned through QualBoundUpdateEvaluator before this call.
			if(qualBndEvaluator == null)
			{ throw new Exception(Strings.QualityBoundEvaluatorNotAllocated); }

			i = 0;

			// Position i in each array matches position i in its list, which is how the
			// evaluator's results are mapped back to variables below.
			foreach(IXLPVariable xVar in flowVarList)
			{ flowVarLoBnds[i  ] = xVar.BoundLower;
			  flowVarUpBnds[i++] = xVar.BoundUpper; }

			i=0;
			foreach(IXLPVariable xVar in qualVarList)
			{ qualVarLoBnds[i  ] = xVar.BoundLower;
			  qualVarUpBnds[i++] = xVar.BoundUpper; }

			// Arrays are reference objects, so the evaluator can overwrite the quality bounds in
			// place. A nonzero return is treated as failure, and no variable is changed.
			error = qualBndEvaluator.EvaluateQualityBounds
				(flowVarLoBnds, flowVarUpBnds, qualVarLoBnds, qualVarUpBnds);

			if(error != 0)
			{ throw new Exception(Strings.QualityBoundEvaluationError); }

			// because we possibly updated bounds in gPoolAlgNLPDat.OrigNLP

			i=0;
			foreach(IXLPVariable qualVar in qualVarList)
			{
				// Only flagged variables are touched; a zero flag leaves that variable's bounds as
				// they were.
				if(willUpdQualVarBnds[i] > 0)
				{
					// A collapsed or crossed evaluated range is widened by 0.001 on each side
					// before use: an evaluated range of 5.0 to 5.0 against a current range of 0 to
					// 10 gives 4.999 to 5.001.
					if(qualVarLoBnds[i] >= qualVarUpBnds[i])
					{
						qualVar.BoundLower =
							Math.Max(qualVar.BoundLower, qualVarLoBnds[i]-0.001);

					qualVar.BoundUpper =
							Math.Min(qualVar.BoundUpper, qualVarUpBnds[i]+0.001);
					}
					else
					{
						// Max and Min only tighten: an evaluated range of 2 to 7 against a current
						// range of 0 to 6 gives 2 to 6, and the evaluated values never loosen a
						// bound.
						qualVar.BoundLower =
							Math.Max(qualVar.BoundLower, qualVarLoBnds[i]);
							
						qualVar.BoundUpper =
							Math.Min(qualVar.BoundUpper, qualVarUpBnds[i]);
					}
				}

				// i advances for every quality variable, flagged or not, so the arrays stay
				// aligned with the list.
				++i;
			}
		}


	}
}
