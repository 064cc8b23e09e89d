/*
 * Binds PowerPoint to the generic office signer through Office interop. It supplies the
 * application instance, opens, saves and closes presentations, and exposes each presentation's
 * signature set.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace SignerLib
{
    class PPT97Signer : AbstractOfficeSigner<_Application, Presentation>
    {
        protected override _Application TheApp
        {
            // Created lazily on first access and reused until Dispose.
            get { return _theApp ?? (_theApp = new ApplicationClass()); }
        }

        protected override void AppOpenRelatedHack()
        {
            TheApp.WindowState = PpWindowState.ppWindowMinimized;
        }

        protected override Presentation OpenDoc(string file)
        {
            foreach (Presentation presentation in TheApp.Presentations)
            {
                // A presentation already open under the same full path is reused; the comparison
                // is exact and case-sensitive.
                if (presentation.FullName == file)
                {
                    return presentation;
                }
            }
            // Arguments: not read-only, not untitled, and opened with a window.
            return TheApp.Presentations.Open(file, MsoTriState.msoFalse, MsoTriState.msoFalse,
                                        MsoTriState.msoTrue);
        }

        protected override void CloseDoc(Presentation theDoc)
        {
            theDoc.Close();
        }

        protected override SignatureSet GetSignSet(Presentation theDoc)
        {
            return theDoc.Signatures;
        }

        protected override void SaveDoc(Presentation theDoc)
        {
            theDoc.Save();
        }

        /// <summary>
        /// Quits PowerPoint and clears the field, so a later TheApp access starts a new instance.
        /// </summary>
        public override void Dispose()
        {
            if (_theApp != null)
            {
                _theApp.Quit();
                _theApp = null;
            }
        }
    }
}
