using System;

namespace SignerLib
{
    /// <summary>
    /// Shows the certificate of a signature in a legacy office document through its automation app
    /// </summary>
    internal class LegacyOfficeCertViewer<TApp, TDoc> : ISystemCertiInfoViewer
    {
        private readonly AbstractOfficeSigner<TApp, TDoc> _signer;
        private readonly int _signIndex;
        private readonly string _file;

        public LegacyOfficeCertViewer(AbstractOfficeSigner<TApp, TDoc> signer, string file, int signIndex)
        {
            _signer = signer;
            _file = file;
            _signIndex = signIndex;
        }

        public void ShowSystemCertView(IntPtr parentWindow)
        {
            _signer.ShowSystemCertWindow(_file, _signIndex, parentWindow);
        }
    }
}
