using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for ObjCoefEdit.
	/// </summary>
	public class ObjCoefEdit : IMatrixEdit
	{
        protected IXLPVariable xlpVar;
        /// <summary>
        /// Unlike the matrix coefficient edit, this edit stores the objective value when it is
        /// built rather than reading it live.
        /// </summary>
        protected double newObjCoef;

		public ObjCoefEdit(IXLPVariable pVar, double objCoef)
		{
			// The UI culture is set to the current culture so that the localized format and number
			// text agree.
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            xlpVar = pVar;
            newObjCoef = objCoef;
		}

		/// <summary>
		/// XNLPVariable
		/// </summary>
		public IXLPVariable XNLPVariable
		{
			get
			{
				return xlpVar;
			}
		}

		/// <summary>
		/// LPColIndex is the column index for the variable in the matrix
		/// </summary>
		public int LPColIndex
		{
			get
			{
                // The variable index is one-based, so variable 1 maps to column 0.
                return (xlpVar.Index - 1);
			}
		}

		/// <summary>
		/// NewObjCoeff is the new value to be set into the objective coefficient
		/// </summary>
		public double NewObjCoeff
		{
			get
			{
				return newObjCoef;
			}
			set
			{
				newObjCoef = value;
			}
		}

		public override string ToString()
		{
			// The coefficient is formatted with the current culture, so the decimal separator
			// depends on the thread.
			return string.Format(
                Strings.ObjCoefEditVarData, 
                xlpVar.Name, 
                newObjCoef.ToString());
		}

		#region IMatrixEdit implementation
		public void ApplyEdit(ILPUpdate probUpdater)
		{
			probUpdater.UpdateObjCoef(this);
		}

		public void LogEdit(System.IO.StreamWriter logStream)
		{
			logStream.WriteLine(this.ToString());
		}
		#endregion

	}
}
