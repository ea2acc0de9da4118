/*
 * Holds one tableau column: its index, a name split into fixed-position pieces, and flow bounds
 * plus a working flow that row quality calculations overwrite while searching for bounds.
 */
namespace PimsGOalgorithm
{
	public class TableauColumn
	{
		private int colIdx = -1;
		private int clientFlowIdx = -1;
		private string colName;
		private string colPrefix;
		private string colStrmID;
		private string colFlowID;
		private double tightestFlowMinValue;
		/// <summary>
		/// The upper flow bound starts at 1e+30 as an unbounded marker; the lower bound starts at
		/// zero.
		/// </summary>
		private double tightestFlowMaxValue = 1e+30;
		private double wrkFlow;

		public TableauColumn(string colNameStr, int colIndex)
		{
			colName = colNameStr;
			colIdx = colIndex;
			// The name needs at least 7 characters or Substring throws; prefix is characters 0-3,
			// flow ID 1-3, stream ID 4-6.
			colPrefix = colName.Substring(0, 4);
			colFlowID = colName.Substring(1, 3);
			colStrmID = colName.Substring(4, 3);
		}

		public int ColIndex
		{
			get{return colIdx;}
			set{colIdx = value;}
		}

		public int ClientFlowIdx
		{
			get{return clientFlowIdx;}
			set{clientFlowIdx = value;}
		}

		public string ColName
		{
			get{return colName;}
			set{colName = value;}
		}
		public string ColPrefix
		{
			get{return colPrefix;}
		}
		public string ColFlowID
		{
			get{return colFlowID;}
		}
		public string ColStreamID
		{
			get{return colStrmID;}
		}
		public double FlowMin
		{
			get{return tightestFlowMinValue;}
			set{tightestFlowMinValue = value;}
		}
		public double FlowMax
		{
			get{return tightestFlowMaxValue;}
			set{tightestFlowMaxValue = value;}
		}
		public double WorkingFlow
		{
			get{return wrkFlow;}
			set{wrkFlow = value;}
		}
	}
}
