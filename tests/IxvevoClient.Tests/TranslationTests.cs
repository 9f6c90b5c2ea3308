/*
 * Checks CommonUtils.GetTranslationFor against the shipped translation file: a known key gives its
 * English text and an unknown key gives null.
 */
using HP.SupportFramework.Common.Utilities;
using Xunit;

namespace IxvevoClient.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void TranslateReadsTheShippedFileAndGivesNullForAMissingKey()
        {
            Assert.Equal("This troubleshooter runs only on Windows 7 or higher.", CommonUtils.GetTranslationFor("AC_Easy_Fix_Windows_7_Higher_Supported"));
            Assert.Null(CommonUtils.GetTranslationFor("No_Such_Key"));
        }
    }
}
