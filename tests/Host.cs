using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardTopologyHandling;
using Xunit;
using Operations = TorneTec.ConfigurationDesk.Operations;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectApplication.Tests
{
    /// <summary>
    /// Plays the host: starts the plug-in as the host does, loads applications in fresh folders,
    /// reads what is printed and answers the dialogs that open.
    /// </summary>
    public static class Host
    {
        public static readonly List<string> HelpTopics = new List<string>();

        static Host()
        {
            Initialize.MigrateApplicationFctor = (folder, name) =>
                Operations.Application.Save(Operations.Application.Load(folder + @"\Application.cfgx"), folder + @"\Application.cfgx").Succeeded;
            WizardTopologyHandlingAccess.ShowHelpFunctor = topic =>
            {
                HelpTopics.Add(topic);
                return true;
            };
            Initialize.InitProjectApplication();
        }

        /// <summary>
        /// A new folder below the temporary folder, written with backslashes as the host does.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.GetTempPath().Replace('/', '\\') + @"pa-tests\" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string LoadNewApplication(string name = "App")
        {
            string folder = NewFolder() + @"\" + name;
            Output(() => ProjectApplicationAdapter.loadApplicationDel(folder, name));
            return folder;
        }

        public static string Write(string file, string text)
        {
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        public static int Count(TorneTec.DataAccessOperations.IRelationAccessor relation)
        {
            return relation.TopNodes.Count();
        }

        /// <summary>
        /// What the action prints: the host's state lines and its messages.
        /// </summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the action and answers the modal dialogs it opens, one answer each in turn; a
        /// dialog that no answer is left for is cancelled and fails the test.
        /// </summary>
        public static void Answer(Action action, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            Exception failure = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !answered.Contains(f));
                if (form == null)
                {
                    return;
                }
                answered.Add(form);
                try
                {
                    if (queue.Count == 0)
                    {
                        throw new InvalidOperationException("Unexpected dialog " + form.Text);
                    }
                    queue.Dequeue()(form);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            if (failure != null)
            {
                throw new InvalidOperationException("Answering a dialog failed", failure);
            }
            Assert.Empty(queue);
        }

        /// <summary>
        /// Answers a file dialog with the file.
        /// </summary>
        public static Action<Form> File(string file)
        {
            return form =>
            {
                form.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                form.Controls.OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
        }

        /// <summary>
        /// Answers a dialog with a page of type T: fills the page and presses the button.
        /// </summary>
        public static Action<Form> Page<T>(Action<T> fill, string button = "OK") where T : Control
        {
            return form =>
            {
                fill(form.Controls.OfType<T>().Single());
                Press(form, button);
            };
        }

        public static void Press(Control form, string button)
        {
            Find<Button>(form, b => b.Text == button).PerformClick();
        }

        public static void SetText(Control root, string name, string text)
        {
            root.Controls.Find(name, true).Single().Text = text;
        }

        public static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            return All(root).OfType<T>().First(match);
        }

        private static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
