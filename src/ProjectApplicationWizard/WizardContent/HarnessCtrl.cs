/*
 * Builds the cable harness page with three choices. The empty and calculate choices need no value,
 * so either is valid as soon as it is checked. The import choice needs a non-blank file path.
 */
using System.Windows.Forms;

namespace torneTec.ProjectApplicationWizard.WizardContent
{
    /// <summary>
    /// The external cable harness page: empty, calculated or from a cable harness file.
    /// </summary>
    public class HarnessCtrl : WizardPage
    {
        public RadioButton radioBtnEmpty;
        public RadioButton radioBtnGenerate;
        public RadioButton radioBtnImport;
        private readonly TextBox file;

        public HarnessCtrl()
        {
            radioBtnEmpty = AddChoice("Empty cable harness", null);
            // Passing no value function means the checked radio button alone makes the page valid.
            radioBtnGenerate = AddChoice("Calculate the cable harness", null);
            radioBtnImport = AddChoice("Import cable harness file", () => FilePath);
            file = AddFileBox("FilePath", "Cable Harness File (*.echx)|*.echx|All Files (*.*)|*.*");
        }

        public string FilePath
        {
            get { return file.Text.Trim(); }
        }
    }
}
