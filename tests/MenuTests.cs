/*
 * Drives the link, register and update paths of LSModule through an opened session and checks what
 * reaches the shell, the licence service and the version file.
 */
using System.IO;
using System.Windows.Forms;
using LogonWallpaper;
using Xunit;

public unsafe class MenuTests
{
	[Fact]
	public void LinksOpenTheAddressesOfTheTextsInTheShell()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			string log = session.ShellLog();
			TfrmLogonWall form = session.Open();
			Assert.True(form.OnFacebook());
			Assert.True(form.OnHomepage());
			*(int*)((byte*)session.pLSUserConfig + 72) = 1;
			Assert.True(form.OnHomepage());
			// Read waits for at least two log lines, and the exact count then shows that only two
			// opens reached the shell.
			string[] opened = TestSession.Read(log, 2);
			Assert.Equal(2, opened.Length);
			Assert.Contains("https://www.facebook.com/", opened);
			Assert.Contains("https://example.org/", opened);
		}
	}

	[Fact]
	public void AnEmptyAddressOpensNothing()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			string log = session.ShellLog();
			session.Open();
			sbyte* pEmpty = LSModule.STR_NewString("");
			// An empty address stays empty, because the homepage is taken only for a null one, so
			// STR_ShellOpen refuses it.
			Assert.False(LSModule.STR_DoLSFileExecute(session.pLSOwner, pEmpty, true));
			// A null address without bHomepage opens nothing either.
			Assert.False(LSModule.STR_DoLSFileExecute(session.pLSOwner, null, false));
			System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)pEmpty);
			// The pause lets a started explorer.exe write its log; a missing log shows none was
			// started.
			System.Threading.Thread.Sleep(300);
			Assert.False(File.Exists(log));
		}
	}

	[Fact]
	public void RegisterIsRefusedAndTheProgramStaysUnregistered()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			session.Open();
			sbyte* pKey = LSModule.STR_NewString("1234-5678");
			// The licence service answers no to every request, and bShowResult false keeps the
			// message box away.
			Assert.False(LSModule.DoLSRegister(session.pLSOwner, pKey, false));
			System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)pKey);
			Assert.False(LSModule.XLS_IsRegOK(session.pLSOwner, null, true));
		}
	}

	[Fact]
	public void CheckUpdateComparesTheNewestVersionAndReportsAnUnreadableAddress()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			session.Open();
			// The texts' address, ../stubs/version.txt, taken from the programs' folder.
			string stubs = Path.Combine(TestSession.ProgramDir, "..", "stubs");
			Directory.CreateDirectory(stubs);
			string version = Path.Combine(stubs, "version.txt");
			File.WriteAllText(version, "9.0.0.0\n");
			Assert.True(LSModule.CheckLSVersion(session.pLogonWall, false));
			File.WriteAllText(version, "0.9");
			Assert.False(LSModule.CheckLSVersion(session.pLogonWall, false));
			File.Delete(version);
			// With the file gone the download throws, so the result is false and TXT_NOUPDATE is
			// the text.
			Assert.False(LSModule.CheckLSVersion(session.pLogonWall, false));
		}
	}
}
