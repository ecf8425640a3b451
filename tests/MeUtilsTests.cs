using Xunit;

public class MeUtilsTests
{
	[Theory]
	// Under 1000: the integer part, plus a truncated tenth only when asked and under 100.
	[InlineData(12.34, false, true, "12")]
	[InlineData(12.34, true, true, "12.3")]
	[InlineData(2.3, true, true, "2.3")]
	[InlineData(7.05, true, true, "7")]
	[InlineData(150.5, true, true, "150")]
	// Thousands and millions: every group shown, inner groups zero-padded.
	[InlineData(1005.0, false, true, "1,005")]
	[InlineData(1020304.0, false, true, "1,020,304")]
	// From 100 million up: the two or three leading groups with a unit letter, or all groups.
	[InlineData(123456789.0, false, true, "123,456K")]
	[InlineData(123456789.0, false, false, "123,456,789")]
	[InlineData(123456789012.0, false, false, "123,456,789,012")]
	[InlineData(123456789012345.0, false, false, "123,456,789,012,345")]
	[InlineData(123456000000000000.0, false, false, "123,456,000,000,000,000")]
	[InlineData(12345678901.0, false, true, "12,345,678K")]
	[InlineData(12345678901.0, false, false, "12,345,678,901")]
	[InlineData(123456789012.0, false, true, "123,456M")]
	[InlineData(1234567890123.0, false, true, "1,234,567M")]
	[InlineData(1234567890123.0, false, false, "1,234,567,890,123")]
	[InlineData(123456789012345.0, false, true, "123,456B")]
	[InlineData(1234567890123456.0, false, true, "1,234,567B")]
	[InlineData(1234567890123456.0, false, false, "1,234,567,890,123,456")]
	[InlineData(123456000000000000.0, false, true, "123,456T")]
	[InlineData(2500000000000000000.0, false, true, "2,500,000T")]
	[InlineData(2500000000000000000.0, false, false, "2,500,000,000,000,000,000")]
	public void FormatLongNumberStringGroupsDigitsAndAbbreviatesBigNumbers(double value, bool showDecimalSometimes, bool limitMaxDigits, string expected)
	{
		Assert.Equal(expected, MeUtils.FormatLongNumberString(value, showDecimalSometimes, limitMaxDigits));
	}

	[Theory]
	// Values with no more than targetDigitsToSoften + 1 integer digits come back unchanged;
	// bigger ones keep that many leading digits and are truncated, not rounded, below them.
	[InlineData(123.456, 2, 123.456)]
	[InlineData(98765.0, 2, 98700.0)]
	[InlineData(1234567890123.0, 2, 1230000000000.0)]
	[InlineData(987654.0, 4, 987650.0)]
	[InlineData(987654.0, 0, 900000.0)]
	public void SoftenBigDoublesKeepsTheLeadingDigits(double value, int targetDigitsToSoften, double expected)
	{
		Assert.Equal(expected, MeUtils.SoftenBigDoubles(value, targetDigitsToSoften));
	}
}
