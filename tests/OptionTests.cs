/*
 * Checks that the three option classes, for relaxation generation, the algorithm and bound
 * updates, read their options from integer and double arrays, write setter values back into those
 * arrays, restore the first values or the built-in defaults, and display them. The Gen, Alg and
 * Bnd helpers pass each array together with a clone, and the tests show that restores return to
 * the construction-time values while the caller's array keeps tracking the setters.
 */
using System;
using System.IO;
using System.Text;
using PimsGOalgorithm;
using PimsGOxlp;
using Xunit;

public class OptionTests
{
	/// <summary>
	/// The writer is disposed before the stream is read so its buffered text is flushed;
	/// MemoryStream.ToArray still works after the stream is closed.
	/// </summary>
	static string Show(Action<StreamWriter> display)
	{
		MemoryStream ms = new MemoryStream();
		using (StreamWriter w = new StreamWriter(ms)) display(w);
		return Encoding.UTF8.GetString(ms.ToArray());
	}

	/// <summary>
	/// The clones are separate arrays, so later writes through a setter into the first array leave
	/// them unchanged.
	/// </summary>
	static GPoolGenerationControl Gen(int[] i, double[] d) { return new GPoolGenerationControl(i, (int[])i.Clone(), d, (double[])d.Clone()); }
	static GPoolAlgorithmControl Alg(int[] i, double[] d) { return new GPoolAlgorithmControl(i, (int[])i.Clone(), d, (double[])d.Clone()); }
	static GPoolAlgBoundUpdControl Bnd(int[] i, double[] d) { return new GPoolAlgBoundUpdControl(i, (int[])i.Clone(), d, (double[])d.Clone()); }

	/// <summary>
	/// Zeroed arrays of each class's full option length, so any slot a test does not set reads as
	/// 0, which the false flag asserts rely on.
	/// </summary>
	static int[] GenI() { return new int[GPoolGenerationControl.IntOptArrayLength]; }
	static double[] GenD() { return new double[GPoolGenerationControl.DbleOptArrayLength]; }
	static int[] AlgI() { return new int[GPoolAlgorithmControl.IntOptArrayLength]; }
	static double[] AlgD() { return new double[GPoolAlgorithmControl.DbleOptArrayLength]; }
	static int[] BndI() { return new int[GPoolAlgBoundUpdControl.IntOptArrayLength]; }
	static double[] BndD() { return new double[GPoolAlgBoundUpdControl.DbleOptArrayLength]; }

	/// <summary>
	/// Slot values map to enums as the asserts show: MultiBilinearTermRowStrategy 3 reads MrltII,
	/// MultiStartStrategy 3 reads GOAllNLP and FilterCriterionPriority 2 reads eBoundGradient;
	/// flags left at 0 read false.
	/// </summary>
	[Fact]
	public void OptionsAreTakenFromArrays()
	{
		int[] gi = GenI(); double[] gd = GenD();
		gi[GPoolGenerationControl.IdxI_PerformNLReplacements] = 1;
		gi[GPoolGenerationControl.IdxI_MultiBilinearTermRowStrategy] = 3;
		gd[GPoolGenerationControl.IdxD_ConvexEnvelopeRHSEpsFactor] = 0.5;
		GPoolGenerationControl gen = Gen(gi, gd);
		Assert.True(gen.PerformNLReplacements);
		Assert.False(gen.TransformOriginal);
		Assert.Equal(GPoolGenerationControl.eMRLTStrategy.MrltII, gen.MultiBilinearTermRowStrategy);
		Assert.Equal(0.5, gen.ConvexEnvelopeRHSEpsFactor);

		int[] ai = AlgI(); double[] ad = AlgD();
		ai[GPoolAlgorithmControl.IdxI_MultiStartK1] = 7;
		ai[GPoolAlgorithmControl.IdxI_MultiStartStrategy] = 3;
		ai[GPoolAlgorithmControl.IdxI_SolveMinCaseBaseCR] = 1;
		ad[GPoolAlgorithmControl.IdxD_DefaultCRObjUpperBnd] = 5.0;
		GPoolAlgorithmControl alg = Alg(ai, ad);
		Assert.Equal(7, alg.MultiStartK1);
		Assert.Equal(GPoolAlgorithmControl.eMultiStartStrategy.GOAllNLP, alg.MultiStartStrategy);
		Assert.Equal(5.0, alg.DefaultCRObjUpperBnd);
		Assert.True(alg.SolveMinCaseBaseCR);
		Assert.False(alg.CEviolationTestStrict);
		Assert.False(alg.ApplyCRObjUpperBnd);

		int[] bi = BndI(); double[] bd = BndD();
		bi[GPoolAlgBoundUpdControl.IdxI_NumberBoundUpdatePasses] = 4;
		bi[GPoolAlgBoundUpdControl.IdxI_FilterCriterionPriority] = 2;
		bd[GPoolAlgBoundUpdControl.IdxD_MinBoundRangeCriterionThreshold] = 0.25;
		GPoolAlgBoundUpdControl bnd = Bnd(bi, bd);
		Assert.Equal(4, bnd.NumberBoundUpdatePasses);
		Assert.Equal(GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eBoundGradient, bnd.FilterCriterionPriority);
		Assert.Equal(0.25, bnd.MinBoundRangeCriterionThreshold);
		Assert.False(bnd.DropInactiveLRLT);
	}

