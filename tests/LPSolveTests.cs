/*
 * Loads a small two-variable LP into Xpress through XnlpXpressDataMgr and checks solves in both
 * senses, the write-back of values and duals, each edit kind applied alone or batched, the
 * infeasible and unbounded statuses, and calls on a destroyed problem. Each test builds its own
 * Lp, whose updater works on the same Xpress problem as its data manager, and calls DestroyMgr at
 * the end.
 */
using System;
using System.Collections;
using PimsGOalgorithm;
using PimsGOSolvers;
using PimsGOxlp;
using Xunit;

/// <summary>
/// The relaxation LP path: a model loaded by XnlpXpressDataMgr, changed through XpressLPUpdater and
/// the edit classes, solved, and its solution written back.
/// </summary>
public class LPSolveTests
{
	/// <summary>
	/// x, y in [0, 10]; C1: x + y &lt;= 4; C2: x - y &gt;= 1; C3: y &gt;= 0.5 ranged by 0.7, so 0.5 &lt;= y &lt;= 1.2.
	/// </summary>
	private class Lp
	{
		public XLPMgr Model = new XLPMgr();
		public IXLPVariable X, Y;
		public IXLPEquation C1, C2, C3;
		public IXLPNonZero C1X;
		public XnlpXpressDataMgr Mgr;
		public XpressLPUpdater Updater;

		public Lp()
		{
			IXLPModelBuilder b = Model.GetModelBuilderIntf();
			X = Var(b, "X");
			Y = Var(b, "Y");
			C1 = Row(b, "C1", EqnInfo.qETLessThanUpperBoundConstraint, 4);
			C1X = b.MakeAddLinearNonZeroNew(C1, X, 1);
			b.MakeAddLinearNonZeroNew(C1, Y, 1);
			C2 = Row(b, "C2", EqnInfo.qETGreaterThanLowerBoundConstraint, 1);
			b.MakeAddLinearNonZeroNew(C2, X, 1);
			b.MakeAddLinearNonZeroNew(C2, Y, -1);
			C3 = Row(b, "C3", EqnInfo.qETGreaterThanLowerBoundConstraint, 0.5);
			C3.Range = 0.7;
			b.MakeAddLinearNonZeroNew(C3, Y, 1);
			Model.ProcessFullCollection();
			Mgr = new XnlpXpressDataMgr(Model, new XpressControlData(), "LPSolveTests");
			Updater = new XpressLPUpdater(Mgr.XpressWrapper);
		}

		private static IXLPVariable Var(IXLPModelBuilder b, string name)
		{
			IXLPVariable v = b.MakeAddReturnVariableNew(name);
			v.BoundLower = 0;
			v.BoundUpper = 10;
			return v;
		}

		private static IXLPEquation Row(IXLPModelBuilder b, string name, EqnInfo type, double rhs)
		{
			IXLPEquation e = b.MakeAddReturnEquationNew(name);
			e.EqnType = (short)type;
			e.Rhs = rhs;
			return e;
		}

		/// <summary>Solves and returns the LP status; the objective goes to obj when optimal.</summary>
		public int Solve(bool maximize, out double obj)
		{
			IntPtr p = Mgr.XpressWrapper.ProblemPtr;
			// The flag strings pick the Xpress algorithm, barrier when maximising and primal when
			// minimising; a nonzero return fails the test before any status is read.
			Assert.Equal(0, maximize ? XpressLibWrapper.XPRSmaxim(p, "b") : XpressLibWrapper.XPRSminim(p, "p"));
			int status;
			XpressLibWrapper.XPRSgetintattrib(p, XpressLibWrapper.XPRS_LPSTATUS, out status);
			// The objective is read only for an optimal status, so infeasible or unbounded runs
			// give NaN.
			obj = status == XPRDLL.XPRS_LP_OPTIMAL ? Mgr.XpressWrapper.CurrentObjValue : double.NaN;
			return status;
		}

		public double Max()
		{
			double obj;
			Assert.Equal(XPRDLL.XPRS_LP_OPTIMAL, Solve(true, out obj));
			return obj;
		}

		/// <summary>Applies one edit alone or as a one-element batch.</summary>
		public void Apply(IMatrixEdit edit, bool batch)
		{
			if (!batch)
			{
				edit.ApplyEdit(Updater);
				return;
			}
			// In batch mode the edit goes to the updater's batch method for its type, and any edit
			// not matched is taken as an objective-coefficient edit.
			ArrayList list = new ArrayList { edit };
			if (edit is MatrixCoefEdit) Updater.BatchUpdateMatrixCoef(list);
			else if (edit is EqnRHSEdit) Updater.BatchUpdateEquationRHS(list);
			else if (edit is EqnTypeEdit) Updater.BatchUpdateEquationType(list);
			else if (edit is VarBoundEdit) Updater.BatchUpdateBounds(list);
			else Updater.BatchUpdateObjCoef(list);
		}
	}

