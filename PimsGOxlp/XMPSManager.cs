using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PimsGOxlp
{
	/// <summary>Writes a model to an extended MPS (XMPS) file.</summary>
	public interface IMPSManagerBase
	{
		string MPSFileSpec { get; set; }
		void WriteMPSFile();
	}

	/// <summary>
	/// Writes the whole model to MPSFileSpec: NAME, ROWS, COLUMNS, RHS, RANGES, BOUNDS (bound set BND1), the
	/// product terms in a PRODUCTS section (row, coefficient, variables) and the values in an INITIAL section.
	/// </summary>
	public class XMPSManager : IMPSManagerBase
	{
		private readonly IXLPMgr model;

		public XMPSManager(IXLPMgr model)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			this.model = model;
		}

		public string MPSFileSpec { get; set; }

		public void WriteMPSFile()
		{
			if (string.IsNullOrEmpty(MPSFileSpec))
				throw new InvalidOperationException("No MPS file name is set.");
			IXLPMgrLP lp = model;
			using (StreamWriter w = new StreamWriter(MPSFileSpec, false)) {
				w.WriteLine("NAME          " + lp.ModelTitle);
				w.WriteLine("ROWS");
				foreach (IXLPEquation e in lp.IEquationCollection)
					w.WriteLine(" " + RowType(e.EqnType) + "  " + e.Name);
				w.WriteLine("COLUMNS");
				foreach (IXLPVariable v in lp.IVariableCollection)
					for (IXLPNonZero nz = lp.IMatrix.ColFrstNonZeroObject(v); nz != null; nz = lp.IMatrix.ColNextNonZeroObject())
						w.WriteLine(Entry(v.Name, nz.EquationPtr.Name, nz.Coefficient));
				w.WriteLine("RHS");
				foreach (IXLPEquation e in lp.IEquationCollection)
					if (e.Rhs != 0)
						w.WriteLine(Entry("RHS", e.Name, e.Rhs));
				w.WriteLine("RANGES");
				foreach (IXLPEquation e in lp.IEquationCollection)
					if (e.Range != 0)
						w.WriteLine(Entry("RNG", e.Name, e.Range));
				w.WriteLine("BOUNDS");
				foreach (IXLPVariable v in lp.IVariableCollection)
					WriteBounds(w, v);
				w.WriteLine("PRODUCTS");
				foreach (IXLPEquation e in lp.IEquationCollection)
					for (IXLPNonLinearity nl = model.INonLinearModel.RowFrstNonLinearityObject(e); nl != null;
						nl = model.INonLinearModel.RowNextNonLinearityObject()) {
						if (nl.Activity == 0) continue;
						StringBuilder line = new StringBuilder("    " + e.Name.PadRight(16) + "  " + Number(nl.FrstNLConst().Value));
						for (IXLPVariable v = nl.FrstVar(); v != null; v = nl.NextVar())
							line.Append("  " + v.Name);
						w.WriteLine(line);
					}
				w.WriteLine("INITIAL");
				foreach (IXLPVariable v in lp.IVariableCollection)
					w.WriteLine(" ".PadRight(22) + v.Name.PadRight(16) + "  " + Number(v.Value));
				w.WriteLine("ENDATA");
			}
		}

		/// <summary>E, L, G for EqnType 2, 3, 4; N for free and objective-definition rows.</summary>
		private static string RowType(short eqnType)
		{
			return eqnType == (short)XLPEqnType.EqualTo ? "E" : eqnType == (short)XLPEqnType.LessThanOrEqualTo ? "L" : eqnType == (short)XLPEqnType.GreaterThanOrEqualTo ? "G" : "N";
		}

		/// <summary>FX for a fixed variable, else UP and LO lines; MI, PL or FR for infinite bounds.</summary>
		private static void WriteBounds(StreamWriter w, IXLPVariable v)
		{
			bool infLo = v.BoundLower <= -XLPMgr.Infinity, infUp = v.BoundUpper >= XLPMgr.Infinity;
			if (v.BoundLower == v.BoundUpper) {
				w.WriteLine(BoundLine("FX", v.Name, v.BoundUpper));
			} else if (infLo && infUp) {
				w.WriteLine(" FR BND1".PadRight(22) + v.Name);
			} else {
				w.WriteLine(infUp ? " PL BND1".PadRight(22) + v.Name : BoundLine("UP", v.Name, v.BoundUpper));
				w.WriteLine(infLo ? " MI BND1".PadRight(22) + v.Name : BoundLine("LO", v.Name, v.BoundLower));
			}
		}

		private static string BoundLine(string type, string name, double value)
		{
			return (" " + type + " BND1").PadRight(22) + name.PadRight(16) + "  " + Number(value);
		}

		private static string Entry(string first, string second, double value)
		{
			return "    " + first.PadRight(16) + "  " + second.PadRight(16) + "  " + Number(value);
		}

		/// <summary>E6 (E5 when negative, so the width stays), culture-invariant so the file reads back anywhere.</summary>
		private static string Number(double value)
		{
			return value.ToString(value < 0 ? "E5" : "E6", CultureInfo.InvariantCulture);
		}
	}
}
