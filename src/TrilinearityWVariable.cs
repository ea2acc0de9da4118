// PENDING-STUB
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
	public class TrilinearityWVariable : WVariable
	{
		public override void ConstructConvexEnvelope(IXLPMgr xnlpProb, ConvexRlxStructures cnvxRlxStructures) { throw new NotImplementedException("PENDING-STUB"); }
		public override void SetWVariableAttributes(ConvexRlxStructures cnvxRlxStructures) { throw new NotImplementedException("PENDING-STUB"); }
		public override double EvaluateTerm() { throw new NotImplementedException("PENDING-STUB"); }
	}
}
