/*
 * Builds the device topology page with three choices stacked top-down, each import choice followed
 * by its own file box. The page counts as valid once a choice is checked and, for an import, its
 * file box is not blank after trimming. Callers read the public radio buttons and the trimmed
 * paths.
 */
using System.Windows.Forms;

namespace torneTec.ProjectApplicationWizard.WizardContent
{
    /// <summary>
    /// The device topology page: empty, from a device topology file or from a worksheet.
    /// </summary>
    public class DeviceCtrl : WizardPage
    {
        public RadioButton radioBtnEmptyTop;
        public RadioButton radioBtnImport;
        public RadioButton radioBtnImportXls;
        private readonly TextBox dtfxFile;
        private readonly TextBox xlsFile;

        public DeviceCtrl()
        {
            radioBtnEmptyTop = AddChoice("Empty device topology", null);
            // The lambda reads the path when PageValid is asked, not now, so a path typed or
            // browsed later still counts.
            radioBtnImport = AddChoice("Import device topology file", () => DtfxFilePath);
            dtfxFile = AddFileBox("DtfxFilePath", "Device Topology File (*.dtfx)|*.dtfx|All Files (*.*)|*.*");
            radioBtnImportXls = AddChoice("Import device topology worksheet", () => XlsFilePath);
            xlsFile = AddFileBox("XlsFilePath", "Worksheet File (*.xls)|*.xls|All Files (*.*)|*.*");
        }

        public string DtfxFilePath
        {
            get { return dtfxFile.Text.Trim(); }
        }

        public string XlsFilePath
        {
            get { return xlsFile.Text.Trim(); }
        }
    }
}
