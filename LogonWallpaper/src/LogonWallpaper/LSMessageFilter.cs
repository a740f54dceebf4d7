/*
 * Frees two unmanaged structures held by a Windows Forms message filter, a string list and an
 * owner record, through Module1 when the filter is disposed.
 */
using System;
using System.Windows.Forms;

namespace LogonWallpaper
{
    public unsafe partial class LSMessageFilter : IMessageFilter, IDisposable
    {
        private TfrmLogonWall FOwner;

        private TLSStringList* m_pDropStringList;
        private TLSOwner* m_pLSOwner;


        private void Destruct()
		{
            if (m_pDropStringList != null)
			{
				Module1.FreeStringList(m_pDropStringList);
			}
			
            // Nulling after freeing makes a repeated Destruct skip the free.
            m_pDropStringList = null;
			
            if (m_pLSOwner != null)
			{
				Module1.FreeLSOwner(m_pLSOwner);
			}
            m_pLSOwner = null;
		}
        protected virtual void Dispose(bool disposing)
        {
            // A call with false releases nothing.
            if (disposing)
            {
                Destruct();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