	// A flag reads true only from exactly 1, and the slot is rewritten with the normalised value.
	[Fact]
	public void FlagSlotOtherThanOneReadsFalseAndIsRewrittenAsZero()
	{
		int[] bi = BndI();
		// 2 is not 1, so the constructor reads this flag as false and writes 0 back into the
		// caller's array.
		bi[GPoolAlgBoundUpdControl.IdxI_PadActiveSelectionListToMax] = 2;
		bi[GPoolAlgBoundUpdControl.IdxI_CombineUpdateSelectionCriteria] = 1;
		GPoolAlgBoundUpdControl bnd = Bnd(bi, BndD());
		Assert.False(bnd.PadActiveSelectionListToMax);
		Assert.Equal(0, bi[GPoolAlgBoundUpdControl.IdxI_PadActiveSelectionListToMax]);
		Assert.True(bnd.CombineUpdateSelectionCriteria);
	}

	[Fact]
	public void SettersWriteThroughToTheAttachedArraySlot()
	{
		int[] gi = GenI();
		// The setter writes into gi, the array given first: MrltIII is stored as 2 here, and below
		// eQSPGVarsOnly is stored as 7.
		Gen(gi, GenD()).MultiBilinearTermRowStrategy = GPoolGenerationControl.eMRLTStrategy.MrltIII;
		Assert.Equal(2, gi[GPoolGenerationControl.IdxI_MultiBilinearTermRowStrategy]);

		int[] ai = AlgI();
		GPoolAlgorithmControl alg = Alg(ai, AlgD());
		alg.ReWriteXmpsAtSolution = true;
		Assert.Equal(1, ai[GPoolAlgorithmControl.IdxI_ReWriteXmpsAtSolution]);

		int[] bi = BndI();
		Bnd(bi, BndD()).FilterCriterionPriority = GPoolAlgBoundUpdControl.UpdateSelectionFilterType.eQSPGVarsOnly;
		Assert.Equal(7, bi[GPoolAlgBoundUpdControl.IdxI_FilterCriterionPriority]);
	}

	// A positive NLP re-solve frequency switches the integrated NLP solver back on; zero does not.
	// Either value reaches the slot, so SetOptionsFromArrays keeps it.
	[Fact]
	public void PositiveNLPReSolveFrequencyTurnsOnTheNLPSolver()
	{
		int[] ai = AlgI(); ai[GPoolAlgorithmControl.IdxI_NLPReSolveUpdatePassFrequency] = 1;
		GPoolAlgorithmControl alg = Alg(ai, AlgD());
		// Setting the frequency to 0 leaves IntegrateNLPSolver false; SetOptionsFromArrays then
		// rereads the arrays and finds 0, not the 1 given at construction, because the setter
		// already wrote it. Setting 3 afterwards turns the solver on and reaches the slot too.
		alg.IntegrateNLPSolver = false;
		alg.NLPReSolveUpdatePassFrequency = 0;
		Assert.False(alg.IntegrateNLPSolver);
		alg.SetOptionsFromArrays();
		Assert.Equal(0, alg.NLPReSolveUpdatePassFrequency);
		alg.NLPReSolveUpdatePassFrequency = 3;
		Assert.True(alg.IntegrateNLPSolver);
		Assert.Equal(3, ai[GPoolAlgorithmControl.IdxI_NLPReSolveUpdatePassFrequency]);
	}

