/*
 * Builds the model topology page: five choices stacked top-down, the four imports each followed by
 * a file box. Below them sit a free-text initialization command and an analyze check box, which
 * are not choices, so PageValid ignores them and an empty command is accepted. Callers read the
 * checked radio button, the trimmed paths, the untrimmed command and the check state.
 */
using System.Windows.Forms;

namespace torneTec.ProjectApplicationWizard.WizardContent
{
    /// <summary>
    /// The model topology page: empty, from a Simulink model, an MCD file, a model topology file
    /// or a vECU, with the models' initialization command and whether to analyze them.
    /// </summary>
    public class ModelCtrl : WizardPage
    {
        public RadioButton radioBtnEmptyTop;
        public RadioButton radioBtnMdl;
        public RadioButton radioBtnMcd;
        public RadioButton radioBtnMtf;
        public RadioButton radioBtnVECU;
        private readonly TextBox mdlFile;
        private readonly TextBox mcdFile;
        private readonly TextBox mtfFile;
        private readonly TextBox vecuFile;
        private readonly TextBox initCmd = new TextBox { Name = "ModelInitCmd", Width = 260 };
        private readonly CheckBox analyze = new CheckBox { Name = "AnalyzeModel", Text = "Analyze the models", AutoSize = true };

        /// <summary>
        /// The vECU choice is offered only when enableVECU, the Simulink model choice only when
        /// mdlFileInfo.
        /// </summary>
        public ModelCtrl(bool enableVECU, bool mdlFileInfo)
        {
            radioBtnEmptyTop = AddChoice("Empty model topology", null);
            radioBtnMdl = AddChoice("Import Simulink model", () => MdlSlxFilePath);
            mdlFile = AddFileBox("MdlSlxFilePath", "Simulink Model (*.mdl;*.slx)|*.mdl;*.slx|All Files (*.*)|*.*");
            radioBtnMcd = AddChoice("Import model communication description", () => McdFilePath);
            mcdFile = AddFileBox("McdFilePath", "Model Communication Description (*.mcd)|*.mcd|All Files (*.*)|*.*");
            radioBtnMtf = AddChoice("Import model topology file", () => MtfFilePath);
            mtfFile = AddFileBox("MtfFilePath", "Model Topology File (*.mtfx)|*.mtfx|All Files (*.*)|*.*");
            radioBtnVECU = AddChoice("Import vECU", () => VECUFilePath);
            // The vECU browse dialog offers only the all-files filter.
            vecuFile = AddFileBox("VECUFilePath", "All Files (*.*)|*.*");
            // A disabled radio button stays in the layout but cannot be checked by the user. Its
            // file box stays enabled, so a path can still be typed there without making the page
            // valid.
            radioBtnMdl.Enabled = mdlFileInfo;
            radioBtnVECU.Enabled = enableVECU;
            // The label starts at the page's left edge and the command box is indented 28 pixels,
            // matching the file boxes.
            AddRow(new Label { Text = "Initialization command:", AutoSize = true }, 8, 20);
            AddRow(initCmd, 28, 28);
            AddRow(analyze, 8, 24);
        }

        public string MdlSlxFilePath
        {
            get { return mdlFile.Text.Trim(); }
        }

        public string McdFilePath
        {
            get { return mcdFile.Text.Trim(); }
        }

        public string MtfFilePath
        {
            get { return mtfFile.Text.Trim(); }
        }

        public string VECUFilePath
        {
            get { return vecuFile.Text.Trim(); }
        }

        public string ModelInitCmd
        {
            // Unlike the file paths, the command is returned exactly as typed, spaces included.
            get { return initCmd.Text; }
        }

        public bool AnalyzeModel
        {
            get { return analyze.Checked; }
        }
    }
}
