/*
 * Holds the original tableau row and column given at construction, plus a reference row and a
 * property-calculation entry that callers attach later through setters. The attached members stay
 * null until set, and the original pair has no setters.
 */
namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for IndirectQualityEntry.
	/// </summary>
	public class IndirectQualityEntry
	{
		private TableauRow origRowEntry;
		private TableauColumn origColEntry;
		private TableauRow refRowEntry;
		private PCalcEntry pcalcEntry;

		public IndirectQualityEntry(TableauRow origRow, TableauColumn origCol)
		{
			origColEntry = origCol;
			origRowEntry = origRow;
		}

		public TableauRow OrigRowEntry
		{
			get
			{
				return origRowEntry;
			}
		}

		public TableauColumn OrigColEntry
		{
			get
			{
				return origColEntry;
			}
		}

		public TableauRow RefRowEntry
		{
			get
			{
				return refRowEntry;
			}
			set
			{
				refRowEntry = value;
			}
		}

		public PCalcEntry PCalcEvaluator
		{
			get
			{
				return pcalcEntry;
			}
			set
			{
				pcalcEntry = value;
			}
		}
	}
}
