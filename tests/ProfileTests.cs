/*
 * Checks how the profile manager finds .smprofile files. It copies them from the host's temp
 * folder into the profile directory at start, picks up files added later, and reads the directory
 * from the option store when the ini file is missing. It also checks which profile is chosen for a
 * requested version. Most results are read through the host's "versions" command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace PELTELOR.ElreVia.SoftMotion.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void StartCopiesTempProfilesAndListsTheValidOnesNewestFirst()
        {
            // Three valid profiles, plus malformed XML, a wrong root element and a non-numeric
            // version.
            var h = new TestHost(new Dictionary<string, string>
            {
                ["a.smprofile"] = TestHost.Profile("3.5.0.0", "SMX_Base*"),
                ["b.smprofile"] = TestHost.Profile("4.2.0.0", "SMX_Base*"),
                ["c.smprofile"] = TestHost.Profile("4.0.0.0", "SMX_Base*"),
                ["malformed.smprofile"] = "<LibraryProfile Version=\"5.0.0.0\">",
                ["wrongroot.smprofile"] = "<Profile Version=\"6.0.0.0\"/>",
                ["badversion.smprofile"] = "<LibraryProfile Version=\"seven\"/>",
            });

            // Only the three valid files are listed, newest first.
            Assert.StartsWith("available: 4.2.0.0 4.0.0.0 3.5.0.0\ncurrent: <none>\n", h.Run("versions"));
            // All six files are copied, including the invalid ones.
            Assert.Equal(6, Directory.GetFiles(h.ProfileDir, "*.smprofile").Length);
        }

        [Fact]
        public void ProfileCopiedIntoTempWhileRunningIsListedSoonAfter()
        {
            var h = new TestHost();
            h.Run("versions");

            File.WriteAllText(Path.Combine(h.Root, "temp", "new.smprofile"), TestHost.Profile("5.0.0.0", "SMX_Base*"));

            // The new file is not picked up at once, so this polls for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => h.Run("versions").StartsWith("available: 5.0.0.0 4.2.0.0"), 10000));
        }

        [Fact]
        public void WithoutTheIniFileTheProfileDirectoryComesFromTheOptionStoreAndStaysThere()
        {
            var h = new TestHost();
            string stStored = Path.Combine(h.Root, "Stored");
            // The directory is stored before the ini file is deleted, so the store is the only
            // source left.
            OptionHelper.SetProfileDirectory(stStored);
            File.Delete(Path.Combine(h.Root, "Settings", "RepositoryLocations.ini"));

            new SoftMotionProfileMgr();

            Assert.Equal(stStored, OptionHelper.GetProfileDirectory());
            Assert.True(Directory.Exists(stStored));
        }

        [Fact]
        public void MatchingProfileIsTheNewestNotAboveTheVersion()
        {
            var h = new TestHost();
            var mgr = (SoftMotionProfileMgr)h.ProfileMgr;

            Assert.Equal(new Version(4, 0, 0, 0), mgr.FindMatchingProfile(new Version(4, 1)).Version);
            Assert.Equal(new Version(4, 2, 0, 0), mgr.FindMatchingProfile(new Version(4, 2, 0, 0)).Version);
            Assert.Null(mgr.FindMatchingProfile(new Version(3, 9)));
            Assert.Null(mgr.FindMatchingProfile(null));
        }
    }
}
