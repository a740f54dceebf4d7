using System;
using System.Windows.Forms;

namespace LogonWallpaper
{
	internal static class Program
	{
		/// <summary>
		/// Creates the LS objects (owner with profile and texts, user config, wallpaper and file
		/// objects), runs the window and frees them after it closes.
		/// </summary>
		[STAThread]
		private static unsafe int Main()
		{
			Application.EnableVisualStyles();
			TLogonWallpaper* pLogonWall = LSModule.InitInstance();
			TLSOwner* pLSOwner = pLogonWall->pLSOwner;
			LSModule.LoadLSLanguage(pLSOwner);
			TLSUserConfig* pLSUserConfig = (TLSUserConfig*)LSModule.STR_AllocMemory(sizeof(TLSUserConfig));
			TLSFile* pLSFile = (TLSFile*)LSModule.STR_AllocMemory(sizeof(TLSFile));
			bool bOk;
			using(TfrmLogonWall form = new TfrmLogonWall(pLSOwner, pLSUserConfig, pLogonWall, pLSFile))
			{
				bOk = form.LSInitializeComponent();
				if(bOk)
				{
					Application.Run(form);
				}
			}
			Module1.FreeMemory((sbyte*)pLSFile);
			Module1.FreeMemory((sbyte*)pLSUserConfig);
			Module1.FreeMemory((sbyte*)pLogonWall);
			Module1.FreeLSOwner(pLSOwner);
			return bOk ? 0 : 1;
		}
	}
}
