/*
 * Declares a two-sided edit scheme. ILPUpdate applies single or batched changes to coefficients,
 * right-hand sides, equation types, bounds and objective terms. Each IMatrixEdit applies itself
 * through an ILPUpdate and can write itself to a log.
 */
using System.Collections;
using System.IO;

namespace PimsGOalgorithm
{
    public interface ILPUpdate
    {
        void UpdateMatrixCoef(MatrixCoefEdit coefEdit);
        void UpdateEquationRHS(EqnRHSEdit rhsEdit);
        void UpdateEquationType(EqnTypeEdit typeEdit);
        void UpdateBound(VarBoundEdit bndEdit);
        void UpdateObjCoef(ObjCoefEdit objEdit);
        /// <summary>
        /// Set-only, so an updater is handed its Xpress wrapper but never exposes it.
        /// </summary>
        PimsGOSolvers.XpressLibWrapper XpressWrap { set; }
        void BatchUpdateMatrixCoef(ArrayList listCoefEdits);
        void BatchUpdateEquationRHS(ArrayList listRhsEdits);
        void BatchUpdateEquationType(ArrayList listEqnTypeEdits);
        void BatchUpdateBounds(ArrayList listVarBoundEdits);
        void BatchUpdateObjCoef(ArrayList listObjCoefEdits);
        void ClearObjectiveCoefficients();
    }
    public interface IMatrixEdit
    {
        void ApplyEdit(ILPUpdate probUpdater);
        void LogEdit(StreamWriter logStream);
    }

}
