/*
 * Status codes used across the signing library: certificate problems, signature verification
 * results, the document formats that choose a signer, and the outcome of signing each file.
 */
namespace SignerLib
{
    public enum CertificateError
    {
        NoError,
        Generic,
        VerificationError,
        Untrusted,
        Expired
    }

    public enum SignVerificationResult
    {
        InvalidCertificate,
        InvalidSignature,
        Valid
    }

    public enum SignerType
    {
        Generic,
        MSOfficeOpenXml,
        OpenOfficeXml,
        Pdf,
        Office97Doc,
        Office97Excel,
        Office97Powerpoint,
    }

    public enum SignStatus
    {
        NotSigned,
        AlreadySigned,
        SuccessfulySigned,
        FailedToSign
    }
}
