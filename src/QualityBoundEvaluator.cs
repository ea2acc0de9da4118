using System;
using System.Threading;
using System.IO;
using System.Collections;

using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Reads the saved tableau and quality calculation file, maps caller flow and quality names
	/// onto tableau columns and rows, then tightens quality bounds from flow bounds on each
	/// evaluation.
	/// </summary>
	public class QualityBoundEvaluator : IQualityBoundEvaluator
	{
		// Private fields
		private QualBndUpdDataMgr qBndUpdDataMgr;

		/// <summary>
		/// Set by SetVariableOrder; EvaluateQualityBounds relies on it matching the length of the
		/// flow bound arrays passed in.
		/// </summary>
		private int nFlowVars;

		private int nQualityVars;

		/// <summary>
		/// Must be assigned by the caller before SetVariableOrder runs, which writes to it without
		/// a null check.
		/// </summary>
		private StreamWriter logStream;

		// **********************************
		// Public Members Declarations    *** Constructor for
		// **********************************

		public QualityBoundEvaluator()
		{
			// Ensure that Current UI Culture is the one used to run program
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
			
			// Create new instance of data manager & storage
			qBndUpdDataMgr = new QualBndUpdDataMgr();
		}

		// **********************************
		// Public Property Declarations
		// **********************************

		public QualBndUpdDataMgr QBndUpdDataMgr
		{
			get {return qBndUpdDataMgr;}
		}

		public StreamWriter LogStream
		{
			get {return logStream;}
			set {logStream = value;}
		}

		// **********************************
		// Public Methods Declarations
		// **********************************

		public int InitializeQualityBoundEvaluator(string workingDir, string xmpsname)
		{
			// Open binary tableau data file
			string fname;
			if (xmpsname != null) {
				// With a name given, the file is "<name>_pooltemp.dat" in workingDir; without one,
				// the suffix is appended directly to workingDir.
				fname = Path.Combine(workingDir, xmpsname + "_pooltemp.dat");
			} else {
				fname = workingDir + "_pooltemp.dat";
			}
			// FileMode.Open throws if the file is missing, so the null check below never returns 1
			// in that case.
			FileStream inFile = new FileStream(fname, FileMode.Open, FileAccess.Read);
			if (inFile == null)
			{
				return 1;    // Error
			}
			// The reader's default encoding is UTF-8, so ReadChars(8) reads characters, not a
			// fixed 8 bytes, unless the names are plain ASCII.
			using BinaryReader inStream = new BinaryReader(inFile);	// Note: No need to specify Unicode encoding here

			// Read row and column counts (first 8 bytes)
			Int32 numTabRows, numTabCols;
			int numPCalcRows, numPCalcCols;
			string [] rowNames, pCalcRowNames, pCalcColNames;
			int i, j;
			double [,] pCalcValues, pCalcLogValues;

			numTabRows = inStream.ReadInt32();
			numTabCols = inStream.ReadInt32();

			// Read tableau row names (next numTabRows*8 bytes)
			// Note: These are stored as fixed-length Unicode (16-bit) character strings
			rowNames = new string[numTabRows];
			for (i=0; i < numTabRows; ++i)
			{
				// Names are fixed at 8 characters and padded; Trim keeps the padding out of hash
				// lookups by name.
				rowNames[i] = new string(inStream.ReadChars(8)).Trim();
			}

			// Read tableau column names (next numTabCols*8 bytes)
			// Note: Column #0 is exogenous (RHS) values
			// Column #1 is minimum column values
			// Column #2 is maximum column values
			// Column #3 is instance count
			for (i=0; i < numTabCols; ++i)
			{
				string colName = new string(inStream.ReadChars(8)).Trim();
				// The first four columns hold RHS, min, max and instance count, so tableau column
				// indexes start at 0 with file column 4.
				if (i >= 4)
				{
					TableauColumn tCol = new TableauColumn(colName, i-4);
					qBndUpdDataMgr.BoundUpdateTableau.AddColEntry(tCol);
				}
			}
			
			// While constructing tableau, also identify:
			// * Number of R rows (rows with minimum = maximum)
			// * Which tableau structural variables are NOT in R rows
			//     (rows with minimum = maximum)
			for (i=0; i < numTabRows; ++i)
			{
				TableauRow tRow = new TableauRow(rowNames[i], i);
				qBndUpdDataMgr.BoundUpdateTableau.AddRowEntry(tRow);

				// First read row-wide min, max, and instance count values
				double entryVal;
				int rowTypeCode=(Int32)eRowType.eNone;
				// The first single per row is the RHS value and is read only to advance the
				// stream.
				float rawVal = inStream.ReadSingle();
				rawVal = inStream.ReadSingle();
				// Values of 1.0e20 or more mean "no value"; EntryMin and EntryMax then keep their
				// defaults.
				if (rawVal < 1.0e20)
				{
					entryVal = Convert.ToDouble(rawVal);
					tRow.EntryMin = entryVal;
				}
				rawVal = inStream.ReadSingle();
				if (rawVal < 1.0e20)
				{
					entryVal = Convert.ToDouble(rawVal);
					tRow.EntryMax = entryVal;
				}
				rawVal = inStream.ReadSingle();
				if (rawVal < 1.0e20)
				{
					tRow.RowElemCount = Convert.ToInt32(rawVal);
				}
				else
				{
					// A count of zero marks the row as having no incidence, which excludes it from
					// tallying and bound updates.
					tRow.RowElemCount = 0;
				}
				for (j=4; j < numTabCols; ++j)
				// j=4 ignores the RHS values and the min, max, and instance count values
				{
					rawVal = inStream.ReadSingle();
					if (rawVal < 1.0e20)
					{
						entryVal = Convert.ToDouble(rawVal);
						// Special cases:
						// * Entry = 999.0 indicates variable appears in at least one R-type minimizing row
						// * Entry = 998.0 indicates variable appears in at least one R-type maximizing row
						// * Entry = 997.0 indicates variable appears in at least one RHSFIX row
						// N.B.: If entry is 997 or higher, no special code is enforced
						//       Also, if a RHSFIX entry was encountered, don't worry
						//       about variable appearing in another type of R-row
						if (entryVal == 999.0)
						{
							// Codes combine as flags: 1 = minimizing R-row, 2 = maximizing R-row,
							// 3 = both; 999 then 998 gives 1 then 3.
							if (rowTypeCode == (Int32)eRowType.eNone)
							{
								rowTypeCode = (Int32)eRowType.eRMin;
							}
							if (rowTypeCode == (Int32)eRowType.eRMax)
							{
								rowTypeCode = (Int32)eRowType.eRMinMax;
							}
						}
						else
						{
							if (entryVal == 998.0)
							{
								if (rowTypeCode == (Int32)eRowType.eNone)
								{
									rowTypeCode = (Int32)eRowType.eRMax;
								}
								if (rowTypeCode == (Int32)eRowType.eRMin)
								{
									rowTypeCode = (Int32)eRowType.eRMinMax;
								}
							}
							else
							{
								// Set row type code to negative
								// to indicate RHS fix row when external variable value is -777
								if (entryVal == -777.0)
								{
									// -1 is assigned outright and a later 999 or 998 leaves it
									// unchanged, because those branches only test 0, 1 and 2.
									rowTypeCode = (Int32)eRowType.eRHSFix;
								}
							}
						}

						// Only entries below the 1.0e20 sentinel are stored, so the tableau is
						// sparse.
						TableauColumn tCol = (TableauColumn) (qBndUpdDataMgr.BoundUpdateTableau.ColList[j-4]);
						ValueTableauEntry tEntry = new ValueTableauEntry(tRow, tCol, entryVal);
						qBndUpdDataMgr.BoundUpdateTableau.AddEntry(tEntry);
					}
				}

				// Assign variable to R row status
				tRow.RowTypeCode = rowTypeCode;
			}

			// -------------------------------
			// Now, read quality calc matrix
			// -------------------------------
			numPCalcRows = inStream.ReadInt32();
			// The quality calculation block comes directly after the tableau, so every tableau
			// read above must consume exactly its bytes.
			numPCalcCols = inStream.ReadInt32();
			pCalcRowNames = new string[numPCalcRows];
			for (i=0; i < numPCalcRows; ++i)
			{
				pCalcRowNames[i] = new string(inStream.ReadChars(8)).Trim();
			}
			pCalcColNames = new string[numPCalcCols];
			for (i=0; i < numPCalcCols; ++i)
			{
				pCalcColNames[i] = new string(inStream.ReadChars(8)).Trim();
			}
			pCalcValues = new double[numPCalcRows, numPCalcCols];
			pCalcLogValues = new double[numPCalcRows, numPCalcCols];
			for (i=0; i < numPCalcRows; ++i)
			{
				for (j=0; j < numPCalcCols; ++j)
				{
					// The whole value matrix precedes the whole log-value matrix in the file, so
					// these loops cannot be merged.
					pCalcValues[i,j] = inStream.ReadSingle();
				}
			}
			for (i=0; i < numPCalcRows; ++i)
			{
				for (j=0; j < numPCalcCols; ++j)
				{
					pCalcLogValues[i,j] = inStream.ReadSingle();
				}
			}
			// Loop once more to create P-calculation entry table (2-key)
			for (i=0; i < numPCalcRows; ++i)
			{
				// Row names pack a 3-character target stream ID followed by a 3-character source
				// stream ID; shorter names throw here.
				string srcStreamID = pCalcRowNames[i].Substring(3,3);
				string targStreamID = pCalcRowNames[i].Substring(0,3);
				for (j=0; j < numPCalcCols; ++j)
				{
					PCalcEntry newEntry = new PCalcEntry(srcStreamID, targStreamID, pCalcColNames[j],
														 pCalcValues[i,j], pCalcLogValues[i,j]);
					qBndUpdDataMgr.PCalcMgr.AddPCalcEntry(newEntry);
				}
			}

			// End of reading binary data from quality bound calc module



			// Close tableau binary data file & release reader
			inStream.Close();

			// Execute preprocessing to determine appropriate tree-search order
			qBndUpdDataMgr.PreprocessData();

			// All done! Return success code
			return 0;
		}

		/// <summary>
		/// Builds the client-to-tableau index maps, fills willUpdateQualityVarBnds with -1 (fixed
		/// by R-row), 0 (no update) or 1 (update), and fills activeIncidFlowIdx with incidence
		/// tallies.
		/// </summary>
		public int SetVariableOrder(string[] flowVarNameList, string[] qualityVarNameList,
									int[] willUpdateQualityVarBnds, int[] activeIncidFlowIdx)
		{
			// Assign number of flow and quality variables
			nFlowVars = flowVarNameList.Length;
			nQualityVars = qualityVarNameList.Length;

			// Check for consistenct in arguments
			if ((nQualityVars != willUpdateQualityVarBnds.Length) ||
				(nFlowVars != activeIncidFlowIdx.Length))
			{
				// Both output arrays are overwritten in place, so their lengths must match the
				// name lists.
				throw(new Exception(Strings.ArrayLengthsError));
			}

			// Set value of pertinent index in combined flow variable names structure.
			qBndUpdDataMgr.FlowVarIndexMap = new int[nFlowVars];
			qBndUpdDataMgr.QualVarIndexMap = new int[nQualityVars];

			// First, locate index of pertinent variable for every flow variable
			// Special case in which no variable is found is handled explicitly and
			// reports back to caller
			for (int i=0; i < nFlowVars; ++i)
			{
				TableauColumn tCol = (TableauColumn)(qBndUpdDataMgr.BoundUpdateTableau.HashedColTable[flowVarNameList[i]]);
				if (tCol == null)
				{
					// -1 marks a flow with no tableau column; later code skips such entries.
					qBndUpdDataMgr.FlowVarIndexMap[i] = -1;		// Tableau column index
																// revert to default index
																// value for not-found
				}
				else
				{
					qBndUpdDataMgr.FlowVarIndexMap[i] = tCol.ColIndex;	// tCol.ColIndex
					tCol.ClientFlowIdx = i;		// Assign client specified index
				}
			}

			// Write debug info to logfile
			logStream.WriteLine();
			logStream.WriteLine(Strings.PimsQualityBoundUpdateTableauColumnSummary);
			logStream.WriteLine();
			foreach (TableauColumn tCol in qBndUpdDataMgr.BoundUpdateTableau.ColList)
			{
				// Columns no client flow maps to keep a negative ClientFlowIdx and are listed in
				// the log.
				if (tCol.ClientFlowIdx < 0)
				{
					logStream.WriteLine(" ... " + tCol.ColName);
				}
			}
			logStream.WriteLine();


			// Second, identify index of pertinent quality variable for each qual name
			// Special case in which tableau is not found is handled explicitly and
			// reports back to caller
			for (int i=0; i < nQualityVars; ++i)
			{
				willUpdateQualityVarBnds[i] = 0;
				
				// The first character of the client quality name is dropped before lookup; an
				// empty name throws here.
				string qualName = qualityVarNameList[i].Substring(1,qualityVarNameList[i].Length-1);
				TableauRow tRow = (TableauRow)(qBndUpdDataMgr.BoundUpdateTableau.HashedRowTable[qualName]);
				if (tRow == null)
				{
					qBndUpdDataMgr.QualVarIndexMap[i] = -1;
				}
				else
				{
					qBndUpdDataMgr.QualVarIndexMap[i] = tRow.RowIndex;
					tRow.ClientQualityIndex = i;

					if (tRow.QualityValueFixedByRRow())
					{
						willUpdateQualityVarBnds[i] = -1;
					}
					// Otherwise, only update bounds if there is at least one incidence element in this constraint
					else if (tRow.RowElemCount > 0)
					{
						willUpdateQualityVarBnds[i] = 1;
					}
				}
			}

			// Write debug info to logfile
			logStream.WriteLine();
			logStream.WriteLine(Strings.PimsQualityBoundUpdateTableauRowSummary);
			logStream.WriteLine("  " + Strings.RowsNotMapped);
			logStream.WriteLine();
			foreach (TableauRow tRow in qBndUpdDataMgr.BoundUpdateTableau.RowList)
			{
				if (!tRow.IsRbalRow && (tRow.ClientQualityIndex < 0))
				{
					logStream.WriteLine(" ... " + tRow.RowName);
				}
			}
			logStream.WriteLine();
			logStream.Flush();


			// Now determine order in which flow variables should be updated
			// Places where activeIncidFlowIdx[i] = 0
			// indicate that tableau row is not affected by QUALITY VARIABLES
			// i.e., row deals with only EXOGENOUS VARIABLES / none of the INTERNAL VARS have
			// any indicence in the row
			// Goal is for every non-zero value in activeIncidFlowIdx array to be updated
			// in proper order, which is "top-down", i.e., from most exogenous data
			// to most dependent upon quality variables. Recursion accomplishes this,
			// but may result in duplicate increments to flow count
			for (int i=0; i < nFlowVars; ++i)
			{
				// Cleared first because RecursiveIncidentFlowTally only increments.
				activeIncidFlowIdx[i] = 0;
			}
			for (int i=0; i < nQualityVars; ++i)
			{
				if (willUpdateQualityVarBnds[i] > 0)
				{
					// Find incident flows for quality
					string qualName = qualityVarNameList[i].Substring(1,qualityVarNameList[i].Length-1);
					TableauRow startRow = (TableauRow)(qBndUpdDataMgr.BoundUpdateTableau.HashedRowTable[qualName]);
					// Rows shared by several qualities are visited once for each, so a count can
					// exceed one.
					RecursiveIncidentFlowTally(startRow, activeIncidFlowIdx);
				}
			}

			// Done!
			return 0;
		}

		/// <summary>
		/// Depth-first walk: indirect rows are counted before this row's own columns, so upstream
		/// flows get tallied first.
		/// </summary>
		protected void RecursiveIncidentFlowTally(TableauRow tRow, int[] activeIncidFlowIdx)
		{
			// Exit tally of tableau row data is:
			// * Not input with any lower bounding data in row
			// OR
			// * This row is an RHS-fixing row, which means incidence
			// elements shouldn't directly come into play at all
			if ((tRow.RowElemCount == 0) || (tRow.RowTypeCode == (Int32)eRowType.eRHSFix))
			{
				return;
			}

			// Retrieve list of entries created for row
			// Each row recorded in RowTable is a sorted list of
			// ITableauEntry interfaces
			SortedList entryList = (SortedList)(qBndUpdDataMgr.BoundUpdateTableau.RowTable[tRow.RowIndex]);
			if (entryList == null)
			{
				throw(new Exception(string.Format(Strings.RowEntryTableNotFound, tRow.RowName)));
			}
			else
			{
				foreach (ITableauEntry tEntry in entryList.Values)
				{
					// Process indirect incidence on flow variables for this entry
					// next in recursion
					if (tEntry.IndirectRow != null)
					{
						RecursiveIncidentFlowTally(tEntry.IndirectRow, activeIncidFlowIdx);
					}

					// Now tally up direct and indirect indidence (changes on row order)
					// A column no client flow maps to keeps ClientFlowIdx -1 and has no
					// slot to tally into, so it is skipped
					if (tEntry.Column.ClientFlowIdx >= 0)
						activeIncidFlowIdx[tEntry.Column.ClientFlowIdx]++;
				}
			}
		}

		/// <summary>
		/// Returns 1 with qualValue 0.0 for an out-of-range or unmapped index, and 0 on success.
		/// </summary>
		public int GetFixedQualityValue(int clientQualIdx, out double qualValue)
		{
			// Argument check against the input size
			if ((clientQualIdx < 0) ||
			    (clientQualIdx > qBndUpdDataMgr.QualVarIndexMap.Length - 1))
			{
				// Fatal error
				qualValue = 0.0;
				return 1;
			}

			// For given input quality index, find the tableau row mapping the
			// quality index, and return its value that is fixed
			int tableauIdx = qBndUpdDataMgr.QualVarIndexMap[clientQualIdx];
			if (tableauIdx == -1)	// Default "unmapped value"
 			{
				// Fatal
				qualValue = 0.0;
				return 1;
			}

			// At this point, we have tableau index of row; return the fixed RRow value
			TableauRow tRow = (TableauRow)(qBndUpdDataMgr.BoundUpdateTableau.RowList[tableauIdx]);
			qualValue = tRow.GetFixedQualityValue();
			return 0;
		}

		
		/// <summary>
		/// Bounds only tighten across calls: column flow limits and the original quality bounds
		/// keep the tighter of the stored and incoming values.
		/// </summary>
		public int EvaluateQualityBounds(double[] flowLoBnd, double[] flowUpBnd, double[] qualLoBnd, double[] qualUpBnd)
		{
			// Re-evaluate bounds for every quality variable
			// Remember to start by setting matrix entry
			// values selected based on whether or not
			// entry is in top-level positiveImp or negativeImp
			// This should balance the bounds so that more negative impact on
			// the variable from the decision variables yields
			// a lower, more negative lower bound (cumulative) on that variable
			// E.g., if DECNA is "-1", then !BODIN should be "+1"

			// Set incoming flow bounds (already established and passed in to use)
			for (int i=0; i < nFlowVars; ++i)
			{
				// Use max of incoming LOWER bound and
				// current lower bound
				// Likewise, use min of incoming UPPER bound and
				// *current* upper bound
				// (more-restrictive bound) for each variable
				int tableauIdx = qBndUpdDataMgr.FlowVarIndexMap[i];
				if (tableauIdx >= 0)	// Bounds updates can't process mappings to external variables
				{
					TableauColumn tCol = (TableauColumn)(qBndUpdDataMgr.BoundUpdateTableau.ColList[tableauIdx]);
					// Max for lower and min for upper, so an incoming looser bound never relaxes a
					// limit set by an earlier call.
					tCol.FlowMin = System.Math.Max(flowLoBnd[i], tCol.FlowMin);
					tCol.FlowMax = System.Math.Min(flowUpBnd[i], tCol.FlowMax);
				}
			}

			// Set all row status to not updated in this pass
			foreach (TableauRow tRow in qBndUpdDataMgr.BoundUpdateTableau.RowList)
			{
				// Cleared before the locked rows below are marked, so those marks survive into the
				// recursion.
				tRow.AlreadyUpdatedThisPass = false;
			}

			// Set pre-referenced quality bounds used for recursion intialization
			// Note that quality variables which are mapped to either an RBAL row or an ignored
			// quality variable (no entry in the tableau) can have both a min and max value established
			// at this step. Rows with RHSFIX restrictions cannot have these values modifed in
			// any fashion by this code, so these are also treated as if they have already
			// been "updated"
			for (int i=0; i < nQualityVars; ++i)
			{
				int tableauIdx = qBndUpdDataMgr.QualVarIndexMap[i];

				// Only assign if there is a valid map to the tableau row
				if (tableauIdx >= 0)
				{
					TableauRow tRow = (TableauRow)(qBndUpdDataMgr.BoundUpdateTableau.RowList[tableauIdx]);
					// If RHS-fixed row or row has no incidence elements,
					// lock in values now and do not do updates
					if ((tRow.RowTypeCode == (Int32)eRowType.eRHSFix) || (tRow.RowElemCount == 0))
					{
						tRow.QMin = qualLoBnd[i];
						tRow.QMax = qualUpBnd[i];
						// Marking these rows as updated stops the recursion from changing the
						// caller's bounds for them.
						tRow.AlreadyUpdatedThisPass = true;
					}
					else
					{
						// For other rows, we assign a history bound through bound combination
						// This allows us to start with most restrictive bounds and never re-relax them;
						// It also ensures that if bounds results from different pathways converge, the
						// combined bounds are "more accurate" i.e. tighter
						// E.g., QMinOrig is maximum of provided minimum quality bound and previous saved value
						tRow.QMinOrig = System.Math.Max(qualLoBnd[i], tRow.QMinOrig);
						tRow.QMaxOrig = System.Math.Min(qualUpBnd[i], tRow.QMaxOrig);
					}
				}
			}

			// Loop back through rows and call recursive method to percolate upper/lower limits
			// throughout quality tableau

			// Start with upper and lower bounds on flow values
			// and establish first pass of quality bounds, which percolate
			// throughout the "downstream" quality tableau
			foreach (TableauRow tRow in qBndUpdDataMgr.BoundUpdateTableau.RowList)
			{
				// R-rows have a mapping to themselves and need no computational effort !!
				// Also, all rows with zero incidence or RHS-fixed rows are protected
				// and should not be adjusted; presumably if one of these rows is the
				// MOST downstream within its hierarchy, will be zero recursion anyway
				if (!tRow.IsRbalRow && (tRow.RowTypeCode != (Int32)eRowType.eRHSFix) && (tRow.RowElemCount != 0))
				{
					// The forward pass must run before the reverse pass; the reverse pass tightens
					// rows the forward pass did not reach.
					tRow.RecursiveQualityBoundUpdate(true, qBndUpdDataMgr);

					// Do a "reverse pass" upward which will most likely
					// tighten up entries that haven't been updated in primary pass
					tRow.RecursiveQualityBoundUpdate(false, qBndUpdDataMgr);

					// Set row status to updated, whether or not update actually occurs
					// This accomplishes the "once per pass" behavior for a row
					// Recursion will still pass through a row many times, but only once in
					// the direct "upstream" direction and once in the "downstream" direction
					tRow.AlreadyUpdatedThisPass = true;
				}
			}

			// Write debug info to logfile
			FileStream outFile = new FileStream("QBndUpd.log", FileMode.Create);
			StreamWriter outStream = new StreamWriter(outFile);
			outStream.WriteLine(Strings.SummaryQualityBoundAdjustments);
			outStream.WriteLine();
			foreach (TableauRow tRow in qBndUpdDataMgr.BoundUpdateTableau.RowList)
			{
				// Only updated rows have valid ORIGINAL min/max values
				outStream.Write(string.Format(Strings.RowData, tRow.RowIndex) + tRow.RowName);
				if (tRow.IsRbalRow)
				{
					outStream.WriteLine(" - " + Strings.RBALRow);
				}
				else if ((tRow.RowTypeCode == (Int32)eRowType.eRHSFix) || (tRow.RowElemCount == 0))
				{
					outStream.WriteLine(" - " + string.Format(Strings.IgnoredRow, tRow.QMin, tRow.QMax));
				}
				else	// row update actually occurred
				{
					outStream.WriteLine();
					outStream.WriteLine("  " + string.Format(Strings.InitialFinalDeltaMinData, tRow.QMinOrig, tRow.QMin, tRow.QMin-tRow.QMinOrig));
					// The max delta is original minus final, so tightening in either direction
					// logs a non-negative number.
					outStream.WriteLine("  " + string.Format(Strings.InitialFinalDeltaMaxData, tRow.QMaxOrig, tRow.QMax, tRow.QMaxOrig-tRow.QMax));
				}

				outStream.WriteLine();
			}
			outStream.WriteLine();
			outStream.Close();
			outFile.Close();


			// Final adjustment: Assign computed ranges into the returned bound slots
			for (int i=0; i < nQualityVars; ++i)
			{
				int tableauIdx = qBndUpdDataMgr.QualVarIndexMap[i];

				// Only updated bounds if there is a valid map to the tableau row
				if (tableauIdx >= 0)
				{
					// Motivation: Bounds updates computed for RHSFIX rows contain (NaN) coefficients
					TableauRow tRow = (TableauRow)(qBndUpdDataMgr.BoundUpdateTableau.RowList[tableauIdx]);
					// RHS-fixed rows leave the caller's bounds unchanged.
					if (tRow.RowTypeCode != (Int32)eRowType.eRHSFix)
					{
						qualLoBnd[i] = tRow.QMin;
						qualUpBnd[i] = tRow.QMax;
					}
				}
			}

			// Finished successfully
			return 0;
		}

		public int ReleaseQualityBoundEvaluator()
		{
			// All is well
			return 0;
		}

		public int NumberOfTableauColumns()
		{
			return qBndUpdDataMgr.BoundUpdateTableau.NumberOfColumns;
		}

		public int NumberOfTableauQualities()
		{
			// Want to exclude all rows affected by R-tables from quality evaluation !!!
			return (qBndUpdDataMgr.BoundUpdateTableau.NumberOfRows - qBndUpdDataMgr.BoundUpdateTableau.NumberRBalRows);
		}

		public int GetFullFlowVarNames(string[] fullColumnNames)
		{
			// The array must have exactly one slot per tableau column; each name is stored at its
			// column's ColIndex.
			if (fullColumnNames.Length != NumberOfTableauColumns())
				throw(new Exception(Strings.IncompLengthColumnNames));

			foreach (TableauColumn tCol in qBndUpdDataMgr.BoundUpdateTableau.ColList)
			{
				fullColumnNames[tCol.ColIndex] = tCol.ColName;
			}
			
			return 0;
		}

		public int GetFullQualityVarNames(string[] fullQualityNames)
		{
			// Only return names for rows which are not RBAL rows !!!
			if (fullQualityNames.Length != NumberOfTableauQualities())
				throw(new Exception(Strings.IncompLengthQualityNames));

			// RBAL rows are skipped, so j is packed and does not equal RowIndex.
			int j=0;
			foreach (TableauRow tRow in qBndUpdDataMgr.BoundUpdateTableau.RowList)
			{
				if (!tRow.IsRbalRow)
				{
					fullQualityNames[j++] = tRow.RowName;
				}
			}

			return 0;
		}

	}
}
