/*
 * Models an auxiliary variable W for the product of a unique bilinearity's X and Q variables and
 * builds four linear inequalities relating W to them. Each inequality pairs a bound of X with a
 * bound of Q: lower-lower, upper-upper, lower-upper and upper-lower. Every right-hand side and
 * every bound-dependent coefficient is wrapped in an update object registered with the relaxation
 * structures under each variable whose bound it reads, so it can be recomputed when that bound
 * moves. BilinearWBoundUpdate is a separate update object that sets a target variable's bound to
 * the product of same-side bounds of two source variables, keeping one previous value and the
 * initial value for undo and restore.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public class BilinearityWVariable : WVariable
    {
        public BilinearityWVariable(UniqueBilinearity ubl)
        {
            // Example: X named "A" and Q named "B" give "WXQ_A_B".
            Name = "WXQ_" + ubl.XVarName + "_" + ubl.QVarName;
            sourceTerm = ubl;
        }

        public override void ConstructConvexEnvelope(IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
        {
            IXLPModelBuilder pModelBuilder = xnlpProb.GetModelBuilderIntf();

            IXLPVariable qVar = ((UniqueBilinearity)sourceTerm).QVar;
            IXLPVariable xVar = ((UniqueBilinearity)sourceTerm).XVar;

            // Bound reduction runs first because every coefficient and right-hand side below is
            // computed from the current bounds of x and q.
            GPoolPreprocess.ApplyArtificialBoundReduction(xVar);
            GPoolPreprocess.ApplyArtificialBoundReduction(qVar);

            // W's own bounds are set from those same reduced bounds before the rows are built.
            GenerateWVarBounds(cnvxRlxStructures.GenerationControls);

            IXLPEquation pEqnEnvCE = GetNewEnvelopeEquation(pModelBuilder, Name + "_CE1");
            pEqnEnvCE.EqnType = (short)LinearEquationType.GreaterThanEquation; /*Inequality Constraint - GTE*/

            IUpdateTerm rhsTerm = new UpdateVarProd(1.0);
            rhsTerm.AddTermVar(new VarBndTypePair(xVar, BoundUpdateType.BoundLower));
            rhsTerm.AddTermVar(new VarBndTypePair(qVar, BoundUpdateType.BoundLower));

            IMatrixValueUpdate mtxUpdtr = new RHSExpressionUpdate(rhsTerm, pEqnEnvCE);
            // The right-hand side is filled at once from the lower bounds of x and q. It is
            // registered under both variables because it depends on a bound of each.
            mtxUpdtr.UpdateWithValue();
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            double epsilon;
            double termValue;
            double Eps = cnvxRlxStructures.GenerationControls.ConvexEnvelopeRHSEpsFactor;
            // When enabled, the right-hand side just set is replaced by the bound product plus a
            // relative epsilon. Example: xL=2, qL=3, Eps=1e-6 gives 6 + 1e-6*7 = 6.000007.
            if (cnvxRlxStructures.GenerationControls.RelaxConvexEnvelopeRhs)
            {
                termValue = xVar.BoundLower * qVar.BoundLower;
                epsilon = Eps * (1 + Math.Abs(termValue));
                termValue = termValue + epsilon;
                pEqnEnvCE.Rhs = termValue;
            }

            // The coefficient of x is q's lower bound, so its update object is registered under q.
            // The next element mirrors this with q's coefficient tracking x's lower bound.
            IXLPNonZero envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, xVar, qVar.BoundLower);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundLower, qVar, 1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);


            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, qVar, xVar.BoundLower);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundLower, xVar, 1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            // W enters the first two rows with coefficient -1. In the last two rows it enters with
            // +1 and the x and q coefficients are negated instead.
            pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, XNLPVariable, -1);

            pEqnEnvCE = GetNewEnvelopeEquation(pModelBuilder, Name + "_CE2");
            pEqnEnvCE.EqnType = (short)LinearEquationType.GreaterThanEquation; /*Inequality Constraint - GTE*/

            // The same pattern repeats for the upper bounds of both variables.
            rhsTerm = new UpdateVarProd(1.0);
            rhsTerm.AddTermVar(new VarBndTypePair(xVar, BoundUpdateType.BoundUpper));
            rhsTerm.AddTermVar(new VarBndTypePair(qVar, BoundUpdateType.BoundUpper));

            mtxUpdtr = new RHSExpressionUpdate(rhsTerm, pEqnEnvCE);
            mtxUpdtr.UpdateWithValue();
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            if (cnvxRlxStructures.GenerationControls.RelaxConvexEnvelopeRhs)
            {
                termValue = xVar.BoundUpper * qVar.BoundUpper;
                epsilon = Eps * (1 + Math.Abs(termValue));
                termValue = termValue + epsilon;
                pEqnEnvCE.Rhs = termValue;
            }

            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, xVar, qVar.BoundUpper);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundUpper, qVar, 1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);


            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, qVar, xVar.BoundUpper);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundUpper, xVar, 1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, XNLPVariable, -1);

            pEqnEnvCE = GetNewEnvelopeEquation(pModelBuilder, Name + "_CE3");
            pEqnEnvCE.EqnType = (short)LinearEquationType.GreaterThanEquation; /*Inequality Constraint - GTE*/

            // The mixed pairings use a product factor of -1.0. Example when relaxed: xL=-1, qU=4
            // gives a term value of 4 and a right-hand side of 4 + Eps*5.
            rhsTerm = new UpdateVarProd(-1.0);
            rhsTerm.AddTermVar(new VarBndTypePair(xVar, BoundUpdateType.BoundLower));
            rhsTerm.AddTermVar(new VarBndTypePair(qVar, BoundUpdateType.BoundUpper));

            mtxUpdtr = new RHSExpressionUpdate(rhsTerm, pEqnEnvCE);
            mtxUpdtr.UpdateWithValue();
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            if (cnvxRlxStructures.GenerationControls.RelaxConvexEnvelopeRhs)
            {
                termValue = -1 * xVar.BoundLower * qVar.BoundUpper;
                epsilon = Eps * (1 + Math.Abs(termValue));
                termValue = termValue + epsilon;
                pEqnEnvCE.Rhs = termValue;
            }

            pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, XNLPVariable, 1);

            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, xVar, -qVar.BoundUpper);
            // The -1.0 factor keeps the tracked coefficient equal to the negated bound, matching
            // the -qU placed just above.
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundUpper, qVar, -1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);


            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, qVar, -xVar.BoundLower);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundLower, xVar, -1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            pEqnEnvCE = GetNewEnvelopeEquation(pModelBuilder, Name + "_CE4");
            pEqnEnvCE.EqnType = (short)LinearEquationType.GreaterThanEquation; /*Inequality Constraint - GTE*/

            // The last row pairs x's upper bound with q's lower bound, again negated.
            rhsTerm = new UpdateVarProd(-1.0);
            rhsTerm.AddTermVar(new VarBndTypePair(xVar, BoundUpdateType.BoundUpper));
            rhsTerm.AddTermVar(new VarBndTypePair(qVar, BoundUpdateType.BoundLower));

            mtxUpdtr = new RHSExpressionUpdate(rhsTerm, pEqnEnvCE);
            mtxUpdtr.UpdateWithValue();
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);

            if (cnvxRlxStructures.GenerationControls.RelaxConvexEnvelopeRhs)
            {
                termValue = -1 * xVar.BoundUpper * qVar.BoundLower;
                epsilon = Eps * (1 + Math.Abs(termValue));
                termValue = termValue + epsilon;
                pEqnEnvCE.Rhs = termValue;
            }

            pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, XNLPVariable, 1);

            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, xVar, -qVar.BoundLower);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundLower, qVar, -1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(qVar, mtxUpdtr);


            envNonZElem = pModelBuilder.MakeAddLinearNonZeroNew(pEqnEnvCE, qVar, -xVar.BoundUpper);
            mtxUpdtr = new LinNonZeroCoeffBoundUpdate(BoundUpdateType.BoundUpper, xVar, -1.0, envNonZElem);
            cnvxRlxStructures.AddMatrixUpdateObject(xVar, mtxUpdtr);
        }

        public override void SetWVariableAttributes(ConvexRlxStructures cnvxRlxStructures)
        {
            SetWVariableValue();
            // After its value is set, W gets bounds of ±1e20; GenerateWVarBounds is the only code
            // here that narrows them.
            XNLPVariable.BoundLower = -1e20;
            XNLPVariable.BoundUpper = 1e20;
        }
        public override double EvaluateTerm()
        {
            IXLPVariable qVar = ((UniqueBilinearity)sourceTerm).QVar;
            IXLPVariable xVar = ((UniqueBilinearity)sourceTerm).XVar;
            // Returns the product of the current values of x and q, passed through
            // GPoolPreprocess.BoundedValue.
            return GPoolPreprocess.BoundedValue(xVar.Value * qVar.Value);
        }

        protected void GenerateWVarBounds(GPoolGenerationControl genControl)
        {
            // Returns without change when IncludeWVarBounds equals nptype.FALSE.
            if (genControl.IncludeWVarBounds == (int)nptype.FALSE)
                return;

            UniqueBilinearity uSrcTrm = (UniqueBilinearity)sourceTerm;
            // The extremes of x*q over a box lie at its corners, so min and max are taken over the
            // four bound products. Example: x in [-1,2] and q in [3,4] give -3, -4, 8 and 6, so
            // min is -4 and max is 8.
            double termValue = uSrcTrm.XVar.BoundLower * uSrcTrm.QVar.BoundLower;
            double minValue = termValue;
            double maxValue = termValue;

            termValue = uSrcTrm.XVar.BoundLower * uSrcTrm.QVar.BoundUpper;
            minValue = Math.Min(minValue, termValue);
            maxValue = Math.Max(maxValue, termValue);

            termValue = uSrcTrm.XVar.BoundUpper * uSrcTrm.QVar.BoundUpper;
            minValue = Math.Min(minValue, termValue);
            maxValue = Math.Max(maxValue, termValue);

            termValue = uSrcTrm.XVar.BoundUpper * uSrcTrm.QVar.BoundLower;
            minValue = Math.Min(minValue, termValue);
            maxValue = Math.Max(maxValue, termValue);

            // Each limit is widened by 5% of its magnitude, so -4 and 8 become -4.2 and 8.4; a
            // limit of zero is not widened.
            xnlpVar.BoundLower = minValue - Math.Abs(minValue) * 0.05;
            xnlpVar.BoundUpper = maxValue + Math.Abs(maxValue) * 0.05;
        }
    }

    public class BilinearWBoundUpdate : MatrixValueUpdateBase
    {
        protected IXLPVariable otherSourceVar;

        /// <summary>
        /// Picks the target bound type and computes the target bound immediately. It then seeds the
        /// previous and initial snapshots with those first values, so undo and restore right after
        /// construction change nothing.
        /// </summary>
        public BilinearWBoundUpdate(BoundUpdateType bndUpdType, IXLPVariable boundSrcVar, IXLPVariable otherSrcVar, IXLPVariable targetVar)
        {
            this.typeOfBoundUpdate = bndUpdType;
            this.sourceXLPVar = boundSrcVar;
            this.targetXLPVar = targetVar;
            otherSourceVar = otherSrcVar;
            if (bndUpdType == BoundUpdateType.BoundUpper)
                targElemType = MatrixElementType.VariableUpperBound;
            else
                targElemType = MatrixElementType.VariableLowerBound;
            SetTargetBound();
            inputPrevValue = inputValue;
            inputInitValue = inputValue;
            termInitValue = termValue;
            termPrevValue = termValue;
            return;
        }

        protected BilinearWBoundUpdate()
        {
        }

        public override void UpdateWithValue()
        {
            // The current values are saved before recomputing so UndoUpdate can step back once; a
            // second update overwrites that saved step.
            inputPrevValue = inputValue;
            termPrevValue = termValue;
            SetTargetBound();
            return;
        }


        public override void UndoUpdate()
        {
            // Undo writes the saved input back onto the source variable's bound and then
            // recomputes the target from it, so the source and target are both reverted.
            inputValue = inputPrevValue;
            termValue = termPrevValue;

            if (typeOfBoundUpdate == BoundUpdateType.BoundUpper)
            {
                sourceXLPVar.BoundUpper = inputValue;
            }
            else
            {
                sourceXLPVar.BoundLower = inputValue;
            }
            SetTargetBound();
            return;
        }

        public override void RestoreInitialValues()
        {
            // Restores the source bound recorded at construction and recomputes the target the
            // same way undo does.
            inputValue = inputInitValue;
            termValue = termInitValue;

            if (typeOfBoundUpdate == BoundUpdateType.BoundUpper)
            {
                sourceXLPVar.BoundUpper = inputValue;
            }
            else
            {
                sourceXLPVar.BoundLower = inputValue;
            }
            SetTargetBound();
            return;
        }

        public override void LocateLPIndex(LPSolverData lpData, IXLPMgr xnlpProb)
        {
            // The LP position of this update is the target variable's own index.
            lpMatrixStructIdx = targetXLPVar.Index;
        }

        protected virtual void SetTargetBound()
        {
            // Only same-side bounds are multiplied, unlike the four-corner rule in
            // GenerateWVarBounds. Example: source upper 3 and other upper 5 set the target upper
            // to BoundedValue(15).
            if (typeOfBoundUpdate == BoundUpdateType.BoundUpper)
            {
                inputValue = sourceXLPVar.BoundUpper;
                termValue = GPoolPreprocess.BoundedValue(inputValue * otherSourceVar.BoundUpper);
                targetXLPVar.BoundUpper = termValue;
            }
            else
            {
                inputValue = sourceXLPVar.BoundLower;
                termValue = GPoolPreprocess.BoundedValue(inputValue * otherSourceVar.BoundLower);
                targetXLPVar.BoundLower = termValue;
            }
            return;
        }

        public override IMatrixEdit GetEditObject()
        {
            // The edit flag is 1 for an upper bound and -1 for a lower bound.
            if (typeOfBoundUpdate == BoundUpdateType.BoundUpper)
                return new VarBoundEdit(targetXLPVar, 1);
            else
                return new VarBoundEdit(targetXLPVar, -1);
        }

    }
}
