// SKELETON - to be replaced by the GLOP-backed stand-in.
using System;

namespace PimsGOSolvers
{
	public class XpressLibWrapper
	{
		public const int XPRS_LPSTATUS = 1010;
		public const int XPRS_MAXTIME = 8020;
		public IntPtr ProblemPtr { get { throw new NotImplementedException(); } }
		public double CurrentObjValue { get { throw new NotImplementedException(); } }
		public void MessageToLogFile(string text) { throw new NotImplementedException(); }
		public static int XPRSminim(IntPtr prob, string flags) { throw new NotImplementedException(); }
		public static int XPRSmaxim(IntPtr prob, string flags) { throw new NotImplementedException(); }
		public static int XPRSsetintcontrol(IntPtr prob, int control, int value) { throw new NotImplementedException(); }
		public static int XPRSgetintattrib(IntPtr prob, int attrib, out int value) { throw new NotImplementedException(); }
		public static int XPRSchgcoef(IntPtr prob, int row, int col, double value) { throw new NotImplementedException(); }
		public static int XPRSchgmcoef(IntPtr prob, int n, int[] rows, int[] cols, double[] values) { throw new NotImplementedException(); }
		public static int XPRSchgrhs(IntPtr prob, int n, int[] rows, double[] rhs) { throw new NotImplementedException(); }
		public static int XPRSchgrowtype(IntPtr prob, int n, int[] rows, string rowTypes) { throw new NotImplementedException(); }
		public static int XPRSchgbounds(IntPtr prob, int n, int[] cols, string boundTypes, double[] bounds) { throw new NotImplementedException(); }
		public static int XPRSchgobj(IntPtr prob, int n, int[] cols, double[] coefs) { throw new NotImplementedException(); }
		public static int XPRSwriteprob(IntPtr prob, string fileName, string flags) { throw new NotImplementedException(); }
		public static int XPRSwriteprtsol(IntPtr prob, string fileName, string flags) { throw new NotImplementedException(); }
		public static int XPRSpostsolve(IntPtr prob) { throw new NotImplementedException(); }
		public static string csXPRSgetlasterror(IntPtr prob) { throw new NotImplementedException(); }
	}
}
