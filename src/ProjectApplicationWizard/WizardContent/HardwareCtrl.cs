/*
 * Builds the hardware topology page with three choices. Below the scan choice is a one-row-select
 * list of the platforms reported as connected. Below the import choice is a file box. The scan
 * choice is valid only while a list row is selected, because an empty MAC address fails PageValid.
 * The import choice is valid only with a non-blank file path.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;

namespace torneTec.ProjectApplicationWizard.WizardContent
{
    /// <summary>
    /// The hardware topology page: empty, scanned from a connected platform or from a hardware
    /// topology file.
    /// </summary>
    public class HardwareCtrl : WizardPage
    {
        public RadioButton radioBtnEmpty;
        public RadioButton radioBtnScan;
        public RadioButton radioBtnImport;
        private readonly ListView platforms = new ListView { Name = "Platforms", View = View.Details, FullRowSelect = true,
            MultiSelect = false, HideSelection = false, Width = 390, Height = 90 };
        private readonly TextBox file;

        public HardwareCtrl()
        {
            radioBtnEmpty = AddChoice("Empty hardware topology", null);
            radioBtnScan = AddChoice("Copy the inventory of a connected platform", () => ChosenPlatformMAC);
            foreach (string column in new[] { "System", "Board", "IP address", "MAC address" })
            {
                platforms.Columns.Add(column, 95);
            }
            // The list is filled once, while the page is built, so platforms connected later do
            // not appear. A null result gives an empty list.
            IEnumerable<string[]> connected = ProjectApplicationAdapter.getConnectedPlatformsDel();
            foreach (string[] platform in connected ?? new string[0][])
            {
                // Each string array becomes a row whose elements fill the columns in order:
                // system, board, IP address, then MAC address.
                platforms.Items.Add(new ListViewItem(platform));
            }
            // The list is indented 28 pixels like the file boxes, and the next row starts 96
            // pixels lower.
            AddRow(platforms, 28, 96);
            radioBtnImport = AddChoice("Import hardware topology file", () => FilePath);
            file = AddFileBox("FilePath", "Hardware Topology File (*.htfx)|*.htfx|All Files (*.*)|*.*");
        }

        /// <summary>
        /// The MAC address of the chosen platform, empty when none is chosen.
        /// </summary>
        public string ChosenPlatformMAC
        {
            // Sub-item 3 is the fourth column, "MAC address". With no row selected the result is
            // empty, which leaves the scan choice invalid.
            get { return platforms.SelectedItems.Count == 0 ? "" : platforms.SelectedItems[0].SubItems[3].Text; }
        }

        public string FilePath
        {
            get { return file.Text.Trim(); }
        }
    }
}
