using System.Windows.Forms;

namespace LogonWallpaper
{
	// The part of LSMessageFilter that both programs' copies share; each program compiles this file.
	public partial class LSMessageFilter
	{
		private const int WM_DROPFILES = 0x0233;

		public unsafe LSMessageFilter(TfrmLogonWall pOwner, TLSOwner* pLSOwner)
		{
			FOwner = pOwner;
			m_pLSOwner = pLSOwner;
			// The filter holds the owner until Dispose lets it go.
			if(pLSOwner != null)
			{
				pLSOwner->iRefCount++;
			}
		}

		/// <summary>
		/// WM_DROPFILES: wParam is a DROPFILES block (offset of the names at 0, wide flag at 16); the
		/// names follow, each ended by a zero, the last by a second one. They go to the owner form as
		/// a TLSStringList, which the filter keeps until the next drop or Dispose.
		/// </summary>
		public unsafe bool PreFilterMessage(ref Message m)
		{
			if(m.Msg != WM_DROPFILES)
			{
				return false;
			}
			byte* pDrop = (byte*)m.WParam;
			int iCharSize = *(int*)(pDrop + 16) != 0 ? 2 : 1;
			byte* pName = pDrop + *(int*)pDrop;
			if(m_pDropStringList != null)
			{
				LSModule.STR_FreeStringList(m_pDropStringList);
			}
			m_pDropStringList = LSModule.STR_NewStringList();
			while(iCharSize == 2 ? *(char*)pName != 0 : *pName != 0)
			{
				int iLength = 0;
				while(iCharSize == 2 ? ((char*)pName)[iLength] != 0 : pName[iLength] != 0)
				{
					iLength++;
				}
				LSModule.STR_AddString(m_pDropStringList, iCharSize == 2 ? new string((char*)pName, 0, iLength) : new string((sbyte*)pName, 0, iLength), 1);
				pName += (iLength + 1) * iCharSize;
			}
			FOwner.OnDropFiles(m_pDropStringList);
			return true;
		}
	}
}
