using System;
using System.IO;
using PimsGOxlp;

namespace PimsGOSolvers
{
	/// <summary>Outcome of the last NLP solve.</summary>
	public enum eNLPSolverSolutionStatus
	{
		NLPSolveStatusUnknown = 0,
		NLPSolveStatusLocalOptimal,
		NLPSolveStatusLocalInfeasible,
		NLPSolveStatusUnbounded,
		NLPSolveStatusIterationLimit,
		NLPSolveStatusError
	}

	/// <summary>
	/// An NLP solver that GPoolAlgorithm uses to find feasible points of the working NLP. Variable values
	/// and bounds are exchanged as arrays in the name order given to SetUpdateResultStrategy.
	/// </summary>
	public interface INLPSolverService
	{
		void ActivateSolver();
		void LoadBaseNLP(IXLPMgr baseNLP, string mpsFileName);
		void LogNLPServiceSummary(StreamWriter log);
		void SetUpdateResultStrategy(string[] updateVarNames, string[] reportVarNames);
		void SetSolverOption(string name, string value);
		void SolveNLP();
		void MultiStartSolveNLP();
		eNLPSolverSolutionStatus GetSolutionStatus();
		double GetNLPObjectiveValue();
		void GetNLPSolutionVariableValues(string[] varNames, double[] values);
		void UpdateVariableInitialValues(double[] values);
		void UpdateVariableBounds(double[] lower, double[] upper);
	}
}
