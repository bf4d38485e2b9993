/*
 * Tests of the application lifecycle through the adapter's delegates: loading an empty folder,
 * renaming and saving, reloading a saved topology, closing, migrating, and keeping the main window
 * handle. Each test starts from a fresh temporary folder from Host. Each checks files on disk, the
 * state lines captured by Host.Output, or the count of top nodes in a core relation.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using Xunit;

namespace ProjectApplication.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void LoadingANewFolderCreatesTheApplicationAndShowsItsState()
        {
            string folder = Host.NewFolder() + @"\App1";
            // The folder does not exist yet, so the load must create it and its Application.cfgx.
            // Output captures what the load prints, so the state line and the file list can be
            // checked.
            string output = Host.Output(() => ProjectApplicationAdapter.loadApplicationDel(folder, "App1"));

            Assert.True(File.Exists(folder + @"\Application.cfgx"));
            Assert.Contains("State: App1 | empty: device=True model=True hardware=True harness=True", output);
            Assert.Contains("files: WindowConfiguration.xml (UserRelevant False)", output);
        }

        [Fact]
        public void RenamedApplicationIsSavedAndLoadedAgain()
        {
            string folder = Host.LoadNewApplication();
            // The rename only changes the loaded application. The name reaches the file only
            // through the save, so the file is checked after saveCoreApplDel.
            ProjectApplicationAdapter.setCoreApplicationNameDel("Renamed");
            Assert.True(ProjectApplicationAdapter.saveCoreApplDel());

            Assert.Contains("Name=\"Renamed\"", File.ReadAllText(folder + @"\Application.cfgx"));
            string output = Host.Output(() => ProjectApplicationAdapter.loadApplicationDel(folder, "Renamed"));
            Assert.Contains("State: Renamed", output);
        }

        [Fact]
        public void SavedTopologyIsThereAfterReload()
        {
            string folder = Host.LoadNewApplication();
            CoreAdapter.GenericImport(Host.Write(folder + @"\dev.dtfx", "<DeviceTopology><Node Name=\"Dev1\" /></DeviceTopology>"));
            ProjectApplicationAdapter.saveCoreApplDel();

            // The device relation is counted after this reload, so the one block must come from
            // what the save wrote.
            Host.Output(() => ProjectApplicationAdapter.loadApplicationDel(folder, "App"));

            Assert.Equal(1, Host.Count(CoreAdapter.RelDeviceBlocks));
        }

        [Fact]
        public void ClosingReleasesTheApplication()
        {
            Host.LoadNewApplication();
            // The relation accessor is taken before closing so it can still be used after the
            // application is gone. Clearing it then must print nothing.
            var devices = CoreAdapter.RelDeviceBlocks;

            ProjectApplicationAdapter.closeCoreApplicationDel();

            Assert.Null(CoreAdapter.Application);
            Assert.Equal("", Host.Output(() => ((TorneTec.Hbc.Data.RelationAccessor)devices).Clear()));
        }

        [Fact]
        public void MigrationLoadsAndSavesThroughTheHostsFunctor()
        {
            string folder = Host.LoadNewApplication();
            string file = folder + @"\Application.cfgx";
            // Stripping the line breaks makes the file differ from what a save writes. A line
            // break after migration shows the file went through the functor Host sets up, which
            // loads and saves Application.cfgx.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\n", ""));

            Assert.True(ProjectApplicationAdapter.migrateApplication(folder, "App"));
            Assert.Contains("\n", File.ReadAllText(file));
        }

        [Fact]
        public void MainWindowHandleIsKept()
        {
            using (Form main = new Form())
            {
                // The handle is passed as a 32-bit integer. GetAppWindow must give it back equal
                // to the form's handle as a pointer.
                ProjectApplicationAdapter.getMainWndHandle(main.Handle.ToInt32());

                Assert.Equal(main.Handle, CoreAdapter.GetAppWindow());
            }
        }
    }
}
