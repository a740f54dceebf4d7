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
            TLSStringList* loc1;
			
            loc1 = m_pDropStringList;
			
            if (loc1 != null)
			{
				Module1.FreeStringList(loc1);
			}
			
        // Clearing each field after handing it off makes a repeated Dispose skip both releases.
        m_pDropStringList = null;
			
			TLSOwner* loc2 = m_pLSOwner;
			
            if (loc2 != null)
			{
				Module1.FreeLSOwner(loc2);
			}
        m_pLSOwner = null;
		}
        protected virtual void Dispose(bool A_0)
        {
            // Only the explicit path (true) releases the list and owner; false does nothing.
            if (A_0)
            {
                Destruct();
                return;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	}
}
