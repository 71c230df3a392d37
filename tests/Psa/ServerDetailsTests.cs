/*
 * Asks a running PSA test server, reached through PsaServerFixture, where the client's per-server
 * folders belong, and checks the paths ClientConfig builds from the answer. The folders nest: the
 * cache root, then a version root per host and port, company and member, then controls, cef, data
 * and images below that.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using VelriRen.PSA.Login.Common;
using VelriRen.Tests.Support;
using Xunit;

namespace VelriRen.Tests.Psa
{
    /// <summary>
    /// Membership in the "PSA server" collection makes xUnit pass the one shared fixture to this
    /// constructor and keeps these tests from running in parallel with the rest of the collection.
    /// </summary>
    [Collection("PSA server")]
    public class ServerDetailsTests
    {
        private readonly PsaServerFixture server;

        public ServerDetailsTests(PsaServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task FoldersComeFromTheServersDetails()
        {
            const string member = PsaServerFixture.Member, company = PsaServerFixture.Company, dir = PsaServerFixture.Directory;
            var separator = Path.DirectorySeparatorChar;
            // the server supports neither roaming profiles nor a root cache directory: the legacy local folder
            var cache = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                        $"{separator}VelriRen{separator}psa{separator}cache{separator}";
            var versionRoot = cache + $"127.0.0.1_{server.Port}{separator}{company}{separator}{member}{separator}";
            var controls = versionRoot + "controls" + separator;

            Assert.Equal(cache, await ClientConfig.GetCacheDirectoryAsync(server.Site, dir));
            Assert.Equal(versionRoot, await ClientConfig.GetVersionRootDirectoryAsync(member, server.Site, dir, company));
            Assert.Equal(controls, await ClientConfig.GetControlsDirectoryAsync(member, server.Site, dir, company));
            Assert.Equal(controls + "cef" + separator, await ClientConfig.GetCefDirectoryAsync(member, server.Site, dir, company));
            // The expected path has two separators before cache, because one is appended to the
            // controls path, which already ends in one.
            Assert.Equal(controls + separator + "cache" + separator, await ClientConfig.GetCacheDirectoryAsync(member, server.Site, dir, company));
            Assert.Equal(versionRoot + "data" + separator, await ClientConfig.GetDataDirectoryAsync(member, server.Site, dir, company));
            Assert.Equal(versionRoot + "images" + separator, await ClientConfig.GetImageCacheDirectoryAsync(member, server.Site, dir, company));
            // another member, later in the same process, gets a folder of their own
            Assert.Equal(versionRoot.Replace(member, "member2"), await ClientConfig.GetVersionRootDirectoryAsync("member2", server.Site, dir, company));

            // An empty company name is rejected with a capitalised message, unlike the lowercase
            // ones UpdateConfig uses.
            var missing = await Assert.ThrowsAsync<ApplicationException>(() => ClientConfig.GetDataDirectoryAsync(member, server.Site, dir, ""));
            Assert.Equal("CompanyName is Required", missing.Message);
        }
    }
}
