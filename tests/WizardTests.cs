/*
 * Tests the project wizard: first creating a project with its first application, then the
 * application wizard adding a second application in the same project folder.
 */
using System.IO;
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using Xunit;

namespace ProjectApplication.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ProjectWizardCreatesTheFirstApplicationAndApplicationWizardAddsOneBeside()
        {
            string location = Host.NewFolder();
            // showPAWizard(false, 0) starts a new project. The application is created under
            // location\Proj\App1 and loaded.
            string output = Host.Output(() => Host.Answer(() => ProjectApplicationAdapter.showPAWizard(false, 0), form =>
            {
                Host.SetText(form, "Location", location);
                Host.SetText(form, "Project name", "Proj");
                Host.SetText(form, "Application name", "App1");
                Host.Press(form, "Finish");
            }));
            Assert.True(File.Exists(location + @"\Proj\App1\Application.cfgx"));
            Assert.Contains("State: App1", output);

            string prefilled = null;
            // showPAWizard(true, 0) adds an application. Location comes prefilled with the project
            // folder, so only the name is set.
            Host.Answer(() => ProjectApplicationAdapter.showPAWizard(true, 0), form =>
            {
                prefilled = form.Controls.Find("Location", true)[0].Text;
                Host.SetText(form, "Application name", "App2");
                Host.Press(form, "Finish");
            });

            // Both sides go through GetFullPath, so two spellings of the same folder still compare
            // equal.
            Assert.Equal(Path.GetFullPath(location + @"\Proj"), Path.GetFullPath(prefilled));
            Assert.True(File.Exists(location + @"\Proj\App2\Application.cfgx"));
            Assert.Equal("App2", CoreAdapter.Application.MetaInfoAspect.Name);
        }
    }
}