	/// <summary>
	/// Objective x + 2y. Maximising, y reaches 1.2 and x = 4 - 1.2 = 2.8, giving 5.2 with C1 and C3
	/// binding at duals 1 and 1. Minimising, y = 0.5 and x = 1.5, giving 2.5, with C2's dual 1 and
	/// C3's dual 3, since along x = 1 + y the objective is 1 + 3y.
	/// </summary>
	[Theory]
	[InlineData(true, 5.2, 2.8, 1.2, 1.0, 0.0, 1.0)]
	[InlineData(false, 2.5, 1.5, 0.5, 0.0, 1.0, 3.0)]
	public void SolvesBothSensesAndPutsValuesAndDuals(bool maximize, double obj, double x, double y, double d1, double d2, double d3)
	{
		Lp lp = new Lp();
		lp.Updater.BatchUpdateObjCoef(new ArrayList { new ObjCoefEdit(lp.X, 1), new ObjCoefEdit(lp.Y, 2) });
		double got;
		Assert.Equal(XPRDLL.XPRS_LP_OPTIMAL, lp.Solve(maximize, out got));
		// PutSolution copies the solver's values and duals back into the XLP variables and
		// equations that the asserts read.
		lp.Mgr.XpressToXnlpAdapter.PutSolution();
		Assert.Equal(obj, got, 9);
		Assert.Equal(x, lp.X.Value, 9);
		Assert.Equal(y, lp.Y.Value, 9);
		Assert.Equal(d1, lp.C1.DualValue, 9);
		Assert.Equal(d2, lp.C2.DualValue, 9);
		Assert.Equal(d3, lp.C3.DualValue, 9);
		lp.Mgr.DestroyMgr();
	}

	/// <summary>
	/// On max x + 2y: y capped at 1 gives x = 3 and 5; C1's rhs 6 gives x = 5 and 7; coefficient 2
	/// on x in C1 gives x = 2.5 and 4.5; a simple-bound type drops C1, so x = 10 and 12; restoring
	/// the type returns 4.5; clearing the objective gives 0.
	/// </summary>
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EditsChangeTheLP(bool batch)
	{
		Lp lp = new Lp();
		lp.Apply(new ObjCoefEdit(lp.X, 1), batch);
		lp.Apply(new ObjCoefEdit(lp.Y, 2), batch);
		Assert.Equal(5.2, lp.Max(), 9);
		VarBoundEdit bound = new VarBoundEdit(lp.Y, 0);
		bound.NewBoundUpper = 1;
		lp.Apply(bound, batch);
		Assert.Equal(5, lp.Max(), 9);
		lp.C1.Rhs = 6;
		lp.Apply(new EqnRHSEdit(lp.C1), batch);
		Assert.Equal(7, lp.Max(), 9);
		lp.C1X.Coefficient = 2;
		lp.Apply(new MatrixCoefEdit(lp.C1X), batch);
		Assert.Equal(4.5, lp.Max(), 9);
		EqnTypeEdit type = new EqnTypeEdit(lp.C1, (short)EqnInfo.qETSimpleBoundConstraint);
		lp.Apply(type, batch);
		Assert.Equal(12, lp.Max(), 9);
		// SetToRestoreType turns the same edit back to C1's earlier type, so applying it again
		// brings back the 4.5 optimum.
		type.SetToRestoreType();
		lp.Apply(type, batch);
		Assert.Equal(4.5, lp.Max(), 9);
		lp.Updater.ClearObjectiveCoefficients();
		Assert.Equal(0, lp.Max(), 9);
		lp.Mgr.DestroyMgr();
	}

	[Fact]
	public void InfeasibleAndUnboundedLPsReportTheirStatus()
	{
		Lp lp = new Lp();
		lp.C2.Rhs = 20;
		lp.Updater.UpdateEquationRHS(new EqnRHSEdit(lp.C2));
		Assert.Equal(XPRDLL.XPRS_LP_INFEAS, lp.Solve(true, out _));
		lp.C2.Rhs = 1;
		lp.Updater.UpdateEquationRHS(new EqnRHSEdit(lp.C2));
		lp.Updater.UpdateObjCoef(new ObjCoefEdit(lp.X, 1));
		// 1e20 is infinite, as in Xpress.
		VarBoundEdit bound = new VarBoundEdit(lp.X, 1);
		bound.NewBoundUpper = 1e20;
		lp.Updater.UpdateBound(bound);
		// With C1 turned into an objective-type row it no longer limits x + y, and C2 and C3 do
		// not cap x, so maximising x has no finite optimum.
		lp.Updater.UpdateEquationType(new EqnTypeEdit(lp.C1, (short)EqnInfo.qETObjective));
		Assert.Equal(XPRDLL.XPRS_LP_UNBOUNDED, lp.Solve(true, out _));
		lp.Mgr.DestroyMgr();
	}

	[Fact]
	public void FailingCallsAreReported()
	{
		Lp lp = new Lp();
		// The problem is destroyed first, so the solve returns nonzero with an error message and
		// the updater call throws.
		lp.Mgr.DestroyMgr();
		IntPtr p = lp.Mgr.XpressWrapper.ProblemPtr;
		Assert.NotEqual(0, XpressLibWrapper.XPRSmaxim(p, "d"));
		Assert.NotEqual("", XpressLibWrapper.csXPRSgetlasterror(p));
		Assert.ThrowsAny<Exception>(() => lp.Updater.UpdateObjCoef(new ObjCoefEdit(lp.X, 1)));
	}
}
