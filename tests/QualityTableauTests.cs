using System;
using System.IO;
using PimsGOalgorithm;
using Xunit;

/// <summary>Quality bounds from the tableau file &lt;model&gt;_pooltemp.dat (QualityBoundEvaluator).</summary>
public class QualityTableauTests : IDisposable
{
	const float N = 1e20f;	// "no value" in the file

	readonly string dir = Directory.CreateTempSubdirectory("pooltemp").FullName;

	public void Dispose() { Directory.Delete(dir, true); }

	/// <summary>
	/// Writes a _pooltemp.dat in the layout the reader expects. Pool PL1 blends crudes CRA and CRB
	/// (sulphur 2.75 and 1.25; density 0.875 for both, so DEN is pinched). Product X takes PL1 through an
	/// indirect entry (999) and crude CRC (sulphur crcToX); product Y takes stream TRT, made from PL1 by
	/// the pcalc V = 0.5 x + 0.25, through a pcalc entry (998) and CRC. pcalcRows 0 leaves out the pcalc.
	/// </summary>
	internal static void WriteTableau(string file, float crcToX = 2f, int pcalcRows = 1)
	{
		string[] cols = { "RHS", "MIN", "MAX", "COUNT", "SPL1CRA", "SPL1CRB", "BPRXPL1", "BPRXCRC", "BPRYTRT", "BPRYCRC" };
		string[] rows = { "RBALPL1", "RSULPL1", "RDENPL1", "RBALPRX", "RSULPRX", "RBALPRY", "RSULPRY" };
		float[][] vals = {
			new[] { 0, N, N, 2, 1, 1, N, N, N, N },
			new[] { 0, 1.25f, 2.75f, 2, 2.75f, 1.25f, N, N, N, N },
			new[] { 0, .875f, .875f, 2, .875f, .875f, N, N, N, N },
			new[] { 0, N, N, 2, N, N, 1, 1, N, N },
			new[] { 0, N, N, 2, N, N, 999, crcToX, N, N },
			new[] { 0, N, N, 2, N, N, N, N, 1, 1 },
			new[] { 0, N, N, 2, N, N, N, N, 998, 2 } };
		using (BinaryWriter w = new BinaryWriter(File.Create(file)))
		{
			w.Write(rows.Length);
			w.Write(cols.Length);
			foreach (string s in rows) w.Write(s.PadRight(8).ToCharArray());
			foreach (string s in cols) w.Write(s.PadRight(8).ToCharArray());
			foreach (float[] r in vals)
				foreach (float v in r) w.Write(v);
			w.Write(pcalcRows);
			w.Write(1);
			if (pcalcRows > 0) w.Write("TRTPL1".PadRight(8).ToCharArray());
			w.Write("SUL".PadRight(8).ToCharArray());
			if (pcalcRows > 0) { w.Write(0.5f); w.Write(0.25f); }
		}
	}

	[Fact]
	public void EvaluatorBlendsDirectIndirectAndPCalcEntries()
	{
		WriteTableau(Path.Combine(dir, "TABMDL_pooltemp.dat"));
		QualityBoundEvaluator ev = new QualityBoundEvaluator();
		ev.LogStream = StreamWriter.Null;
		Assert.Equal(0, ev.InitializeQualityBoundEvaluator(dir, "TABMDL"));
		string[] flows = { "SPL1CRA", "SPL1CRB", "BPRXPL1", "BPRXCRC", "BPRYTRT", "BPRYCRC" };
		int[] upd = new int[5], incid = new int[6];
		ev.SetVariableOrder(flows, new[] { "QSULPL1", "QDENPL1", "QSULPRX", "QSULPRY", "QVISPL1" }, upd, incid);
		Assert.Equal(new[] { 1, -1, 1, 1, 0 }, upd);
		Assert.Equal(new[] { 3, 3, 1, 1, 1, 1 }, incid);	// PL1's crudes count again for X and Y

		double[] lo = { 1, 0.8, 0, 0, 7 }, up = { 3, 0.9, 5, 5, 9 };
		ev.EvaluateQualityBounds(new double[] { 10, 10, 0, 50, 0, 0 }, new double[] { 100, 100, 100, 100, 100, 100 }, lo, up);
		double plLo = (2.75 * 10 + 1.25 * 100) / 110, plUp = (2.75 * 100 + 1.25 * 10) / 110;
		double[] expLo = { plLo, 0.875, (plLo * 100 + 2 * 50) / 150, 0.5 * plLo + 0.25, 7 };
		double[] expUp = { plUp, 0.875, (plUp * 100 + 2 * 50) / 150, 2, 9 };
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal(expLo[i], lo[i], 6);
			Assert.Equal(expUp[i], up[i], 6);
		}
		double fixedValue;
		Assert.Equal(0, ev.GetFixedQualityValue(1, out fixedValue));
		Assert.Equal(0.875, fixedValue);
	}

	[Theory]
	[InlineData(999f, 1, "CouldntResolveIndirectRowRef", "SULCRC")]
	[InlineData(2f, 0, "CouldntFindPCalcEntry", "TRTSUL")]
	public void ReaderRejectsUnresolvedReferences(float crcToX, int pcalcRows, string message, string key)
	{
		WriteTableau(Path.Combine(dir, "T_pooltemp.dat"), crcToX, pcalcRows);
		Exception e = Assert.Throws<Exception>(() => new QualityBoundEvaluator().InitializeQualityBoundEvaluator(dir, "T"));
		Assert.Equal(string.Format(Strings.ResourceManager.GetString(message), key), e.Message);
	}
}
