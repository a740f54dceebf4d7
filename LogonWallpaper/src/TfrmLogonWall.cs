using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LogonWallpaper
{
	public partial class TfrmLogonWall
	{
		private const int WM_DROPFILES = 0x0233;
		private const string WINDOW_KEY = @"Software\LogonWallpaper";
		private const string LOGONUI_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background";
		// Windows takes no logon background of 256 KB or more.
		private const int MAX_BACKGROUND_SIZE = 256 * 1024;
		public LSMessageFilter m_MsgFilter;

		public unsafe TfrmLogonWall(TLSOwner* pLSOwner, TLSUserConfig* pLSUserConfig, TLogonWallpaper* pLogonWall, TLSFile* pLSFile)
		{
			m_pLSOwner = pLSOwner;
			m_pLSUserConfig = pLSUserConfig;
			m_pLogonWall = pLogonWall;
			m_pLSFile = pLSFile;
		}

		private unsafe void TfrmLogonWall_Activated(object sender, EventArgs e)
		{
			// Cleared again by OnClosedApp.
			if(m_pLSOwner != null)
			{
				*((byte*)m_pLSOwner + 13) = 1;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)] public bool OnShowApp()
		{
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey(WINDOW_KEY))
			{
				if(key != null)
				{
					Bounds = new Rectangle((int)key.GetValue("Left", Left), (int)key.GetValue("Top", Top), (int)key.GetValue("Width", Width), (int)key.GetValue("Height", Height));
				}
			}
			DoShowNormal();
			unsafe
			{
				m_MsgFilter = new LSMessageFilter(this, m_pLSOwner);
			}
			Application.AddMessageFilter(m_MsgFilter);
			tmrStartUp.Start();
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnStartUpTimer()
		{
			tmrStartUp.Stop();
			Text = new string(LSModule.XLS_TXT_BZN_LOGONWALL(m_pLSOwner));
			lblTitle.Text = Text;
			lblInfo.Text = new string(LSModule.XLS_GetText(m_pLSOwner, "TXT_INFO"));
			TLSStringList* pImages = LSModule.STR_GetBlock(m_pLogonWall->iImages);
			// Images of the profile that are gone are left out.
			if(pImages != null)
			{
				OnAddImage(pImages);
			}
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)] public bool OnMsgApp(Message m)
		{
			// A drop sent straight to the window takes the filter's path too.
			return m.Msg == WM_DROPFILES && m_MsgFilter != null && m_MsgFilter.PreFilterMessage(ref m);
		}

		/// <summary>
		/// Adds each file of the list (null: those picked in the open-file dialog) that is an image
		/// and not listed yet, checked as its flag says. False when any file was not added.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool OnAddImage(TLSStringList* pLSFiles)
		{
			TLSStringList* pList = pLSFiles;
			if(pList == null)
			{
				if(openFileDialog.ShowDialog(this) != DialogResult.OK)
				{
					return false;
				}
				pList = LSModule.STR_NewStringList();
				foreach(string sName in openFileDialog.FileNames)
				{
					LSModule.STR_AddString(pList, sName, 1);
				}
			}
			bool result = pList->iCount > 0;
			for(int i = 0; i < pList->iCount; i++)
			{
				string sFile = Path.GetFullPath(new string(pList->ppItems[i]));
				bool bListed = false;
				foreach(ListViewItem listed in lvImages.Items)
				{
					bListed |= new string(((TLogonWall)listed.Tag).pFileName) == sFile;
				}
				Bitmap thumbnail = null;
				if(!bListed)
				{
					try
					{
						using(Image image = Image.FromFile(sFile))
						{
							thumbnail = new Bitmap(image, imageListWall.ImageSize);
						}
					}
					catch(Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
					{
						thumbnail = null;
					}
				}
				if(thumbnail == null)
				{
					result = false;
					continue;
				}
				imageListWall.Images.Add(thumbnail);
				TLogonWall wall = new TLogonWall();
				wall.pName = LSModule.STR_NewString(Path.GetFileName(sFile));
				wall.pFileName = LSModule.STR_NewString(sFile);
				wall.bValid = true;
				wall.bActive = pList->pFlags[i] != 0;
				ListViewItem item = new ListViewItem(Path.GetFileName(sFile), imageListWall.Images.Count - 1);
				item.Tag = wall;
				item.Checked = wall.bActive;
				lvImages.Items.Add(item);
			}
			if(pLSFiles == null)
			{
				Module1.FreeStringList(pList);
			}
			return result;
		}

		/// <summary>
		/// Writes the next active image after the one applied last to the target file, below the
		/// Windows limit, and marks it as the logon background. False when no image is active or the
		/// file could not be made small enough.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool DoLSUpdate()
		{
			TLSOwner* pLSOwner = m_pLogonWall->pLSOwner;
			TLSStringList* pImages = LSModule.STR_GetBlock(m_pLogonWall->iImages);
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Value = 10;
			int iImage = -1;
			for(int i = 1; pImages != null && i <= pImages->iCount && iImage < 0; i++)
			{
				int iNext = (pLSOwner->iLastImage + i) % pImages->iCount;
				if(pImages->pFlags[iNext] != 0)
				{
					iImage = iNext;
				}
			}
			bool result = false;
			if(iImage < 0)
			{
				lblInfo.Text = new string(LSModule.XLS_GetText(pLSOwner, "TXT_NOACTIVE"));
			}
			else
			{
				progressBar.Value = 30;
				try
				{
					result = DoAutoConvert(pImages->ppItems[iImage], pLSOwner->pTargetFile, MAX_BACKGROUND_SIZE);
				}
				catch(Exception)
				{
					// A save that throws, e.g. to a target that can't be written, is a failed Update
					// (GDI+ throws an ExternalException on .NET and a plain Exception on Mono).
					result = false;
				}
				if(result)
				{
					using(RegistryKey key = Registry.LocalMachine.CreateSubKey(LOGONUI_KEY))
					{
						key.SetValue("OEMBackground", 1, RegistryValueKind.DWord);
					}
				}
				// Kept even when the image failed, so the next Update moves on to the next one.
				pLSOwner->iLastImage = iImage;
				lblInfo.Text = LSModule.XLS_Format(pLSOwner, result ? "TXT_UPDATED" : "TXT_UPDATEFAILED", new string(pImages->ppItems[iImage]));
			}
			// The list and the index applied are saved together.
			LSModule.DoLSProfile(pLSOwner);
			progressBar.Value = progressBar.Maximum;
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)] public bool APMSaveWindowRect()
		{
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey(WINDOW_KEY))
			{
				key.SetValue("Left", bounds.Left);
				key.SetValue("Top", bounds.Top);
				key.SetValue("Width", bounds.Width);
				key.SetValue("Height", bounds.Height);
			}
			return true;
		}

		private void _Clear()
		{
			if(m_MsgFilter != null)
			{
				Application.RemoveMessageFilter(m_MsgFilter);
				m_MsgFilter.Dispose();
				m_MsgFilter = null;
			}
			if(lvImages != null)
			{
				foreach(ListViewItem item in lvImages.Items)
				{
					((IDisposable)item.Tag).Dispose();
				}
			}
			if(components != null)
			{
				components.Dispose();
			}
		}

		private void btnMaximize_Click(object sender, EventArgs e)
		{
			WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
		}

		private void btnAdminCall_Click(object sender, EventArgs e)
		{
			m_bCallAsAdminInt = true;
			try
			{
				Process.Start(new ProcessStartInfo(Application.ExecutablePath) { Verb = "runas", UseShellExecute = true }).Dispose();
			}
			catch(Win32Exception)
			{
				m_bCallAsAdminInt = false;
				return;
			}
			OnCloseApp();
		}
	}
}
