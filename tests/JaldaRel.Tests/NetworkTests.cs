/*
 * Tests Network's drive-to-share mapping against a table file. The constructor writes the file and
 * names it in the MPR_TABLE variable, with one line per drive letter and its UNC share. The
 * variable is process-wide, so the tests sit in the "Network" collection, and Dispose clears the
 * variable and deletes the file.
 */
using System;
using System.IO;
using JaldaRel.FileSystem;
using Xunit;

namespace JaldaRel.Tests
{
    [Collection("Network")]
    public class NetworkTests : IDisposable
    {
        private readonly string table = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mpr");

        public NetworkTests()
        {
            File.WriteAllText(table, "Y: \\\\other\\files\nZ: \\\\server\\share\n");
            Environment.SetEnvironmentVariable("MPR_TABLE", table);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MPR_TABLE", null);
            File.Delete(table);
        }

        [Fact]
        public void GetUNCPath_MapsADriveToItsShare()
        {
            Assert.Equal("\\\\server\\share\\docs\\a.pst", Network.GetUNCPath("Z:\\docs\\a.pst"));
            // A drive letter that is not in the table maps to an empty string.
            Assert.Equal("", Network.GetUNCPath("X:\\docs\\a.pst"));
        }

        [Fact]
        public void IsUNCPath_RewritesMappedPathsAndChecksShares()
        {
            string mapped = "z:\\a.pst";
            string share = "\\\\server\\share\\x";
            string server = "\\\\server";

            // The drive letter matches whatever its case, and the path passed by ref is rewritten
            // to the share path.
            Assert.True(Network.IsUNCPath(ref mapped));
            Assert.Equal("\\\\server\\share\\a.pst", mapped);
            Assert.True(Network.IsUNCPath(ref share));
            Assert.Equal("\\\\server\\share\\x", share);
            // A bare server name with no share is not counted as a UNC path.
            Assert.False(Network.IsUNCPath(ref server));
        }

        [Fact]
        public void ConnectNetworkResource_ConnectsKnownSharesOnly()
        {
            int err;
            Assert.True(Network.ConnectNetworkResource("\\\\server\\share\\", out err));
            Assert.Equal(0, err);
            // An unknown share gives false with error code 3. A path that is not UNC throws, with
            // the path itself as the message.
            Assert.False(Network.ConnectNetworkResource("\\\\server\\gone", out err));
            Assert.Equal(3, err);
            var thrown = Assert.Throws<Exception>(() => Network.ConnectNetworkResource("C:\\local", out err));
            Assert.Equal("C:\\local", thrown.Message);
        }
    }
}
