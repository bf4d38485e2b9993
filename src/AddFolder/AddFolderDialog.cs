using System.Windows.Forms;

namespace torneTec.ConfigurationDesk.ProjectApplication.AddFolder
{
    /// <summary>
    /// Asks for a folder to add to the application, prefilled with the application's directory.
    /// </summary>
    public class AddFolderDialog : FieldDialog
    {
        private readonly string baseDirectory;
        private readonly TextBox folder;

        public AddFolderDialog(string baseDirectory, string applicationName) : base("Add Folder", "OK")
        {
            this.baseDirectory = baseDirectory;
            AddLabel("Add a folder to the application " + applicationName + ".");
            folder = AddField("Folder", baseDirectory, true, true);
        }

        /// <summary>
        /// The chosen folder as an absolute path.
        /// </summary>
        public string SelectedFolder
        {
            get { return AbsoluteFolder(baseDirectory, folder); }
        }
    }
}
