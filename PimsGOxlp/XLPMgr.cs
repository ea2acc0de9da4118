// PENDING-STUB: skeleton, to be replaced by the real model.
using System;
using System.Collections;
using System.IO;

namespace PimsGOxlp
{
	public class XLPMgr : IXLPMgr
	{
		public XLPMgr() { }
		public IXLPEquationList IEquationCollection { get { throw new NotImplementedException("PENDING-STUB"); } }
		public IXLPVariableList IVariableCollection { get { throw new NotImplementedException("PENDING-STUB"); } }
		public IXLPMatrix IMatrix { get { throw new NotImplementedException("PENDING-STUB"); } }
		public int NumEquations { get { throw new NotImplementedException("PENDING-STUB"); } }
		public int NumVariables { get { throw new NotImplementedException("PENDING-STUB"); } }
		public IXLPEquation ObjectiveRow { get; set; }
		public IXLPVariable ObjectiveVar { get; set; }
		public string ModelTitle { get; set; }
		public void ProcessFullCollection() { throw new NotImplementedException("PENDING-STUB"); }
		public void DisplayHeading(StreamWriter w) { throw new NotImplementedException("PENDING-STUB"); }
		public void AlgebraicDisplay(StreamWriter w) { throw new NotImplementedException("PENDING-STUB"); }
		public IXLPModelBuilder GetModelBuilderIntf() { throw new NotImplementedException("PENDING-STUB"); }
		public IXLPNonLinearModel INonLinearModel { get { throw new NotImplementedException("PENDING-STUB"); } }
		public IXLPNonLinearityList INonLinearityCollection { get { throw new NotImplementedException("PENDING-STUB"); } }
		public void RemoveEquation(IXLPEquation e) { throw new NotImplementedException("PENDING-STUB"); }
		public void RemoveVariable(IXLPVariable v) { throw new NotImplementedException("PENDING-STUB"); }
	}
}
