namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for LPSolverData.
	/// </summary>
	public class LPSolverData
	{
		/// <summary>
		/// This class holds no data, and LocateLPIndex receives it but none of the overrides shown
		/// here read it.
		/// </summary>
		public LPSolverData()
		{
			
		}
	}
}
