using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Interop.HighLevelAPI;

namespace SignerLib
{
    public class ExCertificateAndToken
    {
        public readonly X509Certificate2 RelatedCertificate;

        // We need this since we'd like to initialize our signers with 
        // a library, an id we get similar to LibraryInfo and Token Info
        private readonly string _relatedTokenDll;

        public CertificateInfo CertInfo;

        public readonly LibraryInfo LibraryInfo;
        public readonly TokenInfo TokenInfo;

        public ExCertificateAndToken(X509Certificate2 cert, LibraryInfo libInfo, string dll, TokenInfo tokenInfo)
        {
            RelatedCertificate = cert;
            LibraryInfo = libInfo;
            _relatedTokenDll = dll;
            TokenInfo = tokenInfo;
            CertInfo = Utils.GetCertificateInfo(cert);
        }
    }
}
