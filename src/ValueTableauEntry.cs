using PimsGOxlp;

namespace PimsGOalgorithm
{
	public class ValueTableauEntry : BaseTableauEntry
	{
		public ValueTableauEntry( TableauRow tRow, TableauColumn tCol, 
			   double tVal ):base( tRow, tCol, tVal  )
		{}

		/// <summary>
		/// New entries are not displaceable, so this function should never be called.
		/// </summary>
		public override void UpdateMinValue(){}

		/// <summary>
		/// New entries are not displaceable, so this function should never be called.
		/// </summary>
		public override void UpdateMaxValue(){}

	}
}
