namespace SignerLib {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SignerStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SignerStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SignerLib.SignerStrings", typeof(SignerStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All files signed successfully..
        /// </summary>
        internal static string AllSigningSuccess {
            get {
                return ResourceManager.GetString("AllSigningSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Already signed.
        /// </summary>
        internal static string AlreadySignedStatus {
            get {
                return ResourceManager.GetString("AlreadySignedStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelled By User!.
        /// </summary>
        internal static string CancelledByUser {
            get {
                return ResourceManager.GetString("CancelledByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Certificate Identity is not verified!.
        /// </summary>
        internal static string CertiIdentityNotVerified {
            get {
                return ResourceManager.GetString("CertiIdentityNotVerified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success.
        /// </summary>
        internal static string CompleteTitle {
            get {
                return ResourceManager.GetString("CompleteTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Confirm.
        /// </summary>
        internal static string ConfirmTitle {
            get {
                return ResourceManager.GetString("ConfirmTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware token not found. Download and Install CSP packages. Connect token, restart browser and try again..
        /// </summary>
        internal static string CryptoTokenNotFound {
            get {
                return ResourceManager.GetString("CryptoTokenNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opens Page {0}.
        /// </summary>
        internal static string DocumentContentEditedFormat {
            get {
                return ResourceManager.GetString("DocumentContentEditedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The document body has been modified after signing!.
        /// </summary>
        internal static string DocumentModified {
            get {
                return ResourceManager.GetString("DocumentModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Document Body Not altered.
        /// </summary>
        internal static string DocumentNotModified {
            get {
                return ResourceManager.GetString("DocumentNotModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string ErrorTitle {
            get {
                return ResourceManager.GetString("ErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extracting certificate information.
        /// </summary>
        internal static string ExtractingCertInfo {
            get {
                return ResourceManager.GetString("ExtractingCertInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        internal static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not sign! The file appears to be already opened, please close it and retry..
        /// </summary>
        internal static string FileAlreadyOpened {
            get {
                return ResourceManager.GetString("FileAlreadyOpened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File &quot;{0}&quot; not found!.
        /// </summary>
        internal static string FileNotFoundFromat {
            get {
                return ResourceManager.GetString("FileNotFoundFromat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} files are not of supported file types and will not be signed. Supported file types: PDF, MS Office, OpenOffice and LibreOffice files..
        /// </summary>
        internal static string FileNotSupported {
            get {
                return ResourceManager.GetString("FileNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signing Office 97-2003 files requires particular Office softwares installed. These can be purchased from Microsoft&apos;s website. Continue?.
        /// </summary>
        internal static string LegacyOfficeNotice {
            get {
                return ResourceManager.GetString("LegacyOfficeNotice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no certificate in token! Please ensure the token is connected and click &apos;REFRESH&apos; button..
        /// </summary>
        internal static string NoCertInToken {
            get {
                return ResourceManager.GetString("NoCertInToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No certificate Selected. Kindly attach a hardware token!.
        /// </summary>
        internal static string NoCertSelected {
            get {
                return ResourceManager.GetString("NoCertSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No application is associated with the specified file for this operation..
        /// </summary>
        internal static string NoExecutableToOpenFile {
            get {
                return ResourceManager.GetString("NoExecutableToOpenFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No file selected.
        /// </summary>
        internal static string NoFileSelectedStatus {
            get {
                return ResourceManager.GetString("NoFileSelectedStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No File was signed. {0}.
        /// </summary>
        internal static string NoFileSigned {
            get {
                return ResourceManager.GetString("NoFileSigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only signing and verification with Hardware Token certificates are supported!.
        /// </summary>
        internal static string NonTokenCertOnly {
            get {
                return ResourceManager.GetString("NonTokenCertOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notice.
        /// </summary>
        internal static string NoticeTitle {
            get {
                return ResourceManager.GetString("NoticeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No token Detected! Connect a supported hardware token to continue..
        /// </summary>
        internal static string NoTokenMsg {
            get {
                return ResourceManager.GetString("NoTokenMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Signed.
        /// </summary>
        internal static string NotSigned {
            get {
                return ResourceManager.GetString("NotSigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} file(s) selected.
        /// </summary>
        internal static string numberOfFilesSelectedStatus {
            get {
                return ResourceManager.GetString("numberOfFilesSelectedStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Problem checking validity of signing certificate, status: {0}.
        /// </summary>
        internal static string ProblemVerifiyingCert {
            get {
                return ResourceManager.GetString("ProblemVerifiyingCert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select the signing certificate that matches your identification. Click OK after selection..
        /// </summary>
        internal static string SelectCertText {
            get {
                return ResourceManager.GetString("SelectCertText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Certificate.
        /// </summary>
        internal static string SelectCertTitle {
            get {
                return ResourceManager.GetString("SelectCertTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All signatures on this file have been removed.
        /// </summary>
        internal static string SignaturesRemovedMsg {
            get {
                return ResourceManager.GetString("SignaturesRemovedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signed.
        /// </summary>
        internal static string Signed {
            get {
                return ResourceManager.GetString("Signed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signer Name.
        /// </summary>
        internal static string SignerLabel {
            get {
                return ResourceManager.GetString("SignerLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signing {0}.
        /// </summary>
        internal static string SigningAFileFormat {
            get {
                return ResourceManager.GetString("SigningAFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successful {0}. Failed {1}. Not applicable {2}.
        /// </summary>
        internal static string SigningCompleteFormat {
            get {
                return ResourceManager.GetString("SigningCompleteFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete With Errors!.
        /// </summary>
        internal static string SigningeCompleteWithErrorTitle {
            get {
                return ResourceManager.GetString("SigningeCompleteWithErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error localized in {0} step.
        /// </summary>
        internal static string SigningError {
            get {
                return ResourceManager.GetString("SigningError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} of {1} files.
        /// </summary>
        internal static string SigningFiles {
            get {
                return ResourceManager.GetString("SigningFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kindly confirm you want to remove all signatures! The removal is only temporary, signatures will be permanently removed when you save the file.
        /// </summary>
        internal static string SignRemovalConfirmation {
            get {
                return ResourceManager.GetString("SignRemovalConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signatures removed.
        /// </summary>
        internal static string SignRemoved {
            get {
                return ResourceManager.GetString("SignRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success {0}, Fail {1}.
        /// </summary>
        internal static string StatusBarSigningCompleteFormat {
            get {
                return ResourceManager.GetString("StatusBarSigningCompleteFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking supported token connection.
        /// </summary>
        internal static string TokenCheckingStatus {
            get {
                return ResourceManager.GetString("TokenCheckingStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} supported token(s) detected!.
        /// </summary>
        internal static string TokenFoundCountFormat {
            get {
                return ResourceManager.GetString("TokenFoundCountFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following token(s) where detected: 
        ///{0}.
        /// </summary>
        internal static string TokenFoundInfo {
            get {
                return ResourceManager.GetString("TokenFoundInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Supported Tokens.
        /// </summary>
        internal static string TokenFoundTitle {
            get {
                return ResourceManager.GetString("TokenFoundTitle", resourceCulture);
            }
        }
    }
}
