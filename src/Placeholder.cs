namespace SignerLib { internal class PdfSigner : GenericSigner { } internal class OpenOfficeXmlSigner : GenericSigner { } }
