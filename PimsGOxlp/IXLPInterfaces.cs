using System;
using System.Collections;
using System.IO;

namespace PimsGOxlp
{
	/// <summary>A column of the model.</summary>
	public interface IXLPVariable
	{
		string Name { get; }
		int Index { get; set; }
		double BoundLower { get; set; }
		double BoundUpper { get; set; }
		double Value { get; set; }
		int Active { get; set; }
		int Status { get; set; }
		int NumNZ { get; }
		int NumNonLinear { get; }
	}

	/// <summary>A row of the model; its Clone is a detached copy for another model.</summary>
	public interface IXLPEquation : ICloneable
	{
		string Name { get; set; }
		int Index { get; set; }
		short EqnType { get; set; }
		double Rhs { get; set; }
		double Range { get; set; }
		double RhsLo { get; }
		double RhsUp { get; }
		double DualValue { get; set; }
		int Active { get; set; }
		int NumNZ { get; }
		int NumNonLinear { get; }
	}

	/// <summary>The (row, column) entry: the linear coefficient and the count of the row's products that hold the column.</summary>
	public interface IXLPNonZero
	{
		double Coefficient { get; set; }
		IXLPEquation EquationPtr { get; }
		IXLPVariable VariablePtr { get; }
		int Index { get; }
		int NumNonLinear { get; }
		int SolverPatternIndex { get; }
	}

	public interface IXLPNLConstant
	{
		double Value { get; set; }
	}

	/// <summary>A nonlinear term of a row; a Product is its first constant times the product of its variable entries.</summary>
	public interface IXLPNonLinearity
	{
		int Activity { get; set; }
		short NlrType { get; }
		IXLPEquation EquationPtr { get; set; }
		string TermString { get; }
		void AddNLConstantObject(double value);
		void AddVariableObject(IXLPVariable v);
		void Display(StreamWriter w);
		IXLPNLConstant FrstNLConst();
		IXLPNLConstant NextNLConst();
		IXLPVariable FrstVar();
		IXLPVariable NextVar();
		IXLPVariable FrstUniqueVar();
		IXLPVariable NextUniqueVar();
		int NumberOfVariableTerms();
		int NumberOfUniqueVariableEntries();
	}

	/// <summary>The sparse matrix with one row cursor and one column cursor.</summary>
	public interface IXLPMatrix
	{
		IXLPNonZero RowFrstNonZeroObject(IXLPEquation e);
		IXLPNonZero RowNextNonZeroObject();
		IXLPNonZero ColFrstNonZeroObject(IXLPVariable v);
		IXLPNonZero ColNextNonZeroObject();
	}

	public interface IXLPNonLinearModel
	{
		IXLPMatrix Matrix { get; }
		IXLPNonLinearity RowFrstNonLinearityObject(IXLPEquation e);
		IXLPNonLinearity RowNextNonLinearityObject();
		void TrashNonLinearity(IXLPNonLinearity n);
		void EmptyNonLinearityTrash();
	}

	/// <summary>Enumerates IXLPNonLinearity.</summary>
	public interface IXLPNonLinearityList : IEnumerable
	{
		IXLPNonLinearity CreateNonLinearityObject(short nlrType);
	}

	/// <summary>Enumerates IXLPVariable.</summary>
	public interface IXLPVariableList : IEnumerable
	{
		IXLPVariable VarNameLookup(string name);
		void RemoveVariable(IXLPVariable v);
		bool RetrieveVariableObject(int index, ref IXLPVariable v);
	}

	/// <summary>Enumerates IXLPEquation.</summary>
	public interface IXLPEquationList : IEnumerable
	{
		void AddEquationObject(IXLPEquation e);
		IXLPEquation EqnNameLookup(string name);
	}

	public interface IXLPModelBuilder
	{
		IXLPNonZero MakeAddLinearNonZeroNew(IXLPEquation e, IXLPVariable v, double coef);
		IXLPEquation MakeAddReturnEquationNew(string name);
		IXLPVariable MakeAddReturnVariableNew(string name);
		void AddNonLinearity(IXLPNonLinearity n);
		IXLPNonLinearity MakeNonLinearityFast(short nlrType, IXLPEquation e, double leadingConst);
		void TrashNonLinearity(IXLPNonLinearity n);
		void EmptyNonLinearityTrash();
	}

	/// <summary>The LP view of a model.</summary>
	public interface IXLPMgrLP
	{
		IXLPEquationList IEquationCollection { get; }
		IXLPVariableList IVariableCollection { get; }
		IXLPMatrix IMatrix { get; }
		int NumEquations { get; }
		int NumVariables { get; }
		IXLPEquation ObjectiveRow { get; set; }
		IXLPVariable ObjectiveVar { get; set; }
		string ModelTitle { get; set; }
		void ProcessFullCollection();
		void DisplayHeading(StreamWriter w);
		void AlgebraicDisplay(StreamWriter w);
	}

	/// <summary>A model with its builder and its nonlinear part.</summary>
	public interface IXLPMgr : IXLPMgrLP
	{
		IXLPModelBuilder GetModelBuilderIntf();
		IXLPNonLinearModel INonLinearModel { get; }
		IXLPNonLinearityList INonLinearityCollection { get; }
		void RemoveEquation(IXLPEquation e);
		void RemoveVariable(IXLPVariable v);
	}
}
