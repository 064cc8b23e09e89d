using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SignerLib.Tests
{
    public class OpenOfficeXmlSignerTests
    {
        internal static string NewDocument(string name)
        {
            var file = TestCertificate.NewFile(name);
            using (var zip = ZipFile.Create(file))
            {
                zip.BeginUpdate();
                zip.Add(new Source("application/vnd.oasis.opendocument.text"), "mimetype", CompressionMethod.Stored);
                zip.Add(new Source("<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\"/>"), "content.xml");
                zip.Add(new Source("<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\"/>"), "META-INF/manifest.xml");
                zip.CommitUpdate();
            }
            return file;
        }

        internal class Source : IStaticDataSource
        {
            private readonly string _text;
            public Source(string text) { _text = text; }
            public Stream GetSource() => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_text));
        }

        [Fact]
        public void SignsListsAndRemovesSignatures()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = NewDocument("a.odt");
            Assert.Equal("", signer.SignFile(file));
            TestCertificate.AssertSignedOnce(signer, file);

            Assert.Equal("", signer.SignFile(file));
            Assert.Equal(new[] { true, true }, signer.GetSigningInfo(file).Select(i => i.IsValidSign));

            Assert.Equal("", signer.RemoveAllSigns(file));
            Assert.False(signer.HasSignature(file));
        }

        [Fact]
        public void ChangedContentShowsAsNotIntact()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = NewDocument("a.ods");
            signer.SignFile(file);
            using (var zip = new ZipFile(file))
            {
                zip.BeginUpdate();
                zip.Add(new Source("<changed/>"), "content.xml");
                zip.CommitUpdate();
            }
            Assert.False(signer.GetSigningInfo(file).Single().IsValidSign);
        }
    }
}
