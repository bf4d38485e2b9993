// Stand-ins for the host program's GUI side: the bridge whose delegate slots the plug-in fills
// (it prints the state that the host's project tree would show), the dialog helper, the window
// manager, the message window (one line a message on standard output) and the licence manager,
// which grants nothing. Not the real host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.GUIDataStructures;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Helpers;

namespace ProjectApplicationClrInitializer
{
    public class CoreConfigurationChangedEventArgs : EventArgs
    {
        public string appDisplayName;
        public bool EmptyDeviceTopology;
        public bool EmptyModelTopology;
        public bool EmptyHardwareTopology;
        public bool EmptyCableHarnessTopology;
        public Dictionary<object, object> BuildResultFiles;
        public IEnumerable<string> simulinkModelPaths;
        public Access access;
    }

    /// <summary>
    /// The host's bridge: the plug-in binds its functions to these slots, the host calls them.
    /// </summary>
    public static class ProjectApplicationAdapter
    {
        public static Action<string, string> loadApplicationDel;
        public static Func<bool> saveCoreApplDel;
        public static Action closeCoreApplicationDel;
        public static Action<bool, int> showPAWizard;
        public static Func<string, string, bool> migrateApplication;

        public static Func<bool> importDeviceDel;
        public static Func<bool> importDeviceXlsDel;
        public static Func<bool> exportDeviceXmlDel;
        public static Func<bool> exportDeviceXlsDel;
        public static Func<bool, bool> addDeviceDel;
        public static Func<bool> removeDeviceDel;

        public static Func<bool> exportModelXmlDel;
        public static Func<bool> replaceModelDel;
        public static Func<bool> removeModelDel;
        public static Func<bool> reloadMcdDel;
        public static Func<bool> clearMcdDel;
        public static Func<bool> isMcdEntityDel;

        public static Func<bool> exportHardwareXmlDel;
        public static Func<bool> replaceHardwareDel;
        public static Func<bool> removeHardwareDel;

        public static Func<bool> exportHarnessXmlDel;
        public static Func<bool> exportHarnessXlsDel;
        public static Func<bool> replaceHarnessDel;
        public static Func<bool> removeHarnessDel;
        public static Func<bool> calculateHarnessDel;

        public static Func<bool> showAtmConfDel;
        public static Func<bool> showBuildConf;
        public static Func<bool> showDevTop;
        public static Func<bool> showDevCon;
        public static Func<bool> showHwResTop;
        public static Func<bool> showModelTop;
        public static Func<bool> showModelCom;
        public static Func<bool> showPinsAndWiring;

        public static Action<string> setCoreApplicationNameDel;

        public static Func<IEnumerable<string[]>> getConnectedPlatformsDel;
        public static Func<IEnumerable<IObjectBase>> getConnectedPlatformsDel1;
        public static Func<Access> getPlatformAccess;
        public static Func<string, bool> checkCtxtMenuInfo;

        public static Action addFolder;
        public static Action<string> configureFolder;
        public static Action<string> removeFolder;
        public static Action refreshFolders;
        public static Action<int> getMainWndHandle;

        public static Action<string, string> downloadToHWDel;

        /// <summary>
        /// Starts the adapter with every slot empty.
        /// </summary>
        public static void InitializeProjectApplicationAdapter()
        {
            foreach (FieldInfo slot in typeof(ProjectApplicationAdapter).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                slot.SetValue(null, null);
            }
        }

        /// <summary>
        /// Shows the state as the host's project tree would: one line.
        /// </summary>
        public static void CoreTopologyChanged(CoreConfigurationChangedEventArgs e)
        {
            Console.WriteLine("State: {0} | empty: device={1} model={2} hardware={3} harness={4} | models: {5} | files: {6}",
                e.appDisplayName, e.EmptyDeviceTopology, e.EmptyModelTopology, e.EmptyHardwareTopology,
                e.EmptyCableHarnessTopology, String.Join(", ", e.simulinkModelPaths),
                String.Join(", ", e.BuildResultFiles.Select(f => f.Key + " (UserRelevant " + f.Value + ")")));
        }
    }
}

