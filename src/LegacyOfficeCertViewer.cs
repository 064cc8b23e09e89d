using System;

namespace SignerLib
{
    /// <summary>
    /// Shows the certificate of a signature in a legacy office document through its automation app
    /// </summary>
    internal class LegacyOfficeCertViewer<T, D> : ISystemCertiInfoViewer
    {
        private readonly AbstractOfficeSigner<T, D> _appHandle;
        private readonly int _signIndex;
        private readonly string _file;

        public LegacyOfficeCertViewer(AbstractOfficeSigner<T, D> appHandle, string file, int signeIndex)
        {
            _appHandle = appHandle;
            _file = file;
            _signIndex = signeIndex;
        }

        public void ShowSystemCertView(IntPtr parentWindow)
        {
            _appHandle.ShowSystemCertWindow(_file, _signIndex, parentWindow);
        }
    }
}
