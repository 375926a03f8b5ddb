/*
 * Checks STDef's string, tolerance and number helpers through worked examples of edge cases.
 */
using GeneralUtils.STDefLib;
using Xunit;

namespace Program.Tests
{
    public class STDefTests
    {
        [Fact]
        public void CopyClampsToTheString()
        {
            Assert.Equal("cde", STDef.Copy("abcdef", 2, 3));
            Assert.Equal("ef", STDef.Copy("abcdef", 4, 10));
            // Copy clamps the count to the rest of the string, so int.MaxValue does not overflow;
            // a negative start is treated as 0.
            Assert.Equal("cdef", STDef.Copy("abcdef", 2, int.MaxValue));
            Assert.Equal("ab", STDef.Copy("abcdef", -3, 2));
            Assert.Equal("", STDef.Copy("abcdef", 6, 1));
            Assert.Equal("", STDef.Copy("abcdef", 1, 0));
            Assert.Null(STDef.Copy(null, 0, 1));
        }

        [Fact]
        public void SameTextIgnoresCaseAndTreatsNullApart()
        {
            Assert.True(STDef.SameText("-BatchMode", "-batchmode"));
            Assert.True(STDef.SameText(null, null));
            Assert.False(STDef.SameText(null, ""));
            Assert.False(STDef.SameText("a", "b"));
        }

        [Fact]
        public void ToleranceComparisons()
        {
            // With STDef.Zero as tolerance, a 5e-7 difference counts as equal but 1e-5 does not.
            Assert.True(STDef.IsEqD(1.0, 1.0000005, STDef.Zero));
            Assert.False(STDef.IsEqD(1.0, 1.00001, STDef.Zero));
            Assert.True(STDef.IsLeD(1.0000005, 1, STDef.Zero));
            Assert.False(STDef.IsLtD(1, 1.0000005, STDef.Zero));
            Assert.True(STDef.IsGeD(1, 1.0000005, STDef.Zero));
            Assert.Equal(0, STDef.Refine(1e-9, STDef.Zero));
        }

        [Fact]
        public void NumbersToAndFromText()
        {
            // A comma is accepted as the decimal separator.
            Assert.True(STDef.STTryStrToFloat("1,5", out var d));
            Assert.Equal(1.5, d);
            Assert.Equal("  42", STDef.Str(42, 4));
            // 2.25 is shown as 2.3 with width 5, while Round(12.5) gives 12, so the two helpers
            // round halves differently.
            Assert.Equal("  2.3", STDef.Str(2.25, 1, 5));
            Assert.Equal(12, STDef.Round(12.5));
            Assert.Equal(-3, STDef.Trunc(-3.7));
            Assert.Equal("", STDef.StringOfChar('x', -1));
            // Ord of a string not exactly one character long gives -1.
            Assert.Equal(-1, STDef.Ord("ab"));
        }
    }
}
