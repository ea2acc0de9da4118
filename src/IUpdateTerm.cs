/*
 * Declares a composable bound update term that can update, undo, restore, evaluate and take child
 * terms.
 */
namespace PimsGOalgorithm
{
    #region Bound update terms
    public interface IUpdateTerm
    {
        void UpdateBoundValues();
        void UndoUpdate();
        void RestoreInitial();
        double Evaluate();

        void AddChildTerm(IUpdateTerm chTerm);
        void AddTermVar(VarBndTypePair vp);
    }
    #endregion
}
