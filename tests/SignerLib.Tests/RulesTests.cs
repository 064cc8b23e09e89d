using System.IO;
using System.Linq;
using Xunit;

namespace SignerLib.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("a.DOCX", SignerType.MSOfficeOpenXml)]
        [InlineData("a.pptx", SignerType.MSOfficeOpenXml)]
        [InlineData("a.doc", SignerType.Office97Doc)]
        [InlineData("a.xls", SignerType.Office97Excel)]
        [InlineData("a.ppt", SignerType.Office97Powerpoint)]
        [InlineData("a.Pdf", SignerType.Pdf)]
        [InlineData("a.odp", SignerType.OpenOfficeXml)]
        [InlineData("a.txt", SignerType.Generic)]
        [InlineData("noextension", SignerType.Generic)]
        public void SignerTypeFollowsTheExtension(string file, SignerType type)
        {
            Assert.Equal(type, new FileAndSign { FilePath = file }.SignerType);
        }

        [Fact]
        public void CertificateErrorsAreExplained()
        {
            Assert.Equal("", CertificateError.NoError.DetailedError());
            Assert.Equal("", CertificateError.Generic.DetailedError());
            Assert.Equal(SignerStrings.CertiIdentityNotVerified, CertificateError.VerificationError.DetailedError());
            Assert.Equal(SignerStrings.CertiIdentityNotVerified, CertificateError.Untrusted.DetailedError());
            Assert.Equal("Problem checking validity of signing certificate, status: Expired", CertificateError.Expired.DetailedError());
        }

        [Fact]
        public void FriendlyNameIsTheCommonNameElseTheEmail()
        {
            Assert.Equal("Jane Roe", Utils.GetFriendlyDN("CN=\"Jane Roe\"\r\nO=Acme\r\n"));
            Assert.Equal("jane@example.com", Utils.GetFriendlyDN("E=jane@example.com\r\nO=Acme"));
            Assert.Equal("Jane Roe", Utils.GetFriendlyDN("CN=Jane Roe\r\nOU=Sales\r\nOU=East\r\nDC=example\r\nDC=com"));
        }

        [Fact]
        public void OtherFileTypesAreNotSigned()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = TestCertificate.NewFile("a.txt");
            File.WriteAllText(file, "Hello, signer");
            Assert.Equal(SignerStrings.FileNotSupported, signer.SignFile(file));
            Assert.False(signer.HasSignature(file));
            Assert.Empty(signer.GetSigningInfo(file));
            Assert.NotEqual("", signer.RemoveAllSigns(file));
        }

        [Fact]
        public void MissingFilesAreReported()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = TestCertificate.NewFile("missing.pdf");
            Assert.Equal($"File \"{file}\" not found!", signer.SignFile(file));
            Assert.Equal("File \"\" not found!", signer.SignFile(""));
        }
    }
}
