using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The LS library both programs share: memory, string lists, the texts of the language file, the
/// profile, files and the shell.
/// </summary>
public static unsafe class LSModule
{
	public const string PROFILE_FILE = "LogonWallpaper.ini";
	public const string LANGUAGE_FILE = "LogonWallpaper.lng";

	// Memory blocks by handle (index + 1); a freed block leaves a null slot, so every holder of the
	// handle finds it gone.
	private static readonly List<IntPtr> s_pBlocks = new List<IntPtr>();

	// The programs' folder, where both keep the profile and the texts (the host of a service may run
	// from another one).
	private static string STR_ProgramFile(string sName)
	{
		return Path.Combine(Path.GetDirectoryName(typeof(LSModule).Assembly.Location), sName);
	}

	public static void* STR_AllocMemory(int iSize)
	{
		byte* pMemory = (byte*)Marshal.AllocHGlobal(iSize);
		for(int i = 0; i < iSize; i++)
		{
			pMemory[i] = 0;
		}
		return pMemory;
	}

	public static sbyte* STR_NewString(string sText)
	{
		return (sbyte*)Marshal.StringToHGlobalAnsi(sText);
	}

	public static TLSStringList* STR_NewStringList()
	{
		return (TLSStringList*)STR_AllocMemory(sizeof(TLSStringList));
	}

	public static void STR_AddString(TLSStringList* pList, string sText, byte bFlag)
	{
		if(pList->iCount == pList->iSize)
		{
			int iSize = pList->iSize * 2 + 8;
			sbyte** ppItems = (sbyte**)STR_AllocMemory(iSize * sizeof(sbyte*));
			byte* pFlags = (byte*)STR_AllocMemory(iSize);
			for(int i = 0; i < pList->iCount; i++)
			{
				ppItems[i] = pList->ppItems[i];
				pFlags[i] = pList->pFlags[i];
			}
			Marshal.FreeHGlobal((IntPtr)pList->ppItems);
			Marshal.FreeHGlobal((IntPtr)pList->pFlags);
			pList->ppItems = ppItems;
			pList->pFlags = pFlags;
			pList->iSize = iSize;
		}
		pList->ppItems[pList->iCount] = STR_NewString(sText);
		pList->pFlags[pList->iCount] = bFlag;
		pList->iCount++;
	}

	public static void STR_FreeStringList(TLSStringList* pList)
	{
		for(int i = 0; i < pList->iCount; i++)
		{
			Module1.FreeMemory(pList->ppItems[i]);
		}
		Marshal.FreeHGlobal((IntPtr)pList->ppItems);
		Marshal.FreeHGlobal((IntPtr)pList->pFlags);
		Marshal.FreeHGlobal((IntPtr)pList);
	}

	/// <summary>
	/// Frees the owner when the last holder lets it go, with the profile and texts still loaded.
	/// </summary>
	public static void STR_FreeLSOwner(TLSOwner* pLSOwner)
	{
		if(--pLSOwner->iRefCount > 0)
		{
			return;
		}
		ExitInstance(pLSOwner);
		UnloadLSLanguage(pLSOwner);
		Marshal.FreeHGlobal((IntPtr)pLSOwner);
	}

	public static TLSStringList* STR_GetBlock(int iBlock)
	{
		if(iBlock <= 0 || iBlock > s_pBlocks.Count)
		{
			return null;
		}
		return (TLSStringList*)s_pBlocks[iBlock - 1];
	}

	/// <summary>
	/// Frees the string list of a memory block; bKeepBlock leaves an empty list under the handle.
	/// </summary>
	public static void STR_DoFreeMemory(int iBlock, bool bKeepBlock)
	{
		TLSStringList* pList = STR_GetBlock(iBlock);
		if(pList != null)
		{
			STR_FreeStringList(pList);
			s_pBlocks[iBlock - 1] = bKeepBlock ? (IntPtr)STR_NewStringList() : IntPtr.Zero;
		}
	}

	private static bool STR_IsElevated()
	{
		return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
	}

