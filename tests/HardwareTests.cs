/*
 * Tests the hardware calls of ProjectApplicationAdapter against a platform manager that reads its
 * platforms from a text settings file. TwoPlatforms writes two platforms and publishes the file
 * path through the PROJECTAPP_PLATFORMS environment variable. It returns the settings folder,
 * where downloads appear in one subfolder per platform. The tests cover listing platforms,
 * downloading by address, and replacing hardware through the HardwareCtrl wizard page by scan,
 * import or empty, then removing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardContent;
using Xunit;

namespace ProjectApplication.Tests
{
    public class HardwareTests
    {
        /// <summary>
        /// Points the platform manager at a settings file with two platforms on this machine.
        /// </summary>
        public static string TwoPlatforms()
        {
            string settings = Host.Write(Host.NewFolder() + @"\platforms.txt",
                "Sys1 Board1 127.0.0.1 00:11:22:33:44:01\nSys2 Board2 127.0.0.2 00:11:22:33:44:02\n");
            // The variable is set for the whole process, so later tests in the same process see
            // these platforms as well.
            Environment.SetEnvironmentVariable("PROJECTAPP_PLATFORMS", settings);
            return Path.GetDirectoryName(settings);
        }

        [Fact]
        public void ConnectedPlatformsComeFromThePlatformManager()
        {
            TwoPlatforms();

            Assert.Equal(new[] { "Sys1 Board1 127.0.0.1 00:11:22:33:44:01", "Sys2 Board2 127.0.0.2 00:11:22:33:44:02" },
                ProjectApplicationAdapter.getConnectedPlatformsDel().Select(p => String.Join(" ", p)));
            // This variant yields only the system name of each platform.
            Assert.Equal(new[] { "Sys1", "Sys2" }, ProjectApplicationAdapter.getConnectedPlatformsDel1().Select(p => p.ToString()));
            Assert.NotNull(ProjectApplicationAdapter.getPlatformAccess());
        }

        [Fact]
        public void DownloadGoesToThePlatformWithTheAddress()
        {
            string platforms = TwoPlatforms();
            string folder = Host.LoadNewApplication();
            Directory.CreateDirectory(folder + @"\Build");
            Host.Write(folder + @"\Build\app.rta", "rta");

            ProjectApplicationAdapter.downloadToHWDel(@"Build\app.rta", "127.0.0.2");
            Host.Write(folder + @"\Build\app.rta", "rta 2");
            ProjectApplicationAdapter.downloadToHWDel(@"Build\app.rta", "127.0.0.2");
            // A missing source file produces a HardwareDownloadFailed message carrying its
            // absolute path.
            string output = Host.Output(() => ProjectApplicationAdapter.downloadToHWDel(@"Build\gone.rta", "127.0.0.2"));

            Assert.Equal("rta 2", File.ReadAllText(platforms + @"\Sys2\app.rta"));
            Assert.False(Directory.Exists(platforms + @"\Sys1"));
            Assert.Contains("HardwareDownloadFailed file=" + folder + @"\Build\gone.rta", output);
        }

        [Fact]
        public void HardwareIsScannedExportedImportedEmptiedAndRemoved()
        {
            TwoPlatforms();
            string folder = Host.LoadNewApplication();

            // Selecting item index 1 picks the second platform, so only Sys2 becomes the hardware
            // top node.
            Host.Answer(() => ProjectApplicationAdapter.replaceHardwareDel(), Host.Page<HardwareCtrl>(page =>
            {
                page.radioBtnScan.Checked = true;
                ((ListView)page.Controls.Find("Platforms", true).Single()).Items[1].Selected = true;
            }));
            Assert.Equal("Sys2", CoreAdapter.RelHardwareSystems.TopNodes.Single().ToString());

            // Host.File answers the save dialog with the export path. The export must report
            // success.
            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportHardwareXmlDel()), Host.File(folder + @"\hw.htfx"));
            Host.Answer(() => ProjectApplicationAdapter.replaceHardwareDel(), Host.Page<HardwareCtrl>(page =>
            {
                page.radioBtnImport.Checked = true;
                Host.SetText(page, "FilePath", folder + @"\hw.htfx");
            }));
            Assert.Equal("Sys2", CoreAdapter.RelHardwareSystems.TopNodes.Single().ToString());

            Host.Answer(() => ProjectApplicationAdapter.replaceHardwareDel(), Host.Page<HardwareCtrl>(page => page.radioBtnEmpty.Checked = true));
            Assert.Equal(0, Host.Count(CoreAdapter.RelHardwareSystems));

            // The exported Sys2 hardware is imported again so that removeHardwareDel has something
            // to remove, and the count must then drop to zero.
            CoreAdapter.GenericImport(folder + @"\hw.htfx");
            Assert.True(ProjectApplicationAdapter.removeHardwareDel());
            Assert.Equal(0, Host.Count(CoreAdapter.RelHardwareSystems));
        }
    }
}
