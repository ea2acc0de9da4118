using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Substitute variable for a product of three distinct variables, W = X*QFree*QPos. Its
	/// envelope is the recursive McCormick one: W = X*B with B = QFree*QPos, and B replaced by its
	/// own McCormick estimators, which is valid while no lower bound is negative. Every coefficient
	/// and right-hand side is a product of bounds and follows later bound changes through its update
	/// object.
	/// </summary>
	public class TrilinearityWVariable : WVariable
	{
		public TrilinearityWVariable (UniqueTrilinearity utl)
		{
			Name = "WXQQ_" + utl.XVarName + "_" + utl.QFreeVarName + "_" + utl.QPosVarName;
			sourceTerm = utl;
		}

		/// <summary>
		/// Adds two under-estimators (W greater than, code 3) and two over-estimators (W less than,
		/// code 4), all written as a*X + b*QFree + c*QPos - W against a right-hand side. With x, y, z
		/// for X, QFree, QPos and L/U for their bounds:
		///   _CE1  yL*zL*x + xL*zL*y + xL*yL*z - W &lt;= 2*xL*yL*zL
		///   _CE2  yU*zU*x + xU*zU*y + xU*yU*z - W &lt;= 2*xU*yU*zU
		///   _CE3  yU*zU*x + xL*zU*y + xL*yL*z - W &gt;= xL*yL*zU + xL*yU*zU
		///   _CE4  yL*zL*x + xU*zL*y + xU*yU*z - W &gt;= xU*yU*zL + xU*yL*zL
		/// A negative lower bound on any factor throws UnimplementedTrilinearityEpigraph.
		/// </summary>
		public override void ConstructConvexEnvelope (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures)
		{
			UniqueTrilinearity utl = (UniqueTrilinearity)sourceTerm;
			IXLPVariable[] v = new IXLPVariable[] { utl.XVar, utl.QFreeVar, utl.QPosVar };

			foreach (IXLPVariable termVar in v)
			{
				GPoolPreprocess.ApplyArtificialBoundReduction (termVar);
				// Written as a negation so that a NaN bound also fails.
				if (!(termVar.BoundLower >= 0))
				{
					throw new Exception (Strings.UnimplementedTrilinearityEpigraph + " " + Name);
				}
			}

			// W's bounds are the products of the lower and of the upper bounds, one update object per
			// factor so that a change of any factor's bound moves them.
			if (cnvxRlxStructures.GenerationControls.IncludeWVarBounds != (int)nptype.FALSE)
			{
				for (int i = 0; i < 3; i++)
				{
					cnvxRlxStructures.AddMatrixUpdateObject (v[i], new TrilinearWBoundUpdate (BoundUpdateType.BoundLower, v[i], v[(i + 1) % 3], v[(i + 2) % 3], XNLPVariable));
					cnvxRlxStructures.AddMatrixUpdateObject (v[i], new TrilinearWBoundUpdate (BoundUpdateType.BoundUpper, v[i], v[(i + 1) % 3], v[(i + 2) % 3], XNLPVariable));
				}
			}

			// Each bound pattern names, per factor X, QFree, QPos, the lower (L) or upper (U) bound
			// in the product, or leaves the factor out (-).
			AddEnvelopeRow (xnlpProb, cnvxRlxStructures, "_CE1", LinearEquationType.GreaterThanEquation,
				new string[] { "-LL", "L-L", "LL-" }, 2d, "LLL");
			AddEnvelopeRow (xnlpProb, cnvxRlxStructures, "_CE2", LinearEquationType.GreaterThanEquation,
				new string[] { "-UU", "U-U", "UU-" }, 2d, "UUU");
			AddEnvelopeRow (xnlpProb, cnvxRlxStructures, "_CE3", LinearEquationType.LessThanEquation,
				new string[] { "-UU", "L-U", "LL-" }, 1d, "LLU", "LUU");
			AddEnvelopeRow (xnlpProb, cnvxRlxStructures, "_CE4", LinearEquationType.LessThanEquation,
				new string[] { "-LL", "U-L", "UU-" }, 1d, "UUL", "ULL");
		}

		/// <summary>
		/// Adds one envelope row: coefBnd[i] is the bound product that is the coefficient of factor
		/// i, and the right-hand side is rhsFactor times the sum of the rhsBnd bound products.
		/// </summary>
		protected void AddEnvelopeRow (IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures, string suffix,
			LinearEquationType eqnType, string[] coefBnd, double rhsFactor, params string[] rhsBnd)
		{
			IXLPModelBuilder modelBuilder = xnlpProb.GetModelBuilderIntf ();
			UniqueTrilinearity utl = (UniqueTrilinearity)sourceTerm;
			IXLPVariable[] v = new IXLPVariable[] { utl.XVar, utl.QFreeVar, utl.QPosVar };

			IXLPEquation envEqn = GetNewEnvelopeEquation (modelBuilder, Name + suffix);
			envEqn.EqnType = (short)eqnType;

			IUpdateTerm rhsTerm = new UpdateTermSum (rhsFactor);
			foreach (string bnd in rhsBnd)
			{
				rhsTerm.AddChildTerm (BoundProduct (v, bnd));
			}
			IMatrixValueUpdate mtxUpdtr = new RHSExpressionUpdate (rhsTerm, envEqn);
			mtxUpdtr.UpdateWithValue ();
			foreach (IXLPVariable termVar in v)
			{
				cnvxRlxStructures.AddMatrixUpdateObject (termVar, mtxUpdtr);
			}

			// A coefficient depends on the bounds of the two other factors only.
			for (int i = 0; i < 3; i++)
			{
				IUpdateTerm coefTerm = BoundProduct (v, coefBnd[i]);
				IXLPNonZero linNZ = modelBuilder.MakeAddLinearNonZeroNew (envEqn, v[i], coefTerm.Evaluate ());
				mtxUpdtr = new NZExpressionUpdate (coefTerm, linNZ);
				cnvxRlxStructures.AddMatrixUpdateObject (v[(i + 1) % 3], mtxUpdtr);
				cnvxRlxStructures.AddMatrixUpdateObject (v[(i + 2) % 3], mtxUpdtr);
			}

			modelBuilder.MakeAddLinearNonZeroNew (envEqn, XNLPVariable, -1d);
		}

		/// <summary>
		/// The product of the factors' bounds that the pattern names (L lower, U upper, - left out).
		/// </summary>
		protected static IUpdateTerm BoundProduct (IXLPVariable[] v, string bnd)
		{
			IUpdateTerm prod = new UpdateVarProd (1d);
			for (int i = 0; i < v.Length; i++)
			{
				if (bnd[i] != '-')
				{
					prod.AddTermVar (new VarBndTypePair (v[i], bnd[i] == 'L' ? BoundUpdateType.BoundLower : BoundUpdateType.BoundUpper));
				}
			}
			return prod;
		}

		public override void SetWVariableAttributes (ConvexRlxStructures cnvxRlxStructures)
		{
			SetWVariableValue ();
			XNLPVariable.BoundLower = -1e20;
			XNLPVariable.BoundUpper = 1e20;
		}

		public override double EvaluateTerm ()
		{
			UniqueTrilinearity utl = (UniqueTrilinearity)sourceTerm;
			return GPoolPreprocess.BoundedValue (utl.XVar.Value * utl.QFreeVar.Value * utl.QPosVar.Value);
		}
	}
}
