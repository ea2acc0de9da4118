/*
 * Represents one quality row of a tableau and computes tightened lower and upper bounds on its
 * blended quality. RecursiveQualityBoundUpdate first refreshes the bounds of rows that entries
 * reference indirectly, then runs a greedy pass: every entry column starts at its minimum flow,
 * and columns are raised to maximum flow in sorted order while that keeps moving the flow-weighted
 * average toward the bound. Column WorkingFlow and entry WorkingEntryValue are shared scratch
 * values that each pass overwrites.
 */
using System;
using System.Collections;
using PimsGOSolvers;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PimsGOalgorithm
{
	/// <summary>
	/// Represent a row in the tableau class.
	/// </summary>
	public class TableauRow
	{
		private string rowName;
		private string rowPrefix;
		private string rowStrmID;
		private string rowPropID;
		private int rowIdx = -1;
		private int clientQualityIdx = -1;
		/// <summary>
		/// Quality bounds start at plus and minus 1e+30, meaning unbounded; the starting pair keeps
		/// the initial values while QMin and QMax get tightened.
		/// </summary>
		private double tightestQMinValue = -1e+30;
		private double tightestQMaxValue = 1e+30;
		private double startingQMinValue = -1e+30;
		private double startingQMaxValue = 1e+30;
		private double qAtMinFlows;
		private double qAtMaxFlows;
		private double smallestRowEntry = -1e+30;
		private double largestRowEntry = 1e+30;
		private int elemCnt;
		private int rowTypeCode;
		private TableauRow rbalRowPtr = null;
		private ArrayList wrkEntryList = null;
		/// <summary>
		/// True only while this row's recursive update runs, so reaching the same row again signals
		/// a cyclic dependency.
		/// </summary>
		private bool rowBeingEvaluated = false;
		private bool beenUpdatedThisPass = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="rowNameStr">string: name of the  row.</param>
		/// <param name="rowIndex">int: index of this row in the tableau.</param>
		public TableauRow(string rowNameStr, int rowIndex)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			rowName = rowNameStr;
			rowIdx = rowIndex;
			rowPrefix = rowName.Substring(0,4);
			rowPropID = rowName.Substring(1,3);
			rowStrmID = rowName.Substring(4,3);
		}

		public int RowIndex
		{
			get{return rowIdx;}
			set{rowIdx = value;}
		}
		public bool IsRbalRow
		{
			get
			{
				return (RowPropertyID == "BAL");
			}
		}
		public int RowElemCount
		{
			get{return elemCnt;}
			set{elemCnt = value;}
		}
		public string RowName
		{
			get{return rowName;}
			set{rowName = value;}
		}
		public string RowPrefix
		{
			get{return rowPrefix;}
		}
		public string RowStreamID
		{
			get{return rowStrmID;}
		}
		public string RowPropertyID
		{
			get{return rowPropID;}
		}
		public int RowTypeCode
		{
			get{return rowTypeCode;}
			set{rowTypeCode = value;}
		}
		public TableauRow RbalRow
		{
			get{return rbalRowPtr;}
			set{rbalRowPtr = value;}
		}
		public double QMin
		{
			get{return tightestQMinValue;}
			set{tightestQMinValue = value;}
		}
		public double QMax
		{
			get{return tightestQMaxValue;}
			set{tightestQMaxValue = value;}
		}
		public double QMinOrig
		{
			get{return startingQMinValue;}
			set
			{
				// Setting the starting bound also resets the tightened bound to it.
				startingQMinValue = value;
				QMin = value;
			}
		}
		public double QMaxOrig
		{
			get{return startingQMaxValue;}
			set
			{
				startingQMaxValue = value;
				QMax = value;
			}
		}
		public double QualAtMinFlows
		{
			get{return qAtMinFlows;}
			set{qAtMinFlows = value;}
		}
		public double QualAtMaxFlows
		{
			get{return qAtMaxFlows;}
			set{qAtMaxFlows = value;}
		}

		public double EntryMin
		{
			get{return smallestRowEntry;}
			set{smallestRowEntry = value;}
		}
		public double EntryMax
		{
			get{return largestRowEntry;}
			set{largestRowEntry = value;}
		}
		public ArrayList WorkingEntryList
		{
			get
			{
				// Created on first use with room for RowElemCount entries, then reused across
				// passes.
				if (wrkEntryList == null)
					wrkEntryList = new ArrayList(RowElemCount);

				return wrkEntryList;
			}
		}

		public bool AlreadyUpdatedThisPass
		{
			get{return beenUpdatedThisPass;}
			set{beenUpdatedThisPass = value;}
		}
		public int ClientQualityIndex
		{
			get{return clientQualityIdx;}
			set{clientQualityIdx = value;}
		}
		public void RecursiveQualityBoundUpdate(bool doMin, QualBndUpdDataMgr qBndUpdData)
		{
			// Returns at once when the row is marked as updated in this pass, and throws if it is
			// reached again while still being evaluated.
			if (AlreadyUpdatedThisPass) return;

			if (rowBeingEvaluated)
				throw(new Exception(string.Format(Strings.RecursiveBoundEvaluationCollision, this.rowName)));

			rowBeingEvaluated = true;

			SortedList entryList = (SortedList)qBndUpdData.BoundUpdateTableau.RowTable[this.RowIndex];
			WorkingEntryList.Clear();
			foreach (ITableauEntry qEntry in entryList.Values)
			{
				wrkEntryList.Add(qEntry);
				// An entry pointing to another row takes its quality range from that row: the row
				// is updated for min and for max, and each bound passes through PCalc when
				// present.
				if (qEntry.IndirectRow != null)
				{
					qEntry.IndirectRow.RecursiveQualityBoundUpdate(true, qBndUpdData);
					if (qEntry.PCalc != null)
						qEntry.EvaluatedMinValue = qEntry.PCalc.EvaluateProperty(qEntry.IndirectRow.QMin);
					else
						qEntry.EvaluatedMinValue = qEntry.IndirectRow.QMin;

					qEntry.IndirectRow.RecursiveQualityBoundUpdate(false, qBndUpdData);
					if (qEntry.PCalc != null)
						qEntry.EvaluatedMaxValue = qEntry.PCalc.EvaluateProperty(qEntry.IndirectRow.QMax);
					else
						qEntry.EvaluatedMaxValue = qEntry.IndirectRow.QMax;
				}
			}

			// Only the requested bound is recalculated, though indirect rows above were updated
			// for both.
			if (doMin)
				QMinUpdate(qBndUpdData);
			else
				QMaxUpdate(qBndUpdData);

			rowBeingEvaluated = false;
		}
		protected void QMaxUpdate(QualBndUpdDataMgr qBndUpdData)
		{
			foreach(ITableauEntry wEntry in WorkingEntryList)
				wEntry.WorkingEntryValue = wEntry.EvaluatedMaxValue;

			wrkEntryList.Sort();
			wrkEntryList.Reverse();

			double blendQuality = EvalQualAtMinFlows(qBndUpdData);
			// When no minimum flow is positive the min-flow quality is the 1e+30 marker; negating
			// it lets the first entry start the blend.
			if (blendQuality == 1e+30) blendQuality = -blendQuality;
			for(int i = 0; i < wrkEntryList.Count; i++)
			{
				ITableauEntry nextEntry = (ITableauEntry)wrkEntryList[i];
				// Entries are visited in reversed sorted order; raising a column to maximum flow
				// helps only while its value exceeds the current blend, so the first entry at or
				// below it ends the search.
				if (nextEntry.WorkingEntryValue <= blendQuality) break;
				nextEntry.Column.WorkingFlow = nextEntry.Column.FlowMax;
				blendQuality = CalculateQuality();
			}
			QMax = blendQuality;
		}
		protected double EvalQualAtMinFlows(QualBndUpdDataMgr qBndUpdData)
		{
			foreach(ITableauEntry wEntry in WorkingEntryList)
				wEntry.Column.WorkingFlow = wEntry.Column.FlowMin;

			bool allFlowValuesAre0 = true;
			foreach(ITableauEntry wEntry in WorkingEntryList)
				if (wEntry.Column.FlowMin > 0) 
				{
					allFlowValuesAre0 = false;
					break;
				}

			// With no positive minimum flow there is nothing to average, so 1e+30 is returned and
			// QualAtMinFlows is left unchanged.
			if (allFlowValuesAre0)
				return 1e+30; 

			QualAtMinFlows = CalculateQuality();
			return QualAtMinFlows;
		}
		protected double EvalQualAtMaxFlows(QualBndUpdDataMgr qBndUpdData)
		{
			foreach(ITableauEntry wEntry in WorkingEntryList)
				wEntry.Column.WorkingFlow = wEntry.Column.FlowMax;

			bool allFlowValuesAre0 = true;
			foreach(ITableauEntry wEntry in WorkingEntryList)
				if (wEntry.Column.FlowMax > 0) 
				{
					allFlowValuesAre0 = false;
					break;
				}

			if (allFlowValuesAre0)
				return 1e+30; 

			QualAtMaxFlows = CalculateQuality();
			return QualAtMaxFlows;
		}
		protected void QMinUpdate(QualBndUpdDataMgr qBndUpdData)
		{
			foreach(ITableauEntry wEntry in WorkingEntryList)
				wEntry.WorkingEntryValue = wEntry.EvaluatedMinValue;

			wrkEntryList.Sort();
			double blendQuality = EvalQualAtMinFlows(qBndUpdData);
			for(int i = 0; i < wrkEntryList.Count; i++)
			{
				ITableauEntry nextEntry = (ITableauEntry)wrkEntryList[i];
				// Example: values 1, 5, 9 with flows from 1 to 3 each start at (1+5+9)/3 = 5;
				// value 1 is below, so its flow goes to 3, giving (3+5+9)/5 = 3.4; value 5 is not
				// below 3.4, so QMin is 3.4.
				if (nextEntry.WorkingEntryValue >= blendQuality) break;
				nextEntry.Column.WorkingFlow = nextEntry.Column.FlowMax;
				blendQuality = CalculateQuality();
			}
			QMin = blendQuality;
		}
		public double CalculateQuality()
		{
			double numer = 0.0;
			double denom = 0.0;
			// RbalRow must be set. An eRbnd balance row weights each value by column flow alone;
			// otherwise each flow is also scaled by RBalCoefficient. Example: values 2 and 4 with
			// flows 1 and 3 give (2*1 + 4*3) / 4 = 3.5.
			if (RbalRow.RowTypeCode == (Int32)eRowType.eRbnd)
			{
				foreach(ITableauEntry rc in WorkingEntryList)
				{
					numer += rc.WorkingEntryValue * rc.Column.WorkingFlow;
					denom += rc.Column.WorkingFlow;
				}
			}
			else
			{
				foreach(ITableauEntry rc in WorkingEntryList)
				{
					numer += rc.WorkingEntryValue * rc.Column.WorkingFlow * rc.RBalCoefficient;
					denom += rc.Column.WorkingFlow * rc.RBalCoefficient;
				}
			}

			// A zero or negative total weight gives the 1e+30 marker instead of dividing.
			if (denom > 0.0)
				numer /= denom;
			else
				numer = 1e+30;

			return numer;
		}
		// this function can only be called when the row has non -1 element count
		public bool QualityValueFixedByRRow()
		{
			// A row with no elements or of RHS-fix type never counts as fixed; otherwise quality
			// is fixed when the smallest and largest entries coincide.
			if ((RowElemCount == 0) || (this.RowTypeCode == (Int32)eRowType.eRHSFix))
				return false;
			
			if (this.EntryMin == this.EntryMax)
				return true;

			return false;
		}
		// function can only be called if QualityValueFixedByRRow() == true
		public double GetFixedQualityValue()
		{
			return EntryMin;
		}
	}
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
