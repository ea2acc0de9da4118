using System;
using System.Threading;
using System.IO;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Summary description for EqnTypeEdit.
    /// </summary>
    public class EqnTypeEdit : IMatrixEdit
    {
        #region Data Members here
        protected  IXLPEquation xlpEqn; //changing equation in DLL data
        protected  short prevEqnType; //starting equation type code for this equation (from data stream)
        protected  short newEqnType; //new (edited) equation type code
        protected bool restoring; //flag set in order to restore type to original
        #endregion Data Members here

        #region Interface Implementation here
        /// <summary>
        /// Constructing the edit immediately mutates the equation's type. The prior type is
        /// captured first so that it can be reverted.
        /// </summary>
        public EqnTypeEdit(IXLPEquation pEqn,short neweqntype)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            xlpEqn = pEqn; //preserve
            newEqnType = neweqntype;
            // This must run before the assignment below, or the original type would be lost.
            prevEqnType = pEqn.EqnType; //save for display and revert
            xlpEqn.EqnType = newEqnType; //set new type in structure
        }
        #endregion Interface Implementation here

         #region Base Class Implementation Goes Here
         //accessors (XLP interface)
         public IXLPEquation XLPEquation
         {
             get{return xlpEqn;}
         }
         public int LPRowIndex
         {
             get {return xlpEqn.Index-1;}
         }
         public short NewEqnType //gets/puts
         {
             get { return newEqnType;}
            set
            {
                newEqnType = value;
                // Every set writes through to the equation, so the structure and the equation stay
                // in step.
                xlpEqn.EqnType = newEqnType;
            }
         }
         public short OrigEqnType //gets original type
         {
             get {return prevEqnType;}
         }
         /// <summary>
         /// This reverts both the stored new type and the equation's type to the type captured at
         /// construction. ApplyEdit is still needed to push the change to the LP.
         /// </summary>
         public void SetToRestoreType() //structure only.  Subclass holding RLT info must implement its own revert to baseType.
         {
             restoring = true;
             newEqnType = prevEqnType;
             xlpEqn.EqnType = newEqnType; //quick set a revert to orig (basically for NLP type)
         }
         public char EqnTypeChar //eqn type code from DLL data definitions
         {
             get
             {
			 // Objective, simple bound and unknown codes all map to 'N'.
			 char retVal = 'N';
                    switch (newEqnType)
                    {
                        case (short)EqnInfo.qETObjective:
                            retVal = 'N';
                            break;
                        case (short)EqnInfo.qETEquality:
                            retVal = 'E';
                            break;
                        case (short)EqnInfo.qETLessThanUpperBoundConstraint:
                            retVal = 'L';
                            break;
                        case (short)EqnInfo.qETGreaterThanLowerBoundConstraint:
                            retVal = 'G';
                            break;
                        case (short)EqnInfo.qETSimpleBoundConstraint:
                            retVal = 'N';
                            break;
                        default:
                            retVal = 'N';
                            break;
                    }
                    return retVal;

             }
         }

        //diagnostic writeup
        public override string ToString()
        {
            //type, old, new
			string newTypeStr;

            switch (newEqnType)
            {
                case (short)EqnInfo.qETObjective:
                    newTypeStr = Strings.Objective;
                    break;
                case (short)EqnInfo.qETEquality:
                    newTypeStr = Strings.Equality;
                    break;
                case (short)EqnInfo.qETLessThanUpperBoundConstraint:
                    newTypeStr = Strings.LessThanEqualTo;
                    break;
                case (short)EqnInfo.qETGreaterThanLowerBoundConstraint:
                    newTypeStr = Strings.GreaterThanEqualTo;
                    break;
                case (short)EqnInfo.qETSimpleBoundConstraint:
                    newTypeStr = Strings.FreeNonBinding;
                    break;
                default:
                    newTypeStr = Strings.Unknown;
                    break;
            }
            return string.Format(Strings.EqnTypeEditValues,xlpEqn.Name,newTypeStr);
        }

        //implement the edit specified by the class
        public void ApplyEdit(ILPUpdate probUpdater)
        {
            // The updater applies whatever NewEqnType holds at call time, including a reverted
            // type after SetToRestoreType.
            probUpdater.UpdateEquationType(this);
        }
        public void LogEdit(StreamWriter logStream)
        {
            logStream.WriteLine(ToString());
        }

        #endregion Base Class Implementation goes Here
    }
}