	/// <summary>
	/// Creates the owner and the wallpaper object and reads the profile into them: one line per image
	/// (flag|path), last=index of the image applied last, target=file the wallpaper is written to.
	/// </summary>
	public static TLogonWallpaper* InitInstance()
	{
		TLSOwner* pLSOwner = (TLSOwner*)STR_AllocMemory(sizeof(TLSOwner));
		pLSOwner->iRefCount = 1;
		pLSOwner->iLastImage = -1;
		TLSStringList* pImages = STR_NewStringList();
		string sTarget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "oobe", "info", "backgrounds", "backgroundDefault.jpg");
		string sProfile = STR_ProgramFile(PROFILE_FILE);
		if(File.Exists(sProfile))
		{
			foreach(string sLine in File.ReadAllLines(sProfile))
			{
				if(sLine.StartsWith("target="))
				{
					sTarget = sLine.Substring(7);
				}
				else if(sLine.StartsWith("last="))
				{
					int.TryParse(sLine.Substring(5), out pLSOwner->iLastImage);
				}
				else if(sLine.Length > 2 && sLine[1] == '|')
				{
					STR_AddString(pImages, sLine.Substring(2), (byte)(sLine[0] == '1' ? 1 : 0));
				}
			}
		}
		pLSOwner->pTargetFile = STR_NewString(sTarget);
		s_pBlocks.Add((IntPtr)pImages);
		pLSOwner->iImages = s_pBlocks.Count;
		TLogonWallpaper* pLogonWall = (TLogonWallpaper*)STR_AllocMemory(sizeof(TLogonWallpaper));
		pLogonWall->pLSOwner = pLSOwner;
		pLogonWall->iImages = pLSOwner->iImages;
		pLogonWall->bElevated = (byte)(STR_IsElevated() ? 1 : 0);
		return pLogonWall;
	}

	/// <summary>
	/// Releases the profile of the owner (its images and target).
	/// </summary>
	public static void ExitInstance(TLSOwner* pLSOwner)
	{
		STR_DoFreeMemory(pLSOwner->iImages, false);
		pLSOwner->iImages = 0;
		if(pLSOwner->pTargetFile != null)
		{
			Module1.FreeMemory(pLSOwner->pTargetFile);
		}
		pLSOwner->pTargetFile = null;
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool DoLSProfile(TLSOwner* pLSOwner)
	{
		TLSStringList* pImages = pLSOwner == null ? null : STR_GetBlock(pLSOwner->iImages);
		if(pImages == null)
		{
			return false;
		}
		List<string> lines = new List<string>();
		lines.Add("target=" + new string(pLSOwner->pTargetFile));
		lines.Add("last=" + pLSOwner->iLastImage);
		for(int i = 0; i < pImages->iCount; i++)
		{
			lines.Add((pImages->pFlags[i] != 0 ? "1|" : "0|") + new string(pImages->ppItems[i]));
		}
		try
		{
			File.WriteAllLines(STR_ProgramFile(PROFILE_FILE), lines);
		}
		catch(Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Stores the images of the list view (path and active flag of each valid tag) in the wallpaper
	/// object's block; bSave writes the profile too.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool STR_UpdateListView(TLogonWallpaper* pLogonWall, ListView lvImages, bool bSave)
	{
		if(STR_GetBlock(pLogonWall->iImages) == null)
		{
			return false;
		}
		TLSStringList* pImages = STR_NewStringList();
		foreach(ListViewItem item in lvImages.Items)
		{
			TLogonWall wall = item.Tag as TLogonWall;
			if(wall != null && wall.bValid)
			{
				STR_AddString(pImages, new string(wall.pFileName), (byte)(wall.bActive ? 1 : 0));
			}
		}
		STR_FreeStringList(STR_GetBlock(pLogonWall->iImages));
		s_pBlocks[pLogonWall->iImages - 1] = (IntPtr)pImages;
		return !bSave || DoLSProfile(pLogonWall->pLSOwner);
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool LoadLSLanguage(TLSOwner* pLSOwner)
	{
		UnloadLSLanguage(pLSOwner);
		string sFile = STR_ProgramFile(LANGUAGE_FILE);
		if(!File.Exists(sFile))
		{
			return false;
		}
		pLSOwner->pTexts = STR_NewStringList();
		foreach(string sLine in File.ReadAllLines(sFile))
		{
			STR_AddString(pLSOwner->pTexts, sLine, 0);
		}
		return true;
	}

	public static void UnloadLSLanguage(TLSOwner* pLSOwner)
	{
		if(pLSOwner->pTexts != null)
		{
			STR_FreeStringList(pLSOwner->pTexts);
		}
		pLSOwner->pTexts = null;
	}

	/// <summary>
	/// The value of a key of the language file, in the loaded texts; null when it has none.
	/// </summary>
	public static sbyte* XLS_GetText(TLSOwner* pLSOwner, string sKey)
	{
		TLSStringList* pTexts = pLSOwner == null ? null : pLSOwner->pTexts;
		for(int i = 0; pTexts != null && i < pTexts->iCount; i++)
		{
			if(new string(pTexts->ppItems[i]).StartsWith(sKey + "="))
			{
				return pTexts->ppItems[i] + sKey.Length + 1;
			}
		}
		return null;
	}

	public static string XLS_Format(TLSOwner* pLSOwner, string sKey, object arg)
	{
		return string.Format(new string(XLS_GetText(pLSOwner, sKey)), arg);
	}

	public static sbyte* XLS_TXT_BZN_LOGONWALL(TLSOwner* pLSOwner)
	{
		return XLS_GetText(pLSOwner, "TXT_BZN_LOGONWALL");
	}

	public static sbyte* XLS_TXT_FACEBOOKLINK(TLSOwner* pLSOwner)
	{
		return XLS_GetText(pLSOwner, "TXT_FACEBOOKLINK");
	}

	public static sbyte* XLS_TXT_TWITTERLINK(TLSOwner* pLSOwner)
	{
		return XLS_GetText(pLSOwner, "TXT_TWITTERLINK");
	}

	public static sbyte* XLS_TXT_NEWSLETTERLINK(TLSOwner* pLSOwner)
	{
		return XLS_GetText(pLSOwner, "TXT_NEWSLETTERLINK");
	}

	// The language number is kept for the callers; there is one language file.
	public static sbyte* XLS_PROGRAM_INFO_URL(TLSOwner* pLSOwner, int iLanguage)
	{
		return XLS_GetText(pLSOwner, "PROGRAM_INFO_URL");
	}

	public static sbyte* XLS_MAIL_Support(TLSOwner* pLSOwner, int iLanguage)
	{
		return XLS_GetText(pLSOwner, "MAIL_Support");
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool EXIST_FILE(TLSFile* pLSFile, sbyte* pFile)
	{
		return pFile != null && File.Exists(new string(pFile));
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool EXIST_FILE(TLSOwner* pLSOwner, sbyte* pFile)
	{
		return EXIST_FILE((TLSFile*)null, pFile);
	}

	// iFlags is kept for the callers; the size is in bytes, 0 for a missing file.
	public static ulong SIZE_FILE(TLSFile* pLSFile, sbyte* pFile, int iFlags)
	{
		FileInfo info = new FileInfo(new string(pFile));
		return info.Exists ? (ulong)info.Length : 0;
	}

	/// <summary>
	/// Makes the file's folder and sets the file to dwSize bytes, or deletes it with bDelete.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool STR_ResetFile(TLSFile* pLSFile, sbyte* pFile, uint dwSize, bool bDelete)
	{
		string sFile = Path.GetFullPath(new string(pFile));
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(sFile));
			if(bDelete)
			{
				File.Delete(sFile);
			}
			else
			{
				using(FileStream stream = new FileStream(sFile, FileMode.OpenOrCreate))
				{
					stream.SetLength(dwSize);
				}
			}
		}
		catch(Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Opens an address or a file through the shell's own program.
	/// </summary>
	private static bool STR_ShellOpen(sbyte* pTarget)
	{
		if(pTarget == null || *pTarget == 0)
		{
			return false;
		}
		try
		{
			Process.Start(new ProcessStartInfo("explorer.exe", "\"" + new string(pTarget) + "\"") { UseShellExecute = false }).Dispose();
		}
		catch(Win32Exception)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Opens the address; with bHomepage a missing (null) address means the homepage.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool STR_DoLSFileExecute(TLSOwner* pLSOwner, sbyte* pAddress, bool bHomepage)
	{
		if(pAddress == null && bHomepage)
		{
			pAddress = XLS_GetText(pLSOwner, "HOMEPAGE");
		}
		return STR_ShellOpen(pAddress);
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool DoExternalOpen(TLogonWallpaper* pLogonWall, sbyte* pFile)
	{
		return STR_ShellOpen(pFile);
	}

	/// <summary>
	/// Holds the caller (and so its keys and clicks) for the given time.
	/// </summary>
	public static void STR_BlockLSKey(uint dwMilliseconds)
	{
		Thread.Sleep((int)dwMilliseconds);
	}

	private static IWin32Window STR_OwnerWindow(TLSOwner* pLSOwner)
	{
		return pLSOwner == null ? null : Control.FromHandle(new IntPtr(pLSOwner->hWndParent));
	}

	/// <summary>
	/// Asks the licence service to register the key; bShowResult tells the user its answer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool DoLSRegister(TLSOwner* pLSOwner, sbyte* pKey, bool bShowResult)
	{
		bool bOk = LSLicenceServer.Ask(new string(XLS_TXT_BZN_LOGONWALL(pLSOwner)), new string(pKey));
		if(bShowResult)
		{
			MessageBox.Show(STR_OwnerWindow(pLSOwner), new string(XLS_GetText(pLSOwner, bOk ? "TXT_REGOK" : "TXT_REGREFUSED")), new string(XLS_TXT_BZN_LOGONWALL(pLSOwner)));
		}
		return bOk;
	}

	// bAsk is kept for the callers; the licence service is asked every time.
	[return: MarshalAs(UnmanagedType.U1)] public static bool XLS_IsRegOK(TLSOwner* pLSOwner, sbyte* pProductID, bool bAsk)
	{
		return LSLicenceServer.Ask(new string(pProductID), null);
	}

	/// <summary>
	/// Whether the program can be started again as administrator: not when it runs so already.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool DoLSRunAs(TLSOwner* pLSOwner)
	{
		return !STR_IsElevated();
	}

	// pIcon and bModeless are kept for the callers: the dialog shows no icon and is modal.
	[return: MarshalAs(UnmanagedType.U1)] public static bool DoLSAbout(TLSOwner* pLSOwner, sbyte* pIcon, sbyte* pName, bool bModeless)
	{
		string sName = new string(pName);
		return MessageBox.Show(STR_OwnerWindow(pLSOwner), sName + Environment.NewLine + "Version " + typeof(LSModule).Assembly.GetName().Version, sName) == DialogResult.OK;
	}

	/// <summary>
	/// Reads the newest version from the update address of the texts (relative to the programs'
	/// folder) and tells whether it is newer than this program; an address that can't be read is
	/// reported, and the result is false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool CheckLSVersion(TLogonWallpaper* pLogonWall, bool bShowResult)
	{
		TLSOwner* pLSOwner = pLogonWall->pLSOwner;
		bool bNewer = false;
		string sText;
		try
		{
			Uri address = new Uri(new Uri(STR_ProgramFile(LANGUAGE_FILE)), new string(XLS_GetText(pLSOwner, "UPDATE_URL")));
			using(WebClient client = new WebClient())
			{
				Version newest = new Version(client.DownloadString(address).Trim());
				bNewer = newest > typeof(LSModule).Assembly.GetName().Version;
				sText = XLS_Format(pLSOwner, bNewer ? "TXT_NEWVERSION" : "TXT_NONEWVERSION", newest);
			}
		}
		catch(Exception e) when (e is WebException || e is FormatException || e is ArgumentException || e is OverflowException)
		{
			sText = XLS_Format(pLSOwner, "TXT_NOUPDATE", e.Message);
		}
		if(bShowResult)
		{
			MessageBox.Show(STR_OwnerWindow(pLSOwner), sText, new string(XLS_TXT_BZN_LOGONWALL(pLSOwner)));
		}
		return bNewer;
	}

	/// <summary>
	/// Forgets the notify thread of the program. Nothing starts one here, so there is none to end.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool DoCloseLSNotifyThread(TLSOwner* pLSOwner, uint* pThreadID)
	{
		bool bHad = *pThreadID != 0;
		*pThreadID = 0;
		return bHad;
	}

	/// <summary>
	/// Shows (nCmdShow 1: in its normal state) or hides (0) the window; true when it was visible.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)] public static bool ShowWindow(HWND__* hWnd, int nCmdShow)
	{
		Form form = Control.FromHandle((IntPtr)hWnd) as Form;
		if(form == null)
		{
			return false;
		}
		bool bWasVisible = form.Visible;
		form.Visible = nCmdShow != 0;
		if(nCmdShow == 1)
		{
			form.WindowState = FormWindowState.Normal;
		}
		return bWasVisible;
	}

	[return: MarshalAs(UnmanagedType.U1)] public static bool DragAcceptFiles(TLSOwner* pLSOwner, HWND__* hWnd, bool bAccept)
	{
		Control control = Control.FromHandle((IntPtr)hWnd);
		if(control == null)
		{
			return false;
		}
		control.AllowDrop = bAccept;
		return true;
	}
}