namespace TorneTec.Hbc.Data.GUIHelpers
{
    public static class DialogHelper
    {
        /// <summary>
        /// A form that hosts the specification's page with OK and Cancel; OK runs the apply
        /// function and closes the form only when its answer is ok.
        /// </summary>
        public static Form CreateModalDialog(DialogSpecification.SimpleDialogSpecification spec)
        {
            Form form = new Form { FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false };
            Control page = spec.CreatePage(form);
            Button ok = new Button { Text = "OK", Location = new Point(page.Width - 170, page.Height + 8) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(page.Width - 85, page.Height + 8) };
            ok.Click += (sender, e) =>
            {
                if (spec.Apply(form, e).IsOk)
                {
                    form.DialogResult = DialogResult.OK;
                }
            };
            form.ClientSize = new Size(page.Width, page.Height + 40);
            form.Controls.AddRange(new Control[] { page, ok, cancel });
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return form;
        }
    }
}

namespace torneTec.ConfigurationDesk.Configuration
{
    public class Configuration
    {
        public static readonly Configuration DefaultConfiguration = new Configuration();
        public readonly WindowManager WindowManager = new WindowManager();
    }

    public class WindowManager
    {
        /// <summary>
        /// Opens a plain window titled with the control's name and the hierarchy asked for.
        /// </summary>
        public Control CreateControl(string controlName, ExtendedDictionary<string, object> options)
        {
            object hierarchy;
            options.TryGetValue("Hierarchy", out hierarchy);
            Form window = new Form { Text = controlName + ": " + String.Join(" ", (IEnumerable<string>)hierarchy ?? new string[0]) };
            window.Show();
            return window;
        }
    }
}

namespace TorneTec.Hbc.Data.Helpers.Helpers
{
    public interface IMessageHandling
    {
        void Info(string messageId, params Pair<string, object>[] args);
        void CreateContext(string contextId, params object[] args);
        Pair<string, object> Arg(string name, object value);
        void PopContext(string contextId);
    }
}

namespace TorneTec.Hbc.Data.Helpers
{
    public static class MessageHandlingFactory
    {
        public static IMessageHandling GetMessageHandlingInstance(string instanceName)
        {
            return new MessageHandling(instanceName);
        }

        /// <summary>
        /// Writes each message as a line: instance, open contexts, id, key=value pairs.
        /// </summary>
        private class MessageHandling : IMessageHandling
        {
            private static readonly Stack<string> contexts = new Stack<string>();
            private readonly string instanceName;

            public MessageHandling(string instanceName)
            {
                this.instanceName = instanceName;
            }

            public void Info(string messageId, params Pair<string, object>[] args)
            {
                Console.WriteLine("Message [{0}] {1}{2} {3}", instanceName,
                    String.Concat(contexts.Reverse().Select(c => c + " > ")), messageId, String.Join(" ", args.Select(a => a.ToString())));
            }

            public void CreateContext(string contextId, params object[] args)
            {
                contexts.Push(contextId + "(" + String.Join(", ", args) + ")");
            }

            public Pair<string, object> Arg(string name, object value)
            {
                return new Pair<string, object>(name, value);
            }

            public void PopContext(string contextId)
            {
                if (contexts.Count > 0)
                {
                    contexts.Pop();
                }
            }
        }
    }
}

namespace TorneTec.Hbc.Data.Helpers.Misc
{
    /// <summary>
    /// Stand-in for the licence manager: it grants no feature, ever.
    /// </summary>
    public static class LManager
    {
        public static IDisposable Group(object owner, string feature)
        {
            return new Request();
        }

        public static bool ApplyComplex(IDisposable request)
        {
            return false;
        }

        public static bool ApplySimple(IDisposable request)
        {
            return false;
        }

        private class Request : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
