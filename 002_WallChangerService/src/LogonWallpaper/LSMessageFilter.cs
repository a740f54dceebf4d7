using System;
using System.Windows.Forms;

namespace LogonWallpaper {
    public partial class LSMessageFilter: System.Windows.Forms.IMessageFilter, System.IDisposable {
        private TfrmLogonWall FOwner;

        /// <summary>
        /// Both native pointers are nulled after release, so a second Dispose call finds null and
        /// skips the native free calls.
        /// </summary>
        private unsafe TLSStringList* m_pDropStringList;

        private unsafe TLSOwner* m_pLSOwner;

        private unsafe void ReleaseNativeResources() {
            TLSOwner* pOwner;

            TLSStringList* pDropList = m_pDropStringList;
            if (pDropList != null) {
                Module1.FreeStringList(pDropList);
            }
            m_pDropStringList = null;
            pOwner = m_pLSOwner;
            if (pOwner != null) {
                Module1.FreeLSOwner(pOwner);
            }

            m_pLSOwner = null;
        }

        /// <summary>
        /// Native memory is released only on the disposing path; with no finalizer shown, a
        /// finalizer call frees nothing.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ReleaseNativeResources();
            }
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }
    }
}
