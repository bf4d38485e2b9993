using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.ConfigurationDesk.ProjectApplication
{
    /// <summary>
    /// A dialog of labelled fields with OK, Cancel and Help; OK closes it only when every
    /// required field is filled, and Help is shown only when a help functor was given.
    /// </summary>
    public class FieldDialog : Form
    {
        private readonly List<TextBox> requiredFields = new List<TextBox>();
        private readonly Button help = new Button { Text = "Help", Visible = false };
        private Functor<string, bool> showHelp;
        private int top = 12;

        public FieldDialog(string title, string okText)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = okText };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                if (requiredFields.All(f => f.Text.Trim() != ""))
                {
                    DialogResult = DialogResult.OK;
                }
            };
            help.Click += (sender, e) => showHelp(GetType().Name);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancel, ok, help });
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(460, top + 36);
        }

        /// <summary>
        /// Shows the Help button, which calls the functor with this dialog's topic; null hides it.
        /// </summary>
        public void SetShowHelpFunctor(Functor<string, bool> functor)
        {
            showHelp = functor;
            help.Visible = functor != null;
        }

        protected void AddLabel(string text)
        {
            AddRow(new Label { Text = text, AutoSize = true, Location = new Point(12, top) }, 24);
        }

        /// <summary>
        /// A labelled text field, with a button that browses for a folder when browseFolder.
        /// </summary>
        protected TextBox AddField(string label, string text, bool browseFolder, bool required)
        {
            TextBox box = new TextBox { Name = label, Text = text, Location = new Point(140, top), Width = 270 };
            if (browseFolder)
            {
                Button browse = new Button { Text = "...", Location = new Point(416, top - 1), Width = 30 };
                browse.Click += (sender, e) =>
                {
                    using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = box.Text })
                    {
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            box.Text = dialog.SelectedPath;
                        }
                    }
                };
                Controls.Add(browse);
            }
            if (required)
            {
                requiredFields.Add(box);
            }
            Controls.Add(new Label { Text = label + ":", AutoSize = true, Location = new Point(12, top + 3) });
            AddRow(box, 30);
            return box;
        }

        protected CheckBox AddCheck(string text, bool isChecked)
        {
            CheckBox check = new CheckBox { Name = text, Text = text, Checked = isChecked, AutoSize = true, Location = new Point(140, top) };
            AddRow(check, 28);
            return check;
        }

        /// <summary>
        /// The folder in the field as an absolute path; a relative one lies in baseDirectory.
        /// </summary>
        protected static string AbsoluteFolder(string baseDirectory, TextBox field)
        {
            string folder = field.Text.Trim().TrimEnd('\\', '/');
            return Path.IsPathRooted(folder) ? folder : baseDirectory + @"\" + folder;
        }

        private void AddRow(Control control, int height)
        {
            Controls.Add(control);
            top += height;
            ClientSize = new Size(460, top + 36);
        }
    }
}
