/*
 * Tests of the model commands: adding a Simulink model through the model dialog, replacing the
 * models from an .mcd list or an exported model topology, and reloading and clearing the .mcd
 * link. The model relation's top nodes are read directly to check names and the attributes the
 * page sets.
 */
using System.IO;
using System.Linq;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using torneTec.ProjectApplicationWizard.WizardContent;
using Xunit;

namespace ProjectApplication.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AddedSimulinkModelIsAnalyzedAndShown()
        {
            string model = Host.Write(Host.LoadNewApplication() + @"\Plant.mdl", "model");
            // This starts true, so the assertion below fails unless the page really had the .mdl
            // option disabled.
            bool mdlOffered = true;

            // CoreAdapter.AddModel is passed as the action itself. Host.Page fills the path, the
            // init command and the analyze box, then presses OK.
            string output = Host.Output(() => Host.Answer(CoreAdapter.AddModel, Host.Page<ModelCtrl>(page =>
            {
                mdlOffered = page.radioBtnMdl.Enabled;
                Host.SetText(page, "MdlSlxFilePath", model);
                Host.SetText(page, "ModelInitCmd", "init_plant");
                ((System.Windows.Forms.CheckBox)page.Controls.Find("AnalyzeModel", true).Single()).Checked = true;
            })));

            Assert.False(mdlOffered);
            Assert.Contains("models: " + model, output);
            var added = (TorneTec.Hbc.Data.Node)CoreAdapter.RelModels.TopNodes.Single();
            Assert.Equal("True", added.Get("Analyzed"));
            Assert.Equal("init_plant", added.Get("InitCommand"));
        }

        [Fact]
        public void McdReplacesTheModelsAndIsReloadedAndCleared()
        {
            string folder = Host.LoadNewApplication();
            string first = Host.Write(folder + @"\A.mdl", "a");
            // The .mcd file lists one model path per line, A.mdl then B.slx. The models are
            // expected as A and B, without folder or extension.
            string mcd = Host.Write(folder + @"\models.mcd", first + "\n" + Host.Write(folder + @"\B.slx", "b") + "\n");
            // A model added before the replace, so the result A, B shows that Old was dropped
            // rather than kept.
            CoreAdapter.ImportMdlSlx(Host.Write(folder + @"\Old.mdl", "old"));

            Host.Answer(() => ProjectApplicationAdapter.replaceModelDel(), Host.Page<ModelCtrl>(page =>
            {
                page.radioBtnMcd.Checked = true;
                Host.SetText(page, "McdFilePath", mcd);
            }));
            Assert.Equal(new[] { "A", "B" }, CoreAdapter.RelModels.TopNodes.Select(m => m.ToString()));
            Assert.True(ProjectApplicationAdapter.isMcdEntityDel());

            // The list is rewritten with only the first path. Reloading then leaves one model, so
            // the reload reads the file again.
            File.WriteAllText(mcd, first);
            Assert.True(ProjectApplicationAdapter.reloadMcdDel());
            Assert.Equal(1, Host.Count(CoreAdapter.RelModels));

            Assert.True(ProjectApplicationAdapter.clearMcdDel());
            Assert.False(ProjectApplicationAdapter.isMcdEntityDel());
        }

        [Fact]
        public void ExportedModelTopologyReplacesTheModels()
        {
            string folder = Host.LoadNewApplication();
            CoreAdapter.ImportMdlSlx(Host.Write(folder + @"\A.mdl", "a"));
            // The export must come before the removal, since the replace below imports from this
            // file.
            Host.Answer(() => Assert.True(ProjectApplicationAdapter.exportModelXmlDel()), Host.File(folder + @"\models.mtfx"));
            Assert.True(ProjectApplicationAdapter.removeModelDel());
            Assert.Equal(0, Host.Count(CoreAdapter.RelModels));

            Host.Answer(() => ProjectApplicationAdapter.replaceModelDel(), Host.Page<ModelCtrl>(page =>
            {
                page.radioBtnMtf.Checked = true;
                Host.SetText(page, "MtfFilePath", folder + @"\models.mtfx");
            }));

            Assert.Equal("A", CoreAdapter.RelModels.TopNodes.Single().ToString());
        }
    }
}
