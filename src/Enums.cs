namespace SignerLib
{
    public enum CertificateError
    {
        NoError,
        Generic,
        VerificationError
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
