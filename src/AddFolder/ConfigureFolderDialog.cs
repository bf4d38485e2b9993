using System.Windows.Forms;

namespace torneTec.ConfigurationDesk.ProjectApplication.AddFolder
{
    /// <summary>
    /// Shows a custom folder with its file filter and whether its subfolders are shown, and lets
    /// the user change them.
    /// </summary>
    public class ConfigureFolderDialog : FieldDialog
    {
        private readonly string baseDirectory;
        private readonly TextBox folder;
        private readonly TextBox fileFilter;
        private readonly CheckBox showSubFolder;

        public ConfigureFolderDialog(string baseDirectory, string relativeFolderPath, string fileFilter, bool isRecursive)
            : base("Configure Folder", "OK")
        {
            this.baseDirectory = baseDirectory;
            folder = AddField("Folder", baseDirectory + @"\" + relativeFolderPath, true, true);
            this.fileFilter = AddField("File filter", fileFilter, false, false);
            showSubFolder = AddCheck("Show subfolders", isRecursive);
        }

        /// <summary>
        /// The folder as an absolute path.
        /// </summary>
        public string SelectedFolderPath
        {
            get { return AbsoluteFolder(baseDirectory, folder); }
        }

        public string FileFilter
        {
            get { return fileFilter.Text.Trim(); }
        }

        public bool ShowSubFolder
        {
            get { return showSubFolder.Checked; }
        }
    }
}
