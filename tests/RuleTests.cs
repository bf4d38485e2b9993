/*
 * Tests of two core rules: how a relative path is formed from two absolute paths, and that
 * clearing a topology of an unknown name fails quietly.
 */
using ProjectApplicationClrInitializer;
using torneTec.ConfigurationDesk.ProjectApplication;
using Xunit;

namespace ProjectApplication.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A target below the base gives the tail. A target beside it gives a parent step, also
        /// when the base ends in a backslash. Another drive gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Proj\App", @"C:\Proj\App\Docs\Specs", @"Docs\Specs")]
        [InlineData(@"C:\Proj\App\", @"C:\Proj\Other\Docs", @"..\Other\Docs")]
        [InlineData(@"C:\Proj\App", @"D:\Proj\App", "")]
        public void RelativePathFollowsTheCommonRoot(string absPath, string relTo, string expected)
        {
            Assert.Equal(expected, CoreAdapter.RelativePath(absPath, relTo));
        }

        [Fact]
        public void ClearingAnUnknownTopologyFailsAndTouchesNothing()
        {
            string folder = Host.LoadNewApplication();
            CoreAdapter.GenericImport(Host.Write(folder + @"\dev.dtfx", "<DeviceTopology><Node Name=\"Dev1\" /></DeviceTopology>"));

            // ClearTopology does not take Devices here. It fails, prints nothing and leaves the
            // imported block.
            string output = Host.Output(() => Assert.False(CoreAdapter.ClearTopology("Devices").Succeeded));

            Assert.Equal("", output);
            Assert.Equal(1, Host.Count(CoreAdapter.RelDeviceBlocks));
        }
    }
}
