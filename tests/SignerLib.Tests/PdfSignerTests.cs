using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace SignerLib.Tests
{
    public class PdfSignerTests
    {
        internal static string NewPdf()
        {
            var file = TestCertificate.NewFile("a.pdf");
            using (var output = new FileStream(file, FileMode.Create))
            {
                var document = new Document();
                PdfWriter.GetInstance(document, output);
                document.Open();
                document.Add(new Paragraph("Hello, signer"));
                document.Close();
            }
            return file;
        }

        [Fact]
        public void SignsListsAndRemovesSignatures()
        {
            var signer = TestCertificate.SelectedSigner();
            var files = new List<FileAndSign> { new FileAndSign { FilePath = NewPdf() }, new FileAndSign { FilePath = NewPdf() } };
            signer.SignMultipleFiles(files);
            Assert.All(files, f => Assert.Equal(SignStatus.SuccessfulySigned, f.Status));
            var file = files[0].FilePath;
            TestCertificate.AssertSignedOnce(signer, file);

            Assert.Equal("", signer.SignFile(file));
            Assert.Equal(new[] { true, true }, signer.GetSigningInfo(file).Select(i => i.IsValidSign));

            Assert.Equal("", signer.RemoveAllSigns(file));
            Assert.False(signer.HasSignature(file));
            Assert.Contains("Hello, signer", Encoding.ASCII.GetString(new PdfReader(file).GetPageContent(1)));
        }

        [Fact]
        public void ChangedByteShowsAsNotIntact()
        {
            var signer = TestCertificate.SelectedSigner();
            var file = NewPdf();
            signer.SignFile(file);
            var bytes = File.ReadAllBytes(file);
            bytes[Encoding.ASCII.GetString(bytes).IndexOf("(iTextSharp", StringComparison.Ordinal) + 1] ^= 0x20;
            File.WriteAllBytes(file, bytes);
            Assert.False(signer.GetSigningInfo(file).Single().IsValidSign);
        }
    }
}
