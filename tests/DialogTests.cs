using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.StandIn;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using Xunit;

namespace PELTELOR.ElreVia.SoftMotion.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// The search goes through nested controls, and Single throws unless exactly one control
        /// has the name, so a renamed or duplicated control fails the test here.
        /// </summary>
        static T Child<T>(Control page, string stName) where T : Control => (T)page.Controls.Find(stName, true).Single();

        /// <summary>
        /// Each entry is turned into a string with ToString, so the whole list can be compared with
        /// a string array.
        /// </summary>
        static string[] Items(ComboBox combo) => combo.Items.Cast<object>().Select(i => i.ToString()).ToArray();

        static OptionsDialog Options(TestHost h, out ComboBox versions)
        {
            var dialog = new OptionsDialog(h.Host.Components.GetAll<IOptionEditor>());
            // Both dialogs name their combo box m_cbVersions, so the page name is what tells them
            // apart.
            versions = Child<ComboBox>(dialog.Page("Soft Motion"), "m_cbVersions");
            return dialog;
        }

        static ProjectEnvironmentDialog Environment(TestHost h, out ComboBox updates)
        {
            var dialog = new ProjectEnvironmentDialog(h.Host.Components.GetAll<IVersionSelectionControlProvider>());
            updates = Child<ComboBox>(dialog.Page("Soft Motion Version"), "m_cbVersions");
            return dialog;
        }

        /// <summary>
        /// The cast means this helper works only on dialogs built by Environment.
        /// </summary>
        static string Label(Control dialog, string stName) => Child<Label>(((ProjectEnvironmentDialog)dialog).Page("Soft Motion Version"), stName).Text;

        [Fact]
        public void OptionsPageOkSetsTheChosenVersionSavesTheProjectOptionsAndCleansAll()
        {
            var h = new TestHost();
            h.Run("new MC 0x1006 \"0000 0001\" 1.0");
            var dialog = Options(h, out ComboBox versions);
            Assert.Equal(new[] { "Soft Motion" }, dialog.PageNames);
            Assert.Equal(new[] { "<none>", "4.2.0.0", "4.0.0.0" }, Items(versions));
            Assert.Equal(1, versions.SelectedIndex);

            versions.SelectedIndex = 2;
            // Only the text Ok prints after this point is compared, not the output of creating the
            // project.
            string stBefore = h.Output;
            Assert.True(dialog.Ok());

            // The output must be exactly one clean command and nothing else.
            Assert.Equal("clean all --force\n", h.Output.Substring(stBefore.Length));
            Assert.Equal(new Version(4, 0, 0, 0), h.ProfileMgr.CurrentVersion);
            Assert.Contains("SoftMotionVersion=4.0.0.0", Encoding.UTF8.GetString(((Workspace)h.Find("Workspace").Object).OptionData));
        }

        [Fact]
        public void OptionsPageShowsAnUnavailableVersionAtItsPlaceAndRefusesWhatIsNotAvailable()
        {
            var h = new TestHost();
            h.Run("new");
            // The version goes straight into the project's option subkey, and no sample profile
            // exists for 4.1.0.0.
            h.Host.Objects.PrimaryProject.Options.CreateSubKey("{ADFBE88D-1C5C-459C-A64E-48BAB890FAA0}")["SoftMotionVersion"] = "4.1.0.0";

            var dialog = Options(h, out ComboBox versions);
            Assert.Equal(new[] { "<none>", "4.2.0.0", "4.1.0.0 (Version not available)", "4.0.0.0" }, Items(versions));
            Assert.Equal(2, versions.SelectedIndex);
            Assert.False(dialog.Ok());
            Assert.Equal("Version not available: '4.1.0.0'", dialog.Message);

            // The empty, unparsable and parsable-but-missing cases each give their own message.
            versions.SelectedIndex = -1;
            Assert.False(dialog.Ok());
            Assert.Equal("Version must be set.", dialog.Message);
            versions.Text = "four";
            Assert.False(dialog.Ok());
            Assert.Equal("Invalid version 'four'. Expected form: <major>[.<minor>[.<build>[.<revision>]]]", dialog.Message);
            versions.Text = "5.0";
            Assert.False(dialog.Ok());
            Assert.Equal("Version not available: '5.0'", dialog.Message);

            // A version set through the profile manager that has no profile is expected to appear
            // neither in the list nor as the selection.
            h.ProfileMgr.CurrentVersion = new Version(3, 0);
            Options(h, out versions);
            Assert.Equal(new[] { "<none>", "4.2.0.0", "4.0.0.0" }, Items(versions));
            Assert.Equal(-1, versions.SelectedIndex);
        }

        [Fact]
        public void ProjectEnvironmentShowsTheStateAndUpdatesToTheChosenOrNewestVersion()
        {
            var h = new TestHost();
            h.Run("new");
            var dialog = Environment(h, out ComboBox updates);
            Assert.Equal("<none>", Label(dialog, "m_lbCurrentVersion"));
            Assert.Equal("4.2.0.0", Label(dialog, "m_lbRecommendedVersion"));
            Assert.Equal("Version not configured. Using Version '4.2.0.0'", Label(dialog, "m_lbNote"));
            Assert.Equal(new[] { "<do not update>", "Update to version '4.2.0.0'", "Update to version '4.0.0.0'" }, Items(updates));
            // The default "<do not update>" entry leaves the version unset.
            Assert.True(dialog.Ok());
            Assert.Null(h.ProfileMgr.CurrentVersion);

            updates.SelectedIndex = 2;
            Assert.True(dialog.Ok());
            Assert.Equal(new Version(4, 0, 0, 0), h.ProfileMgr.CurrentVersion);
            Assert.EndsWith("Soft Motion Version: new version available: True\n", h.Run("versions"));

            dialog = Environment(h, out updates);
            Assert.Equal("Version outdated. Version '4.2.0.0' is available", Label(dialog, "m_lbNote"));
            Assert.Equal(new[] { "<do not update>", "Update to version '4.2.0.0'" }, Items(updates));
            // SetAllToNewest returns a summary line and also moves the combo box to the newest
            // entry.
            Assert.Equal("Soft Motion Version: 4.0.0.0 → 4.2.0.0", dialog.SetAllToNewest());
            Assert.Equal(1, updates.SelectedIndex);
            Assert.True(dialog.Ok());
            Assert.Equal(new Version(4, 2, 0, 0), h.ProfileMgr.CurrentVersion);

            dialog = Environment(h, out updates);
            Assert.Equal("Version is up to date", Label(dialog, "m_lbNote"));
            Assert.Equal("Soft Motion Version: up to date", dialog.SetAllToNewest());
            Assert.EndsWith("Soft Motion Version: new version available: False\n", h.Run("versions"));

            h.ProfileMgr.CurrentVersion = new Version(4, 1);
            // The note shows the configured version as it was set, "4.1", not padded to four
            // parts.
            Assert.Equal("Configured version '4.1' is not available. Using Version '4.2.0.0'", Label(Environment(h, out updates), "m_lbNote"));
        }
    }
}
