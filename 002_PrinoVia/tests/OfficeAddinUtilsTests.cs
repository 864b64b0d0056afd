/*
 * Registers the add-in for PowerPoint and for Word under the current user. It then uninstalls
 * PowerPoint for the current user only and checks that Word's key remains. Word's key is deleted
 * in finally even when an assertion fails.
 */
using Microsoft.Win32;
using Xunit;

namespace PrinoVia.Tests
{
    public class OfficeAddinUtilsTests
    {
        private const string Addins = "Software\\Microsoft\\Office\\{0}\\Addins\\PrinoVia.OfficeAddin";

        [Fact]
        public void UninstallRemovesTheUsersRegistrationForThatApplicationOnly()
        {
            string powerPoint = string.Format(Addins, "PowerPoint");
            string word = string.Format(Addins, "Word");
            Registry.CurrentUser.CreateSubKey(powerPoint).Close();
            Registry.CurrentUser.CreateSubKey(word).Close();
            try
            {
                OfficeAddinUtils.UninstallOfficeAddin(OfficeApps.OFFICE_PPT, true);
                Assert.Null(Registry.CurrentUser.OpenSubKey(powerPoint));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(word));
                // A second uninstall, when the key is already gone, must not throw.
                OfficeAddinUtils.UninstallOfficeAddin(OfficeApps.OFFICE_PPT, true);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(word, false);
            }
        }
    }
}
