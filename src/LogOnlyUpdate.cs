/*
 * An updater that touches no matrix element. Each UpdateWithValue builds a log line from the base
 * text and the active or inactive word, and GetEditObject wraps that line in a LogMarkerEdit; undo
 * and restore do nothing.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for LogOnlyUpdate.
	/// </summary>
	public class LogOnlyUpdate : MatrixValueUpdateBase
	{
        protected string updateStrBase;
        protected string logString;

		public LogOnlyUpdate(string updString)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			updateStrBase = updString;
		}

		public override void UpdateWithValue()
		{
            if (this.Active)
			{
				logString = updateStrBase + " " + Strings.Active;
			}
			else
			{
				logString = updateStrBase + " " + Strings.Inactive;
			}
		}

		public override void UndoUpdate()
		{
		}

		public override void RestoreInitialValues()
		{
		}

		public override BoundUpdateType UpdatedBoundType(IXLPVariable inputVarSelector)
		{
			return BoundUpdateType.BoundBoth;
		}

		public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
		{
            lpMatrixStructIdx = 0;
        }

        /// <summary>
        /// Before the first UpdateWithValue, logString is null, so an edit taken then carries null
        /// text.
        /// </summary>
        public override IMatrixEdit GetEditObject()
		{
			return new LogMarkerEdit(logString);
		}
	}
}
