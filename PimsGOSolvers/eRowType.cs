namespace PimsGOSolvers
{
	/// <summary>Row kinds of the quality tableau (TableauRow.RowTypeCode).</summary>
	public enum eRowType
	{
		eRHSFix = -1,
		eNone = 0,
		eRMin = 1,
		eRMax = 2,
		eRMinMax = 3,
		eRbnd = 4
	}
}
