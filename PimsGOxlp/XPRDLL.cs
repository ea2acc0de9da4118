namespace PimsGOxlp
{
	/// <summary>LP solution status codes (the LPSTATUS attribute).</summary>
	public static class XPRDLL
	{
		public const int XPRS_LP_OPTIMAL = 1;
		public const int XPRS_LP_INFEAS = 2;
		public const int XPRS_LP_CUTOFF = 3;
		public const int XPRS_LP_UNFINISHED = 4;
		public const int XPRS_LP_UNBOUNDED = 5;
	}
}
