/*
 * Tests that each table view command opens a window titled with its hierarchy, and that the
 * licence check for a context menu feature is refused with a message.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ProjectApplicationClrInitializer;
using Xunit;

namespace ProjectApplication.Tests
{
    public class ViewAndLicenceTests
    {
        [Fact]
        public void EachTableViewOpensWithItsHierarchy()
        {
            Host.LoadNewApplication();
            // Each pair holds a view command and the hierarchy name, with its view mode, expected
            // in the title.
            var views = new Tuple<Func<bool>, string>[]
            {
                Tuple.Create(ProjectApplicationAdapter.showAtmConfDel, "ApplicationHandling Extended"),
                Tuple.Create(ProjectApplicationAdapter.showBuildConf, "BuildConfiguration Extended"),
                Tuple.Create(ProjectApplicationAdapter.showDevTop, "DeviceTopology Extended"),
                Tuple.Create(ProjectApplicationAdapter.showDevCon, "DeviceConnectorStructure"),
                Tuple.Create(ProjectApplicationAdapter.showHwResTop, "HardwareAssembly Extended"),
                Tuple.Create(ProjectApplicationAdapter.showModelTop, "ModelTopology Extended"),
                Tuple.Create(ProjectApplicationAdapter.showModelCom, "ModelCommunication Extended"),
                Tuple.Create(ProjectApplicationAdapter.showPinsAndWiring, "ExternalWiring Flat"),
            };

            foreach (var view in views)
            {
                Assert.True(view.Item1());
                // The newest open form is taken as the view just opened. Closing it keeps the next
                // pass from finding it again as the last form.
                Form window = Application.OpenForms.Cast<Form>().Last();
                Assert.Equal("TableView: Hierarchy " + view.Item2, window.Text);
                window.Close();
            }
        }

        [Fact]
        public void LicenceCheckIsRefused()
        {
            bool granted = true;

            // The refusal comes with a printed message about missing information, captured here.
            string output = Host.Output(() => granted = ProjectApplicationAdapter.checkCtxtMenuInfo("SomeFeature"));

            Assert.False(granted);
            Assert.Contains("Message [AccessSupport] InformationMissing", output);
        }
    }
}
