using System;
using System.IO;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;

namespace torneTec.ProjectApplicationWizard
{
    /// <summary>
    /// Shown by its constructor, owned by the given window: asks for a new application's name and
    /// location, prefilled with the folder that holds the current application, then closes the
    /// current application and loads the new one.
    /// </summary>
    public class ApplicationWizard : FieldDialog
    {
        public ApplicationWizard(IntPtr ownerWindow) : base("New Application", "Finish")
        {
            string current = Path.GetDirectoryName(CoreAdapter.Application.MetaInfoAspect.BaseDirectory);
            TextBox location = AddField("Location", current, true, true);
            TextBox application = AddField("Application name", "", false, true);
            if (ShowDialog(Control.FromHandle(ownerWindow)) == DialogResult.OK)
            {
                string folder = location.Text.Trim().TrimEnd('\\', '/') + @"\" + application.Text.Trim();
                Directory.CreateDirectory(folder);
                ProjectApplicationAdapter.closeCoreApplicationDel();
                ProjectApplicationAdapter.loadApplicationDel(folder, application.Text.Trim());
            }
            Dispose();
        }
    }
}
