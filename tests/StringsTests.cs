using System.Reflection;
using PimsGOalgorithm;
using Xunit;

public class StringsTests
{
	// Every property of the resource class must resolve to text: this fails when the embedded
	// resource is missing or a name in Strings.Designer.cs has no entry in Strings.resx.
	[Fact]
	public void EveryStringsPropertyResolves()
	{
		PropertyInfo[] props = typeof(GPoolAlgorithm).Assembly.GetType("PimsGOalgorithm.Strings")
			.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		int count = 0;
		foreach (PropertyInfo p in props)
		{
			if (p.PropertyType != typeof(string)) continue;
			Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name);
			count++;
		}
		Assert.Equal(479, count);
	}
}
