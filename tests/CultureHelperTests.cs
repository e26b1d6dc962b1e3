/*
 * Checks that Translate and TranslateToKey map a resource key and its text both ways, and that an
 * unknown or empty key, or an unknown text, gives an empty string.
 */
using AU3500_FWUpdater.Properties;
using Xunit;

namespace AU3500_FWUpdater.Tests
{
    public class CultureHelperTests
    {
        public CultureHelperTests()
        {
            // Each test gets its own empty data folder, since Config.DataFolder is static.
            TestSupport.NewDataFolder();
        }

        [Fact]
        public void TranslateGivesTheResourceTextAndTranslateToKeyMapsItBack()
        {
            string text = CultureHelper.Translate("Pop6_String1");

            Assert.NotEqual("", text);
            Assert.Equal(Resources.Pop6_String1, text);
            Assert.Equal("", CultureHelper.Translate("No_Such_Key"));
            Assert.Equal("", CultureHelper.Translate(""));
            Assert.Equal("Pop6_String1", CultureHelper.TranslateToKey(text));
            Assert.Equal("", CultureHelper.TranslateToKey("no resource holds this text"));
        }
    }
}
