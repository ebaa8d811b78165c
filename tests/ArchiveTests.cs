/*
 * Drives a test host through text commands and compares what it prints. Placeholders must resolve
 * against the Soft Motion profile of the project version. An archive save must record the
 * profiles, and an extract must write them back, asking before it replaces a file that differs. An
 * item path that leaves the profile folder must be refused.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace PELTELOR.ElreVia.SoftMotion.Tests
{
    public class ArchiveTests
    {
        const string CATEGORY = "{2b46a199-d6ab-4eea-9c9c-6e2799cbc00a}/";

        [Fact]
        public void ResolveUsesTheProfileOfTheProjectVersion()
        {
            var h = new TestHost();
            h.Run("new");
            // A new project with no device has no version set yet, so no profile resolves the
            // placeholder.
            Assert.Equal("SMX_Drive: not resolved\n", h.Run("resolve SMX_Drive"));

            h.ProfileMgr.CurrentVersion = new System.Version(4, 1);

            // With 4.1 set, the 4.0 profile answers and the lower-case name finds SMX_Drive.
            // SMX_Kinematics is not in that profile, so it stays unresolved.
            Assert.Equal("smx_drive: SMX_Drive, 4.0.0.0 (PELTELOR) (property 'Soft Motion' shows configured Soft Motion motion version)\n", h.Run("resolve smx_drive"));
            Assert.Equal("SMX_Kinematics: not resolved\n", h.Run("resolve SMX_Kinematics"));
        }

        [Fact]
        public void ArchiveSavesTheCurrentVersionsProfileAndExtractsAskingBeforeOverwritingADifferentFile()
        {
            var h = new TestHost();
            string stArchive = Path.Combine(h.Root, "project.zip");
            // After the two lines the new command prints, the save marks the profile of the
            // current version 4.2 with x and leaves the 4.0 one unmarked.
            Assert.Equal("[x] Soft Motion: Soft Motion Version '4.2.0.0'\n[ ] Soft Motion: Soft Motion Version '4.0.0.0'\n",
                h.Run("new PLC 4096 \"0000 0001\" 1.0", "archive save " + stArchive).Substring("new project 1\nclean all --force\n".Length));

            // The two overwrite prompts below take the answers n and then y, in that order.
            // Extracting over an identical file asks nothing.
            var other = new TestHost(new Dictionary<string, string>(), "n\ny\n");
            string stProfile = Path.Combine(other.ProfileDir, "SoftMotion_4.2.smprofile");
            Assert.Equal("extracted Soft Motion: SoftMotion_4.2.smprofile\n", other.Run("archive extract " + stArchive));
            Assert.Equal(TestHost.SampleProfiles["SoftMotion_4.2.smprofile"], File.ReadAllText(stProfile));
            Assert.Equal("extracted Soft Motion: SoftMotion_4.2.smprofile\n", other.Run("archive extract " + stArchive));

            File.WriteAllText(stProfile, "changed");
            Assert.Equal("overwrite SoftMotion_4.2.smprofile? [y/n]\nnot extracted Soft Motion: SoftMotion_4.2.smprofile\n", other.Run("archive extract " + stArchive));
            Assert.Equal("changed", File.ReadAllText(stProfile));
            Assert.Equal("overwrite SoftMotion_4.2.smprofile? [y/n]\nextracted Soft Motion: SoftMotion_4.2.smprofile\n", other.Run("archive extract " + stArchive));
            Assert.Equal(TestHost.SampleProfiles["SoftMotion_4.2.smprofile"], File.ReadAllText(stProfile));
        }

        [Fact]
        public void ArchiveItemLeadingOutsideTheProfileFolderIsRefused()
        {
            var h = new TestHost();
            string stArchive = Path.Combine(h.Root, "evil.zip");
            using (var zip = ZipFile.Open(stArchive, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(CATEGORY + "../evil.smprofile").Open()))
                writer.Write(TestHost.Profile("9.0.0.0"));

            // The item sits under the Soft Motion category prefix, but its relative path climbs
            // out, so no file is written above the profile folder.
            Assert.Equal("not extracted Soft Motion: ../evil.smprofile\n", h.Run("archive extract " + stArchive));
            Assert.False(File.Exists(Path.Combine(h.Root, "evil.smprofile")));
        }

        [Fact]
        public void MessagesListTheSoftMotionCategory()
        {
            // The category is printed with a count of zero, because every registered category
            // component is listed even when it holds no messages.
            Assert.Equal("Warnings and messages related to Soft Motion versions: 0 message(s)\n", new TestHost().Run("messages"));
        }
    }
}
