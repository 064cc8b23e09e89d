/*
 * Runs a small local HTTP service that answers JSON or JSONP requests for signing-token details,
 * certificates, message signatures and message encryption. Start reads the configuration, starts
 * an HttpListener and begins a background accept loop, and each request is handled in
 * ListenerCallback. That callback routes on the first path segment to one handler, wraps the
 * handler's result in the shared JSON envelope and, if asked, in a JSONP call. The handlers share
 * one Signer instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace SignerLib
{
    public class WebFormSignServer
    {
        private HttpListener _listener;
        /// <summary>
        /// Default prefix; Start replaces it with the ServiceUrl app setting when present.
        /// HttpListener requires a prefix to end in "/".
        /// </summary>
        private string _prefixes = @"http://127.0.0.1:12002/";
        private readonly Signer _signer = new Signer();
        /// <summary>
        /// Set by Start and cleared by Stop, and read by the Listen thread on each pass.
        /// </summary>
        private bool _run;
        private ILogger _logger;
        // A JSONP callback is a (dotted) function name: nothing else is written back.
        private static readonly Regex CallbackName = new Regex(@"^[\w$.]+$");

        /// <summary>
        /// Starts one asynchronous accept and waits for it to complete before starting the next, so
        /// at most one accept is pending. When Stop closes the listener, the pending accept
        /// completes and the loop sees _run false and ends.
        /// </summary>
        void Listen()
        {
            while (_run)
            {
                var result = _listener.BeginGetContext(ListenerCallback, _listener);
                result.AsyncWaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Every reply uses this envelope. For example, ("Bad Request", true) gives
        /// {"Error":true,"Message":"Bad Request","Data":null}. On error, Message is data only when
        /// data is a string. The converter writes any DateTime values inside Data as JavaScript
        /// Date constructors.
        /// </summary>
        string ConstructResponse<T>(T data, bool isError = false) where T : class
        {
            return  JsonConvert.SerializeObject(new
            {
                Error = isError,
                Message= isError?data as string:"Success!",
                Data = isError?null:data
            },new JavaScriptDateTimeConverter());
        }

        private void ListenerCallback(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception ex) // the listener was stopped
            {
                _logger.LogError(ex, "In Listening callback");
                return;
            }
            var output = context.Response.OutputStream;
            var url = context.Request.Url.AbsolutePath;


            // Routing uses only the first segment, lowercased, so "/Sign/extra" is served as
            // "sign" and later segments are ignored.
            var urlParts = url.Trim('/').Split('/');
            string msg;
            if (urlParts.Length <= 0)
            {
                msg = ConstructResponse<string>("Invalid Request", true);
            }
            else
            {

                _logger.Log("Url parts length: {0}", urlParts.Length);
                _logger.Log("Url parts: {0}", string.Join("*", urlParts));

                var serveName = urlParts[0].ToLower();
                _logger.Log("Request To serve: {0}", serveName);

                try
                {
                    switch (serveName)
                    {
                        case "tokeninfo":
                            msg = GetTokenInfoes();
                            break;
                        case "certs":
                            msg = GetCertificates();
                            break;
                        case "sign":
                            msg = Sign(context);
                            break;
                        case "cercontent":
                            msg = GetCerContent(context);
                            break;
                        case "encrypt":
                            msg = EncryptMessage(context);
                            break;
                        default:
                            msg = ConstructResponse<string>("Bad Request", true);
                            context.Response.StatusCode = 400;
                            break;
                    }

                    // A missing callback passes the check and gives the plain JSON inside bare
                    // parentheses. A present one must match CallbackName, so "cb.done" gives
                    // "cb.done({...})".
                    var callback = context.Request.QueryString["callback"];
                    if (callback == null || CallbackName.IsMatch(callback))
                        msg = $"{callback}({msg})";
                    else
                    {
                        msg = ConstructResponse<string>("Invalid callback", true);
                        context.Response.StatusCode = 400;
                    }


                }
                catch (Exception ex)
                {
                    // Exceptions from the handlers that they do not catch themselves end up here.
                    // These include a failed cast or encrypt in EncryptMessage, and become an
                    // error envelope with a 200 status.
                    _logger.LogError(ex, "In Listening callback");
                    msg = ConstructResponse<string>($"[{ex.Message}]", true);
                }
            }

            var buffer = Encoding.UTF8.GetBytes(msg);
            context.Response.ContentType = "application/json";
            // This is the UTF-8 byte count, not the character count, and it is set before the body
            // is written.
            context.Response.ContentLength64 = buffer.Length;

            try
            {
                output.Write(buffer, 0, buffer.Length);
                output.Close();
            }
            catch (Exception ex) // the client went away
            {
                _logger.LogError(ex, "While answering");
                context.Response.Abort();
            }
        }
        /// <summary>
        /// Reads Server.cer from the process's current directory and encrypts with its RSA public
        /// key using PKCS#1 v1.5 padding (fOAEP false). With this padding the message may be at
        /// most the key size in bytes minus 11. For a 2048-bit key that is 245 bytes, and longer
        /// messages throw.
        /// </summary>
        string EncryptMessage(HttpListenerContext context)
        {
            var message = context.Request.QueryString["message"];
            if (string.IsNullOrEmpty(message))
            {
                return ConstructResponse<string>("Param [message] is required.",true);
            }
            if (!File.Exists("Server.cer"))
            {
                return ConstructResponse<string>("Server certificate(server.cer) not found.", true);
            }
            var cert = new X509Certificate2("Server.cer");
            var key = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PublicKey.Key;
            var encrypted = key.Encrypt(Encoding.UTF8.GetBytes(message), false);

            return ConstructResponse<string>(Convert.ToBase64String(encrypted));

        }
        string GetTokenInfoes()
        {
            return ConstructResponse(_signer.GetTokenInfoes().ToList());
        }

        /// <summary>
        /// Id carries each certificate's UniqueId, the value that the sign and cercontent requests
        /// take as certId.
        /// </summary>
        string GetCertificates()
        {

            return ConstructResponse(_signer.GetTokenCertificates()
                .Select(ci => new { CertInfo = ci.CertInfo, TokenInfo = ci.TokenInfo, Id = ci.UniqueId }).ToList());
        }

        /// <summary>
        /// Looks the certificate up by certId, selects it on the shared signer, then signs msg. The
        /// Digest name in the reply is a fixed string. Errors are caught here and get the "Failed
        /// to sign." prefix.
        /// </summary>
        string Sign(HttpListenerContext context)
        {
            var request = context.Request;
            var url = request.Url.PathAndQuery;

            _logger.Log("[POST]"+url);

            var message = request.QueryString["msg"];

            var certId = request.QueryString["certId"];

            if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(certId))
                return ConstructResponse<string>("Param [msg] and [certId] are required!", true);

            try
            {
                var targetCert = _signer.GetTokenCertificates().FirstOrDefault(ci => ci.UniqueId == certId);

                if (targetCert == null)
                    return ConstructResponse<string>("Requested certificate was not found!",true);

                _logger.Log("Certificate found.");
                _signer.SelectCertificate(targetCert);
                var signature = _signer.SignMessage(message);

                return ConstructResponse(new { Digest = "SHA256", Signature = Convert.ToBase64String(signature) });
            }
            catch (Exception ex)
            {
                return ConstructResponse<string>($"Failed to sign. [{ex.Message}]", true);
            }
            finally
            {
                // This runs on every path, including the not-found return, so the signer is
                // disposed after each sign request.
                _signer.Dispose();
            }
        }

        string GetCerContent(HttpListenerContext context)
        {

            var certId = context.Request.QueryString["certId"];

            if (string.IsNullOrEmpty(certId))
                return ConstructResponse<string>("querystring param [certId] is required", true);

            var targetCert = _signer.GetTokenCertificates().FirstOrDefault(ci => ci.UniqueId == certId);

            if (targetCert == null)
                return ConstructResponse<string>("Requested certificate was not found!",true);
            // X509ContentType.Cert exports the public certificate alone in DER form, which is then
            // Base64 encoded.
            var cert = targetCert.X509Certificate.Export(X509ContentType.Cert);

            return ConstructResponse(new {
                Id=certId,
                Content=Convert.ToBase64String(cert)});
        }

        public void Start()
        {
            _prefixes = ConfigurationManager.AppSettings["ServiceUrl"] ?? _prefixes;

            var loggingEnabled = ConfigurationManager.AppSettings["EnableLogging"] == "true";


            // The logger is created before the listener starts because every callback writes to
            // it.
            _logger = !loggingEnabled? new NullLogger():  new SimpleLogger("webform_signer.log");

            _signer.Logger = _logger;
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefixes);
            _listener.Start();
            _run = true;
            // A background thread keeps the accept loop from holding the process open.
            var thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }
        public void Stop()
        {
            // This flag is cleared before Close so the loop exits once the closed listener wakes
            // its wait.
            _run = false;
            _listener.Close();
        }
    }
}
