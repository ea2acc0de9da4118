using System;
using System.Threading;
using System.IO;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    /// <summary>
    /// Structure to contain sustained changes to equation RHS values 
    /// </summary>
    public class EqnRHSEdit : IMatrixEdit
    {
        #region Data Members here
            /// <summary>
            /// Only the equation is stored. The edit's RHS is read live from it, so later changes
            /// to the equation's Rhs change what is applied.
            /// </summary>
            protected IXLPEquation xlpEqn; //changing equation in DLL data
        #endregion Data Members here

        #region Interface Implementation here
        /// <summary>
        /// Constructor for object 
        /// </summary>
        /// <param name="pEqn">Equation object that is to be changed</param>
        public EqnRHSEdit(IXLPEquation pEqn)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            xlpEqn = pEqn; //preserve
        }
        #endregion Interface Implementation here

        #region Base Class Implementation Goes Here
        //accessors
        public IXLPEquation XLPEquation
        {
            get { return xlpEqn; }
        }
        public int LPRowIndex
        {
            // The equation Index is treated as 1-based, and this converts it to a 0-based LP row.
            // For example, Index 1 maps to row 0.
            get { return xlpEqn.Index - 1; }
        }
        public double NewRHSValue
        {
            get { return xlpEqn.Rhs; }
        }
        //diagnostic writeup
        public override string ToString()
        {
            //type, old, new
            return string.Format(Strings.EqnRHSEditValues,xlpEqn.Name,NewRHSValue.ToString());
        }
        //implement the edit specified by the class
        public void ApplyEdit(ILPUpdate probUpdater)
        {
            // The updater receives this object and reads the row and RHS through its accessors.
            probUpdater.UpdateEquationRHS(this);
        }
        public void LogEdit(StreamWriter logStream)
        {
            logStream.WriteLine(ToString());
        }

        #endregion Base Class Implementation goes Here
    }
}
