/*
 * Tests how a project application registers custom folders through ProjectApplicationAdapter:
 * adding them, configuring them, removing them, refreshing them and refusing an empty path. Each
 * test loads a fresh application with Host.LoadNewApplication. It drives the dialogs that an
 * adapter call opens by passing one handler per dialog, in order, to Host.Answer. It then reads
 * the registered folders back from the meta info aspect through Folders. AddDocs is the shared
 * setup: it registers Docs with a *.txt filter and with subfolders shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using TorneTec.Hbc.Data;
using Xunit;

namespace ProjectApplication.Tests
{
    public class FolderTests
    {
        /// <summary>
        /// Returns the RelativePath of every associated resource that carries a CustomFolder key,
        /// sorted so that tests can compare against a fixed array whatever the registration order.
        /// </summary>
        private static string[] Folders()
        {
            MetaInfoAspect meta = CoreAdapter.Application.MetaInfoAspect;
            return meta.AssociatedResources.Where(r => meta.HasAttachedAssociatedResourceDataKey(r, "CustomFolder"))
                .Select(r => meta.GetAttachedAssociatedResourceData(r, "RelativePath")).OrderBy(p => p).ToArray();
        }

        private static string AddDocs()
        {
            string folder = Host.LoadNewApplication();
            Directory.CreateDirectory(folder + @"\Docs\Specs");
            Host.Answer(() => ProjectApplicationAdapter.addFolder(),
                form => { Host.SetText(form, "Folder", folder + @"\Docs"); Host.Press(form, "OK"); },
                form => { Host.SetText(form, "File filter", "*.txt"); ((CheckBox)form.Controls.Find("Show subfolders", true).Single()).Checked = true; Host.Press(form, "OK"); });
            return folder;
        }

        [Fact]
        public void AddedFolderIsConfiguredWithItsSubfoldersAndShownAfterTheNextChange()
        {
            string folder = AddDocs();

            // Docs\Specs is registered only because Show subfolders was checked in AddDocs.
            Assert.Equal(new[] { "Docs", @"Docs\Specs" }, Folders());
            // The output of removeDeviceDel is the next change after which the folder list
            // appears, with the UserRelevant marker.
            Assert.Contains(@"Docs\Specs (UserRelevant )", Host.Output(() => ProjectApplicationAdapter.removeDeviceDel()));
            ProjectApplicationAdapter.saveCoreApplDel();
            // Saving writes the relative path, not the absolute one, into Application.cfgx.
            Assert.Contains(@"RelativePath=""Docs\Specs""", File.ReadAllText(folder + @"\Application.cfgx"));
        }

        [Fact]
        public void AFolderAddedTwiceIsStillShownAfterTheNextChange()
        {
            string folder = Host.LoadNewApplication();
            Directory.CreateDirectory(folder + @"\Docs");
            Action<Form> addDocs = form => { Host.SetText(form, "Folder", "Docs"); Host.Press(form, "OK"); };
            Host.Answer(() => ProjectApplicationAdapter.addFolder(), addDocs, form => Host.Press(form, "OK"));
            // Adding the same folder a second time needs one more OK handler, so the repeat add
            // opens one more dialog than the first.
            Host.Answer(() => ProjectApplicationAdapter.addFolder(), addDocs, form => Host.Press(form, "OK"), form => Host.Press(form, "OK"));

            Assert.Contains("Docs (UserRelevant )", Host.Output(() => ProjectApplicationAdapter.removeDeviceDel()));
        }

        [Fact]
        public void ConfigureReopensTheFolderWithItsValues()
        {
            string folder = AddDocs();
            string shown = null;

            Host.Answer(() => ProjectApplicationAdapter.configureFolder("Docs"), form =>
            {
                shown = form.Controls.Find("Folder", true).Single().Text + "|" + form.Controls.Find("File filter", true).Single().Text
                    + "|" + ((CheckBox)form.Controls.Find("Show subfolders", true).Single()).Checked;
                Host.Press(form, "Help");
                Host.Press(form, "Cancel");
            });

            // The Folder field shows the absolute path again, the filter as entered, and the
            // checkbox state formatted as True.
            Assert.Equal(folder + @"\Docs|*.txt|True", shown);
            // Pressing Help records ConfigureFolderDialog as the latest topic in Host.HelpTopics.
            Assert.Equal("ConfigureFolderDialog", Host.HelpTopics.Last());
        }

        [Fact]
        public void RemovingAFolderRemovesWhatLiesUnderItButNotASibling()
        {
            string folder = AddDocs();
            Directory.CreateDirectory(folder + @"\Docs2");
            Host.Answer(() => ProjectApplicationAdapter.addFolder(),
                form => { Host.SetText(form, "Folder", "Docs2"); Host.Press(form, "OK"); },
                form => Host.Press(form, "OK"));

            // Removing Docs also drops Docs\Specs beneath it, while Docs2 stays although its name
            // starts with Docs.
            ProjectApplicationAdapter.removeFolder("Docs");

            Assert.Equal(new[] { "Docs2" }, Folders());
        }

        [Fact]
        public void RefreshRegistersANewSubfolder()
        {
            string folder = AddDocs();
            Directory.CreateDirectory(folder + @"\Docs\Specs\Drafts");

            // Drafts was created on disk after the folder was added, so only the refresh can
            // register it.
            ProjectApplicationAdapter.refreshFolders();

            Assert.Equal(new[] { "Docs", @"Docs\Specs", @"Docs\Specs\Drafts" }, Folders());
        }

        [Fact]
        public void EmptyFolderKeepsTheAddDialogOpen()
        {
            Host.LoadNewApplication();
            bool keptOpen = false;

            Host.Answer(() => ProjectApplicationAdapter.addFolder(), form =>
            {
                Host.SetText(form, "Folder", "");
                Host.Press(form, "OK");
                // After OK with an empty path, a DialogResult of None means the dialog stayed
                // open. Cancel then closes it so that Host.Answer can return.
                keptOpen = form.DialogResult == DialogResult.None;
                Host.Press(form, "Cancel");
            });

            Assert.True(keptOpen);
            Assert.Empty(Folders());
        }
    }
}
