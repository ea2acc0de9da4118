using System;
using System.Collections.Generic;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for QualBndUpdDataMgr.
	/// </summary>
	public class QualBndUpdDataMgr
	{
		private PCalcManager pCalcMgr;
		private BndUpdTableau bndUpdTabl;
        /// <summary>
        /// Both index maps stay null until they are assigned, because the constructor does not
        /// create them.
        /// </summary>
        private int[] flowVarIdxMap;
        private int[] qualVarIdxMap;

		public QualBndUpdDataMgr()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            pCalcMgr = new PCalcManager();
            bndUpdTabl = new BndUpdTableau();
		}

		/// <summary>
		/// PCalcMgr is the PCalculation manager for the matrix update processing.
		/// </summary>
		public PCalcManager PCalcMgr
		{
			get
			{
				return pCalcMgr;
			}
		}

		/// <summary>
		/// BoundUpdateTableau is the indirect row and quality property tableau for matrix update
		/// processing.
		/// </summary>
		public BndUpdTableau BoundUpdateTableau
		{
			get
			{
				return bndUpdTabl;
			}
		}

        /// <summary>
        /// FlowVarIndexMap is the references original variables in the nonlinear problem
        /// to index where missing (fixed) variables are not included.
        /// </summary>
        public int[] FlowVarIndexMap
        {
            get
            {
                return flowVarIdxMap;
            }
            set
            {
                flowVarIdxMap = value;
            }
        }

        /// <summary>
        /// QualVarIndexMap is the references original variables in the nonlinear problem
        /// to index where missing (fixed) variables are not included.
        /// </summary>
        public int[] QualVarIndexMap
        {
            get
            {
                return qualVarIdxMap;
            }
            set
            {
                qualVarIdxMap = value;
            }
        }

        public void PreprocessData()
        {
            // Initial row and column processing must run before the lookups below, since they rely
            // on the row tables it prepares.
            BoundUpdateTableau.InitialProcessRowColEntries();
            foreach (TableauRow currRow in BoundUpdateTableau.RowList )
            {
                // Rows flagged by IsRbalRow are skipped, and their entries are not resolved.
                if (!currRow.IsRbalRow)
                {
                    System.Collections.SortedList rowEntryTable =
					    (System.Collections.SortedList) BoundUpdateTableau.RowTable[currRow.RowIndex];
                    // A non-balance row with no entry table stops preprocessing with an exception.
                    if (rowEntryTable == null)
                    {
                        throw (new Exception(
                            string.Format(
                            Strings.RowEntryTableNotFound, currRow.RowName)));                    
                    }

                    foreach (ITableauEntry currEntry in rowEntryTable.Values)
                    {
                        // An original value of plus or minus 999 marks an indirect reference,
                        // which is resolved to the row keyed by this row's property followed by
                        // the column's stream.
                        if (Math.Abs(currEntry.OrigValue) == 999.0)
                        {
                            // This key puts the property before the stream, which is the reverse
                            // of the pcalc table key.
                            string keyStr = currEntry.Row.RowPropertyID + currEntry.Column.ColStreamID;
                            TableauRow refRow = (TableauRow) BoundUpdateTableau.HashedRowTable[keyStr];
                            if (refRow == null)
                            {
                                throw (new Exception(
                                    string.Format(Strings.CouldntResolveIndirectRowRef,keyStr)));
                            }
                            else
                            {
                                currEntry.IndirectRow = refRow;
                            }
                        }
                        else if (Math.Abs(currEntry.OrigValue) == 998.0)
                        {
                            //go get the pcalc entry info for this property.
                            PCalcEntry pCalcEntry = PCalcMgr.GetFactorEntry(currEntry.Column.ColStreamID, currEntry.Row.RowPropertyID);
                            if (pCalcEntry == null)
                            {
                                throw(new Exception(
                                    string.Format(Strings.CouldntFindPCalcEntry,currEntry.Column.ColStreamID + currEntry.Row.RowPropertyID)));
                            }
                            else
                            {
                                currEntry.PCalc = pCalcEntry;
                                //find the source property indirect row to be referenced.
                                string idxKeyStr = pCalcEntry.PropertyID + pCalcEntry.SourceStrmID;
                                TableauRow refPCalcRow = (TableauRow) BoundUpdateTableau.HashedRowTable[idxKeyStr];
                                if (refPCalcRow == null)
                                {
                                    // If either reference cannot be found, preprocessing stops at
                                    // the first unresolved entry, so entries already processed
                                    // keep their assignments.
                                    throw (new Exception(
                                        string.Format(Strings.CouldntResolveIndirectRowRef,idxKeyStr)));
                                }
                                else
                                {
                                    currEntry.IndirectRow = refPCalcRow;
                                }
                            }
                        }
						
                    }  // foreach (ITableauEntry currEntry in rowEntryTable.Values)
                } // if (!currRow.IsRbalRow)
            }  //foreach (TableauRow currRow in BoundUpdateTableau.RowList )
        }  //public void PreprocessData()
  }
}
