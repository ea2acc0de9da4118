/*
 * A matrix edit that changes nothing in the problem when applied and only writes its stored text
 * as a line to the log.
 */
using System.IO;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for LogMarkerEdit.
	/// </summary>
	public class LogMarkerEdit : IMatrixEdit
	{
        protected string logString;

		public LogMarkerEdit(string logStr)
		{
            logString = logStr;
		}

		#region IMatrixEdit implementation
		public void ApplyEdit(ILPUpdate probUpdater)
		{
		}

		public void LogEdit(StreamWriter logStream)
		{
            logStream.WriteLine(logString);
		}
		#endregion
	}
}
