// PENDING-STUB
using System;

namespace PimsGOxlp
{
	public interface IMPSManagerBase
	{
		string MPSFileSpec { get; set; }
		void WriteMPSFile();
	}

	public class XMPSManager : IMPSManagerBase
	{
		public XMPSManager(IXLPMgr model) { throw new NotImplementedException("PENDING-STUB"); }
		public string MPSFileSpec { get; set; }
		public void WriteMPSFile() { throw new NotImplementedException("PENDING-STUB"); }
	}
}
