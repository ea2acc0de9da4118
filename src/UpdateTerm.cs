using System.Collections;
using PimsGOSolvers;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Updates will happen to the individual variables (external LP)
	/// but just the terms in internal representation are going to traverse and evaluate.
	/// </summary>
	public abstract class UpdateTerm : IUpdateTerm
	{
		protected ArrayList termVarList;
		protected ArrayList childTermList;
		protected double termCoeff;

		public UpdateTerm(double coeff)
		{
			termCoeff = coeff;
			termVarList = new ArrayList();
			// Only subclasses that combine child terms create this list.
			childTermList = null;
		}

		public abstract double Evaluate();

		/// <summary>
		/// Forces current variable values to reflect new bounds.
		/// </summary>
		public virtual void   UpdateBoundValues()
		{
			if( termVarList != null )
				foreach( VarBndTypePair xp in termVarList )
					xp.UpdateBoundValue();
			if( childTermList != null )
				foreach( IUpdateTerm ut in childTermList )
					ut.UpdateBoundValues();
		}

		public virtual void   UndoUpdate()
		{
			if( termVarList != null )
				foreach( VarBndTypePair xp in termVarList )
					xp.UndoUpdate();
			if( childTermList != null )
				foreach( IUpdateTerm ut in childTermList )
					ut.UndoUpdate();
		}

		public virtual void   RestoreInitial()
		{
			if( termVarList != null )
				foreach( VarBndTypePair xp in termVarList )
					xp.RestoreInitial();
			if( childTermList != null )
				foreach( IUpdateTerm ut in childTermList )
					ut.RestoreInitial();
		}

		public virtual void AddChildTerm( IUpdateTerm chTerm ){}

		/// <summary>
		/// Terminal variables use this function to record variables and boundtypes
		/// </summary>
		/// <param name="vp"></param>
		public void AddTermVar( VarBndTypePair vp )
		{
			termVarList.Add( vp );
		}

	}

	/// <summary>
	/// Evaluates to the coefficient times the product of its leaf bounds and child values. With no
	/// factors it is just the coefficient.
	/// </summary>
	public class UpdateTermProd : UpdateTerm
	{
		public UpdateTermProd( double coeff ): base(coeff)
		{
			childTermList = new ArrayList();
		}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			// For example, a coefficient of 2 with bounds 3 and 4 gives 24.
			double ret = termCoeff;
			foreach( VarBndTypePair vp in termVarList )
				ret *= vp.currBoundVal;
			foreach( IUpdateTerm ut in childTermList )
				ret *= ut.Evaluate();
			return ret;
		}

		public override void AddChildTerm( IUpdateTerm chTerm )
		{
			childTermList.Add( chTerm );
		}
	}

	/// <summary>
	/// This class has only leaf variables. Its undo and restore methods act on those leaves instead
	/// of on children.
	/// </summary>
	public class UpdateVarProd : UpdateTerm
	{
		public UpdateVarProd( double coeff ): base(coeff){}

		public override void UndoUpdate()
		{
			foreach( VarBndTypePair vp in termVarList )
				vp.UndoUpdate();
		}

		public override void RestoreInitial()
		{
			foreach( VarBndTypePair vp in termVarList )
				vp.RestoreInitial();
		}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			double ret = termCoeff;
			foreach( VarBndTypePair vp in termVarList )
				ret *= vp.currBoundVal;
			return ret;
		}
	}

	public class UpdateVarSq : UpdateVarProd
	{
		public UpdateVarSq( double coeff ):base(coeff){}

		public override double Evaluate()
		{
			double ret = termCoeff;
			// Each bound is squared, so a coefficient of 2 with bounds 3 and 4 gives 2 * 9 * 16 =
			// 288.
			foreach( VarBndTypePair vp in termVarList )
				ret *= vp.currBoundVal * vp.currBoundVal;
			return ret;
		}
	}

	public class UpdateVarSum : UpdateVarProd
	{
		public UpdateVarSum( double coeff ):base(coeff){}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			double totVal = 0;
			foreach( VarBndTypePair vp in termVarList )
				totVal += vp.currBoundVal;
			return termCoeff*totVal;
		}
	}

	public class UpdateVarDiff : UpdateVarProd
	{
		public UpdateVarDiff( double coeff ):base(coeff){}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			// The first bound minus all the rest, times the coefficient. For example, 10, 3 and 2
			// give 5, and an empty list gives 0.
			double ret = 0;
			IEnumerator vpEnum = termVarList.GetEnumerator();
			vpEnum.Reset();
			if( vpEnum.MoveNext() )
				ret = ( (VarBndTypePair)vpEnum.Current).currBoundVal;
			while( vpEnum.MoveNext() )
				ret -= ((VarBndTypePair)vpEnum.Current).currBoundVal;
			return termCoeff*ret;
		}
	}
	public class UpdateTermSum : UpdateTerm
	{
		public UpdateTermSum( double coeff ): base(coeff)
		{
			childTermList = new ArrayList();
		}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			double totVal = 0;
			foreach( VarBndTypePair vp in termVarList )
				totVal += vp.currBoundVal;
			foreach( IUpdateTerm ut in childTermList )
				totVal += ut.Evaluate();
			return termCoeff*totVal;
		}

		public override void AddChildTerm( IUpdateTerm chTerm )
		{
			childTermList.Add( chTerm );
		}
	}

	public class UpdateTermRatio : UpdateTerm
	{
		public UpdateTermRatio( double coeff ): base(coeff)
		{
			childTermList = new ArrayList();
		}

		/// <summary>
		/// Recursive algorithm for arbitrary representation terms.
		/// </summary>
		public override double Evaluate()
		{
			// The first child multiplies and every later child divides. For example, a coefficient
			// of 1 with children 8, 2 and 2 gives 2. A child that evaluates to zero produces an
			// infinity or NaN.
			double totVal = termCoeff;
			IEnumerator chEnum = childTermList.GetEnumerator();
			chEnum.Reset();
			if( chEnum.MoveNext() )
				totVal *= ( (IUpdateTerm)chEnum.Current ).Evaluate();
			while( chEnum.MoveNext() )
				totVal /= ( (IUpdateTerm)chEnum.Current ).Evaluate();
			return (totVal);
		}

		public override void AddChildTerm( IUpdateTerm chTerm )
		{
			childTermList.Add( chTerm );
		}
	}
}
