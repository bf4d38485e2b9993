using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.DataAccessOperations;
using TorneTec.DataAccessOperations;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.GUIHelpers;
using TorneTec.Hbc.Data.Helpers;
using TorneTec.Hbc.Data.Helpers.Helpers;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.ConfigurationDesk.DataAccess;
using TorneTec.ConfigurationDesk.Operations;
using System.IO;
namespace torneTec.ConfigurationDesk.ProjectApplication
{
    public class CoreAdapter
    {
        #region Dependencies

        #endregion

        #region Attributes
        /// <summary>
        /// Variable that stores the application opened
        /// </summary>
        private static Access application;
        /// <summary>
        /// Full path of the application file. LoadApplication sets it to the given folder plus
        /// \Application.cfgx, and SaveApplication writes to whatever path it holds at that time.
        /// </summary>
        private static string path;

        /// <summary>
        /// Relation accessors for the four topologies of the open application. LoadApplication
        /// fills all four and subscribes TopologyEventHandler to each of them. Every snapshot marks
        /// a topology as empty when its accessor has no top nodes, so all four must be set before
        /// any snapshot is built.
        /// </summary>
        private static IRelationAccessor relDeviceBlocks;
        private static IRelationAccessor relModels;
        private static IRelationAccessor relHardwareSystems;
        private static IRelationAccessor relCableHarness;

        /// <summary>
        /// Native handle of the host main window, as passed to SetAppWindow; it is only stored and
        /// returned here.
        /// </summary>
        private static IntPtr appWindow;
        /// <summary>
        /// Maps a resource's RelativePath entry to its UserRelevant entry. There is one shared
        /// instance: every rebuild clears and refills it in place, and every snapshot's
        /// BuildResultFiles refers to this same object. A snapshot handed out earlier therefore
        /// shows the contents of later rebuilds.
        /// </summary>
        private static Dictionary<object, object> bRFDict = new Dictionary<object, object>();

        private static object associatedResources = null;
        /// <summary>
        /// The lambda that LoadApplication subscribes to the application's transaction Changed
        /// event. CloseApplication unsubscribes exactly this instance, so the field must still hold
        /// it at close time. A second LoadApplication without a CloseApplication in between
        /// replaces the stored instance.
        /// </summary>
        private static Action<Access, TransactionAspect.TransactionEndEventArgs> accessChangedHandler;
        #endregion

        #region Properties
        /// <summary>
        /// The core capsule needs to be able to communicate the after effects of these operations and retrieve necessary information about the current state.
        /// Taking delegation by injection, this is a straightforward and clean way out.
        /// </summary>
        public static IRelationAccessor RelDeviceBlocks
        {
            get { return CoreAdapter.relDeviceBlocks; }
            set { relDeviceBlocks = value; }
        }

        /// <summary>
        /// Set by LoadApplication from the Models relation; its top nodes decide the
        /// EmptyModelTopology flag in every snapshot.
        /// </summary>
        public static IRelationAccessor RelModels
        {
            get { return CoreAdapter.relModels; }
            set { relModels = value; }
        }


        /// <summary>
        /// Set by LoadApplication from the HardwareSystems relation; its top nodes decide
        /// EmptyHardwareTopology.
        /// </summary>
        public static IRelationAccessor RelHardwareSystems
        {
            get { return CoreAdapter.relHardwareSystems; }
            set { relHardwareSystems = value; }
        }

        /// <summary>
        /// LoadApplication obtains this accessor from the Links relation and, unlike the other
        /// three, passes an extra numeric argument. Its top nodes decide EmptyCableHarnessTopology.
        /// </summary>
        public static IRelationAccessor RelCableHarness
        {
            get { return CoreAdapter.relCableHarness; }
            set { relCableHarness = value; }
        }

        /// <summary>
        /// The open data model. It is null before LoadApplication and after CloseApplication. Most
        /// members dereference it without a check, so calling them in those states throws
        /// NullReferenceException.
        /// </summary>
        public static Access Application
        {
            get { return application; }
            set { CoreAdapter.application = value; }
        }

        /// <summary>
        /// Writable from outside. LoadApplication derives it from the folder, so assigning it
        /// directly changes the file SaveApplication writes to.
        /// </summary>
        public static string Path
        {
            get { return CoreAdapter.path; }
            set { CoreAdapter.path = value; }
        }

        /// <summary>
        /// Backed by the same field that GetAppWindow and SetAppWindow use, so the property and the
        /// two methods can be used interchangeably.
        /// </summary>
        public static IntPtr AppWindow
        {
            get { return CoreAdapter.appWindow; }
            set { CoreAdapter.appWindow = value; }
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// Returns the handle of ConfigurationDesk application window
        /// </summary>
        /// <returns>xDeskMainWnd</returns>
        public static IntPtr GetAppWindow()
        {
            return CoreAdapter.appWindow;
        }

        /// <summary>
        /// Sets the handle of ConfigurationDesk application window
        /// </summary>
        /// <param name="xDeskMainWnd"></param>
        public static void SetAppWindow(int xDeskMainWnd)
        {
            // The handle arrives as a 32-bit int. new IntPtr(int) sign-extends in a 64-bit
            // process, so a negative int becomes a negative pointer-sized value.
            AppWindow = new IntPtr(xDeskMainWnd);
        }

        #region EventHandling
        /// <summary>
        /// Event handler that takes care of any topology change method called. When this handler is invoked
        /// it means that the topology has changed and that the changed event sends the flags of which topologies
        /// one of the topologies are NOT empty. We need boolean information of all topologies to enable/disable contextmenus.
        /// This method creates a CoreConfigurationChangedEventArgs from the CoreInterface and invokes the CoreTopologyChanged
        /// method from ProjectApplicationAdapter.
        /// </summary>
        /// <param name="sender">specifies the sender i.e of type IForest<IObjectBase>.</param>
        /// <param name="eA">provides information about the changes that have been made to the topology (ForestChangedEventArgs<IObjectBase>).</param>
        public static void TopologyEventHandler(IForest<IObjectBase> sender, ForestChangedEventArgs<IObjectBase> eA)
        {
            // Builds a fresh snapshot for every Changed event from any of the four relations.
            // Neither sender nor eA is consulted, so all four topologies are queried again
            // whichever one actually changed.
            ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();

            // Every read of the model, from the display name to the model source URLs, happens
            // inside this one read transaction.
            using (TransactionHelper.CreateReadTransactionSafe(Application))
            {
                e.appDisplayName = Application.MetaInfoAspect.Name;
                // True when the accessor has no top nodes; Any() stops at the first node it finds,
                // so a large topology costs only one step here.
                e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                e.EmptyModelTopology = !RelModels.TopNodes.Any();
                e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                // Passes the shared dictionary itself, not a copy, so the snapshot shows whatever
                // the most recent rebuild put into it.
                e.BuildResultFiles = bRFDict;
                e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                e.access = Application;
            }
            // Called after the using block, so the read transaction has already been disposed when
            // listeners react to the snapshot.
            ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
        }

        /// <summary>
        /// Runs for every transaction end on the application. The lambda in LoadApplication
        /// marshals it to the thread that loaded the application whenever the event is raised
        /// elsewhere. It builds the same snapshot as TopologyEventHandler. When the event carries
        /// meta-info data, it first gives that data a chance to rebuild the path dictionary, and
        /// then notifies the adapter.
        /// </summary>
        private static void AccessEventHandler(Access sender, TransactionAspect.TransactionEndEventArgs eA)
        {
            ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();

            using (TransactionHelper.CreateReadTransactionSafe(Application))
            {
                e.appDisplayName = Application.MetaInfoAspect.Name;
                e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                e.EmptyModelTopology = !RelModels.TopNodes.Any();
                e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                e.BuildResultFiles = bRFDict;
                e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                e.access = Application;
            }
            // eA.MetaInfoAspect holds the meta-info change arguments. When they are present, they
            // decide whether the dictionary is rebuilt; when they are null, the snapshot keeps the
            // dictionary as it was.
            if (eA.MetaInfoAspect != null)
            {
                AssociatedResourcesEventHandler(sender, eA.MetaInfoAspect, e);
            }

            // The notification comes after the optional rebuild, so the snapshot's
            // BuildResultFiles already holds the refreshed entries.
            ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
        }

        /// <summary>
        /// Rebuilds the shared dictionary from the associated resources of acc, but only when the
        /// arguments report a change to them. Unlike UpdateAssociatedResources, it takes every
        /// resource that has a RelativePath entry, custom folders included. As a result, the
        /// dictionary contents depend on which of the two methods rebuilt it last.
        /// </summary>
        public static void AssociatedResourcesEventHandler(Access acc, MetaInfoAspect.EventArgs eA, ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs e)
        {
            if (!eA.AssociatedResourcesChanged)
            {
                // No change reported: both the dictionary and e.BuildResultFiles are left
                // untouched.
                return;
            }

            // Cleared in place rather than replaced, because snapshots already hold a reference to
            // this instance.
            bRFDict.Clear();
            MetaInfoAspect metaInfoAspect = acc.MetaInfoAspect;
            string key, value;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                // Resources without a RelativePath entry are skipped. For the others, UserRelevant
                // is read without first checking that the entry exists.
                if (metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "RelativePath"))
                {
                    key = metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath");
                    value = metaInfoAspect.GetAttachedAssociatedResourceData(resource, "UserRelevant");
                    // Resources sharing a relative path, such as a folder added twice, give one
                    // entry.
                    bRFDict[key] = value;
                }
            }
            e.BuildResultFiles = bRFDict;
        }


