/*
 * Builds linear relaxation rows for a substitute variable W that stands for X·Q·Q. X and Q come
 * from a UniqueXQQTrilinearity, and the construction also uses the W variable of that term's inner
 * bilinear term. ConstructConvexEnvelope delegates to ConstructConvexEnvelope_Orig, which checks
 * X's lower bound, reduces X and Q bounds, sets W bounds from the bound box and adds four rows
 * whose X and inner-W coefficients are functions of Q's bounds. The protected methods in the trig
 * region build other sets of rows in X, Q and W whose right-hand sides and coefficients depend on
 * both variables' bounds. Each bound-dependent coefficient or right-hand side is paired with an
 * update object built from the same term tree, registered under each variable whose bounds it
 * reads.
 */
using System;
using System.Linq;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// W variable for one XQQ term. sourceTerm holds the UniqueXQQTrilinearity given to the
	/// constructor, and every method casts it back to read X and Q, and in the envelope the inner
	/// bilinear W.
	/// </summary>
	public class XQQTrilinearityWVariable : WVariable
	{
		/// <summary>
		/// Registration target for AssignUpdateObjectToMap. The trig-region builders register
		/// through this field, not through the cnvxRlxStructures argument they receive. It starts
		/// as null, so it must hold a ConvexRlxStructures before any of them runs.
		/// </summary>
		protected ConvexRlxStructures convexRlxStructures = null;

		public XQQTrilinearityWVariable (UniqueXQQTrilinearity uxqq)
		{
			// Copies the thread's formatting culture into its UI culture; this changes the calling
			// thread itself, not just this object, and stays in effect after construction.
			System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Row names used by every builder are Name plus a suffix such as _CE1 or _XQQCE_1, so
			// for X named a and Q named b this gives WXQQ_a_b and rows like WXQQ_a_b_CE1.
			Name = "WXQQ_" + uxqq.XVarName + "_" + uxqq.QVarName;
      // Stored as the base sourceTerm; the methods recover X and Q by casting it back to
      // UniqueXQQTrilinearity.
      sourceTerm = uxqq;
		}

		public override void ConstructConvexEnvelope (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			// Only the vertex construction in ConstructConvexEnvelope_Orig is built here; the
			// builders in the trig region are not called from this override.
			ConstructConvexEnvelope_Orig (xnlpProb, cnvxRlxStructures);
		}

		#region trig

		protected void AssignUpdateObjectToMap (IMatrixValueUpdate mtxUpdtr, params IXLPVariable[] vArray)
		{
			// Adds the same updater once per variable, in argument order, so an updater passed
			// with XVar and QVar is held under both; with an empty array nothing is registered.
			foreach (IXLPVariable v in vArray) {
				convexRlxStructures.AddMatrixUpdateObject (v, mtxUpdtr);
			}
		}

		/// <summary>
		/// Adds five GreaterThan rows named _XQQCE_1 to _XQQCE_5 in X, Q and this W. Each row
		/// follows one pattern: build a term tree for the right-hand side, wrap it in
		/// RHSExpressionUpdate and call UpdateWithValue to write its current value. It then adds X
		/// and Q nonzeros whose coefficients are the Evaluate result of their own term trees, wraps
		/// each in NZExpressionUpdate, and ends with a constant -1 on W.
		/// </summary>
		protected void ConvexEpigraph (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			// The as-cast yields null if sourceTerm is not a UniqueXQQTrilinearity, which then
			// throws a NullReferenceException on the member access.
			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			// Rows 4 and 5 divide by xU − xL and xL − xU. Equal X bounds would make those divisors
			// zero, so the method stops before adding any row.
			if (XVar.BoundUpper == XVar.BoundLower) {
				throw new Exception (String.Format (Strings.XQQEpigraphError, XVar.Name));
			}

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qxUpdtr, qsqUpdtr, wUpdtr, wplusUpdtr, wminusUpdtr;
			// qL², qU² and qU·qL are built once and then attached as children to many trees below.
			// Each tree holds these same objects, so all of them read the current Q bounds through
			// one shared set.
			IUpdateTerm qLoSqUpdtr = new UpdateVarSq (1d);
			qLoSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IUpdateTerm qUpSqUpdtr = new UpdateVarSq (1d);
			qUpSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			IUpdateTerm qbilinUpdtr = new UpdateVarProd (1d);
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			IXLPNonZero linNZ;
			// Row 1 reads qL²·X + 2·xL·qL·Q − W ≥ 2·xL·qL². With X in [1,2] and Q in [1,3]: X
			// coefficient 1, Q coefficient 2, right-hand side 2.
			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCE_1");

			// (xminus*qsq) - (2*xminus*xplus*qminus*qminus) \
			// + (xplus*qplussq) - (2*xplus*xminus*qipluqminus) \
			// + (w) - (qminussq*xplus) - (qplussq*xminus) + (2*xplus*xminus*qplus*qminus) >= 0
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;

			// Left Sum terms
			// (xminus*qsq)
			qsqUpdtr = new UpdateTermProd (2d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qsqUpdtr.AddChildTerm (qLoSqUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			// Writes the right-hand side from the tree's current value at build time; the
			// registered updater holds the same tree.
			mtxUpdtr.UpdateWithValue ();
			// The right-hand side reads an X bound and a Q bound, so the updater goes under both
			// variables.
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qLoSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qLoSqUpdtr, linNZ);
			// The X coefficient qL² reads only Q's lower bound, so it is registered under QVar
			// alone. Throughout this method, each nonzero is registered under QVar alone or under
			// both variables, according to the bounds its tree reads.
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// (xplus*qplussq)
			wplusUpdtr = new UpdateVarProd (2d);
			wplusUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wplusUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, (wplusUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (wplusUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// The W coefficient is the constant -1; it reads no bound and needs no updater.
			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// Right Sum Terms
			// (-qminussq] * xplus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCE_2");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			qxUpdtr = new UpdateTermProd (2d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			mtxUpdtr = new RHSExpressionUpdate (qxUpdtr, cnvxEpigraphEquation);
			// qUpSqUpdtr inside this right-hand side is the same shared object used as the X
			// coefficient just below.
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qUpSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qUpSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// (-qplussq]*xminus)
			wminusUpdtr = new UpdateVarProd (2d);
			wminusUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wminusUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, (wminusUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (wminusUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// + (2*xplus*xminus*qplus*qminus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCE_3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddChildTerm (qbilinUpdtr);

			IUpdateTerm xSumUpdtr = new UpdateVarSum (1d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));

			wUpdtr.AddChildTerm (xSumUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (wUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// xSumUpdtr is rebound to a new sum of products for the Q coefficient; the earlier
			// UpdateVarSum object stays inside the row 3 right-hand side tree.
			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm qxCrossUpdtr = new UpdateVarProd (1d);
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (qxCrossUpdtr);
			qxCrossUpdtr = new UpdateVarProd (1d);
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (qxCrossUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// Dcc = (qsq - (qplussq))
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCE_4");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			IUpdateTerm DccUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (2d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			DccUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			DccUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wUpdtr.AddChildTerm (qLoSqUpdtr);
			DccUpdtr.AddChildTerm (wUpdtr);

			// D1cc = Dcc/(b-a)
			IUpdateTerm qsqDccUpdtr = new UpdateTermProd (1d);
			qsqDccUpdtr.AddChildTerm (DccUpdtr);
			qsqDccUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			IUpdateTerm xpluscDiffUpdtr = new UpdateTermRatio (1d);
			xpluscDiffUpdtr.AddChildTerm (qsqDccUpdtr);
			IUpdateTerm xDiffUpdtr = new UpdateVarDiff (1d);
			xDiffUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			xDiffUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xpluscDiffUpdtr.AddChildTerm (xDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			xSumUpdtr = new UpdateTermSum (1d);
			xSumUpdtr.AddChildTerm (xpluscDiffUpdtr);
			wUpdtr = new UpdateTermProd (2d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (xSumUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// The X coefficient Dcc/(xU − xL) shares DccUpdtr and xDiffUpdtr with the right-hand
			// side tree; in the example it is 1/1 = 1. It reads X and Q bounds, so it is
			// registered under both.
			qxCrossUpdtr = new UpdateTermRatio (1d);
			qxCrossUpdtr.AddChildTerm (DccUpdtr);
			qxCrossUpdtr.AddChildTerm (xDiffUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, qxCrossUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxCrossUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// Q coefficient 2·xU·qL, 4 in the example, so the row reads X + 4·Q − W ≥ 4.
			qxCrossUpdtr = new UpdateVarProd (2d);
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, qxCrossUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxCrossUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// D = (qsq - (qplussq))
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCE_5");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			xSumUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (2d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wUpdtr.AddChildTerm (qLoSqUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);

			// D1cc = D/(b-a)
			IUpdateTerm D1ccUpdtr = xSumUpdtr;
			qsqDccUpdtr = new UpdateTermProd (1d);
			qsqDccUpdtr.AddChildTerm (D1ccUpdtr);
			qsqDccUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			xpluscDiffUpdtr = new UpdateTermRatio (1d);
			xpluscDiffUpdtr.AddChildTerm (qsqDccUpdtr);
			// The divisor here is xL − xU, negative whenever xL < xU, and the numerator is xU·D.
			// With X in [1,2] and Q in [1,3]: D = 6 − 2 − 9 = −5, so xU·D/(xL − xU) = −10/−1 = 10.
			xDiffUpdtr = new UpdateVarDiff (1d);
			xDiffUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xDiffUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			xpluscDiffUpdtr.AddChildTerm (xDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			xSumUpdtr = new UpdateTermSum (1d);
			xSumUpdtr.AddChildTerm (xpluscDiffUpdtr);
			wUpdtr = new UpdateTermProd (2d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);
			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wUpdtr.AddChildTerm (qLoSqUpdtr);
			xSumUpdtr.AddChildTerm (wUpdtr);
			// Right-hand side = xU·D/(xL − xU) + 2·xL·qU·qL − xU·qL²; in the example 10 + 6 − 2 =
			// 14.
			mtxUpdtr = new RHSExpressionUpdate (xSumUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// X coefficient D/(xL − xU), 5 in the example. The Q coefficient below is 2·xL·qU, 6
			// in the example, so the row reads 5·X + 6·Q − W ≥ 14.
			qxCrossUpdtr = new UpdateTermRatio (1d);
			qxCrossUpdtr.AddChildTerm (D1ccUpdtr);
			qxCrossUpdtr.AddChildTerm (xDiffUpdtr);
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, qxCrossUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxCrossUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			qxCrossUpdtr = new UpdateVarProd (2d);
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, qxCrossUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxCrossUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);
		}

		/// <summary>
		/// Adds three LessThan rows named _XQQCH_1 to _XQQCH_3 with the same build-and-register
		/// pattern as ConvexEpigraph. No tree here divides by a bound difference, so unlike the
		/// other builders it accepts equal X or Q bounds.
		/// </summary>
		protected void ConcaveHypograph (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qxUpdtr, qsqUpdtr;
			IUpdateTerm qLoSqUpdtr = new UpdateVarSq (1d);
			qLoSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IUpdateTerm qUpSqUpdtr = new UpdateVarSq (1d);
			qUpSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			IUpdateTerm qbilinUpdtr = new UpdateVarProd (1d);
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IXLPNonZero linNZ;

			// Row 1: qL²·X + xU·(qU + qL)·Q − W ≤ xU·qU·qL + xU·qL². With X in [1,2] and Q in
			// [1,3]: X + 8·Q − W ≤ 8.
			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCH_1");

			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;

			// (xminus*qsq) - (2*xminus*xplus*qminus*qminus) \
			// + (xplus*qplussq) - (2*xplus*xminus*qipluqminus) \
			// + (w) - (qminussq*xplus) - (qplussq*xminus) + (2*xplus*xminus*qplus*qminus) <= 0

			// + (w)
			qsqUpdtr = new UpdateTermSum (1d);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qbilinUpdtr);

			qsqUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);

			qsqUpdtr.AddChildTerm (qxUpdtr);

			// The right-hand side reads xU and both Q bounds, so its updater goes under both
			// variables.
			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// + (-qminussq*xplus)
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qLoSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qLoSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// + (-qplussq*xminus)
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			// This sum is over Q's upper and lower bounds; multiplied by xU it gives the Q
			// coefficient, 8 in the example.
			IUpdateTerm xSumUpdtr = new UpdateVarSum (1d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (xSumUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, qxUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// + (2*xplus*xminus*qplus*qminus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCH_2");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddChildTerm (qbilinUpdtr);

			qxUpdtr = new UpdateVarSum (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));

			qsqUpdtr.AddChildTerm (qxUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			xSumUpdtr = new UpdateTermSum (1d);

			qxUpdtr = new UpdateVarProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (qxUpdtr);
			qxUpdtr = new UpdateVarProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (qxUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// Dcc = (qsq - (qplussq)) * xplus
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCH_3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			IUpdateTerm DccUpdtr = new UpdateTermSum (1d);

			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qsqUpdtr.AddChildTerm (qUpSqUpdtr);
			DccUpdtr.AddChildTerm (qsqUpdtr);

			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qsqUpdtr.AddChildTerm (qbilinUpdtr);
			DccUpdtr.AddChildTerm (qsqUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (DccUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qUpSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qUpSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm xplusqCardUpdtr = new UpdateVarProd (1d);
			xplusqCardUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xplusqCardUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (xplusqCardUpdtr);

			xplusqCardUpdtr = new UpdateVarProd (1d);
			xplusqCardUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xplusqCardUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (xplusqCardUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);
		}

		/// <summary>
		/// Adds six GreaterThan rows named _XQQCEM_1 to _XQQCEM_6 with the same pattern as
		/// ConvexEpigraph. Rows 5 and 6 divide by the Q bound difference instead of the X one.
		/// </summary>
		protected void ConvexEpigraphM2 (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			// Checked before any row is built, so equal Q bounds cannot leave rows 1 to 4 in the
			// model before the zero divisor of rows 5 and 6 is reached.
			if (QVar.BoundUpper == QVar.BoundLower) {
				throw new Exception (String.Format (Strings.XQQEpigraphError, QVar.Name));
			}

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qxUpdtr, qsqUpdtr, wUpdtr, wplusUpdtr, wminusUpdtr, wmiddleUpdtr;
			IUpdateTerm qLoSqUpdtr = new UpdateVarSq (1d);
			qLoSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IUpdateTerm qUpSqUpdtr = new UpdateVarSq (1d);
			qUpSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			IUpdateTerm qbilinUpdtr = new UpdateVarProd (1d);
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			IXLPNonZero linNZ;

			// 1.)

			// (xplus*_q^2) - (2*xplus*qminus*qminus)xminus\
			// + (xminus*_q^2) - (2*xplus*qipluqminus)xminus\
			// + (w) - (qminussq*xplus) - (qplussq*xminus) + (2*xplus*xminus*qplus*qminus) >= 0
			// Left Sum terms
			// (xplus*_q^2)
			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_1");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			qsqUpdtr = new UpdateTermProd (2d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qsqUpdtr.AddChildTerm (qUpSqUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qUpSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qUpSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// (xminus*qplussq)
			wplusUpdtr = new UpdateVarProd (2d);
			wplusUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wplusUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, (wplusUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (wplusUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// Right Sum Terms
			// [- qminussq*xplus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_2");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			qxUpdtr = new UpdateTermProd (2d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			mtxUpdtr = new RHSExpressionUpdate (qxUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qLoSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qLoSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			wminusUpdtr = new UpdateVarProd (2d);
			wminusUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			wminusUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, (wminusUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (wminusUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 3.)

			// + (2*xplus*xminus*qplus*qminus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;

			// RHS
			wmiddleUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			wmiddleUpdtr.AddChildTerm (wUpdtr);

			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			wmiddleUpdtr.AddChildTerm (wUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (wmiddleUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			//LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			IUpdateTerm xSumUpdtr = new UpdateVarProd (2d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 4.)

			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_4");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;

			// RHS
			wmiddleUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);
			wmiddleUpdtr.AddChildTerm (wUpdtr);

			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			wmiddleUpdtr.AddChildTerm (wUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (wmiddleUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			xSumUpdtr = new UpdateVarProd (2d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 5.)
			// D = (qsq - (qplussq))
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_5");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			IUpdateTerm qplusqDccUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qLoSqUpdtr);
			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);

			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			// D1cc = D/(b-a)
			IUpdateTerm D1ccUpdtr = qplusqDccUpdtr;
			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qsqUpdtr.AddChildTerm (D1ccUpdtr);
			IUpdateTerm qcDiffUpdtr = new UpdateTermRatio (1d);
			qcDiffUpdtr.AddChildTerm (qsqUpdtr);
			// The divisor is qL − qU, negative whenever qL < qU.
			IUpdateTerm qDiffUpdtr = new UpdateVarDiff (1d);
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qcDiffUpdtr.AddChildTerm (qDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			qplusqDccUpdtr = new UpdateTermSum (1d);
			qplusqDccUpdtr.AddChildTerm (qcDiffUpdtr);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qLoSqUpdtr);
			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			//RHS
			mtxUpdtr = new RHSExpressionUpdate (qplusqDccUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// Q coefficient D/(qL − qU) + xL·qL, here −2/−2 + 1 = 2. With X coefficient qU·qL = 3,
			// the row reads 3·X + 2·Q − W ≥ 4.
			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm xpluscCrossUpdtr = new UpdateTermRatio (1d);
			xpluscCrossUpdtr.AddChildTerm (D1ccUpdtr);
			xpluscCrossUpdtr.AddChildTerm (qDiffUpdtr);
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);

			xpluscCrossUpdtr = new UpdateVarProd (1d);
			xpluscCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xpluscCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 6.)
			// Dcc = (qsq - (qplussq))
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCEM_6");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			qplusqDccUpdtr = new UpdateTermSum (1d);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			wUpdtr = new UpdateTermProd (-1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qbilinUpdtr);

			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			// D1cc = D/(b-a)
			D1ccUpdtr = qplusqDccUpdtr;
			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qsqUpdtr.AddChildTerm (D1ccUpdtr);
			qcDiffUpdtr = new UpdateTermRatio (1d);
			qcDiffUpdtr.AddChildTerm (qsqUpdtr);
			qDiffUpdtr = new UpdateVarDiff (1d);
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qcDiffUpdtr.AddChildTerm (qDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			qplusqDccUpdtr = new UpdateTermSum (1d);
			qplusqDccUpdtr.AddChildTerm (qcDiffUpdtr);
			wUpdtr = new UpdateTermProd (1d);
			wUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			wUpdtr.AddChildTerm (qUpSqUpdtr);
			qplusqDccUpdtr.AddChildTerm (wUpdtr);

			//RHS
			mtxUpdtr = new RHSExpressionUpdate (qplusqDccUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// Q coefficient D/(qU − qL) + xL·qU = 3 + 3 = 6 in the example, so the row reads 3·X +
			// 6·Q − W ≥ 12.
			xSumUpdtr = new UpdateTermSum (1d);
			xpluscCrossUpdtr = new UpdateTermRatio (1d);
			xpluscCrossUpdtr.AddChildTerm (D1ccUpdtr);
			xpluscCrossUpdtr.AddChildTerm (qDiffUpdtr);
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);

			xpluscCrossUpdtr = new UpdateVarProd (1d);
			xpluscCrossUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			xpluscCrossUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);
		}

		/// <summary>
		/// Adds three LessThan rows named _XQQCHMa_1 to _XQQCHMa_3. Row 3 divides by qL − qU, so
		/// equal Q bounds raise before any row is added. Its first row is built like the first row
		/// of ConcaveHypographM2b; the two methods differ in rows 2 and 3, which swap the roles of
		/// qL and qU.
		/// </summary>
		protected void ConcaveHypographM2a (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			if (QVar.BoundUpper == QVar.BoundLower) {
				throw new Exception (String.Format (Strings.XQQHypographM2aError, QVar.Name));
			}

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qxUpdtr, qsqUpdtr;
			IUpdateTerm qLoSqUpdtr = new UpdateVarSq (1d);
			qLoSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IUpdateTerm qUpSqUpdtr = new UpdateVarSq (1d);
			qUpSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			IUpdateTerm qbilinUpdtr = new UpdateVarProd (1d);
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			IXLPNonZero linNZ;

			// 1.)

			// + (w)
			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMa_1");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			qsqUpdtr = new UpdateTermProd (2d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qsqUpdtr.AddChildTerm (qbilinUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// + (-qminussq*xplus)
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// + (-qplussq*xminus)
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			IUpdateTerm xSumUpdtr = new UpdateVarSum (1d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (xSumUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, qxUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 3.)

			// + (2*xplus*xminus*qplus*qminus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMa_2");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			qsqUpdtr = new UpdateTermSum (1d);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			qsqUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qbilinUpdtr);
			qsqUpdtr.AddChildTerm (qxUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			//LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qUpSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qUpSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);
			qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 6.)
			// Dcc = (qsq - (qplussq))*xplus
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMa_3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;

			xSumUpdtr = new UpdateTermSum (1d);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qbilinUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			// D1cc = Dcc/(b-a)
			IUpdateTerm D1ccUpdtr = xSumUpdtr;
			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qsqUpdtr.AddChildTerm (D1ccUpdtr);
			IUpdateTerm qplusqcDiffUpdtr = new UpdateTermRatio (1d);
			qplusqcDiffUpdtr.AddChildTerm (qsqUpdtr);
			IUpdateTerm qDiffUpdtr = new UpdateVarDiff (1d);
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qplusqcDiffUpdtr.AddChildTerm (qDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			IUpdateTerm qplusqXpluscUpdtr = new UpdateTermSum (1d);
			qplusqXpluscUpdtr.AddChildTerm (qplusqcDiffUpdtr);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qbilinUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);
			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);

			//RHS
			mtxUpdtr = new RHSExpressionUpdate (qplusqXpluscUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qLoSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qLoSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// Q coefficient D/(qL − qU) + xL·qL, here 7 + 1 = 8. With X coefficient qL² = 1, the
			// row reads X + 8·Q − W ≤ 8.
			IUpdateTerm xpluscCrossUpdtr = new UpdateTermRatio (1d);
			xpluscCrossUpdtr.AddChildTerm (D1ccUpdtr);
			xpluscCrossUpdtr.AddChildTerm (qDiffUpdtr);

			qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr = new UpdateTermSum (1d);
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);
		}

		/// <summary>
		/// Adds three LessThan rows named _XQQCHMb_1 to _XQQCHMb_3, matching ConcaveHypographM2a
		/// with qL and qU swapped in rows 2 and 3. Equal Q bounds raise because row 3 divides by qU
		/// − qL.
		/// </summary>
		protected void ConcaveHypographM2b (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			if (QVar.BoundUpper == QVar.BoundLower) {
				throw new Exception (String.Format (Strings.XQQHypographM2bError, QVar.Name));
			}

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qxUpdtr, qsqUpdtr;
			IUpdateTerm qLoSqUpdtr = new UpdateVarSq (1d);
			qLoSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			IUpdateTerm qUpSqUpdtr = new UpdateVarSq (1d);
			qUpSqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			IUpdateTerm qbilinUpdtr = new UpdateVarProd (1d);
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			IXLPNonZero linNZ;

			// 1.)

			// + (w)
			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMb_1");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			qsqUpdtr = new UpdateTermProd (2d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qsqUpdtr.AddChildTerm (qbilinUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// + (-qminussq*xplus)
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qbilinUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qbilinUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// + (-qplussq*xminus)
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			IUpdateTerm xSumUpdtr = new UpdateVarSum (1d);
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (xSumUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, qxUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qxUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 3.)

			// + (2*xplus*xminus*qplus*qminus)
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMb_2");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;
			qsqUpdtr = new UpdateTermSum (1d);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			qsqUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qbilinUpdtr);
			qsqUpdtr.AddChildTerm (qxUpdtr);

			mtxUpdtr = new RHSExpressionUpdate (qsqUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			//LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qLoSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qLoSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);
			qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);

			// 6.)
			// Dcc = (qsq - (qplussq))*xplus
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_XQQCHMb_3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.LessThanEquation;

			xSumUpdtr = new UpdateTermSum (1d);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qbilinUpdtr);
			xSumUpdtr.AddChildTerm (qxUpdtr);

			// D1cc = Dcc/(b-a)
			IUpdateTerm D1ccUpdtr = xSumUpdtr;
			qsqUpdtr = new UpdateTermProd (1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qsqUpdtr.AddChildTerm (D1ccUpdtr);
			IUpdateTerm qplusqcDiffUpdtr = new UpdateTermRatio (1d);
			qplusqcDiffUpdtr.AddChildTerm (qsqUpdtr);
			IUpdateTerm qDiffUpdtr = new UpdateVarDiff (1d);
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qDiffUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			qplusqcDiffUpdtr.AddChildTerm (qDiffUpdtr);

			// D2cc = D1cc - qsq + (-qplussq)
			IUpdateTerm qplusqXpluscUpdtr = new UpdateTermSum (1d);
			qplusqXpluscUpdtr.AddChildTerm (qplusqcDiffUpdtr);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);
			qxUpdtr = new UpdateTermProd (1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxUpdtr.AddChildTerm (qUpSqUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);
			qxUpdtr = new UpdateTermProd (-1d);
			qxUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundUpper));
			qxUpdtr.AddChildTerm (qLoSqUpdtr);
			qplusqXpluscUpdtr.AddChildTerm (qxUpdtr);

			//RHS
			mtxUpdtr = new RHSExpressionUpdate (qplusqXpluscUpdtr, cnvxEpigraphEquation);
			mtxUpdtr.UpdateWithValue ();
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			// LHS
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, (qUpSqUpdtr.Evaluate ()));
			mtxUpdtr = new NZExpressionUpdate (qUpSqUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, QVar);

			// Q coefficient D/(qU − qL) + xL·qU = 5 + 3 = 8. With X coefficient qU² = 9, the row
			// reads 9·X + 8·Q − W ≤ 30.
			xSumUpdtr = new UpdateTermSum (1d);
			IUpdateTerm xpluscCrossUpdtr = new UpdateTermRatio (1d);
			xpluscCrossUpdtr.AddChildTerm (D1ccUpdtr);
			xpluscCrossUpdtr.AddChildTerm (qDiffUpdtr);
			xSumUpdtr.AddChildTerm (xpluscCrossUpdtr);

			qxbilinUpdtr = new UpdateVarProd (1d);
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (XVar, BoundUpdateType.BoundLower));
			qxbilinUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			xSumUpdtr.AddChildTerm (qxbilinUpdtr);
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, QVar, xSumUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (xSumUpdtr, linNZ);
			AssignUpdateObjectToMap (mtxUpdtr, XVar, QVar);

			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1d);
		}

		#endregion // end trig

		#region Substitute w function definitions

		/// <summary>
		/// Current value of X·Q·Q from the variables' Value fields, passed through
		/// GPoolPreprocess.BoundedValue. For X = 2 and Q = −3 the product is 18 before that call.
		/// </summary>
		public override double EvaluateTerm ()
		{
			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			return (GPoolPreprocess.BoundedValue (XVar.Value * QVar.Value * QVar.Value));
		}

		/// <summary>
		/// Sets W's value, then gives it bounds of −1E20 and 1E20 regardless of the X and Q bound
		/// box, unlike GenerateWVarBounds, which derives bounds from the corners.
		/// </summary>
		public override void SetWVariableAttributes (ConvexRlxStructures cnvxRlxStructures)
		{
			SetWVariableValue ();
			XNLPVariable.BoundLower = -1E20d;
			XNLPVariable.BoundUpper = 1E20d;
		}

		#endregion // end Substitute w function definitions

		/// <summary>
		/// Adds four GreaterThan rows _CE1 to _CE4 in X, the inner bilinear W and this W. Every
		/// coefficient that changes with bounds reads only Q's bounds, so each updater is
		/// registered under QVar alone. Registration goes directly through the cnvxRlxStructures
		/// argument rather than the field.
		/// </summary>
		private void ConstructConvexEnvelope_Orig (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			IXLPModelBuilder cnvxRlxModelBldr = xnlpProb.GetModelBuilderIntf ();

			IXLPVariable QVar = (sourceTerm as UniqueXQQTrilinearity).QVar;
			IXLPVariable XVar = (sourceTerm as UniqueXQQTrilinearity).XVar;
			// Column of the W variable that belongs to the inner bilinear term of this XQQ term;
			// each row ties this W to it linearly.
			IXLPVariable innerWVar = (sourceTerm as UniqueXQQTrilinearity).InnerUniqueBilinearTerm.TermWVariable.XNLPVariable;

			// The negated test also rejects a NaN lower bound, since NaN >= 0 is false; an X lower
			// bound of exactly 0 passes.
			if (!(XVar.BoundLower >= 0)) {
				throw new Exception (String.Format (Strings.NegLowerBoundsXQQxTerm, XVar.Name, QVar.Name));
			}

			// Bounds are reduced first so that GenerateWVarBounds and every Evaluate call below
			// see the reduced X and Q bounds.
			GPoolPreprocess.ApplyArtificialBoundReduction (XVar);
			GPoolPreprocess.ApplyArtificialBoundReduction (QVar);
			GenerateWVarBounds (cnvxRlxStructures.GenerationControls);

			IMatrixValueUpdate mtxUpdtr;
			IUpdateTerm qsqUpdtr;
			IUpdateTerm termUpdtr;

			// Vertex Polyhedral Convex Envelope
			// V1 (w :=  2 * XVar.BoundLower * QVai.Value - XVar.BoundLower * QVar.BoundLower^2) 

			IXLPEquation cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_CE1");
			// Row _CE1: −qL²·X + 2·qL·innerW − W ≥ 0. With Q in [1,3]: −X + 2·innerW − W ≥ 0.
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			cnvxEpigraphEquation.Rhs = 0;

			qsqUpdtr = new UpdateVarSq (-1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			// The −1 factor sits in the UpdateVarSq itself, so the coefficient comes out as −qL²
			// directly from Evaluate.
			IXLPNonZero linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, qsqUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qsqUpdtr, linNZ);

			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);

			// The initial coefficient is computed directly. The LinNonZeroCoeffBoundUpdate below
			// pairs the same nonzero with QVar's lower bound and the factor 2, the bound and
			// factor used here.
			double coeffVal = 2 * QVar.BoundLower;
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, innerWVar, coeffVal);
			mtxUpdtr = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundLower, QVar, 2d, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);
			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1);

			// V2 (w :=  ((QVar.BoundLower + QVar.BoundUpper) / 2) * (2 * QVar.Value - 0.5 * LB - 0.5 * UB);
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_CE2");

			// Centre c = 0.5·(qU − qL) + qL, the midpoint of Q's range; with Q in [1,3], c = 2.
			IUpdateTerm cntrUpdateTerm = new UpdateTermSum (1d);

			IUpdateTerm qdiffUpdateTerm = new UpdateVarDiff (.5d);
			qdiffUpdateTerm.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qdiffUpdateTerm.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			cntrUpdateTerm.AddChildTerm (qdiffUpdateTerm);
			cntrUpdateTerm.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));

			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			cnvxEpigraphEquation.Rhs = 0;

			// Adding cntrUpdateTerm twice makes the X coefficient −c², −4 in the example. The
			// inner W coefficient below is 2·c = 4, so the row is −4·X + 4·innerW − W ≥ 0.
			termUpdtr = new UpdateTermProd (-1);
			termUpdtr.AddChildTerm (cntrUpdateTerm);
			termUpdtr.AddChildTerm (cntrUpdateTerm);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, termUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (termUpdtr, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);

			termUpdtr = new UpdateTermProd (2.0d);
			termUpdtr.AddChildTerm (cntrUpdateTerm);

			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, innerWVar, termUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (termUpdtr, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);
			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1);

			// V3 (w = 2 * XVar.BoundUpper * QVar.Value - XVar.BoundUpper * QVar.BoundUpper^2);
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_CE3");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			cnvxEpigraphEquation.Rhs = 0;

			qsqUpdtr = new UpdateVarSq (-1d);
			qsqUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, qsqUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qsqUpdtr, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);

			coeffVal = 2 * QVar.BoundUpper;
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, innerWVar, coeffVal);

			mtxUpdtr = new LinNonZeroCoeffBoundUpdate (BoundUpdateType.BoundUpper, QVar, 2d, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);
			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, -1);

			// V6 (w = XVar.Value * QVar.Value^2 + (QVar.BoundLower^2 - QVar.BoundUpper^2) * (XVar.Value - XVar.BoundLower) / (XVar.BoundUpper - XVar.BoundLower) + 2 * XVar.BoundLower * (QVar.Value * (QVar.BoundUpper - QVar.BoundLower));
			cnvxEpigraphEquation = GetNewEnvelopeEquation (cnvxRlxModelBldr, Name + "_CE4");
			cnvxEpigraphEquation.EqnType = (short)LinearEquationType.GreaterThanEquation;
			cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XNLPVariable, 1d);
			IUpdateTerm qBndSumTerm = new UpdateVarSum (-1d);
			qBndSumTerm.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			qBndSumTerm.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, innerWVar, qBndSumTerm.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (qBndSumTerm, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);

			termUpdtr = new UpdateVarProd (1d);
			termUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundUpper));
			termUpdtr.AddTermVar (new VarBndTypePair (QVar, BoundUpdateType.BoundLower));
			// The X coefficient is the product of Q's bounds, so its sign follows them: with Q in
			// [−1,3] it is −3.
			linNZ = cnvxRlxModelBldr.MakeAddLinearNonZeroNew (cnvxEpigraphEquation, XVar, termUpdtr.Evaluate ());
			mtxUpdtr = new NZExpressionUpdate (termUpdtr, linNZ);
			cnvxRlxStructures.AddMatrixUpdateObject (QVar, mtxUpdtr);
		}

		/// <summary>
		/// Sets W's bounds from the range of X·Q·Q over the X and Q bound box, unless the
		/// generation control turns this off.
		/// </summary>
		protected void GenerateWVarBounds (GPoolGenerationControl genControl)
		{
			// Any IncludeWVarBounds value other than nptype.FALSE lets the bounds be written.
			if (genControl.IncludeWVarBounds == (int)nptype.FALSE) return;
			// A direct cast, so a sourceTerm of another type throws InvalidCastException here
			// rather than yielding null as the as-casts elsewhere do.
			UniqueXQQTrilinearity uxqq = (UniqueXQQTrilinearity)this.sourceTerm;
			// The range of X*Q*Q is taken from its values at the four corners of the bound box.
			// minValue tracks the running minimum and maxValue the running maximum, and both start
			// at the first corner.
			double termValue = uxqq.XVar.BoundLower * uxqq.QVar.BoundLower * uxqq.QVar.BoundLower;
			double minValue = termValue;
			double maxValue = termValue;

			termValue = uxqq.XVar.BoundLower * uxqq.QVar.BoundUpper * uxqq.QVar.BoundUpper;
			minValue = Math.Min (minValue, termValue);
			maxValue = Math.Max (maxValue, termValue);

			termValue = uxqq.XVar.BoundUpper * uxqq.QVar.BoundUpper * uxqq.QVar.BoundUpper;
			minValue = Math.Min (minValue, termValue);
			maxValue = Math.Max (maxValue, termValue);

			termValue = uxqq.XVar.BoundUpper * uxqq.QVar.BoundLower * uxqq.QVar.BoundLower;
			minValue = Math.Min (minValue, termValue);
			maxValue = Math.Max (maxValue, termValue);

			// Corners alone miss an interior zero: Q·Q is smallest at Q = 0 when Q straddles zero.
			// Signs are tested strictly, so a bound of exactly 0 skips this, and the corners then
			// already give 0. With X in [1,2] and Q in [−1,3] the corners give 1, 9, 18 and 2, and
			// this widens the range to [0, 18].
			if ((Math.Sign (uxqq.QVar.BoundLower) < 0 && Math.Sign (uxqq.QVar.BoundUpper) > 0)
				|| (Math.Sign (uxqq.XVar.BoundLower) < 0 && Math.Sign (uxqq.XVar.BoundUpper) > 0)) {
				minValue = Math.Min (minValue, 0.0);
				maxValue = Math.Max (maxValue, 0.0);
			}

			// Widens each end outward by 5% of its magnitude: [0, 18] becomes [0, 18.9], and a
			// minimum of −10 becomes −10.5. An end equal to 0 is not moved.
			xnlpVar.BoundLower = minValue - Math.Abs (minValue) * 0.05;
			xnlpVar.BoundUpper = maxValue + Math.Abs (maxValue) * 0.05;
		}
	}
}
