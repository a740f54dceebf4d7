/*
 * Drives the wallpaper update path and the service through a TestSession, which writes a profile
 * of "active|path" lines with a starting last index, creates test images and exposes the target
 * file. Each test opens the form or starts the service and triggers an update. It then reads the
 * target image's size, the saved profile and the registry to check which image was written and
 * how.
 */
using System.IO;
using System.Drawing;
using LogonWallpaper;
using Microsoft.Win32;
using WallChangerService;
using Xunit;

public unsafe class UpdateAndServiceTests
{
	/// <summary>
	/// 256 × 1024 = 262144 bytes is the size the written target must stay under, which matches the
	/// "256 KB" in the failure message.
	/// </summary>
	private const long Limit = 256 * 1024;

	private static Size SizeOf(string file)
	{
		// Disposing the image releases the file lock that Image.FromFile holds, so a later update
		// can overwrite the target.
		using(Image image = Image.FromFile(file))
		{
			return image.Size;
		}
	}

	[Fact]
	public void UpdateWritesTheNextActiveImageRoundRobin()
	{
		using(TestSession session = new TestSession())
		{
			// Only a (width 40) and c (width 60) are active, so starting from last -1 the updates
			// pick a, then c, then wrap to a, which leaves last=0.
			session.WriteProfile(-1, "1|" + session.Image("a.png", 40, 30), "0|" + session.Image("b.png", 50, 30), "1|" + session.Image("c.png", 60, 30));
			TfrmLogonWall form = session.Open();
			int[] widths = new int[3];
			for(int i = 0; i < 3; i++)
			{
				Assert.True(form.OnUpdate());
				widths[i] = SizeOf(session.Target).Width;
			}
			Assert.Equal(new[] { 40, 60, 40 }, widths);
			Assert.Contains("last=0", File.ReadAllLines(TestSession.ProfileFile));
			using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background"))
			{
				Assert.Equal(1, (int)key.GetValue("OEMBackground"));
			}
		}
	}

	[Fact]
	public void UpdateShrinksALargeImageBelowTheLimitAndKeepsASmallOne()
	{
		using(TestSession session = new TestSession())
		{
			string large = session.Image("large.png", 1600, 1000, true);
			session.WriteProfile(-1, "1|" + large, "1|" + session.Image("small.jpg", 400, 300, true));
			TfrmLogonWall form = session.Open();
			Assert.True(form.DoLSUpdate());
			// The 1600×1000 image must be shrunk to fit under Limit, while the 400×300 one after
			// it in the list is written at its own size.
			Assert.True(new FileInfo(session.Target).Length < Limit);
			Assert.True(SizeOf(session.Target).Width < 1600);
			Assert.True(form.DoLSUpdate());
			Assert.Equal(new Size(400, 300), SizeOf(session.Target));
		}
	}

	[Fact]
	public void UpdateWithNoActiveImageWritesNothing()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1, "0|" + session.Image("a.png", 40, 30));
			TfrmLogonWall form = session.Open();
			Assert.False(form.OnUpdate());
			Assert.False(File.Exists(session.Target));
			Assert.Equal("No image is active: nothing was written.", TestSession.Field<System.Windows.Forms.Label>(form, "lblInfo").Text);
		}
	}

	[Fact]
	public void UpdateToATargetThatCantBeWrittenFails()
	{
		using(TestSession session = new TestSession())
		{
			string image = session.Image("a.png", 40, 30);
			session.WriteProfile(-1, "1|" + image);
			// A directory at the target path makes writing the file fail, so OnUpdate reports that
			// the image could not be written.
			Directory.CreateDirectory(session.Target);
			TfrmLogonWall form = session.Open();
			Assert.False(form.OnUpdate());
			Assert.Equal(image + " could not be written below 256 KB.", TestSession.Field<System.Windows.Forms.Label>(form, "lblInfo").Text);
		}
	}

	/// <summary>
	/// Exposes the service's protected OnStart and OnStop so the tests can call them directly, with
	/// no service control manager.
	/// </summary>
	private class HostedService : WallChangerServiceWinService
	{
		public void Start() => OnStart(null);
		public void Stop() => OnStop();
	}

	[Fact]
	public void ServiceSetsTheNextActiveImageOfTheSavedList()
	{
		using(TestSession session = new TestSession())
		using(HostedService service = new HostedService())
		{
			// With last=0 and both entries active, the next image is b (width 50), and the profile
			// is left at last=1.
			session.WriteProfile(0, "1|" + session.Image("a.png", 40, 30), "1|" + session.Image("b.png", 50, 30));
			// OnStart's worker waits 10 s for a stop before it works.
			service.Start();
			TestSession.Read(session.Target);
			service.Stop();
			Assert.Equal(50, SizeOf(session.Target).Width);
			Assert.Contains("last=1", File.ReadAllLines(TestSession.ProfileFile));
		}
	}

	[Fact]
	public void ServiceStoppedDuringItsDelayWritesNothing()
	{
		using(TestSession session = new TestSession())
		using(HostedService service = new HostedService())
		{
			session.WriteProfile(-1, "1|" + session.Image("a.png", 40, 30));
			service.Start();
			// Stop comes well inside the 10 s delay, and the half-second sleep gives the worker
			// time to write if it went on anyway.
			service.Stop();
			System.Threading.Thread.Sleep(500);
			Assert.False(File.Exists(session.Target));
		}
	}
}
