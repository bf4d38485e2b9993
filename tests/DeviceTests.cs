/*
 * Tests of the device topology commands: importing and exporting topology and worksheet files,
 * adding to or replacing the topology through the device dialog, and the failure cases.
 * Host.Answer answers the dialogs in the order they open, file dialogs with Host.File and the
 * device page with Host.Page. Counts of top nodes in the device relation show the result.
 */
using System.IO;
using System.Linq;
using ProjectApplicationClrInitializer;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardContent;
using Xunit;

namespace ProjectApplication.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Topology text with two top-level nodes. It is written to a .dtfx file by each test that
        /// needs two device blocks.
        /// </summary>
        private const string TwoBlocks = "<DeviceTopology><Node Name=\"Dev1\" /><Node Name=\"Dev2\" /></DeviceTopology>";

        [Fact]
        public void ImportedDeviceTopologyIsShownAndExportedAgain()
        {
            string folder = Host.LoadNewApplication();
            // Host.Answer is nested in Host.Output so that the state line printed after the import
            // is captured. The import asks for its file through one file dialog.
            string output = Host.Output(() => Host.Answer(() => Assert.True(ProjectApplicationAdapter.importDeviceDel()),
                Host.File(Host.Write(folder + @"\dev.dtfx", TwoBlocks))));
            Assert.Contains("device=False", output);

            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportDeviceXmlDel()), Host.File(folder + @"\out.dtfx"));

            string exported = File.ReadAllText(folder + @"\out.dtfx");
            Assert.Contains("Dev1", exported);
            Assert.Contains("Dev2", exported);
        }

        [Fact]
        public void WorksheetExportIsImportedAgain()
        {
            string folder = Host.LoadNewApplication();
            CoreAdapter.GenericImport(Host.Write(folder + @"\dev.dtfx", TwoBlocks));
            // The worksheet is exported, then the topology is removed and the count is checked to
            // be zero. So the two blocks counted at the end can only come from the worksheet
            // import.
            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportDeviceXlsDel()), Host.File(folder + @"\dev.xls"));
            Assert.True(ProjectApplicationAdapter.removeDeviceDel());
            Assert.Equal(0, Host.Count(CoreAdapter.RelDeviceBlocks));

            Host.Answer(() => Assert.True(ProjectApplicationAdapter.importDeviceXlsDel()), Host.File(folder + @"\dev.xls"));

            Assert.Equal(2, Host.Count(CoreAdapter.RelDeviceBlocks));
        }

        [Fact]
        public void AddDeviceAddsAndReplaceDeviceReplaces()
        {
            string folder = Host.LoadNewApplication();
            string file = Host.Write(folder + @"\dev.dtfx", TwoBlocks);
            // A one-column worksheet with a header row and one device, Dev3, for the second add.
            Host.Write(folder + @"\dev.xls", "Name\nDev3\n");

            // addDeviceDel(false) adds: two blocks from the topology file plus one from the
            // worksheet give the three counted below.
            Host.Answer(() => ProjectApplicationAdapter.addDeviceDel(false), Host.Page<DeviceCtrl>(page =>
            {
                page.radioBtnImport.Checked = true;
                Host.SetText(page, "DtfxFilePath", file);
            }));
            Host.Answer(() => ProjectApplicationAdapter.addDeviceDel(false), Host.Page<DeviceCtrl>(page =>
            {
                page.radioBtnImportXls.Checked = true;
                Host.SetText(page, "XlsFilePath", folder + @"\dev.xls");
            }));
            Assert.Equal(3, Host.Count(CoreAdapter.RelDeviceBlocks));

            // addDeviceDel(true) replaces: importing the same two-block file leaves 2, not 5. The
            // empty-topology option then leaves 0.
            Host.Answer(() => ProjectApplicationAdapter.addDeviceDel(true), Host.Page<DeviceCtrl>(page =>
            {
                page.radioBtnImport.Checked = true;
                Host.SetText(page, "DtfxFilePath", file);
            }));
            Assert.Equal(2, Host.Count(CoreAdapter.RelDeviceBlocks));

            Host.Answer(() => ProjectApplicationAdapter.addDeviceDel(true), Host.Page<DeviceCtrl>(page => page.radioBtnEmptyTop.Checked = true));
            Assert.Equal(0, Host.Count(CoreAdapter.RelDeviceBlocks));
        }

        [Fact]
        public void EmptyFileFieldKeepsTheDialogOpen()
        {
            Host.LoadNewApplication();
            bool keptOpen = false;

            // A raw form answer instead of Host.Page, because the test must look at the form after
            // OK and then cancel the dialog itself.
            Host.Answer(() => ProjectApplicationAdapter.addDeviceDel(false), form =>
            {
                form.Controls.OfType<DeviceCtrl>().Single().radioBtnImport.Checked = true;
                // OK is pressed with the import option chosen but no file path entered. A
                // DialogResult still at None means the dialog did not close.
                Host.Press(form, "OK");
                keptOpen = form.DialogResult == System.Windows.Forms.DialogResult.None;
                Host.Press(form, "Cancel");
            });

            Assert.True(keptOpen);
            Assert.Equal(0, Host.Count(CoreAdapter.RelDeviceBlocks));
        }

        [Fact]
        public void MissingFileGivesTheFailureMessageInsteadOfAnException()
        {
            string file = Host.LoadNewApplication() + @"\missing.dtfx";
            IResult result = null;

            // No dialog is expected, so there is no Host.Answer. The missing file shows up as an
            // unsucceeded result and a printed message with the path.
            string output = Host.Output(() => result = CoreAdapter.GenericImport(file));

            Assert.False(result.Succeeded);
            Assert.Contains("GenericApplicationDataImportFailed file=" + file, output);
        }
    }
}
