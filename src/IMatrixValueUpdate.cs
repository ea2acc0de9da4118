/*
 * Declares a tracked update of one LP matrix element. It keeps initial, previous and current input
 * and term values and names its source variable and its target equation or variable. It can be
 * applied, undone, restored or zeroed, and it gives an edit object.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public interface IMatrixValueUpdate
    {
        double InputInitialValue { get; set; }
        double InputPreviousValue { get; }
        double InputValue { get; }
        double TermInitialValue { get; }
        double TermPreviousValue { get; }
        double TermValue { get; }
        IXLPVariable UpdateSourceXLPVariable { get; }
        IXLPEquation UpdateTargetXLPEquation { get; }
        IXLPVariable UpdateTargetXLPVariable { get; }
        MatrixElementType TargetElementType { get; }
        int LPMatrixStructureIndex { get; set; }
        bool Active { get; set; }

        void UpdateWithValue();
        void UndoUpdate();
        void RestoreInitialValues();
        void ZeroTermValue();

        /// <summary>
        /// Uses both the LP solver data and the problem to find the element's position, which is
        /// held in LPMatrixStructureIndex.
        /// </summary>
        void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb);
        IMatrixEdit GetEditObject();
    }

}
