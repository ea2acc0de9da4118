// SKELETON - to be replaced.
using System;
using PimsGOSolvers;

namespace PimsGOxlp
{
	public class XpressControlData
	{
	}

	public class XpressToXnlpAdapter
	{
		public IntPtr XpressProblemPtr { get; set; }
		public void PutSolution() { throw new NotImplementedException(); }
		public void PutSolutionValuesOnly() { throw new NotImplementedException(); }
	}

	public class XnlpXpressDataMgr
	{
		public XnlpXpressDataMgr(IXLPMgrLP lpModel, XpressControlData controls, string problemName) { throw new NotImplementedException(); }
		public XpressLibWrapper XpressWrapper { get { throw new NotImplementedException(); } }
		public XpressToXnlpAdapter XpressToXnlpAdapter { get { throw new NotImplementedException(); } }
		public void DestroyMgr() { throw new NotImplementedException(); }
	}
}
