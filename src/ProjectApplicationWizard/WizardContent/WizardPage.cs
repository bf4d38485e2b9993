using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace torneTec.ProjectApplicationWizard.WizardContent
{
    /// <summary>
    /// A page of choices, a radio button each, laid out top-down; a choice may need a value, such
    /// as a file path.
    /// </summary>
    public class WizardPage : UserControl
    {
        private readonly List<KeyValuePair<RadioButton, Func<string>>> choices = new List<KeyValuePair<RadioButton, Func<string>>>();
        private int top = 8;

        public WizardPage()
        {
            Width = 440;
        }

        /// <summary>
        /// True when a choice is made and the value that it needs is not empty.
        /// </summary>
        public bool PageValid
        {
            get { return choices.Any(c => c.Key.Checked && (c.Value == null || !String.IsNullOrEmpty(c.Value()))); }
        }

        protected RadioButton AddChoice(string text, Func<string> neededValue)
        {
            RadioButton radio = new RadioButton { Text = text, AutoSize = true };
            choices.Add(new KeyValuePair<RadioButton, Func<string>>(radio, neededValue));
            AddRow(radio, 8, 24);
            return radio;
        }

        /// <summary>
        /// A file path box with a button that browses for a file.
        /// </summary>
        protected TextBox AddFileBox(string name, string filter)
        {
            TextBox box = new TextBox { Name = name, Width = 350 };
            Button browse = new Button { Text = "...", Width = 30, Location = new Point(390, top - 1) };
            browse.Click += (sender, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = filter })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        box.Text = dialog.FileName;
                    }
                }
            };
            Controls.Add(browse);
            AddRow(box, 28, 30);
            return box;
        }

        protected void AddRow(Control control, int left, int height)
        {
            control.Location = new Point(left, top);
            Controls.Add(control);
            top += height;
            Height = top + 8;
        }
    }
}
