using PimsGOalgorithm;
using Xunit;

public class OptionTests
{
	[Fact]
	public void Placeholder() { Assert.NotNull(new GPoolGenerationControl()); }
}
