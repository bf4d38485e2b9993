using System;
using System.IO;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;

namespace torneTec.ProjectApplicationWizard
{
    /// <summary>
    /// Shown by its constructor, owned by the given window: asks for a location, a project name
    /// and an application name, then creates the project's first application and loads it.
    /// </summary>
    public class ProjectWizard : FieldDialog
    {
        public ProjectWizard(IntPtr ownerWindow) : base("New Project", "Finish")
        {
            TextBox location = AddField("Location", "", true, true);
            TextBox project = AddField("Project name", "", false, true);
            TextBox application = AddField("Application name", "", false, true);
            if (ShowDialog(Control.FromHandle(ownerWindow)) == DialogResult.OK)
            {
                string folder = location.Text.Trim().TrimEnd('\\', '/') + @"\" + project.Text.Trim() + @"\" + application.Text.Trim();
                Directory.CreateDirectory(folder);
                ProjectApplicationAdapter.loadApplicationDel(folder, application.Text.Trim());
            }
            Dispose();
        }
    }
}
