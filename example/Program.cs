// Example host: does the host program's part and no more. It sets the host's functors, starts
// the plug-in, hands it a (hidden) main window and then calls what is typed, one command a line:
// a ProjectApplicationAdapter slot, else a public static CoreAdapter method, with its arguments.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardTopologyHandling;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // The help functor is the host's to set. InitProjectApplication binds the other wizard
            // functors to the core.
            Initialize.MigrateApplicationFctor = MigrateApplication;
            // The host only prints the help topic, then reports that the help was shown.
            WizardTopologyHandlingAccess.ShowHelpFunctor = topic =>
            {
                Console.WriteLine("Help: " + topic);
                return true;
            };
            Initialize.InitProjectApplication();
            // The form is never shown. Reading Handle makes WinForms create the native window, so
            // a real window handle exists while it stays hidden.
            Form mainWindow = new Form { Text = "Example host" };
            ProjectApplicationAdapter.getMainWndHandle(mainWindow.Handle.ToInt32());

            string line;
            // Input ends at end of stream, where ReadLine gives null, or on a line that is "quit"
            // with surrounding spaces.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A double-quoted token yields its inside without the quotes; any other run of
                // non-space characters is one word. For example, loadApplicationDel "C:\My App"
                // App gives three words, and "" gives an empty argument.
                string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
                // A blank line yields no words and is skipped.
                if (words.Length > 0)
                {
                    Run(words[0], words.Skip(1).ToArray());
                }
            }
        }

        /// <summary>
        /// The host's migration: loads the folder's application file and saves it back.
        /// </summary>
        private static bool MigrateApplication(string applicationFolder, string applicationName)
        {
            string file = applicationFolder + @"\Application.cfgx";
            try
            {
                // The file is loaded and saved back to the same path. The result is the save's
                // Succeeded, and an exception from either step gives false.
                return TorneTec.ConfigurationDesk.Operations.Application.Save(
                    TorneTec.ConfigurationDesk.Operations.Application.Load(file), file).Succeeded;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void Run(string command, string[] args)
        {
            // Only a public field with exactly this case-sensitive name is taken as a slot.
            FieldInfo slot = typeof(ProjectApplicationAdapter).GetField(command);
            // A slot holding null or no delegate falls through to the CoreAdapter lookup.
            Delegate slotDelegate = slot == null ? null : slot.GetValue(null) as Delegate;
            // For a slot, the delegate's Invoke method supplies the parameter list and return type
            // used below.
            MethodInfo method = slotDelegate != null ? slotDelegate.GetType().GetMethod("Invoke")
                : typeof(CoreAdapter).GetMethod(command, BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                Console.WriteLine("Unknown command: " + command);
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            // Parameters are matched by count only, so optional parameters must still be typed.
            if (parameters.Length != args.Length)
            {
                Console.WriteLine("{0} takes {1} argument(s)", command, parameters.Length);
                return;
            }
            try
            {
                // Each word is converted to its parameter type, for example "42" to an int. A type
                // that a string cannot convert to throws and lands in the catch.
                object[] values = parameters.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
                // The slot is invoked through its delegate; for a static CoreAdapter method the
                // target is null.
                object result = method.Invoke(slotDelegate, values);
                if (method.ReturnType != typeof(void))
                {
                    Print(result);
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the called code arrive wrapped by reflection, so the
                // inner message is shown. Conversion errors arrive unwrapped.
                Console.WriteLine("Error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }

        private static void Print(object result)
        {
            if (result is IResult)
            {
                Console.WriteLine(((IResult)result).Succeeded);
            }
            else if (result is IEnumerable && !(result is string))
            {
                // A string is excluded, since it would otherwise print one character per line.
                // Rows given as string arrays are printed space-separated.
                foreach (object element in (IEnumerable)result)
                {
                    Console.WriteLine(element is string[] ? String.Join(" ", (string[])element) : element);
                }
            }
            else
            {
                Console.WriteLine(result == null ? "(none)" : result);
            }
        }
    }
}
