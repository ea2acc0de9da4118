namespace PimsGOalgorithm
{
    // interface to receive data and to display progress of the algorithm
    public interface IAlgProgressStatus
    {
        /// <summary>
        /// The pass and bound-update progress counters are independent, each with its own maximum,
        /// step, reset and complete.
        /// </summary>
        void StepPassProgress();
        void SetMaxPassProgress(int maxval);
        void StepBndUpdProgress();
        void SetBndUpdProgressValue(int progval);
        void SetMaxBndUpdProgress(int maxval);
        void SetPassProgessComplete();
        void SetBndUpdProgressComplete();
        void ResetPassProgress();
        void ResetBndUpdProgress();
        void SetStatusMessage(string msg);
        void LoadInitialMultiStartObjValues();
        void RefreshProgressGraph();
        /// <summary>
        /// Polled between passes; true requests an interrupt.
        /// </summary>
        bool CheckPassInterrupt();
        void UpdateStatusDisplay();
    }// end of IAlgPrgoressStatus
}
