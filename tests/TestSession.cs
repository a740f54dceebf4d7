/*
 * Builds the LS objects and the shown window for one test in Main's order, with the profile's
 * target inside a temporary folder of its own, and frees them in Dispose. The profile lives in the
 * programs' folder that every test shares, so the constructor deletes it and parallel runs are
 * turned off. Helpers write the profile, draw images, read private fields of the form and put a
 * logging explorer.exe first on PATH.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LogonWallpaper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The LS objects and the shown window, made and freed as Main does; files in a folder of its own.
/// </summary>
public sealed unsafe class TestSession : IDisposable
{
	public static readonly string ProgramDir = Path.GetDirectoryName(typeof(LSModule).Assembly.Location);
	public static readonly string ProfileFile = Path.Combine(ProgramDir, LSModule.PROFILE_FILE);
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "lw-" + Guid.NewGuid().ToString("N"));
	public TLogonWallpaper* pLogonWall;
	public TLSOwner* pLSOwner;
	public TLSUserConfig* pLSUserConfig;
	public TfrmLogonWall Form;

	public TestSession()
	{
		Directory.CreateDirectory(Dir);
		// With no profile, InitInstance starts with no images, last -1 and the default target.
		File.Delete(ProfileFile);
	}

	public string Target => Path.Combine(Dir, "target.jpg");

	/// <summary>Writes the profile: the target in this folder, then one line per image.</summary>
	public void WriteProfile(int iLast, params string[] images)
	{
		File.WriteAllLines(ProfileFile, new[] { "target=" + Target, "last=" + iLast });
		// Each image line takes the flag|path form InitInstance reads, e.g. "1|" plus a path.
		File.AppendAllLines(ProfileFile, images);
	}

	public string Image(string name, int width, int height, bool bNoise = false)
	{
		string file = Path.Combine(Dir, name);
		using(Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
		{
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			byte[] pixels = new byte[data.Stride * height];
			// Seeding with the width repeats the same bytes for the same size.
			new Random(width).NextBytes(pixels);
			for(int i = 0; !bNoise && i < pixels.Length; i++)
			{
				// Without noise each byte becomes 0, 100 or 200 in turn, a flat pattern that
				// compresses far smaller than random bytes.
				pixels[i] = (byte)(i % 3 * 100);
			}
			System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			bitmap.UnlockBits(data);
			bitmap.Save(file, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
		}
		return file;
	}

	public TfrmLogonWall Open()
	{
		pLogonWall = LSModule.InitInstance();
		pLSOwner = pLogonWall->pLSOwner;
		LSModule.LoadLSLanguage(pLSOwner);
		pLSUserConfig = (TLSUserConfig*)LSModule.STR_AllocMemory(sizeof(TLSUserConfig));
		Form = new TfrmLogonWall(pLSOwner, pLSUserConfig, pLogonWall, null);
		Assert.True(Form.LSInitializeComponent());
		Form.Show();
		Application.DoEvents();
		// Called directly instead of waiting for tmrStartUp, so the profile's images are in the
		// list view on return.
		Form.OnStartUpTimer();
		return Form;
	}

	public ListView Images => Field<ListView>(Form, "lvImages");

	public static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	/// <summary>A shell whose explorer.exe writes what it was asked to open to a log.</summary>
	public string ShellLog()
	{
		string log = Path.Combine(Dir, "shell.log");
		string explorer = Path.Combine(Dir, "explorer.exe");
		// STR_ShellOpen starts explorer.exe without the shell, so it is found on PATH; this script
		// appends its argument as one log line.
		File.WriteAllText(explorer, "#!/bin/sh\necho \"$@\" >> " + log + "\n");
		System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
		Environment.SetEnvironmentVariable("PATH", Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
		return log;
	}

	// Waits (up to 15 s) for a file that another process or thread writes, with that many lines.
	public static string[] Read(string file, int lines = 1)
	{
		// 150 tries of 100 ms give the 15 s; the further 200 ms lets a write still under way
		// finish.
		for(int i = 0; i < 150 && (!File.Exists(file) || File.ReadAllLines(file).Length < lines); i++)
		{
			System.Threading.Thread.Sleep(100);
		}
		System.Threading.Thread.Sleep(200);
		return File.ReadAllLines(file);
	}

	public void Dispose()
	{
		if(Form != null)
		{
			// The form goes first; STR_FreeLSOwner then drops this session's count, and the owner
			// with its profile and texts is freed when the count reaches zero.
			Form.Close();
			Form.Dispose();
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)pLSUserConfig);
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)pLogonWall);
			LSModule.STR_FreeLSOwner(pLSOwner);
		}
		// Removes the target, the images and the shell log with the folder.
		Directory.Delete(Dir, true);
	}
}