	[Fact]
	public void RestoreInitialParamsReturnsToTheFirstArrays()
	{
		// Restore goes back to 2 both in the property and in gi, though the setter had written 5
		// there, so the initial values come from the cloned array.
		int[] gi = GenI(); gi[GPoolGenerationControl.IdxI_SummaryLevel] = 2;
		GPoolGenerationControl gen = Gen(gi, GenD());
		gen.SummaryLevel = 5;
		gen.RestoreInitialParams();
		Assert.Equal(2, gen.SummaryLevel);
		Assert.Equal(2, gi[GPoolGenerationControl.IdxI_SummaryLevel]);

		int[] ai = AlgI(); ai[GPoolAlgorithmControl.IdxI_MultiStartK1] = 7;
		GPoolAlgorithmControl alg = Alg(ai, AlgD());
		alg.MultiStartK1 = 9;
		alg.RestoreInitialParams();
		Assert.Equal(7, alg.MultiStartK1);
		Assert.Equal(7, ai[GPoolAlgorithmControl.IdxI_MultiStartK1]);

		int[] bi = BndI(); bi[GPoolAlgBoundUpdControl.IdxI_NumberBoundUpdatePasses] = 4;
		GPoolAlgBoundUpdControl bnd = Bnd(bi, BndD());
		bnd.NumberBoundUpdatePasses = 8;
		bnd.RestoreInitialParams();
		Assert.Equal(4, bnd.NumberBoundUpdatePasses);
	}

	[Fact]
	public void SetParamsToDefaultsRestoresBuiltInDefaults()
	{
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.SummaryLevel = 5;
		gen.SetParamsToDefaults();
		Assert.Equal(1, gen.SummaryLevel);

		GPoolAlgorithmControl alg = new GPoolAlgorithmControl();
		alg.MultiStartK1 = 9;
		alg.AlgBoundUpdateControls.NumberBoundUpdatePasses = 3;
		// SetParamsToDefaults on the algorithm control also resets its nested bound-update
		// controls: MultiStartK1 returns to 400 and the pass count to 20.
		alg.SetParamsToDefaults();
		Assert.Equal(400, alg.MultiStartK1);
		Assert.Equal(20, alg.AlgBoundUpdateControls.NumberBoundUpdatePasses);
	}

	[Fact]
	public void DisplayWritesTheOptions()
	{
		GPoolGenerationControl gen = new GPoolGenerationControl();
		gen.SummaryLevel = 3;
		string genText = Show(gen.Display);
		Assert.Contains(Strings.ConvexRelaxationGenerationControlsTitle, genText);
		Assert.Contains(string.Format(Strings.SummaryLevel, 3), genText);

		GPoolAlgorithmControl alg = new GPoolAlgorithmControl();
		alg.MultiStartK1 = 7;
		// Only the base relaxation LP algorithm is set; the bound-update LP algorithm keeps its
		// default, which displays as Barrier.
		alg.LPAlgorithmBaseCR = (int)PimsLpMatrix.eSltnAlg.Dual;
		alg.AlgBoundUpdateControls.NumberBoundUpdatePasses = 3;
		string algText = Show(alg.Display);
		Assert.Contains(string.Format(Strings.MultiStartK1, 7), algText);
		Assert.Contains(Strings.AlgConvexRelaxationLP + " = " + Strings.Dual, algText);
		Assert.Contains(Strings.AlgorithmforBoundUpdateLPs + " = " + Strings.Barrier, algText);
		Assert.Contains(Strings.NumberBoundUpdatePasses + " = 3", algText);
	}
}
