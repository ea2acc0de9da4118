/*
 * Pushes edit objects into an Xpress problem through XpressLibWrapper. Each edit's LP row or
 * column index and new value is passed to the matching XPRSchg call. A nonzero return code is
 * turned into an exception carrying a localized message. Single-edit methods reuse two
 * preallocated two-slot arrays. Batch methods build fresh parallel arrays sized from the edit
 * list. ClearObjectiveCoefficients keeps a lazily grown pair of arrays covering every column.
 */
using System.Threading;
using System;
using System.Collections;
using PimsGOxlp;
using System.Text;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for XpressLPUpdater.
	/// </summary>
	public class XpressLPUpdater:ILPUpdate
	{
		/// <summary>
		/// Supplies the ProblemPtr handed to every library call; the XpressWrap setter can retarget
		/// it.
		/// </summary>
		protected XpressLibWrapper xpressWrap;

		/// <summary>
		/// For small number of changes to the bounds - object coef - matrix coefficient changes.
		/// </summary>
		protected int [] twoIdxArray;
		/// <summary>
		/// Reused by each single-edit method; a call fills slot 0, or both slots for a two-sided
		/// bound, before the library reads them.
		/// </summary>
		protected double [] twoValArray;

		/// <summary>
		/// For clearing obj coeff of all variables.
		/// </summary>
		protected int [] longIdxArray;
		/// <summary>
		/// Allocated on first use in ClearObjectiveCoefficients and reallocated only when the
		/// column count grows past their length.
		/// </summary>
		protected double [] longValArray;

		public XpressLPUpdater( XpressLibWrapper xpressProbWrapper )
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = 
				System.Threading.Thread.CurrentThread.CurrentCulture;
			xpressWrap = xpressProbWrapper;
			twoIdxArray = new int[2];
			twoValArray = new double[2];
		}
		public void UpdateMatrixCoef( MatrixCoefEdit coefEdit )
		{
			// The Xpress library returns zero on success, so any other code raises an exception.
			int ret = XpressLibWrapper.XPRSchgcoef(xpressWrap.ProblemPtr, coefEdit.LPRowIndex, coefEdit.LPColIndex, coefEdit.NewNZCoefficient );
			if(ret != 0) throw new System.Exception(Strings.UpdateMatrixCoefEditCallFailed );
		}
		public void UpdateEquationRHS( EqnRHSEdit rhsEdit )
		{
			twoIdxArray[0] = rhsEdit.LPRowIndex;
			twoValArray[0] = rhsEdit.NewRHSValue;

			// The count of 1 makes the library read only slot 0, whatever is left in slot 1.
			int ret = XpressLibWrapper.XPRSchgrhs(xpressWrap.ProblemPtr, 1, twoIdxArray, twoValArray);
			if(ret != 0) throw new System.Exception(Strings.UpdateEquationRHSEditCallFailed);
		}
		public void UpdateEquationType( EqnTypeEdit eTypeEdit )
		{
			twoIdxArray[0] = eTypeEdit.LPRowIndex;
			// The single type character is passed as a one-character string that matches the one
			// row index.
			int ret =  XpressLibWrapper.XPRSchgrowtype(xpressWrap.ProblemPtr, 1, twoIdxArray, eTypeEdit.EqnTypeChar.ToString() );
			if(ret != 0) throw new System.Exception(Strings.UpdateEquationTypeEditCallFailed);
		}

		public void UpdateBound( VarBoundEdit bndEdit )
		{
			twoIdxArray[0] = bndEdit.LPColIndex;
			int ret = 0;
			// BoundType follows VarBoundEdit: -1 is lower, 1 is upper, 0 is both.
			switch( bndEdit.BoundType )
			{
				case -1 :
					twoValArray[0] = bndEdit.NewBoundLower;
					ret = XpressLibWrapper.XPRSchgbounds(xpressWrap.ProblemPtr, 1, twoIdxArray, "L", twoValArray );
					break;

				case 1 :
					twoValArray[0] = bndEdit.NewBoundUpper;
					ret = XpressLibWrapper.XPRSchgbounds(xpressWrap.ProblemPtr, 1, twoIdxArray, "U", twoValArray );
					break;

				// Example: column 4 with bounds 0 and 10 sends indices {4,4}, types "LU" and
				// values {0,10}, pairing each slot with one letter.
				case 0 :
					twoValArray[0] = bndEdit.NewBoundLower;
					twoValArray[1] = bndEdit.NewBoundUpper;
					twoIdxArray[1] = bndEdit.LPColIndex;
					ret = XpressLibWrapper.XPRSchgbounds(xpressWrap.ProblemPtr, 2, twoIdxArray, "LU", twoValArray );
					break;
			}
			// An unmatched BoundType leaves ret at 0, so nothing is sent and no exception is
			// raised.
			if(ret != 0) throw new System.Exception(Strings.UpdateBoundEditCallFailed);
		}
		public void UpdateObjCoef( ObjCoefEdit objEdit )
		{
			twoIdxArray[0] = objEdit.LPColIndex;
			twoValArray[0] = objEdit.NewObjCoeff;
			int ret = XpressLibWrapper.XPRSchgobj(xpressWrap.ProblemPtr, 1, twoIdxArray, twoValArray );
			if(ret != 0) throw new System.Exception(Strings.UpdateObjCoefEditCallFailed);
		}

		/// hUGE changes involve vectorized operations - batch change collection and update
		/// commands to LPProb.
		public void BatchUpdateMatrixCoef( ArrayList listCoefEdits )
		{
			int numChanges = listCoefEdits.Count;
			int [] idxRow = new int[numChanges];
			int [] idxCol = new int[numChanges];
			double [] vals = new double[numChanges];
			// Starting at -1 and incrementing first puts the first edit at position 0.
			int i = -1;
			foreach(MatrixCoefEdit xc in listCoefEdits)
			{
				i++;
				idxRow[i] = xc.LPRowIndex;
				idxCol[i] = xc.LPColIndex;
				vals[i] = xc.NewNZCoefficient;
			}
			int ret = XpressLibWrapper.XPRSchgmcoef(xpressWrap.ProblemPtr, numChanges, idxRow, idxCol, vals );
			if(ret != 0) throw new System.Exception(Strings.BatchUpdateMatrixCoefEditCallFailed);
		}
		public void BatchUpdateEquationRHS ( ArrayList listRhsEdits )
		{
			int numChanges = listRhsEdits.Count;
			int [] idxs = new int[numChanges];
			double [] vals = new double[numChanges];
			int i = -1;
			foreach( EqnRHSEdit se in listRhsEdits )
			{
				i++;
				idxs[i] = se.LPRowIndex;
				vals[i] = se.NewRHSValue;
			}
			int ret = XpressLibWrapper.XPRSchgrhs(xpressWrap.ProblemPtr, numChanges, idxs, vals);
			if(ret != 0) throw new System.Exception(Strings.BatchUpdateEquationRHSEditCallFailed);
		}
		public void BatchUpdateEquationType( ArrayList listEqnTypeEdits )
		{
			int numChanges = listEqnTypeEdits.Count;
			int [] idxs = new int[numChanges];
			// Setting Length lets the indexer below assign one type character per row, so the
			// string lines up with idxs.
			StringBuilder chrs = new StringBuilder( numChanges + 1 );
			chrs.Length = numChanges;
			int i = -1;
			foreach( EqnTypeEdit et in listEqnTypeEdits )
			{
				i++;
				idxs[i] = et.LPRowIndex;
				chrs[i] = et.EqnTypeChar;
			}
			int ret = XpressLibWrapper.XPRSchgrowtype(xpressWrap.ProblemPtr, numChanges, idxs, chrs.ToString() );
			if(ret != 0) throw new System.Exception(Strings.BatchUpdateEquationTypeEditCallFailed);
		}

		public void BatchUpdateBounds ( ArrayList listVarBoundEdits )
		{
			// First pass sizes the arrays: a two-sided edit needs two entries. Example: edits with
			// types -1, 0, 1 need 4 entries.
			int numChanges = 0;
			foreach( VarBoundEdit we in listVarBoundEdits )
				if( we.BoundType == 0 )
					numChanges += 2;
				else
					numChanges+=1;
			int [] idxs = new int[numChanges];
			double [] vbnds = new double[numChanges];
			StringBuilder lubs = new StringBuilder( numChanges+1 );
			lubs.Length = numChanges;
			int i = -1;
			// Second pass fills the arrays in the same order, giving a two-sided edit a lower then
			// an upper entry for its column.
			foreach( VarBoundEdit vbnd in listVarBoundEdits )
				switch( vbnd.BoundType )
			{
				case -1 : 
					i++; 
					idxs[i] = vbnd.LPColIndex;
					vbnds[i] = vbnd.NewBoundLower;
					lubs[i] = 'L';
					break;
				case 1 : 
					i++;
					idxs[i] = vbnd.LPColIndex;
					vbnds[i] = vbnd.NewBoundUpper;
					lubs[i] = 'U';
					break;
				case 0 : 
					i++;
					idxs[i] = vbnd.LPColIndex;
					vbnds[i] = vbnd.NewBoundLower;
					lubs[i] = 'L';
					i++;
					idxs[i] = vbnd.LPColIndex;
					vbnds[i] = vbnd.NewBoundUpper;
					lubs[i] = 'U';
					break;
			}
			// The library pairs lubs, idxs and vbnds by position, so all three must have the same
			// length and order.
			int ret = XpressLibWrapper.XPRSchgbounds(xpressWrap.ProblemPtr, numChanges, idxs, lubs.ToString(), vbnds);
			if(ret != 0) throw new System.Exception(Strings.BatchUpdateBoundsEditCallFailed);
		}

		public void BatchUpdateObjCoef ( ArrayList listObjCoefEdits )
		{
			int numChanges = listObjCoefEdits.Count;
			int [] idxs = new int[numChanges];
			double [] vals = new double[numChanges];
			int i = -1;
			foreach( ObjCoefEdit oe in listObjCoefEdits )
			{
				i++;
				idxs[i] = oe.LPColIndex;
				vals[i] = oe.NewObjCoeff;
			}
			int ret = XpressLibWrapper.XPRSchgobj(xpressWrap.ProblemPtr, numChanges, idxs, vals);
			if(ret != 0) throw new System.Exception(Strings.BatchUpdateObjCoefEditCallFailed);
		}

		/// In the current scheme of things, we expect changes to the orig. objective coefficients
		/// to be severe enough to warrant a clearing of the objective coefficients.
		public void ClearObjectiveCoefficients()
		{
			int numCols;
			// The value read for attribute 1018 is used as the number of columns to clear.
			XpressLibWrapper.XPRSgetintattrib( xpressWrap.ProblemPtr, 1018, out numCols );
			bool remake = false;
			// Existing arrays that are at least numCols long are kept; only their first numCols
			// slots are sent.
			if( longIdxArray == null )
				remake = true;
			else if( longIdxArray.Length < numCols )
				remake = true;
			if( remake )
			{
				longIdxArray = new int [numCols];
				longValArray = new double[numCols];
			}
			for( int col= 0; col < numCols; col++ )
			{
				longIdxArray[col] = col;
				longValArray[col] = 0;
			}
			// Writes zero as the objective coefficient of columns 0 through numCols-1 in one call.
			XpressLibWrapper.XPRSchgobj(xpressWrap.ProblemPtr, numCols, longIdxArray, longValArray );
		}

		public XpressLibWrapper XpressWrap
		{
			set{xpressWrap = value;}
		}
	}
}
