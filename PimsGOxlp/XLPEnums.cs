/*
 * Row, term, variable-status and solver-algorithm codes, several sets repeating the same numbers,
 * so EqualTo, Eq, qETEquality and eEqualTo are all 2.
 */
using System;

namespace PimsGOxlp
{
	/// <summary>Row kinds as the solver interface names them (the EqnType codes).</summary>
	public enum EqnInfo : short
	{
		qETObjective = 1,
		qETEquality = 2,
		qETLessThanUpperBoundConstraint = 3,
		qETGreaterThanLowerBoundConstraint = 4,
		qETSimpleBoundConstraint = 5
	}

	public static class EquationType
	{
		public const short Nonbinding = 1;
		public const short Eq = 2;
		public const short ObjDef = 5;
	}

	/// <summary>Envelope rows: W greater than (code 3) or less than (code 4) the estimator.</summary>
	public enum LinearEquationType : short
	{
		GreaterThanEquation = 3,
		LessThanEquation = 4
	}

	/// <summary>
	/// XLPEquation.RhsLo and RhsUp, AlgebraicDisplay and the MPS row types switch on these codes. A
	/// value outside 2 to 4 gets infinite interval ends and an N row, as Free does.
	/// </summary>
	public enum XLPEqnType : short
	{
		Free = 1,
		EqualTo = 2,
		LessThanOrEqualTo = 3,
		GreaterThanOrEqualTo = 4,
		ManagedExternally = 5
	}

	public enum XLPNLRType : short
	{
		/// <summary>
		/// XLPNonLinearity stores NlrType without checking it against this enum.
		/// </summary>
		Product = 1
	}

	public static class eXLPRowType
	{
		public const short eEqualTo = 2;
	}

	public enum eXmpsVariableStatus
	{
		Fixed = 3
	}

	public enum nptype
	{
		FALSE = 0,
		TRUE = 1
	}

	public static class XLP_Common
	{
		public static class XSolver
		{
			public static class eXStatus
			{
				public const int eFixed = 3;
			}
		}
	}

	public static class PimsGOcommonMethods
	{
	}

	public class LogMgr
	{
		public enum LoggingSummaryLevel
		{
			SummarizeFull = 4
		}
	}

	public class PimsLpMatrix
	{
		public enum eSltnAlg
		{
			Barrier = 0,
			Primal = 1,
			Dual = 2
		}
	}
}
