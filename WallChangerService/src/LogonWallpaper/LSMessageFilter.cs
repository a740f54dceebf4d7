/*
 * Holds native pointers to a string list and an owner, and frees both through Module1 when
 * disposed.
 */
using System;
using System.Windows.Forms;

namespace LogonWallpaper {
    public partial class LSMessageFilter: System.Windows.Forms.IMessageFilter, System.IDisposable {
        private TfrmLogonWall FOwner;

        private unsafe TLSStringList* m_pDropStringList;

        private unsafe TLSOwner* m_pLSOwner;

        /// <summary>
        /// Each pointer is freed only when non-null and is then set to null, so a repeated call
        /// frees nothing twice.
        /// </summary>
        private unsafe void ReleaseNativeResources() {
            if (m_pDropStringList != null) {
                Module1.FreeStringList(m_pDropStringList);
            }
            m_pDropStringList = null;
            if (m_pLSOwner != null) {
                Module1.FreeLSOwner(m_pLSOwner);
            }

            m_pLSOwner = null;
        }

        /// <summary>
        /// Native memory is released only on an explicit Dispose; with a false argument this method
        /// does nothing.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                ReleaseNativeResources();
            }
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
