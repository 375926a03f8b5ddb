/*
 * Checks that the resource keys in use resolve to their texts, and that a server message keeps its
 * %a placeholder.
 */
using LicenseManagerLocalizer.Properties;
using Xunit;

namespace Program.Tests
{
    public class LocalizerTests
    {
        [Fact]
        public void UsedKeysHaveTheirTexts()
        {
            Assert.Equal("OK", Strings.BtnOk);
            Assert.Equal("License Manager", Strings.License_Manager);
            Assert.Contains("%a", Strings.MsgServerIsWorking);
        }
    }
}
