/*
 * Wires the core application's operations into the project application layer by storing method
 * references in static slots. InitProjectApplication first sets up ProjectApplicationAdapter, then
 * fills its delegate slots with CoreAdapter methods grouped by project, device, model, hardware,
 * harness, table, platform and folder. It then fills the slots of WizardTopologyHandlingAccess,
 * and routes the adapter's wizard slot to a private method that picks a wizard. Nothing can be
 * reached through these slots until the initializer has run, and MigrateApplicationFctor has to be
 * set before it.
 */
using ProjectApplicationClrInitializer;
using System;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.ProjectApplicationWizard;
using torneTec.ProjectApplicationWizard.WizardTopologyHandling;



namespace torneTec.ConfigurationDesk.ProjectApplication
{
    /// <summary>
    /// Static holder for the startup wiring; it keeps no state apart from the migration functor.
    /// </summary>
    public class Initialize
    {
        

        
        /// <summary>
        /// Must be assigned before InitProjectApplication runs: its Invoke is bound at that point,
        /// so the instance read then is the one captured, and a later reassignment does not reach
        /// the adapter.
        /// </summary>
        public static Functor<string, string, bool> MigrateApplicationFctor;



        /// <summary>
        /// This method initialized the ClrInitializer with the main required delegates and parameters.
        /// This method should be called before any other call to this C# interface.
        /// </summary>
        public static void InitProjectApplication()
        {
            // Runs before any slot is assigned, so the adapter's own setup comes first and the
            // assignments below are made on top of it.
            ProjectApplicationAdapter.InitializeProjectApplicationAdapter();

#region CoreApplicationFunctions

            // Proj App fcts.
            ProjectApplicationAdapter.loadApplicationDel = CoreAdapter.LoadApplication;
            ProjectApplicationAdapter.saveCoreApplDel = CoreAdapter.SaveApplication;
            ProjectApplicationAdapter.closeCoreApplicationDel
                = CoreAdapter.CloseApplication;
            // Binding a private method here lets the adapter open the wizards without the method
            // being public.
            ProjectApplicationAdapter.showPAWizard
                = ShowProjectApplicationWizard;
            // Reading the field here uses whatever value it holds at this moment; if it is still
            // null, creating the delegate from Invoke throws and the remaining slots stay
            // unassigned.
            ProjectApplicationAdapter.migrateApplication =
                MigrateApplicationFctor.Invoke;

            // Part (device) relevant fcts.
            ProjectApplicationAdapter.importDeviceDel =
                CoreAdapter.ImportDevice;
            ProjectApplicationAdapter.importDeviceXlsDel =
                CoreAdapter.ImportDeviceXls;
            ProjectApplicationAdapter.exportDeviceXmlDel =
                CoreAdapter.ExportDeviceXml;
            ProjectApplicationAdapter.exportDeviceXlsDel =
                CoreAdapter.ExportDeviceXls;
            ProjectApplicationAdapter.addDeviceDel =
                CoreAdapter.AddDevice;
            ProjectApplicationAdapter.removeDeviceDel =
                CoreAdapter.ClearDevice;

            // Model relevant fcts.
            ProjectApplicationAdapter.exportModelXmlDel =
                CoreAdapter.ExportModelXml;
            ProjectApplicationAdapter.replaceModelDel =
                CoreAdapter.ReplaceModel;
            ProjectApplicationAdapter.removeModelDel =
                CoreAdapter.ClearModel;

            // The MCD slots reload, clear and report whether an MCD file is active; they are
            // separate from the model replace and remove slots above.
            ProjectApplicationAdapter.reloadMcdDel = CoreAdapter.ReloadMcd;
            ProjectApplicationAdapter.clearMcdDel = CoreAdapter.ClearMcd;
            ProjectApplicationAdapter.isMcdEntityDel =
                CoreAdapter.McdFileActive;

            // Hardware relevant fcts.
            ProjectApplicationAdapter.exportHardwareXmlDel =
                CoreAdapter.ExportHardwareXml;
            ProjectApplicationAdapter.replaceHardwareDel =
                CoreAdapter.ReplaceHardware;
            ProjectApplicationAdapter.removeHardwareDel =
                CoreAdapter.RemoveHardware;

            // Harness relevant fcts.
            ProjectApplicationAdapter.exportHarnessXmlDel =
                CoreAdapter.ExportHarnessXml;
            ProjectApplicationAdapter.exportHarnessXlsDel =
                CoreAdapter.ExportHarnessXls;
            ProjectApplicationAdapter.replaceHarnessDel =
                CoreAdapter.ReplaceHarness;
            ProjectApplicationAdapter.removeHarnessDel =
                CoreAdapter.RemoveHarness;
            // The slot expects a bool, so it is bound to TryCalculateHarness, which wraps the
            // IResult of CalculateHarness.
            ProjectApplicationAdapter.calculateHarnessDel =
                CoreAdapter.TryCalculateHarness;

            // Custom tables fcts.
            ProjectApplicationAdapter.showAtmConfDel =
                CoreAdapter.ShowApplicationConfiguration;
            ProjectApplicationAdapter.showBuildConf =
                CoreAdapter.ShowPostBuildOptions;
            ProjectApplicationAdapter.showDevTop =
                CoreAdapter.ShowInTableDeviceTopology;
            ProjectApplicationAdapter.showDevCon =
                CoreAdapter.ShowInTableDeviceConnectors;
            ProjectApplicationAdapter.showHwResTop =
                CoreAdapter.ShowInTableHardwareResourceTopology;
            ProjectApplicationAdapter.showModelTop =
                CoreAdapter.ShowInTableModelTopology;
            ProjectApplicationAdapter.showModelCom =
                CoreAdapter.ShowInTableModelCommunication;
            ProjectApplicationAdapter.showPinsAndWiring =
                CoreAdapter.ShowInTablePinsAndExternalWiring;

            ProjectApplicationAdapter.setCoreApplicationNameDel =
                CoreAdapter.SetCoreApplicationName;

            // Platform relevant fcts.
            ProjectApplicationAdapter.getConnectedPlatformsDel =
                CoreAdapter.GetConnectedPlatforms;
            // Two connected-platform slots exist: one bound to GetConnectedPlatforms and one to
            // GetConnectedPlatformObjects.
            ProjectApplicationAdapter.getConnectedPlatformsDel1 =
                CoreAdapter.GetConnectedPlatformObjects;
            ProjectApplicationAdapter.getPlatformAccess =
                CoreAdapter.GetPlatformAccess;
            ProjectApplicationAdapter.checkCtxtMenuInfo =
                CoreAdapter.CheckCtxtMenuInfo;

            // Custom folders fcts.
            ProjectApplicationAdapter.addFolder = CoreAdapter.AddFolder;
            ProjectApplicationAdapter.configureFolder =
                CoreAdapter.ConfigureFolder;
            ProjectApplicationAdapter.removeFolder =
                CoreAdapter.RemoveFolder;
            ProjectApplicationAdapter.refreshFolders =
                CoreAdapter.RefreshCustomFolders;
            // The slot name and the bound method name differ; the binding is
            // CoreAdapter.SetAppWindow.
            ProjectApplicationAdapter.getMainWndHandle =
                CoreAdapter.SetAppWindow;

            // Other functions.
            ProjectApplicationAdapter.downloadToHWDel =
                CoreAdapter.DownloadAppToHw;
#endregion

#region WizardFunctions

            // The wizard pages and the Add/Replace dialogs call back into the core through these.
            WizardTopologyHandlingAccess.ImportDeviceFromXlsFctor =
                CoreAdapter.ImportDeviceFromXls;
            // These functors are set after the adapter slots and are read by the wizard topology
            // code rather than by ProjectApplicationAdapter.
            WizardTopologyHandlingAccess.ImportMcdFctor = CoreAdapter.ImportMcd;
            WizardTopologyHandlingAccess.AnalyzeModelFctor =
                CoreAdapter.AnalyzeModel;
            WizardTopologyHandlingAccess.ModelFileInfoFctor =
                CoreAdapter.CheckModelFileInfo;
#endregion
        }

        /// <summary>
        /// Callback Function to call PA Wizards. Their use is controlled by the
        /// ProjectApplicationClrInitializer.
        /// </summary>

        private static void ShowProjectApplicationWizard(bool projectLoaded,
            int xDeskMainWndHandle)
        {
            // The adapter passes the main window handle as an int, so it is widened to IntPtr here
            // before being handed to either wizard as its owner window.
            IntPtr hWndMainform = new IntPtr(xDeskMainWndHandle);

            // With no project loaded the project wizard is shown, otherwise the application
            // wizard. Neither instance is stored, so the wizard does its work through its
            // constructor.
            if (!projectLoaded)
                new ProjectWizard(hWndMainform);
            else
                new ApplicationWizard(hWndMainform);
        }
    }
}
