using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for MatrixCoefEdit.
	/// </summary>
	public class MatrixCoefEdit : IMatrixEdit
	{
        protected IXLPNonZero xlpNZ;

		public MatrixCoefEdit(IXLPNonZero pNZupd)
		{
			// The UI culture is set to match the current culture so that the format string and
			// coefficient text in ToString follow it.
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            xlpNZ = pNZupd;
		}

		/// <summary>
		/// XL Interface version of the nonzero element targeted by this update
		/// </summary>
		public IXLPNonZero XLPNonZero
		{
			get
			{
				return xlpNZ;
			}
		}

        /// <summary>
        /// NewNZCoefficient is the new value to be set into the nonzero
        /// </summary>
        public double NewNZCoefficient
        {
            get
            {
                // The coefficient is read live from the nonzero, so it reflects every update made
                // after this edit was created.
                return xlpNZ.Coefficient;
            }
        }

		/// <summary>
		/// LPRowIndex is the row index for the nonzero entry in the matrix
		/// </summary>
		public int LPRowIndex
		{
			get
			{
                // The equation index is one-based, so the matrix row index is one less, and
                // equation 1 becomes row 0.
                return (xlpNZ.EquationPtr.Index - 1);
			}
		}

		/// <summary>
		/// LPColIndex is the column index for the nonzero entry in the matrix
		/// </summary>
		public int LPColIndex
		{
			get
			{
                // The variable index is one-based, so variable 1 maps to column 0.
                return (xlpNZ.VariablePtr.Index - 1);
			}
		}

		public override string ToString()
		{
			return string.Format(Strings.MatrixCoefEditEqnData, 
                                           xlpNZ.EquationPtr.Name,
                                           xlpNZ.VariablePtr.Name,
                                           NewNZCoefficient.ToString());
		}

		#region IMatrixEdit implementation
		public void ApplyEdit(ILPUpdate probUpdater)
		{
			probUpdater.UpdateMatrixCoef(this);
		}

		public void LogEdit(System.IO.StreamWriter logStream)
		{
			logStream.WriteLine(this.ToString());
		}
		#endregion

	}
}
