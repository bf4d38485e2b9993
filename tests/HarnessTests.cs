/*
 * Tests of the cable harness commands, run on an application with two device blocks and one
 * hardware system imported. One test walks the harness through generating, exporting, emptying,
 * importing, removing and recalculating. The other checks that generating fails without a device
 * topology.
 */
using System.IO;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardContent;
using Xunit;

namespace ProjectApplication.Tests
{
    public class HarnessTests
    {
        /// <summary>
        /// Imports a device topology of two blocks and a hardware topology of one system, which
        /// give the harness something to connect.
        /// </summary>
        private static string LoadWithDevicesAndHardware()
        {
            string folder = Host.LoadNewApplication();
            CoreAdapter.GenericImport(Host.Write(folder + @"\dev.dtfx", "<DeviceTopology><Node Name=\"Dev1\" /><Node Name=\"Dev2\" /></DeviceTopology>"));
            CoreAdapter.GenericImport(Host.Write(folder + @"\hw.htfx", "<HardwareTopology><Node Name=\"Sys1\" /></HardwareTopology>"));
            return folder;
        }

        [Fact]
        public void HarnessIsGeneratedExportedImportedEmptiedAndRemoved()
        {
            string folder = LoadWithDevicesAndHardware();

            Host.Answer(() => ProjectApplicationAdapter.replaceHarnessDel(), Host.Page<HarnessCtrl>(page => page.radioBtnGenerate.Checked = true));
            // Two entries come from two devices and one system. The worksheet export below names
            // the pair Dev2-Sys1.
            Assert.Equal(2, Host.Count(CoreAdapter.RelCableHarness));

            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportHarnessXmlDel()), Host.File(folder + @"\harness.echx"));
            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportHarnessXlsDel()), Host.File(folder + @"\wiring.xls"));
            Assert.Contains("Dev2-Sys1", File.ReadAllText(folder + @"\wiring.xls"));

            Host.Answer(() => ProjectApplicationAdapter.replaceHarnessDel(), Host.Page<HarnessCtrl>(page => page.radioBtnEmpty.Checked = true));
            Assert.Equal(0, Host.Count(CoreAdapter.RelCableHarness));

            // The file exported above is imported again and brings back both entries after the
            // harness was emptied.
            Host.Answer(() => ProjectApplicationAdapter.replaceHarnessDel(), Host.Page<HarnessCtrl>(page =>
            {
                page.radioBtnImport.Checked = true;
                Host.SetText(page, "FilePath", folder + @"\harness.echx");
            }));
            Assert.Equal(2, Host.Count(CoreAdapter.RelCableHarness));

            Assert.True(ProjectApplicationAdapter.removeHarnessDel());
            Assert.Equal(0, Host.Count(CoreAdapter.RelCableHarness));
            // Recalculating after removal brings back the same two entries that generating gave.
            Assert.True(ProjectApplicationAdapter.calculateHarnessDel());
            Assert.Equal(2, Host.Count(CoreAdapter.RelCableHarness));
        }

        [Fact]
        public void HarnessNeedsADeviceTopology()
        {
            LoadWithDevicesAndHardware();
            // Only the devices are removed and the hardware system stays, so the failure below
            // comes from the missing device topology.
            ProjectApplicationAdapter.removeDeviceDel();

            string output = Host.Output(() => Host.Answer(() => ProjectApplicationAdapter.replaceHarnessDel(),
                Host.Page<HarnessCtrl>(page => page.radioBtnGenerate.Checked = true)));

            Assert.Contains("HarnessTopologyCalculateHarnessFailed", output);
        }
    }
}
