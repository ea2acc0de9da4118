/*
 * Records a bound change on one variable as a matrix edit. Both bounds are snapshotted at
 * construction. The NewBoundLower and NewBoundUpper setters write the variable directly and save
 * the value they replace. RestorePrevious puts both saved bounds back. ApplyEdit passes the edit
 * to an ILPUpdate, which reads BoundType, LPColIndex and the new bounds to push the change to the
 * solver.
 */
using System;
using System.IO;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	public class VarBoundEdit : IMatrixEdit
	{

		protected double prevLoBnd;
		protected double prevUpBnd;
		protected IXLPVariable xlpVar;
		protected int boundType; // 0 for both bounds, -1 for lbound, 1 for ubound

		public VarBoundEdit( IXLPVariable pVar, int bndType )
		{
			// Aligns the thread's UI culture with its formatting culture; .NET picks localized
			// resources by UI culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture =
				System.Threading.Thread.CurrentThread.CurrentCulture;
			xlpVar = pVar;
			prevLoBnd = xlpVar.BoundLower;
			prevUpBnd = xlpVar.BoundUpper;
			boundType = bndType;
		}

		public IXLPVariable XNLPVariable{
			get{return xlpVar;}
		}

		public int BoundType{
			get{return boundType;}
		}

		public double NewBoundLower
		{
			get{return xlpVar.BoundLower;}
			// Each set overwrites the saved lower bound, so RestorePrevious undoes only the most
			// recent change.
			set{prevLoBnd = xlpVar.BoundLower;
				xlpVar.BoundLower = value;
			}
		}

		public double NewBoundUpper
		{
			get{return xlpVar.BoundUpper;}
			set{prevUpBnd = xlpVar.BoundUpper; 
				xlpVar.BoundUpper = value;
			}
		}

		public int LPColIndex{
			// Example: Index 5 gives solver column 4.
			get{return xlpVar.Index - 1;}
		}
		/// Straightforward procedures about restoring previous bounds
		/// and authoring/logging code.
		public void RestorePrevious()
		{
			xlpVar.BoundUpper = prevUpBnd;
			xlpVar.BoundLower = prevLoBnd;
		}
		public override string     ToString()
		{
			switch( boundType )
			{
				case -1 : return String.Format( PimsGOalgorithm.Strings.VarLoBoundEdit, xlpVar.Name, "" + NewBoundLower );
				case 1  : return String.Format( PimsGOalgorithm.Strings.VarUpBoundEdit, xlpVar.Name, "" + NewBoundUpper );
				// Any boundType other than -1 or 1, including 0, reports both bounds.
				default : return String.Format( PimsGOalgorithm.Strings.VarBothBoundEdit, xlpVar.Name, "" + NewBoundLower, "" + NewBoundUpper );
			}
		}

		public void ApplyEdit(ILPUpdate probUpdater)
		{
			probUpdater.UpdateBound( this );
		}

		public void LogEdit(StreamWriter logStream)
		{
			logStream.WriteLine( ToString() );
		}
	}
}
