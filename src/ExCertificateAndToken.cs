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

        public readonly ILibraryInfo LibraryInfo;
        public readonly ITokenInfo TokenInfo;

        public ExCertificateAndToken(X509Certificate2 cert, ILibraryInfo libInfo, string dll, ITokenInfo tokenInfo)
        {
            RelatedCertificate = cert;
            LibraryInfo = libInfo;
            _relatedTokenDll = dll;
            TokenInfo = tokenInfo;
            CertInfo = Utils.GetCertificateInfo(cert);
        }
    }
}
