using VelriRen.PSA.Domain.Shared.Login;
using Xunit;

namespace VelriRen.Tests.Psa
{
    public class LoginVersionTests
    {
        [Fact]
        public void VersionStringsOfThe2025Scheme()
        {
            Assert.Equal("25.1", LoginVersion.VersionNumber);
            Assert.Equal("2025.1", LoginVersion.ReleaseVersionNumber);
            Assert.Equal("25.1.0.0", LoginVersion.AssemblyVersionNumber);
            Assert.Equal("2025.1.0", LoginVersion.ReleaseVersionNumberExtended);
            Assert.Equal("25.01.00.00", LoginVersion.AssemblyVersionNumberLoginFile);
            Assert.Equal("2025", LoginVersion.CopyrightYear);
            Assert.Equal("2024.3", LoginVersion.GetReleaseVersionFromAssembly("24.3.1.77"));
            Assert.Equal("2025.1", LoginVersion.GetReleaseVersionFromAssembly("26"));
        }
    }
}
