using System;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for PCalcManager.
	/// </summary>
	public class PCalcManager
	{
		private System.Collections.Hashtable pcalcTable;
		public PCalcManager()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			pcalcTable = new System.Collections.Hashtable();
		}

		/// <summary>
		/// AddPCalcEntry adds a new PCalcEntry
		/// </summary>
		/// <param name="pcEntry">pcEntry is the property calculation entry to be added</param>
		public void AddPCalcEntry(PCalcEntry pcEntry)
		{
			// The key joins the target stream and the property with no separator, so different
			// pairs whose joined text is equal collide.
			string keyStr = pcEntry.TargetStrmID + pcEntry.PropertyID;
			PCalcEntry testPCalc = (PCalcEntry)pcalcTable[keyStr];
			// A second entry for the same target and property is rejected with an exception
			// instead of replacing the first.
			if (testPCalc != null)
			{
				throw (new Exception(
					string.Format(Strings.PcalcEntryFound, keyStr)));
			}
			pcalcTable.Add(keyStr, pcEntry);
		}


		/// <summary>
		/// GetFactorEntry
		/// </summary>
		/// <param name="targetID">targetID is identification string of the stream to which
		/// an indirect propery is adjusted by the PCalcEntry property calc factors.</param>
		/// <param name="propertyID">propertyID is the indirect property identification string</param>
		public PCalcEntry GetFactorEntry(string targetID, string propertyID)
		{
			// The key must be built in the same target-then-property order used in AddPCalcEntry,
			// and a missing entry returns null.
			string keyStr = targetID + propertyID;
			return (PCalcEntry) pcalcTable[keyStr];
		}
	}
}