        /// <summary>
        /// Rebuilds the shared dictionary from the resources that carry a BuildResult, VEcuFiles or
        /// WindowConfiguration entry, keyed by RelativePath. It is called before each hand-built
        /// snapshot in LoadApplication and in the custom-folder methods. Those snapshots therefore
        /// list only these resources and leave out custom folders.
        /// </summary>
        private static void UpdateAssociatedResources()
        {
            bRFDict.Clear();
            MetaInfoAspect metaInfoAspect = Application.MetaInfoAspect;
            string key, value;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                // A WindowConfiguration resource qualifies. The resource LoadApplication adds to a
                // new application therefore always appears, with key WindowConfiguration.xml and
                // value False.
                if (metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "BuildResult")
                    || metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "VEcuFiles")
                    || metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "WindowConfiguration"))
                {
                    key = metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath");
                    value = metaInfoAspect.GetAttachedAssociatedResourceData(resource, "UserRelevant");
                    // Add, unlike the indexer used in AssociatedResourcesEventHandler, throws
                    // ArgumentException when two qualifying resources share a relative path, and
                    // ArgumentNullException for a null key. The exception propagates to the caller
                    // and leaves the dictionary partly filled.
                    bRFDict.Add(key, value);
                }
            }
        }



        public static void BuildResultEventHandler(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericEventArgs gEA)
        {
        }

        #endregion


        #region Core Operations

        /// <summary>
        /// Opens the application stored in appPath, or creates, tags and saves a new one there. It
        /// then sets the display name and base directory, looks up the four topology relations,
        /// subscribes the change handlers and sends an initial snapshot. It must finish before any
        /// member that uses Application or the relation accessors. The file name is appended with a
        /// backslash, so C:\Proj\App gives C:\Proj\App\Application.cfgx.
        /// </summary>
        public static void LoadApplication(string appPath, string appDisplayName)
        {
            Path = appPath + @"\Application.cfgx";
            if (File.Exists(Path))
            {
                // An existing file is loaded as it is. It is not checked for a WindowConfiguration
                // resource, and nothing is saved on this branch.
                Application = TorneTec.ConfigurationDesk.Operations.Application.Load(Path);
            }
            else
            {
                // A new application starts from Create. The scan below adds the window
                // configuration resource only when no resource of the created application already
                // carries that entry.
                Application = TorneTec.ConfigurationDesk.Operations.Application.Create();
                bool winConfig = false;
                foreach (var resource in Application.MetaInfoAspect.AssociatedResources)
                {
                    // |= accumulates over every resource, so one match anywhere is enough; with no
                    // resources at all, winConfig stays false.
                    winConfig |= Application.MetaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "WindowConfiguration");
                }
                if (!winConfig)
                {
                    // The three entries are what UpdateAssociatedResources reads later: the
                    // WindowConfiguration tag qualifies the resource, RelativePath becomes the key
                    // and UserRelevant becomes the value.
                    var resource = Application.MetaInfoAspect.AddAssociatedResource();
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "WindowConfiguration", "True");
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "RelativePath", "WindowConfiguration.xml");
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "UserRelevant", "False");
                }
                // FileInfo reports IsReadOnly as true when the file does not exist yet, so the
                // check is skipped for a missing file: a freshly created application is saved
                // straight away unless a read-only file already sits at that path.
                var info = new FileInfo(Path);
                if (!info.Exists || !info.IsReadOnly)
                {
                    // Save runs under a read transaction, the same way SaveApplication does it.
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        TorneTec.ConfigurationDesk.Operations.Application.Save(Application, Path);
                    }

                }
            }

            // Name and BaseDirectory must be current before the snapshot below. The custom-folder
            // methods also resolve every stored relative path against BaseDirectory.
            Application.MetaInfoAspect.Name = appDisplayName;
            Application.MetaInfoAspect.BaseDirectory = appPath;

            using (TransactionHelper.CreateWriteTransaction(Application, "setting_metainfoaspect_information"))
            {
                Application.MetaInfoAspect.Name = appDisplayName;
                Application.MetaInfoAspect.BaseDirectory = appPath;
            }

            // Relations are looked up by name on the data aspect. The harness accessor comes from
            // the Links relation with an extra argument.
            RelDeviceBlocks = Application.DataAspect.GetRelationAccessor("DeviceBlocks");
            RelModels = Application.DataAspect.GetRelationAccessor("Models");
            RelHardwareSystems = Application.DataAspect.GetRelationAccessor("HardwareSystems");
            RelCableHarness = Application.DataAspect.GetRelationAccessor("Links", 4);
            // Each relation's Changed event calls TopologyEventHandler directly, on whichever
            // thread raises it. Only the transaction handler below is marshalled.
            RelDeviceBlocks.Changed += TopologyEventHandler;
            RelModels.Changed += TopologyEventHandler;
            RelHardwareSystems.Changed += TopologyEventHandler;
            RelCableHarness.Changed += TopologyEventHandler;

            // This control is needed for the Invoke later to have a valid handle
            var ctrl = new Control();
            // The control's handle is created now, on the thread running LoadApplication, which
            // ties InvokeRequired and BeginInvoke to that thread. The lambda below captures ctrl,
            // so the control stays alive for as long as the handler stays subscribed.
            ctrl.CreateControl();
            // Kept so that CloseApplication can detach this handler.
            Application.TransactionAspect.Changed += accessChangedHandler = (acc, eA) =>
            {
                // When the transaction ends on another thread, BeginInvoke posts
                // AccessEventHandler to the control's thread and returns without waiting. On the
                // control's own thread, the handler runs synchronously.
                if (ctrl.InvokeRequired)
                {
                    // The Functor wraps the call as a delegate that BeginInvoke can post; its null
                    // result is discarded.
                    ctrl.BeginInvoke(new Functor<object>(() => { AccessEventHandler(acc, eA); return null; }));
                }
                else
                {
                    AccessEventHandler(acc, eA);
                }
            };

            {  //force remaining CommandActions to be enabled / disabled, when an applicationdata is loaded, -> form is already loaded
                // Built by hand because no event has fired yet for the data just loaded or
                // created.
                var e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    e.appDisplayName = Application.MetaInfoAspect.Name;
                    e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                    e.EmptyModelTopology = !RelModels.TopNodes.Any();
                    e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                    e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                    e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                    e.access = Application;
                }
                // Here the dictionary is rebuilt after the read transaction, directly from
                // Application.MetaInfoAspect, and is only then attached to the snapshot.
                UpdateAssociatedResources();
                e.BuildResultFiles = bRFDict;
                ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
            }
        }

        public static void CreateApplication(string path)
        {
        }

        /// <summary>
        /// Saves the open application to Path and reports only whether the save succeeded; a failed
        /// save produces no message here.
        /// </summary>
        public static bool SaveApplication()
        {
            using (TransactionHelper.CreateReadTransaction(Application))
            {
                IResult res = TorneTec.ConfigurationDesk.Operations.Application.Save(Application, Path);
                return res.Succeeded;
            }
        }

        /// <summary>
        /// Undoes LoadApplication in reverse order: it detaches the four relation handlers and the
        /// transaction handler, releases the application and clears the static reference. The
        /// relation accessor properties and the path dictionary keep their old contents until the
        /// next LoadApplication.
        /// </summary>
        public static void CloseApplication()
        {
            RelDeviceBlocks.Changed -= TopologyEventHandler;
            RelModels.Changed -= TopologyEventHandler;
            RelHardwareSystems.Changed -= TopologyEventHandler;
            RelCableHarness.Changed -= TopologyEventHandler;
            // Removal works only because the field holds the very delegate instance that was
            // added; a newly built lambda with the same body would not match.
            Application.TransactionAspect.Changed -= accessChangedHandler;

            // The handlers are already detached, so events raised while the application is
            // released no longer reach this class.
            TorneTec.ConfigurationDesk.Operations.Application.Release(Application);

            Application = null;
        }

        /// <summary>
        /// Sets the name outside any write transaction and sends no snapshot, so listeners learn of
        /// the new name only with the next event.
        /// </summary>
        public static void SetCoreApplicationName(string applicationDisplayName)
        {
            Application.MetaInfoAspect.Name = applicationDisplayName;
        }

        #endregion


        #region Custom Folders

        /// <summary>
        /// Lets the user pick a folder through AddFolderDialog and creates it on disk if needed. It
        /// registers the folder as a non-recursive custom-folder resource with an empty filter,
        /// opens ConfigureFolder for it and then sends a snapshot. Any exception after the dialog
        /// closes with OK is swallowed without a message, from directory creation to notification.
        /// Whatever resource entries were attached before the exception remain.
        /// </summary>
        public static void AddFolder()
        {
            torneTec.ConfigurationDesk.ProjectApplication.AddFolder.AddFolderDialog diag =
                new torneTec.ConfigurationDesk.ProjectApplication.AddFolder.AddFolderDialog(Application.MetaInfoAspect.BaseDirectory, Application.MetaInfoAspect.Name);
            diag.SetShowHelpFunctor(torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ShowHelpFunctor);
            if (diag.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Directory.CreateDirectory does nothing when the folder already exists. It
                    // throws for invalid paths or missing permissions, and that exception ends in
                    // the empty catch below.
                    Directory.CreateDirectory(diag.SelectedFolder);
                    // The path is stored relative to the base directory. A folder on another
                    // drive, such as D:\Data against C:\Proj\App, gives an empty string because
                    // RelativePath finds no common root.
                    string relPath = RelativePath(Application.MetaInfoAspect.BaseDirectory, diag.SelectedFolder);
                    var resource = Application.MetaInfoAspect.AddAssociatedResource();
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "CustomFolder", "True");
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "RelativePath", relPath);
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsFolder", "True");
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsRecursive", "False");
                    Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "FileFilter", "");
                    // ConfigureFolder looks the resource up again by this relative path, so its
                    // dialog opens for the entry just added. Every other custom folder with the
                    // same path, compared case-insensitively, also gets a dialog.
                    ConfigureFolder(relPath);

                    //force refresh of custom folders in context / treeview
                    var e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();
                    // This is the second notification: ConfigureFolder has already sent one, and
                    // this one follows any changes made in its dialog.
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        e.appDisplayName = Application.MetaInfoAspect.Name;
                        e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                        e.EmptyModelTopology = !RelModels.TopNodes.Any();
                        e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                        e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                        e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                        e.access = Application;
                    }
                    UpdateAssociatedResources();
                    e.BuildResultFiles = bRFDict;
                    ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Walks every directory below folderPath depth-first, not including folderPath itself.
        /// Each directory becomes a recursive custom-folder resource with the given filter: an
        /// existing entry with the same relative path is updated, otherwise a new one is added.
        /// Each call has its own try/catch. An exception while listing or tagging inside one
        /// subfolder ends only that subfolder's walk, and the caller's loop moves on to the next
        /// sibling.
        /// </summary>
        public static void RecursiveAddFolders(string folderPath, string fileFilter)
        {
            try
            {
                foreach (var subFolder in Directory.GetDirectories(folderPath))
                {
                    string relPath = RelativePath(Application.MetaInfoAspect.BaseDirectory, subFolder);
                    // The lookup compares RelativePath case-insensitively, so a stored entry
                    // Data\Logs matches a directory found as data\logs.
                    object ar = GetCustomFolderFromAssociatedResource(relPath);
                    if (ar == null)
                    {
                        var resource = Application.MetaInfoAspect.AddAssociatedResource();
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "CustomFolder", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "RelativePath", relPath);
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsFolder", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsRecursive", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "FileFilter", fileFilter);
                    }
                    else
                    {
                        // The existing resource gets the same five entries as a new one, attached
                        // again with this walk's values, so both branches end with IsRecursive
                        // True and the caller's filter.
                        Application.MetaInfoAspect.AttachAssociatedResourceData(ar, "CustomFolder", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(ar, "RelativePath", relPath);
                        Application.MetaInfoAspect.AttachAssociatedResourceData(ar, "IsFolder", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(ar, "IsRecursive", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(ar, "FileFilter", fileFilter);
                    }

                    // Recursion happens after tagging, so each parent is registered before its
                    // children; every directory level adds one stack frame.
                    RecursiveAddFolders(subFolder, fileFilter);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns the first resource that is a custom folder, has IsFolder True and has a
        /// RelativePath equal to relPath ignoring case; returns null when none matches. Only
        /// CustomFolder is checked for existence, so RelativePath and IsFolder are read without
        /// that check.
        /// </summary>
        private static object GetCustomFolderFromAssociatedResource(string relPath)
        {
            MetaInfoAspect metaInfoAspect = Application.MetaInfoAspect;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                if (metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "CustomFolder") &&
                    String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath"), relPath, true) == 0 &&
                    String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "IsFolder"), "True", true) == 0)
                {
                    return resource;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles every custom-folder resource whose relative path equals folderPath, ignoring
        /// case. For each one it shows ConfigureFolderDialog, pre-filled with the stored filter and
        /// recursion flag, and on OK rewrites the resource from the dialog. When subfolders are
        /// requested, the whole tree below the chosen folder is registered with the same filter. A
        /// snapshot is sent afterwards, whether or not anything matched and whether or not a dialog
        /// was cancelled.
        /// </summary>
        public static void ConfigureFolder(string folderPath)
        {
            MetaInfoAspect metaInfoAspect = Application.MetaInfoAspect;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                if (metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "CustomFolder") &&
                    String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath"), folderPath, true) == 0 &&
                    String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "IsFolder"), "True", true) == 0)
                {
                    // Boolean.Parse accepts True or False in any case, with surrounding
                    // whitespace, and throws for anything else. Within this class, IsRecursive is
                    // only ever written as True, False or bool.ToString() output.
                    torneTec.ConfigurationDesk.ProjectApplication.AddFolder.ConfigureFolderDialog diag =
                        new torneTec.ConfigurationDesk.ProjectApplication.AddFolder.ConfigureFolderDialog(Application.MetaInfoAspect.BaseDirectory, folderPath, metaInfoAspect.GetAttachedAssociatedResourceData(resource, "FileFilter"), Boolean.Parse(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "IsRecursive")));
                    diag.SetShowHelpFunctor(torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ShowHelpFunctor);
                    if (diag.ShowDialog() == DialogResult.OK)
                    {
                        // The dialog returns an absolute path, which is converted back to a
                        // base-relative one before it is stored. folderPath itself is not reused,
                        // so choosing a different folder in the dialog moves the entry there.
                        string relPath = RelativePath(Application.MetaInfoAspect.BaseDirectory, diag.SelectedFolderPath);
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "CustomFolder", "True");
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "RelativePath", relPath);
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsFolder", "True");
                        // bool.ToString() yields True or False, the spellings that the
                        // case-insensitive comparisons and Boolean.Parse in this class accept.
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "IsRecursive", diag.ShowSubFolder.ToString());
                        Application.MetaInfoAspect.AttachAssociatedResourceData(resource, "FileFilter", diag.FileFilter);
                        if (diag.ShowSubFolder)
                        {
                            // The walk starts at the absolute path from the dialog and covers only
                            // its subfolders; the configured folder keeps its own entry, written
                            // above.
                            RecursiveAddFolders(diag.SelectedFolderPath, diag.FileFilter);
                        }
                    }
                }
            }

            //force refresh of custom folders in context / treeview
            {
                var e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    e.appDisplayName = Application.MetaInfoAspect.Name;
                    e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                    e.EmptyModelTopology = !RelModels.TopNodes.Any();
                    e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                    e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                    e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                    e.access = Application;
                }
                UpdateAssociatedResources();
                e.BuildResultFiles = bRFDict;
                ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
            }
        }

        /// <summary>
        /// Removes every custom-folder resource at exactly folderPath, compared case-insensitively.
        /// It also removes every resource of any kind whose RelativePath lies at or below
        /// folderPath according to IsPartOfPath, which compares case-sensitively. With folderPath
        /// Data, the entries Data, Data\Logs and Data\Logs\Old are removed, while DataSet stays
        /// because parts are compared whole, and data\Logs stays because of the case. A snapshot
        /// follows.
        /// </summary>
        public static void RemoveFolder(string folderPath)
        {
            MetaInfoAspect metaInfoAspect = Application.MetaInfoAspect;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                if ((metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "CustomFolder") &&
                    (String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath"), folderPath, true) == 0)) ||
                    IsPartOfPath(folderPath, metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath")))
                {
                    metaInfoAspect.RemoveAssociatedResource(resource);
                }
            }
            //force refresh of custom folders in context / treeview
            {
                var e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    e.appDisplayName = Application.MetaInfoAspect.Name;
                    e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                    e.EmptyModelTopology = !RelModels.TopNodes.Any();
                    e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                    e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                    e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                    e.access = Application;
                }
                UpdateAssociatedResources();
                e.BuildResultFiles = bRFDict;
                ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
            }
        }

        /// <summary>
        /// Walks the disk again below every custom folder whose IsRecursive is True, compared
        /// case-insensitively, and registers subfolders created since then with that folder's
        /// filter. RecursiveAddFolders only adds or updates entries, so resources for folders that
        /// no longer exist on disk remain. A snapshot is sent at the end.
        /// </summary>
        public static void RefreshCustomFolders()
        {
            MetaInfoAspect metaInfoAspect = Application.MetaInfoAspect;
            foreach (var resource in metaInfoAspect.AssociatedResources)
            {
                if (metaInfoAspect.HasAttachedAssociatedResourceDataKey(resource, "CustomFolder") &&
                    String.Compare(metaInfoAspect.GetAttachedAssociatedResourceData(resource, "IsRecursive"), "True", true) == 0)
                {
                    // This local path hides the static field of the same name inside this block.
                    // It is the base directory, a backslash and the stored relative path. For
                    // example, C:\Proj\App plus ..\Shared gives C:\Proj\App\..\Shared, which the
                    // file system resolves to C:\Proj\Shared.
                    string path = metaInfoAspect.BaseDirectory + @"\" + metaInfoAspect.GetAttachedAssociatedResourceData(resource, "RelativePath");
                    RecursiveAddFolders(path, metaInfoAspect.GetAttachedAssociatedResourceData(resource, "FileFilter"));
                }
            }

            //force refresh of custom folders in context / treeview
            {
                var e = new ProjectApplicationClrInitializer.CoreConfigurationChangedEventArgs();
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    e.appDisplayName = Application.MetaInfoAspect.Name;
                    e.EmptyDeviceTopology = !RelDeviceBlocks.TopNodes.Any();
                    e.EmptyModelTopology = !RelModels.TopNodes.Any();
                    e.EmptyHardwareTopology = !RelHardwareSystems.TopNodes.Any();
                    e.EmptyCableHarnessTopology = !RelCableHarness.TopNodes.Any();
                    e.simulinkModelPaths = Model.GetExternalSourceUrlsFromModels(Application);
                    e.access = Application;
                }
                UpdateAssociatedResources();
                e.BuildResultFiles = bRFDict;
                ProjectApplicationClrInitializer.ProjectApplicationAdapter.CoreTopologyChanged(e);
            }
        }

        /// <summary>
        /// True when every backslash-separated part of sourcePath equals the part at the same
        /// position in pathToCheck, in order and case-sensitively; that is, sourcePath is
        /// pathToCheck itself or one of its ancestors. Data\Logs against Data\Logs\Old gives true,
        /// while against Data\Log or data\Logs it gives false. A sourcePath with more parts than
        /// pathToCheck returns false at once. Forward slashes are not separators here.
        /// </summary>
        private static bool IsPartOfPath(string sourcePath, string pathToCheck)
        {
            string[] sourcePathParts = sourcePath.Split('\\');
            string[] pathToCheckParts = pathToCheck.Split('\\');

            if (sourcePathParts.Count() > pathToCheckParts.Count())
            {
                return false;
            }

            // Split always returns at least one part, so the loop runs at least once and result is
            // true whenever the loop finishes without a mismatch. An empty sourcePath therefore
            // matches only paths whose first part is empty, such as the empty string or \x.
            bool result = false;
            for (int i = 0; i < sourcePathParts.Count(); i++)
            {
                // String.Compare without an ignore-case argument uses the current culture and
                // distinguishes case.
                if (String.Compare(sourcePathParts[i], pathToCheckParts[i]) == 0)
                {
                    result = true;
                }
                else
                {
                    return false;
                }
            }
            return result;
        }

        #endregion

        #region Device Operations

        /// <summary>
        /// Imports an application data file into the access that the meta info relates as
        /// DataModel, inside a write transaction named import_application_data. It returns the
        /// import's result, or Result.Error when opening the file or importing throws; both kinds
        /// of failure are reported as GenericApplicationDataImportFailed. The device, hardware and
        /// harness wizards, and AddModel's model-file branch, all import through this method.
        /// </summary>
        public static IResult GenericImport(string fPath)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            IResult res = Result.Error;
            Stream stream = null;
            // The DataModel access is looked up before the try, so an exception there propagates
            // to the caller instead of being reported.
            Access acc = Application.MetaInfoAspect.GetRelatedAccess("DataModel");
            try
            {
                // File.OpenRead throws for a missing, locked or unreadable file; the catch turns
                // that into a message and leaves res at Result.Error.
                stream = File.OpenRead(fPath);

                // The write transaction covers only the import; the message and the close happen
                // after it has been disposed.
                using (TransactionHelper.CreateWriteTransaction(acc, "import_application_data"))
                {
                    res = ApplicationData.Import(acc, stream);
                }
                if (!res.Succeeded)
                {
                    mH.Info("GenericApplicationDataImportFailed", new Pair<string, Object>("file", fPath));
                }
                // Stream.Close may be called more than once, so the second call in finally has no
                // effect after this one.
                stream.Close();
            }
            catch (Exception)
            {
                mH.Info("GenericApplicationDataImportFailed", new Pair<string, Object>("file", fPath));
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Lets the user choose a .dtfx file and imports it into the DataModel access under a write
        /// transaction, returning whether the import succeeded. Cancelling the dialog returns false
        /// without a message.
        /// </summary>
        public static bool ImportDevice()
        {
            IResult r;
            var mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = "c:\\";
            openFileDialog1.Filter = "Device Topology File (*.dtfx)|*.dtfx|All Files (*.*)|*.*";
            openFileDialog1.Title = "Import Device Topology";
            // FilterIndex counts from 1, so 1 selects the first description/pattern pair of the
            // Filter string, the device topology files.
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // OpenFile opens the chosen file read-only. A null stream leads to
                // OpenFileForImportFailed and a false result.
                if ((myStream = openFileDialog1.OpenFile()) != null)
                {
                    Access acc = Application.MetaInfoAspect.GetRelatedAccess("DataModel");
                    // Disposing the stream closes it also when the import throws.
                    using (myStream)
                    using (TransactionHelper.CreateWriteTransaction(acc, "import_application_data"))
                    {
                        r = ApplicationData.Import(acc, myStream);
                        if (!r.Succeeded)
                        {
                            mH.Info("DeviceTopologyFileImportFailed", new Pair<string, Object>("file", openFileDialog1.FileName));
                        }
                    }
                    myStream.Close();
                    return r.Succeeded;
                }
                mH.Info("OpenFileForImportFailed", new Pair<string, Object>("file", openFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Device"));
            }
            return false;
        }
        /// <summary>
        /// Same dialog flow for .xls files, but the import reads the workbook by file name and
        /// writes into Application itself rather than into the DataModel access. The stream opened
        /// through the dialog is kept open only around the import.
        /// </summary>
        public static bool ImportDeviceXls()
        {
            IResult r;
            var mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = "c:\\";
            openFileDialog1.Filter = "Worksheet File (*.xls)|*.xls|All Files (*.*)|*.*";
            openFileDialog1.Title = "Import Device Topology";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if ((myStream = openFileDialog1.OpenFile()) != null)
                {
                    using (myStream)
                    using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
                    {
                        r = ImportExport.ImportDeviceTopologyXls(Application, openFileDialog1.FileName);
                        if (!r.Succeeded)
                        {
                            mH.Info("DeviceTopologyFileImportFailed", new Pair<string, Object>("file", openFileDialog1.FileName));
                        }
                    }
                    myStream.Close();
                    return r.Succeeded;
                }
                mH.Info("OpenFileForImportFailed", new Pair<string, Object>("file", openFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Device"));
            }
            return false;
        }

        /// <summary>
        /// Path-based worksheet import without a dialog or message; the caller gets the raw result.
        /// Because the return is inside the using block, the write transaction is disposed after
        /// the import has produced its result.
        /// </summary>
        public static IResult ImportDeviceFromXls(string path)
        {
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                return ImportExport.ImportDeviceTopologyXls(Application, path);
            }
            
        }

        /// <summary>
        /// Asks for a .dtfx target and writes the device topology into it under a read transaction.
        /// A file that cannot be opened is caught, turned into a null stream and reported as
        /// OpenFileForExportFailed. A failed export is reported as DeviceTopologyFileExportFailed.
        /// Both cases return false.
        /// </summary>
        public static bool ExportDeviceXml()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "Device Topologie File (*.dtfx)|*.dtfx";
            saveFileDialog1.Title = "Export Device Topology";

            // A blank file name is handled like a cancelled dialog: it returns false without a
            // message.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != String.Empty)
            {
                try
                {
                    // SaveFileDialog.OpenFile creates or truncates the chosen file, so an existing
                    // file is emptied before the export starts.
                    myStream = saveFileDialog1.OpenFile();
                }
                catch
                {
                    myStream = null;
                }
                if (myStream != null)
                {
                    // The stream is closed inside the read transaction, before the return disposes
                    // the transaction.
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        r = ImportExport.ExportDeviceTopology(Application, myStream);
                        if (!r.Succeeded)
                        {
                            mH.Info("DeviceTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName));
                        }
                        myStream.Close();
                        return r.Succeeded;
                    }
                }
                mH.Info("OpenFileForExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Device"));
            }
            return false;
        }

        /// <summary>
        /// Worksheet export by file name. ImportExport opens the file itself, so this method has no
        /// stream handling and no open-failure message.
        /// </summary>
        public static bool ExportDeviceXls()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            SaveFileDialog saveFileDlg = new SaveFileDialog();

            saveFileDlg.Filter = "Worksheet File (*.xls)|*.xls";
            saveFileDlg.Title = "Export Device Topology";

            if (saveFileDlg.ShowDialog() == DialogResult.OK && saveFileDlg.FileName != String.Empty)
            {
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    r = ImportExport.ExportDeviceTopologyXls(Application, saveFileDlg.FileName);
                    if (!r.Succeeded)
                    {
                        mH.Info("DeviceTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDlg.FileName));
                    }
                    return r.Succeeded;
                }
            }
            return false;
        }


        /// <summary>
        /// Shows the device wizard page in a modal dialog; its commit callback runs the selected
        /// action. replaceExisting decides whether the device topology is cleared first and which
        /// title the dialog gets. A failed clear is reported but does not stop the import that
        /// follows. The method returns true whatever the dialog result or the import outcome.
        /// </summary>
        public static bool AddDevice(bool replaceExisting)
        {
            torneTec.ProjectApplicationWizard.WizardContent.DeviceCtrl device =
                new torneTec.ProjectApplicationWizard.WizardContent.DeviceCtrl();
            var mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            DialogSpecification.SimpleDialogSpecification dialogSpec = new DialogSpecification.SimpleDialogSpecification(
                a => device, (a, e) =>
                {
                    // An invalid page yields ProblemDesc(false) and nothing is executed. A valid
                    // page always ends with ProblemDesc(true), even when clearing or importing
                    // failed, because failures are reported only as messages.
                    if (!device.PageValid)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(false);
                    }


                    //everything is ok for empty selection/topology
                    if (device.radioBtnEmptyTop.Checked)
                    {
                        // Choosing an empty topology has an effect only when replacing; when
                        // adding, this branch does nothing.
                        if (replaceExisting)
                        {
                            IResult r1 = ClearTopology("DeviceTopology");
                            if (!r1.Succeeded)
                            {
                                mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "Device"));
                            }

                        }
                    }

                    //execute wizard operations
                    if (device.radioBtnImport.Checked)
                    {
                        if (replaceExisting)
                        {
                            IResult r2 = ClearTopology("DeviceTopology");
                            if (!r2.Succeeded)
                            {
                                mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "Device"));
                            }

                        }
                        // GenericImport already reports GenericApplicationDataImportFailed, so a
                        // failed .dtfx import produces that message plus
                        // DeviceTopologyFileImportFailed.
                        IResult r3 = GenericImport(device.DtfxFilePath);
                        if (!r3.Succeeded)
                        {
                            mH.Info("DeviceTopologyFileImportFailed", new Pair<string, Object>("file", device.DtfxFilePath));
                        }
                    }
                    if (device.radioBtnImportXls.Checked)
                    {
                        if (replaceExisting)
                        {
                            IResult r4 = ClearTopology("DeviceTopology");
                            if (!r4.Succeeded)
                            {
                                mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "Device"));
                            }

                        }
                        // The worksheet import goes through the wizard's import functor, which
                        // Initialize binds to ImportDeviceFromXls.
                        IResult r5 =
                            torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.
                            ImportDeviceFromXlsFctor(device.XlsFilePath);
                        if (!r5.Succeeded)
                        {
                            mH.Info("DeviceTopologyFileImportFailed", new Pair<string, Object>("file", device.XlsFilePath));
                        }
                    }
                    return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(true);
                });
            // CreateModalDialog builds the form from the specification; the title is set
            // afterwards according to replaceExisting.
            Form aForm = DialogHelper.CreateModalDialog(dialogSpec);
            if (replaceExisting)
            {
                aForm.Text = "Replace Device";
            }
            else
            {
                aForm.Text = "Add Device";
            }
            aForm.ShowDialog();
            // The dialog result is not inspected, so callers cannot tell a cancelled dialog from a
            // completed one.
            return true;

        }

        /// <summary>
        /// Clears the device topology in its own write transaction and returns the outcome; a
        /// failure is reported with the topology name device.
        /// </summary>
        public static bool ClearDevice()
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            IResult r = ClearTopology("DeviceTopology");
            if (!r.Succeeded)
            {
                mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "device"));
            }

            return r.Succeeded;
        }

        #endregion


        #region Model Operations

        /// <summary>
        /// Same open, transaction, report and close sequence as GenericImport, but Model.ImportMtfx
        /// reads the stream. ReplaceModel uses this method for model topology files.
        /// </summary>
        public static IResult GenericModelImport(string fPath)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            IResult res = Result.Error;
            Stream stream = null;
            // As in GenericImport, a failure while looking up the DataModel access happens before
            // the try and propagates.
            Access acc = Application.MetaInfoAspect.GetRelatedAccess("DataModel");
            try
            {
                stream = File.OpenRead(fPath);

                using (TransactionHelper.CreateWriteTransaction(acc, "import_application_data"))
                {
                    res = Model.ImportMtfx(acc, stream);
                }
                if (!res.Succeeded)
                {
                    mH.Info("GenericApplicationDataImportFailed", new Pair<string, Object>("file", fPath));
                }
                stream.Close();
            }
            catch (Exception)
            {
                mH.Info("GenericApplicationDataImportFailed", new Pair<string, Object>("file", fPath));
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Same flow as ExportDeviceXml, applied to the model topology and .mtfx files.
        /// </summary>
        public static bool ExportModelXml()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "Model Topology File (*.mtfx)|*.mtfx";
            saveFileDialog1.Title = "Export Model Topology";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != String.Empty)
            {
                try
                {
                    myStream = saveFileDialog1.OpenFile();
                }
                catch
                {
                    myStream = null;
                }
                if (myStream != null)
                {
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        r = ImportExport.ExportModelTopology(Application, myStream);
                        if (!r.Succeeded)
                        {
                            mH.Info("ModelTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName));
                        }
                        myStream.Close();
                        return r.Succeeded;
                    }
                }
                mH.Info("OpenFileForExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Model"));
            }
            return false;
        }

        /// <summary>
        /// Imports a model file into Application in a write transaction. It returns both the result
        /// and the model entities the import created; callers use Second to set the init command
        /// and to analyse each model. The failure message is raised here, and AddModel and
        /// ReplaceModel add none of their own on this path.
        /// </summary>
        public static Pair<IResult, IEnumerable<IObjectBase>> ImportMdlSlx(string filePath)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Pair<IResult, IEnumerable<IObjectBase>> ret;
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                ret = Model.ImportMdl(Application, filePath);
                if (!ret.First.Succeeded)
                {
                    mH.Info("ModelTopologyImportFailed", new Pair<string, Object>("file", filePath));
                }
            }
            return ret;
        }
        /// <summary>
        /// Counterpart for communication description files through Model.LoadMcd, with the same
        /// result pair and the same failure message.
        /// </summary>
        public static Pair<IResult, IEnumerable<IObjectBase>> ImportMcd(string filePath)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Pair<IResult, IEnumerable<IObjectBase>> ret;
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                ret = Model.LoadMcd(Application, filePath);
                if (!ret.First.Succeeded)
                {
                    mH.Info("ModelTopologyImportFailed", new Pair<string, Object>("file", filePath));
                }
            }
            return ret;
        }
        /// <summary>
        /// Analyses one model and its task sources inside a write transaction, under a message
        /// context that carries the application and the model. The context is popped in finally, so
        /// it does not stay on the handler if analysis throws; the exception itself still
        /// propagates.
        /// </summary>
        public static IResult AnalyzeModel(IObjectBase model)
        {
            IResult ret;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                mH.CreateContext("AnalyzeModelTopology1",
                                                            mH.Arg("Application", Application),
                                                            mH.Arg("Model", model)
                                                            );
                try
                {
                    ret = Model.AnalyzeModelAndTaskSources(Application, model);
                }
                finally
                {
                    mH.PopContext("AnalyzeModelTopology1");
                }
            }
            return ret;
        }
        /// <summary>
        /// Runs the model and task source analysis for every Simulink model of the application,
        /// inside one write transaction and one message context. The result is whatever
        /// RunForAllSimulinkModels returns.
        /// </summary>
        public static IResult AnalyzeAllModels()
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Relation.ToProviders(Application);
            DataAccessor.IsOfRole(Application, "SimulinkModelImplementation");
            IResult ret = Result.Error;
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                mH.CreateContext("AnalyzeModelTopology4",
                                                            mH.Arg("Application", Application)
                                                            );
                try
                {
                    // The analysis is passed as a method group, so each model gets the same call
                    // that AnalyzeModel makes, without that method's per-model transaction and
                    // context.
                    ret = Model.RunForAllSimulinkModels(Application, Model.AnalyzeModelAndTaskSources);
                }
                finally
                {
                    mH.PopContext("AnalyzeModelTopology4");
                }
            }
            return ret;
        }
        /// <summary>
        /// Clears the model topology through ClearTopology and reports nothing itself.
        /// </summary>
        public static bool ClearModel()
        {
            return ClearTopology("ModelTopology").Succeeded;
        }

        /// <summary>
        /// Shows the model wizard page restricted to importing a model file. The empty, MCD and MTF
        /// choices are disabled, the model-file choice is preselected, and the virtual ECU choice
        /// is left as the page sets it. On commit, the chosen file is imported, its init command is
        /// applied and, if requested, each imported model is analysed. The dialog result is not
        /// returned.
        /// </summary>
        public static void AddModel()
        {
            // The EnableVECU entry must be a boxed bool: the cast throws InvalidCastException for
            // another type and NullReferenceException for null.
            torneTec.ProjectApplicationWizard.WizardContent.ModelCtrl model =
                new torneTec.ProjectApplicationWizard.WizardContent.ModelCtrl(
                    (bool)torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.GetGenericInformation("EnableVECU"),
                    torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ModelFileInfoFctor("MdlFileInfo"));
            model.radioBtnEmptyTop.Enabled = false;
            model.radioBtnMcd.Enabled = false;
            model.radioBtnMtf.Enabled = false;
            model.radioBtnMdl.Checked = true;

            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            DialogSpecification.SimpleDialogSpecification dialogSpec = new DialogSpecification.SimpleDialogSpecification(
                a => model, (a, e) =>
                {
                    if (!model.PageValid)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(model.PageValid);
                    }

                    IResult res = Result.Error;

                    //everything is ok for empty selection/topology
                    if (model.radioBtnEmptyTop.Checked)
                    {
                    }

                    //execute wizard operations
                    if (model.radioBtnMdl.Checked)
                    {
                        // A missing file is reported as OpenFileForImportFailed and nothing is
                        // imported; the page still commits.
                        if (File.Exists(model.MdlSlxFilePath))
                        {

                            Pair<IResult, IEnumerable<IObjectBase>> res2 = ImportMdlSlx(model.MdlSlxFilePath);

                            if (res2.First.Succeeded)
                            {
                                // The init command is applied to every model the import created,
                                // in its own write transaction and before any analysis.
                                SetModelInitializationCmd(res2.Second, model.ModelInitCmd);
                                if (model.AnalyzeModel)
                                {
                                    foreach (IObjectBase modelEntity in res2.Second)
                                    {
                                        // Each model gets its own message context around the
                                        // wizard's analysis functor, and the context is popped
                                        // even if the functor throws.
                                        mH.CreateContext("AnalyzeModelTopology2", mH.Arg("Model", modelEntity)
                                                          );
                                        try
                                        {
                                            torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.
                                                AnalyzeModelFctor(modelEntity);
                                        }
                                        finally
                                        {
                                            mH.PopContext("AnalyzeModelTopology2");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            mH.Info("OpenFileForImportFailed", new Pair<string, Object>("file", model.MdlSlxFilePath),
                                new Pair<string, Object>("topology", "model"));
                        }
                    }
                    if (model.radioBtnMcd.Checked)
                    {
                        Pair<IResult, IEnumerable<IObjectBase>> res3
                            = torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ImportMcdFctor(model.McdFilePath);
                        if (res3.First.Succeeded)
                        {
                            if (model.AnalyzeModel)
                            {
                                AnalyzeAllModels();
                            }
                        }
                        else
                        {
                            mH.Info("ModelTopologyImportFailed", new Pair<string, Object>("file", model.McdFilePath));
                        }
                    }
                    if (model.radioBtnMtf.Checked)
                    {
                        res = GenericImport(model.MtfFilePath);
                        if (res.Succeeded && model.AnalyzeModel)
                        {
                            AnalyzeAllModels();
                        }
                    }
                    if (model.radioBtnVECU.Checked)
                    {
                        // The virtual ECU file goes through the same import as a model file, but
                        // its result is ignored and no init command or analysis follows.
                        ImportMdlSlx(model.VECUFilePath);
                    }

                    // PageValid was true on entry, so this commits with success whatever the
                    // imports returned.
                    return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(model.PageValid);
                });
            Form aForm = DialogHelper.CreateModalDialog(dialogSpec);
            aForm.Text = "Add Model";

            aForm.ShowDialog();

        }

        /// <summary>
        /// Like AddModel, but with every choice enabled, and every choice first clears the model
        /// topology. Unlike the device, hardware and harness wizards, each import here runs only
        /// when the clear succeeded; otherwise ClearTopologyFailed is reported and nothing is
        /// imported. The method returns true whatever happened.
        /// </summary>
        public static bool ReplaceModel()
        {
            bool enableVECU = (bool)torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.GetGenericInformation("EnableVECU");
            torneTec.ProjectApplicationWizard.WizardContent.ModelCtrl model =
                new torneTec.ProjectApplicationWizard.WizardContent.ModelCtrl(
                    enableVECU,
                    torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ModelFileInfoFctor("MdlFileInfo"));
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            DialogSpecification.SimpleDialogSpecification dialogSpec = new DialogSpecification.SimpleDialogSpecification(
                a => model, (a, e) =>
                {
                    if (!model.PageValid)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(model.PageValid);
                    }

                    //everything is ok for empty selection/topology
                    if (model.radioBtnEmptyTop.Checked)
                    {
                        IResult res1 = ClearTopology("ModelTopology");
                        if (!res1.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "model"));
                        }

                    }

                    //execute wizard operations
                    if (model.radioBtnMdl.Checked)
                    {
                        IResult res = ClearTopology("ModelTopology");
                        if (res.Succeeded)
                        {
                            if (File.Exists(model.MdlSlxFilePath))
                            {
                                Pair<IResult, IEnumerable<IObjectBase>> res2 = ImportMdlSlx(model.MdlSlxFilePath);

                                if (res2.First.Succeeded)
                                {
                                    SetModelInitializationCmd(res2.Second, model.ModelInitCmd);
                                    if (model.AnalyzeModel)
                                    {
                                        // One message context covers the analysis of all imported
                                        // models, and each AnalyzeModel call nests its own context
                                        // and transaction inside it.
                                        mH.CreateContext("AnalyzeModelTopology3",
                                                                                    mH.Arg("Application", Application));
                                        try
                                        {
                                            foreach (IObjectBase modelEntity in res2.Second)
                                            {
                                                // res is overwritten for each model, so after the
                                                // loop it holds only the last model's result.
                                                res = AnalyzeModel(modelEntity);
                                            }
                                        }
                                        finally
                                        {
                                            mH.PopContext("AnalyzeModelTopology3");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                mH.Info("OpenFileForImportFailed", new Pair<string, Object>("file", model.MdlSlxFilePath),
                                    new Pair<string, Object>("topology", "model"));
                            }
                        }
                        else
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "model"));
                        }

                    }
                    if (model.radioBtnMcd.Checked)
                    {
                        IResult res = ClearTopology("ModelTopology");
                        if (res.Succeeded)
                        {
                            // This branch also applies the init command to the loaded models,
                            // which AddModel's MCD branch does not do.
                            Pair<IResult, IEnumerable<IObjectBase>> res2 =ImportMcd(model.McdFilePath);
                            if (res2.First.Succeeded)
                            {
                                SetModelInitializationCmd(res2.Second, model.ModelInitCmd);
                                if (model.AnalyzeModel)
                                {
                                    AnalyzeAllModels();
                                }
                            }
                            else
                            {
                                mH.Info("ModelTopologyImportFailed", new Pair<string, Object>("file", model.McdFilePath));
                            }
                        }
                        else
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "model"));
                        }
                    }
                    if (model.radioBtnMtf.Checked)
                    {
                        IResult res = ClearTopology("ModelTopology");
                        if (res.Succeeded)
                        {
                            // Model topology files go through GenericModelImport, that is
                            // Model.ImportMtfx, whereas AddModel's MTF branch calls GenericImport.
                            res = GenericModelImport(model.MtfFilePath);
                            if (res.Succeeded && model.AnalyzeModel)
                            {
                                AnalyzeAllModels();
                            }
                        }
                        else
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "model"));
                        }
                    }
                    if (model.radioBtnVECU.Checked)
                    {
                        IResult res = ClearTopology("ModelTopology");
                        if (res.Succeeded)
                        {
                            // Only the result part of the pair is kept; no init command or
                            // analysis follows for a virtual ECU file.
                            res = ImportMdlSlx(model.VECUFilePath).First;
                        }
                        else
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "model"));
                        }
                    }

                    return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(model.PageValid);
                });
            Form aForm = DialogHelper.CreateModalDialog(dialogSpec);
            aForm.Text = "Replace Model";

            aForm.ShowDialog();

            return true;
        }

        /// <summary>
        /// Reloads the application's communication description in a write transaction named
        /// reload_mcd_file. On failure it reports ModelTopologyReloadMcdFailed and returns false.
        /// The entities in the pair's second element are not examined here.
        /// </summary>
        public static bool ReloadMcd()
        {
            using (TransactionHelper.CreateWriteTransaction(Application, "reload_mcd_file"))
            {
                Pair<IResult, IEnumerable<IObjectBase>> res = Model.ReloadMcd(Application);
                if (!res.First.Succeeded)
                {
                    IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
                    mH.Info("ModelTopologyReloadMcdFailed");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clears the communication description in a write transaction named clear_mcd_file. On
        /// failure it reports ModelTopologyClearMcdFailed and returns false.
        /// </summary>
        public static bool ClearMcd()
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            using (TransactionHelper.CreateWriteTransaction(Application, "clear_mcd_file"))
            {
                IResult res = Model.ClearMcd(Application);
                if (!res.Succeeded)
                {
                    mH.Info("ModelTopologyClearMcdFailed");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Sets modelInitCmd on each given model in one write transaction and returns the result of
        /// the last call, starting from Result.Error. An empty sequence therefore returns Error.
        /// With three models where only the second fails, the result is success and one
        /// SetInitModelCmdFailed message is raised.
        /// </summary>
        public static IResult SetModelInitializationCmd(IEnumerable<IObjectBase> modelEntities, string modelInitCmd)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            IResult res;
            using (TransactionHelper.CreateWriteTransaction(Application, "import_application_data"))
            {
                res = Result.Error;
                foreach (IObjectBase modelEntity in modelEntities)
                {
                    res = Model.SetInitCommand(Application, modelEntity, modelInitCmd);
                    if (!res.Succeeded)
                    {
                        mH.Info("SetInitModelCmdFailed");
                    }
                }
                return res;
            }
        }
        #endregion

        #region Hardware Operations

        /// <summary>
        /// Same flow as ExportDeviceXml, applied to the hardware topology and .htfx files.
        /// </summary>
        public static bool ExportHardwareXml()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "Hardware Topology File (*.htfx)|*.htfx";
            saveFileDialog1.Title = "Export Hardware Topology";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != String.Empty)
            {
                try
                {
                    myStream = saveFileDialog1.OpenFile();
                }
                catch
                {
                    myStream = null;
                }
                if (myStream != null)
                {
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        r = ImportExport.ExportHardwareTopology(Application, myStream);
                        if (!r.Succeeded)
                        {
                            mH.Info("HardwareTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName));
                        }
                        myStream.Close();
                        return r.Succeeded;
                    }
                }
                mH.Info("OpenFileForExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Hardware"));
            }
            return false;
        }

        /// <summary>
        /// Fetches the platform manager's access from the product environment. A failed cast, when
        /// the entry is not an Access, is caught and yields null; a null entry also comes back as
        /// null, without an exception.
        /// </summary>
        public static Access GetPlatformAccess()
        {
            try
            {
                return (Access)ProductEnvironment.GetGenericInformation("PlatformManagerAccessInstance");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the top nodes of the platform manager's Platforms relation, read under a read
        /// transaction on that access. The caller enumerates the returned sequence after the
        /// transaction has been disposed. Errors are reported as HardwareTopologyInitFailed with
        /// the exception message and yield null, not an empty sequence.
        /// </summary>
        public static IEnumerable<IObjectBase> GetConnectedPlatformObjects()
        {
            try
            {
                Access acc = (Access)ProductEnvironment.GetGenericInformation("PlatformManagerAccessInstance");
                using (TransactionHelper.CreateReadTransactionSafe(acc))
                {
                    return acc.DataAspect.GetRelationAccessor("Platforms").TopNodes;
                }
            }
            catch (Exception e)
            {
                IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
                mH.Info("HardwareTopologyInitFailed", new Pair<string, Object>("message", e.Message));
                return null;
            }
        }

        /// <summary>
        /// Downloads the executable at pathToExecApp, relative to the base directory, to every
        /// connected platform whose IPAddress equals ip under a case-sensitive culture comparison.
        /// Each matching platform is locked through the platform synchronizer for the duration of
        /// its download. A failed download or any exception is reported as HardwareDownloadFailed
        /// with the absolute path. An ip that matches no platform does nothing and reports nothing.
        /// </summary>
        public static void DownloadAppToHw(string pathToExecApp, string ip)
        {
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            // Plain concatenation with a backslash: C:\Proj\App plus Build\App.rta gives
            // C:\Proj\App\Build\App.rta.
            string absPathToExecApp = Application.MetaInfoAspect.BaseDirectory + @"\" + pathToExecApp;
            try
            {
                Access acc = (Access)ProductEnvironment.GetGenericInformation("PlatformManagerAccessInstance");
                using (TransactionHelper.CreateReadTransactionSafe(acc))
                {
                    IEnumerable<IObjectBase> platforms = acc.DataAspect.GetRelationAccessor("Platforms").TopNodes;
                    IDataAccessor<string> ip_addr = acc.DataAspect.GetDataAccessor<string>("IPAddress");
                    foreach (IObjectBase platform in platforms)
                    {
                        if (String.Compare(ip_addr.GetValue(platform), ip) == 0)
                        {
                            // The synchronizer comes from the DefaultInstance mapper under the key
                            // PlatformSynchronizer. If that value is not IDisposable, the as
                            // operator yields null and GetPlatformHandleFunctor receives null.
                            IDataMapper<string, Object> psync = acc.DataAspect.GetDataMapper<string, Object>("DefaultInstance");
                            IDisposable psyncinst = psync.GetValue("PlatformSynchronizer") as IDisposable;
                            Functor<IObjectBase, IDisposable> getPlatformLock =
                                AccessPlatformSynchronisation.GetPlatformHandleFunctor(psyncinst);
                            // The download needs a platform handle obtained through the platform
                            // synchronizer rather than the platform object itself; it holds the
                            // platform's lock until it is disposed.
                            using (IDisposable platformlock = getPlatformLock(platform))
                            {
                                ulong downloadTime = 0;
                                Action<RealTimeApplication.DownloadProgressEventArgs> actProgressChanged
                                    = ea => { };
                                IResult r = RealTimeApplication.Download(platformlock, absPathToExecApp,
                                                                         actProgressChanged, out downloadTime);
                                if (!r.Succeeded)
                                {
                                    mH.Info("HardwareDownloadFailed", new Pair<string, Object>("file", absPathToExecApp));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mH.Info("HardwareDownloadFailed", new Pair<string, Object>("file", absPathToExecApp));
            }
        }




        /// <summary>
        /// Lists each connected platform as a row of four strings, in the order system name, board
        /// name, IP address, MAC address. On an exception it reports HardwareTopologyInitFailed and
        /// returns the rows collected so far, which may be none, rather than null.
        /// </summary>
        public static IEnumerable<string[]> GetConnectedPlatforms()
        {
            List<string[]> list = new List<string[]>();
            try
            {
                Access acc = (Access)ProductEnvironment.GetGenericInformation("PlatformManagerAccessInstance");
                using (TransactionHelper.CreateReadTransactionSafe(acc))
                {

                    IEnumerable<IObjectBase> platforms = acc.DataAspect.GetRelationAccessor("Platforms").TopNodes;
                    IDataAccessor<string> board_name = acc.DataAspect.GetDataAccessor<string>("BoardName");
                   IDataAccessor<string> system_name = acc.DataAspect.GetDataAccessor<string>("SystemName");
                    IDataAccessor<string> mac_addr = acc.DataAspect.GetDataAccessor<string>("MacAddress");
                    IDataAccessor<string> ip_addr = acc.DataAspect.GetDataAccessor<string>("IPAddress");
                    foreach (IObjectBase platform in platforms)
                    {
                        string[] elem = new string[4] { system_name.GetValue(platform),board_name.GetValue(platform),  ip_addr.GetValue(platform), mac_addr.GetValue(platform) };
                        list.Add(elem);
                    }
                    return list;
                }
            }
            catch (Exception e)
            {
                IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
                mH.Info("HardwareTopologyInitFailed", new Pair<string, Object>("message", e.Message));
                return list;
            }
        }

        /// <summary>
        /// Copies the hardware inventory of the platform whose MAC address equals macAddress,
        /// ignoring case, into the application's DataModel access; a MAC written in lower case
        /// matches the same MAC in upper case. The copy runs while a write transaction on
        /// Application and a read transaction on the platform access are both open. The two
        /// transactions are disposed in reverse order when the method returns. Without a match, it
        /// returns Result.Error.
        /// </summary>
        public static IResult CopyHWInventory(string macAddress)
        {
            Access platformAccess = (Access)ProductEnvironment.GetGenericInformation("PlatformManagerAccessInstance");
            Access targetAccess = Application.MetaInfoAspect.GetRelatedAccess("DataModel");

            using (TransactionHelper.CreateWriteTransaction(Application, "copy_hw_inventory_data"))
            {
                using (TransactionHelper.CreateReadTransaction(platformAccess))
                {
                    IEnumerable<IObjectBase> platforms = platformAccess.DataAspect.GetRelationAccessor("Platforms").TopNodes;
                    IDataAccessor<string> mac_addr = platformAccess.DataAspect.GetDataAccessor<string>("MacAddress");
                    foreach (IObjectBase platform in platforms)
                    {
                        string mac = mac_addr.GetValue(platform);
                        if (String.Compare(mac, macAddress, true) == 0)
                        {
                            return PlatformConnection.CopyInventory(platform, platformAccess, targetAccess);
                        }
                    }
                    return Result.Error;
                }
            }
        }

        /// <summary>
        /// Shows the hardware wizard page. Each choice clears the hardware topology; scanning then
        /// copies the inventory of the platform chosen by MAC, and importing reads a file through
        /// GenericImport. A failed clear is reported but does not stop the copy or the import. The
        /// method returns true whatever happened.
        /// </summary>
        public static bool ReplaceHardware()
        {
            torneTec.ProjectApplicationWizard.WizardContent.HardwareCtrl hardware =
                new torneTec.ProjectApplicationWizard.WizardContent.HardwareCtrl();
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            DialogSpecification.SimpleDialogSpecification dialogSpec = new DialogSpecification.SimpleDialogSpecification(
                a => hardware, (a, e) =>
                {
                    if (!hardware.PageValid)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(false);
                    }


                    //everything is ok for empty selection/topology
                    if (hardware.radioBtnEmpty.Checked)
                    {
                        IResult res1 = ClearTopology("HardwareTopology");
                        if (!res1.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "hardware"));
                        }

                    }

                    //execute wizard operations
                    if (hardware.radioBtnScan.Checked)
                    {
                        IResult res = ClearTopology("HardwareTopology");
                        if (!res.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "hardware"));
                        }

                        // CopyHWInventory matches the chosen MAC case-insensitively. No match
                        // yields Result.Error and the HardwareTopologyCopyInventoryFailed message.
                        res = CopyHWInventory(hardware.ChosenPlatformMAC);
                        if (!res.Succeeded)
                        {
                            mH.Info("HardwareTopologyCopyInventoryFailed");
                        }
                    }
                    if (hardware.radioBtnImport.Checked)
                    {
                        IResult res = ClearTopology("HardwareTopology");
                        if (!res.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "hardware"));
                        }

                        res = GenericImport(hardware.FilePath);
                        if (!res.Succeeded)
                        {
                            mH.Info("HardwareTopologyImportFailed", new Pair<string, Object>("file", hardware.FilePath));
                        }
                    }



                    return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(hardware.PageValid);
                });
            Form aForm = DialogHelper.CreateModalDialog(dialogSpec);
            aForm.Text = "Replace Hardware";
            aForm.ShowDialog();

            return true;
        }

        /// <summary>
        /// Clears the hardware topology and returns the outcome without a message of its own.
        /// </summary>
        public static bool RemoveHardware()
        {
            return ClearTopology("HardwareTopology").Succeeded;
        }
        #endregion


        #region Harness Operations

        /// <summary>
        /// Computes the application's external wiring in a write transaction named
        /// calculate_external_wiring, reports HarnessTopologyCalculateHarnessFailed on failure and
        /// returns the result. TryCalculateHarness and the harness wizard both go through here.
        /// </summary>
        public static IResult CalculateHarness()
        {
            IResult r;
            var mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            using (TransactionHelper.CreateWriteTransaction(Application, "calculate_external_wiring"))
            {
                r = ExternalWiring.Calculate(Application);
                if (!r.Succeeded)
                {
                    mH.Info("HarnessTopologyCalculateHarnessFailed");
                }
            }
            return r;
        }

        /// <summary>
        /// Same flow as ExportDeviceXml, applied to the external cable harness and .echx files.
        /// </summary>
        public static bool ExportHarnessXml()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            Stream myStream;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "Cable Harness File (*.echx)|*.echx";
            saveFileDialog1.Title = "Export Cable Harness";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != String.Empty)
            {
                try
                {
                    myStream = saveFileDialog1.OpenFile();
                }
                catch
                {
                    myStream = null;
                }
                if (myStream != null)
                {
                    using (TransactionHelper.CreateReadTransaction(Application))
                    {
                        r = ImportExport.ExportExternalCableHarness(Application, myStream);
                        if (!r.Succeeded)
                        {
                            mH.Info("HarnessTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName));
                        }
                        myStream.Close();
                        return r.Succeeded;
                    }
                }
                mH.Info("OpenFileForExportFailed", new Pair<string, Object>("file", saveFileDialog1.FileName),
                    new Pair<string, Object>("topology", "Harness"));
            }
            return false;
        }

        /// <summary>
        /// Worksheet export of the external wiring by file name; the open-failure handling of the
        /// stream exports does not apply here.
        /// </summary>
        public static bool ExportHarnessXls()
        {
            IResult r;
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            SaveFileDialog saveFileDlg = new SaveFileDialog();

            saveFileDlg.Filter = "Worksheet File (*.xls)|*.xls";
            saveFileDlg.Title = "Export External Cable Harness";

            if (saveFileDlg.ShowDialog() == DialogResult.OK && saveFileDlg.FileName != String.Empty)
            {
                using (TransactionHelper.CreateReadTransaction(Application))
                {
                    r = ImportExport.ExportExternalWiringXls(Application, saveFileDlg.FileName);
                    if (!r.Succeeded)
                    {
                        mH.Info("HarnessTopologyFileExportFailed", new Pair<string, Object>("file", saveFileDlg.FileName));
                    }
                    return r.Succeeded;
                }
            }
            return false;
        }

        /// <summary>
        /// Reduces CalculateHarness to a success flag; the failure message is already raised inside
        /// it.
        /// </summary>
        public static bool TryCalculateHarness()
        {
            return CalculateHarness().Succeeded;
        }

        /// <summary>
        /// Harness wizard. Each choice clears the Harness topology; generating then recalculates it
        /// through CalculateHarness, which reports its own failure, and importing reads a file
        /// through GenericImport. A failed clear is reported but does not stop what follows, and
        /// the method returns true.
        /// </summary>
        public static bool ReplaceHarness()
        {
            torneTec.ProjectApplicationWizard.WizardContent.HarnessCtrl harness =
                new torneTec.ProjectApplicationWizard.WizardContent.HarnessCtrl();
            IMessageHandling mH = MessageHandlingFactory.GetMessageHandlingInstance("Application Manager");
            DialogSpecification.SimpleDialogSpecification dialogSpec = new DialogSpecification.SimpleDialogSpecification(
                a => harness, (a, e) =>
                {
                    if (!harness.PageValid)
                    {
                        return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(false);
                    }


                    //everything is ok for empty selection/topology
                    if (harness.radioBtnEmpty.Checked)
                    {
                        IResult res1 = ClearTopology("Harness");
                        if (!res1.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "cable harness"));
                        }

                    }

                    //execute wizard operations
                    if (harness.radioBtnGenerate.Checked)
                    {
                        IResult res = ClearTopology("Harness");
                        if (!res.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "cable harness"));
                        }

                        res = CalculateHarness();
                    }

                    if (harness.radioBtnImport.Checked)
                    {
                        IResult res = ClearTopology("Harness");
                        if (!res.Succeeded)
                        {
                            mH.Info("ClearTopologyFailed", new Pair<string, Object>("topology", "cable harness"));
                        }

                        res = GenericImport(harness.FilePath);
                        if (!res.Succeeded)
                        {
                            mH.Info("HarnessTopologyFileImportFailed", new Pair<string, Object>("file", harness.FilePath));
                        }
                    }
                    return new torneTec.Common.Foundation.BasicDataStructures.Misc.ProblemDesc(harness.PageValid);
                });
            Form aForm = DialogHelper.CreateModalDialog(dialogSpec);
            aForm.Text = "Replace External Cable Harness";
            aForm.ShowDialog();

            return true;
        }

        /// <summary>
        /// Clears the cable harness and returns the outcome without a message of its own.
        /// </summary>
        public static bool RemoveHarness()
        {
            return ClearTopology("Harness").Succeeded;
        }

        #endregion


        #region The Rest

        /// <summary>
        /// Opens a new TableView window through the default configuration's window manager, showing
        /// the BuildConfiguration hierarchy in its Extended form. The Show methods below differ
        /// only in the hierarchy tuple, and each returns true without checking whether a window was
        /// created.
        /// </summary>
        public static bool ShowPostBuildOptions()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "BuildConfiguration", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }


        public static bool ShowApplicationConfiguration()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "ApplicationHandling", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTableDeviceTopology()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "DeviceTopology", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTableDeviceConnectors()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            // This hierarchy tuple has only two elements; the other views also pass a display
            // form, Extended or Flat.
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "DeviceConnectorStructure");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTableHardwareResourceTopology()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "HardwareAssembly", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTableModelTopology()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "ModelTopology", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTableModelCommunication()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "ModelCommunication", "Extended");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        public static bool ShowInTablePinsAndExternalWiring()
        {
            ExtendedDictionary<string, Object> options = new ExtendedDictionary<string, object>();
            options["OpenMode"] = NTuple<string>.Create("Create");
            // The only view here that passes Flat as the third element.
            options["Hierarchy"] = NTuple<string>.Create("Hierarchy", "ExternalWiring", "Flat");
            Configuration.Configuration.DefaultConfiguration.WindowManager.CreateControl("TableView", options);
            return true;
        }

        /// <summary>
        /// Builds a fresh, unconfigured model wizard page on each call, with the same environment
        /// flag and file-info functor as AddModel. The EnableVECU entry must be a boxed bool.
        /// </summary>
        public static Control GetModelControl()
        {
            return new torneTec.ProjectApplicationWizard.WizardContent.ModelCtrl((bool)ProductEnvironment.GetGenericInformation("EnableVECU"),
                torneTec.ProjectApplicationWizard.WizardTopologyHandling.WizardTopologyHandlingAccess.ModelFileInfoFctor("MdlFileInfo"));
        }

        /// <summary>
        /// Appends |ProjectApplication to infoString, so MyMenu becomes MyMenu|ProjectApplication,
        /// and asks LManager whether the complex check for that group passes. A failing check
        /// reports InformationMissing through the AccessSupport handler and returns false. The
        /// group object is disposed on return in both cases.
        /// </summary>
        public static bool CheckCtxtMenuInfo(string infoString)
        {
            string finalLocString = infoString + "|ProjectApplication";
            using (IDisposable enabledState = LManager.Group(null, finalLocString))
            {
                if (!LManager.ApplyComplex(enabledState))
                {
                    MessageHandlingFactory.GetMessageHandlingInstance("AccessSupport").Info("InformationMissing");
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Builds the same group key but uses the simple check, reports nothing and returns the
        /// check's result directly.
        /// </summary>
        public static bool CheckModelFileInfo(string infoString)
        {
            string finalLocString = infoString + "|ProjectApplication";
            using (IDisposable enabledState = LManager.Group(null, finalLocString))
            {
                return LManager.ApplySimple(enabledState);
            }
        }

        /// <summary>
        /// Maps one of four exact, case-sensitive names to its removal operation, each in its own
        /// named write transaction: ModelTopology, DeviceTopology, HardwareTopology and Harness.
        /// Any other name, such as device or CableHarness, opens no transaction and returns
        /// Result.Error.
        /// </summary>
        public static IResult ClearTopology(string topology)
        {
            switch (topology)
            {
                case "ModelTopology":
                    using (TransactionHelper.CreateWriteTransaction(Application, "clear_model_topology"))
                    {
                        return TorneTec.ConfigurationDesk.Operations.Application.RemoveModelTopology(Application);
                    }
                case "DeviceTopology":
                    using (TransactionHelper.CreateWriteTransaction(Application, "clear_device_topology"))
                    {
                        return TorneTec.ConfigurationDesk.Operations.Application.RemoveDeviceTopology(Application);
                    }
                case "HardwareTopology":
                    using (TransactionHelper.CreateWriteTransaction(Application, "clear_hardware_topology"))
                    {
                        return TorneTec.ConfigurationDesk.Operations.Application.RemoveHardwareTopology(Application);
                    }
                case "Harness":
                    using (TransactionHelper.CreateWriteTransaction(Application, "clear_harness_topology"))
                    {
                        return TorneTec.ConfigurationDesk.Operations.Application.RemoveExternalCableHarness(Application);
                    }
            }
            return Result.Error;
        }

        /// <summary>
        /// True when the first executable application has a non-empty absolute or relative
        /// communication description URL. The accessors are fetched before the read transaction.
        /// First() throws InvalidOperationException when the application has no executable
        /// application node.
        /// </summary>
        public static bool McdFileActive()
        {
            string url = "";
            string rurl = "";
            IDataAccessor<string> mcd_url = DataAccessor.ModelCommunicationDescriptionUrl<string>(Application);
            IDataAccessor<string> mcd_rurl = DataAccessor.ModelCommunicationDescriptionRelativeUrl<string>(Application);
            using (TransactionHelper.CreateReadTransactionSafe(Application))
            {
                IObjectBase appinst = Relation.ExecutableApplications(Application).TopNodes.First();
                url = mcd_url.GetValue(appinst);
                rurl = mcd_rurl.GetValue(appinst);
            }
            // Either URL is enough: an empty absolute URL together with a relative URL Model.mcd
            // still gives true.
            return (!String.IsNullOrEmpty(url) || !String.IsNullOrEmpty(rurl));
        }

        /// <summary>
        /// Builds the path of relTo relative to absPath by splitting both at backslashes (or the
        /// slashes that directory listings join with on Mono) and comparing parts case-sensitively;
        /// for example absPath "C:\Proj\App" and relTo "C:\Proj\Other\Docs" give "..\Other\Docs".
        /// </summary>
        public static string RelativePath(string absPath, string relTo)
        {
            // Both separators split, so a mixed path such as C:\Proj/App yields the parts C:, Proj
            // and App.
            string[] absParts = absPath.Split('\\', '/');
            string[] relParts = relTo.Split('\\', '/');
            // Parts can only be compared position by position up to the shorter part count.
            int len = absParts.Length < relParts.Length ? absParts.Length : relParts.Length;
            // Stays -1 until the first part matches, so it signals that there is no common root.
            int lastCommonRoot = -1;
            int index;

            // find common root
            for (index = 0; index < len; index++)
                if (absParts[index] == relParts[index])
                {
                    // Comparison uses ==, so it is case-sensitive: C:\Proj against c:\Proj has no
                    // common root.
                    lastCommonRoot = index;
                }
                else
                {
                    break;
                }

            // No common first part, as with C:\Proj against D:\Data, returns an empty string,
            // which AddFolder and the folder walks store as the relative path unchanged.
            if (lastCommonRoot == -1)
            {
                // No common root
                return "";
            }

            // build up the relative path
            StringBuilder relativePath = new StringBuilder();

            // add on the ..
            for (index = lastCommonRoot + 1; index < absParts.Length; index++)
                if (absParts[index].Length > 0)
                    relativePath.Append(@"..\");

            // add on the folders
            for (index = lastCommonRoot + 1; index < relParts.Length - 1; index++)
                relativePath.Append(relParts[index] + @"\");
            // One ..\ was added for each non-empty remaining part of absPath, so a trailing
            // separator adds nothing. For example, C:\A\ against C:\A\B splits into C:, A, empty
            // and C:, A, B; the empty part is skipped and the result is B. The last part of relTo
            // is appended without a trailing backslash.
            relativePath.Append(relParts[relParts.Length - 1]);

            return relativePath.ToString();
        }

        #endregion
        #endregion
    }
}
