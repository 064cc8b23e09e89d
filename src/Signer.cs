/*
 * Coordinates document signing. Token stores listed in a shared static configuration are queried
 * for token details and certificates, and a certificate is then selected either from a token or
 * from the Windows personal store. Each file is handed to a per-format signer chosen by its
 * extension. A token certificate can only be selected after GetTokenCertificates has yielded it,
 * because that enumeration records which store owns each slot. File operations report failure as a
 * returned message instead of throwing, and an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using Net.Pkcs11Interop.Common;

namespace SignerLib
{
    public sealed class Signer : IDisposable
    {
        private const string TokenConfigFile = "tokens.xml";
        /// <summary>
        /// Loaded once per process by the static constructor and shared by every Signer instance,
        /// so Dispose on any one instance releases the stores that all the others use.
        /// </summary>
        private static readonly List<SupportedToken> SupportedTokens;
        /// <summary>
        /// Must be assigned before token queries, certificate selection or message signing, since
        /// those methods call it without a null check; NullLogger serves when nothing should be
        /// written.
        /// </summary>
        public ILogger Logger;


        /// <summary>
        /// One signer per format for the lifetime of this instance, reused for every file;
        /// GetSigner looks up the entry through Utils.GetSignerType.
        /// </summary>
        private readonly Dictionary<SignerType, ISigner> _signers = new Dictionary<SignerType, ISigner>
            {
                {SignerType.MSOfficeOpenXml, new OfficeOpenXmlSigner()},
                {SignerType.OpenOfficeXml, new OpenOfficeXmlSigner()},
                {SignerType.Pdf, new PdfSigner()},
                {SignerType.Office97Doc, new Doc97Signer()},
                {SignerType.Office97Excel, new Excel97Signer()},
                {SignerType.Office97Powerpoint, new PPT97Signer()},
                {SignerType.Generic, new GenericSigner()}
            };


        /// <summary>
        /// The same ten extensions that Utils.GetSignerType maps to a specific format; any other
        /// extension reaches the Generic signer.
        /// </summary>
        public readonly List<string> Suportedxtensions = new List<string>
            {
                ".doc", ".xls", ".ppt", ".docx", ".xlsx", ".pptx", ".pdf", ".odt", ".ods", ".odp"
            };

        /// <summary>
        /// Maps a slot id to the store that reported it. It is filled while GetTokenCertificates is
        /// enumerated and read by SelectCertificate; a repeated slot id keeps the last store seen.
        /// </summary>
        private readonly Dictionary<int, Pkcs11Store> _slotAndStore;

        /// <summary>
        /// Reads tokens.xml, resolved against the current directory, on first use of the class; a
        /// missing or malformed file surfaces as a TypeInitializationException and leaves the class
        /// unusable.
        /// </summary>
        static Signer()
        {
            SupportedTokens = SupportedToken.Deserialize(TokenConfigFile);
        }

        public Signer()
        {
            _slotAndStore = new Dictionary<int, Pkcs11Store>();
        }

        /// <summary>
        /// Lazily yields token details from each configured store in turn. A store whose library is
        /// absent, whose token is disconnected, or which fails with a Win32 or PKCS#11 error is
        /// logged and skipped, so the result may be empty.
        /// </summary>
        public IEnumerable<TokenAndLibraryInfo> GetTokenInfoes()
        {
            foreach (var token in SupportedTokens)
            {
                IEnumerable<TokenAndLibraryInfo> tokenInfoes;
                try
                {
                    var store = token.Store;
                    store.Logger = Logger;
                    // ToList runs the query inside the try, so failures are caught here rather
                    // than escaping later from the yield loop.
                    tokenInfoes = store.GetTokenInfo().ToList();
                    Logger.Log("Got [{0}] token info for {1}", tokenInfoes.Count(), token.Dll);
                }
                catch (Win32Exception e)
                {
                    Logger.LogError(e, "while getting tokenInfo from " + token.Dll);
                    continue;
                }
                catch (DllNotFoundException e) //CSP not installed
                {
                    Logger.LogError(e, "while getting tokenInfo from " + token.Dll);
                    continue;
                }
                catch (TokenNotConnectedException e)
                {
                    Logger.LogError(e, "while getting tokenInfo from " + token.Dll);
                    continue;
                }
                catch (Pkcs11Exception e)
                {
                    Logger.LogError(e, "while getting tokenInfo from " + token.Dll);
                    continue;
                }
                foreach (var tokenInfo in tokenInfoes)
                    yield return tokenInfo;
            }
        }

        /// <summary>
        /// Skips failing stores like GetTokenInfoes does. Each certificate's slot is mapped to its
        /// store only when the caller reaches that certificate, so a certificate not yet enumerated
        /// cannot be selected.
        /// </summary>
        public IEnumerable<CertificateAndToken> GetTokenCertificates()
        {
            foreach (SupportedToken supportedToken in SupportedTokens)
            {
                IEnumerable<CertificateAndToken> certificateAndTokens;
                Pkcs11Store store;
                try
                {
                    store = supportedToken.Store;
                    certificateAndTokens = store.GetCertificates().ToList();
                }
                catch (Win32Exception e)
                {
                    Logger.LogError(e, "while getting certificates from " + supportedToken.Dll);
                    continue;
                }
                catch (DllNotFoundException e) //CSP not installed
                {
                    Logger.LogError(e, "while getting certificates from " + supportedToken.Dll);
                    continue;
                }
                catch (TokenNotConnectedException e)
                {
                    Logger.LogError(e, "while getting certificates from " + supportedToken.Dll);
                    continue;
                }
                foreach (var certificateAndToken in certificateAndTokens)
                {
                    _slotAndStore[certificateAndToken.TokenInfo.SlotId] = store;
                    yield return certificateAndToken;
                }
            }
        }

        private X509Certificate2 _certificate;
        /// <summary>
        /// The certificate must have come from GetTokenCertificates on this instance, otherwise the
        /// slot lookup throws KeyNotFoundException. The owning store's SetPrivateKey is then called
        /// with the certificate before any signing.
        /// </summary>
        public void SelectCertificate(CertificateAndToken cert)
        {
            Logger.Log("Selecting certiifcate [setting private key]");
            _certificate = cert.X509Certificate;
            _slotAndStore[cert.TokenInfo.SlotId].SetPrivateKey(_certificate);
        }

        /// <summary>
        /// Shows the standard picker over the current user's personal store with no token store
        /// involved; cancelling leaves no certificate selected.
        /// </summary>
        public void SelectCertificate()
        {
            var store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadOnly);
            var collection = X509Certificate2UI.SelectFromCollection(store.Certificates, SignerStrings.SelectCertTitle, SignerStrings.SelectCertText, X509SelectionFlag.SingleSelection);
            store.Close();
            _certificate = collection.Count > 0 ? collection[0] : null;
        }

        /// <summary>
        /// Returns null when no certificate has been selected.
        /// </summary>
        public CertificateInfo GetCertificateInfo()
        {
            return Utils.GetCertificateInfo(_certificate);
        }

        public IEnumerable<SigningInfo> GetSigningInfo(string file)
        {
            return GetSigner(file).GetSignatureInfoes(file);
        }

        /// <summary>
        /// A path without an extension gives an empty extension and therefore the Generic signer,
        /// while a null path makes GetSignerType throw.
        /// </summary>
        private ISigner GetSigner(string file)
        {
            var ext = Path.GetExtension(file);
            return _signers[Utils.GetSignerType(ext)];
        }

        public bool HasSignature(string file)
        {
            return GetSigner(file).HasSignature(file);
        }

        /// <summary>
        /// Returns the exception message when removal fails and an empty string otherwise.
        /// </summary>
        public string RemoveAllSigns(string file)
        {
            try
            {
                GetSigner(file).RemoveSignatures(file, false);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Throws when no certificate is selected. The hash comes from the certificate's signature
        /// algorithm name: "sha256RSA" is lowercased to "sha256rsa", cut before "rsa" to "sha256",
        /// then created by name. A name without "rsa" makes IndexOf return -1 and Substring throw,
        /// and a key that is not an RSACryptoServiceProvider fails the cast.
        /// </summary>
        public byte[] Sign(byte[] messageBytes)
        {
            if (_certificate == null)
                throw new InvalidOperationException("Certificate was not selected!");
            var rsa = (RSACryptoServiceProvider)_certificate.PrivateKey;
            var algoname = _certificate.SignatureAlgorithm.FriendlyName.ToLower();
            var hasher = HashAlgorithm.Create(algoname.Substring(0, algoname.IndexOf("rsa")));
            return rsa.SignData(messageBytes, hasher);
        }

        /// <summary>
        /// Mirrors Sign: the message is UTF-8 encoded and checked against the given certificate's
        /// public key, with the hash chosen the same way.
        /// </summary>
        public bool Verify(string message, byte[] sign, X509Certificate2 certificate)
        {
            var algoname = certificate.SignatureAlgorithm.FriendlyName.ToLower();
            var hasher = HashAlgorithm.Create(algoname.Substring(0, algoname.IndexOf("rsa")));
            var publickey = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            var encodedBytes = Encoding.UTF8.GetBytes(message);
            return publickey.VerifyData(encodedBytes, hasher, sign);
        }

        public byte[] SignMessage(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            Logger.Log("Signing [{0}]", message);
            return Sign(bytes);
        }

        /// <summary>
        /// Never throws for signing failures; a null or empty path yields the file-not-found
        /// message with an empty name.
        /// </summary>
        public string SignFile(string file)
        {
            if (_certificate == null)
                return "Certifcate was not selected!";
            if (string.IsNullOrEmpty(file))
                return string.Format(SignerStrings.FileNotFoundFromat, file);
            try
            {
                GetSigner(file).Sign(file, _certificate, true);
            }
            catch (NotImplementedException ex)
            {
                return SignerStrings.FileNotSupported;
            }
            catch (CryptographicException ex)
            {
                // A case-sensitive match on the exception text decides between a user cancel and a
                // missing token; any other cryptographic failure is reported as a missing token.
                return ex.Message.Contains("cancel") ? SignerStrings.CancelledByUser : SignerStrings.CryptoTokenNotFound;
            }
            catch (iTextSharp.text.DocumentException ex)
            {
                return SignerStrings.CryptoTokenNotFound;
            }
            catch (FileNotFoundException e)
            {
                // This handler must stay ahead of the IOException handler, since
                // FileNotFoundException derives from IOException and would otherwise be reported
                // as an opened file.
                return string.Format(SignerStrings.FileNotFoundFromat, file);
            }
            catch (IOException e)
            {
                return SignerStrings.FileAlreadyOpened;
            }
            catch (Exception e)
            {
                return e.FullExceptionMessage();
            }
            return String.Empty;
        }

        /// <summary>
        /// Signs entries in list order, continuing past failures. A failed entry gets its message
        /// and FailedToSign; a successful entry gets only its status, so any earlier FailureReason
        /// stays.
        /// </summary>
        public void SignMultipleFiles(List<FileAndSign> files)
        {
            string error;
            foreach (var file in files)
            {
                error = SignFile(file.FilePath);
                if (!string.IsNullOrEmpty(error))
                {
                    file.FailureReason = error;
                    file.Status = SignStatus.FailedToSign;
                }
                else
                    file.Status = SignStatus.SuccessfulySigned;
            }
        }

        /// <summary>
        /// Does nothing when no certificate is selected.
        /// </summary>
        public void ShowSelectedCertificateSystemDialog(IntPtr parentWindow)
        {
            if (_certificate == null) return;
            X509Certificate2UI.DisplayCertificate(_certificate, parentWindow);
        }

        /// <summary>
        /// Because each SupportedToken drops its store here, a later query by any instance opens a
        /// fresh one.
        /// </summary>
        public void Dispose()
        {
            foreach (var token in SupportedTokens)
            {
                token.Dispose();
            }
        }
    }
}
