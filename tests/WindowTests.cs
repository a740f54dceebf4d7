/*
 * Runs the form end to end through the program's entry point and also drives it directly through
 * TestSession. The window tests check that the profile is loaded at start, pruned of missing files
 * and written back with the window position on Close. The list tests feed native string lists and
 * a hand-built drop block into the add path. They then check the list view, each item's TLogonWall
 * tag and the saved "active|path" lines after an image is removed, unchecked or opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LogonWallpaper;
using Microsoft.Win32;
using Xunit;

public unsafe class WindowTests
{
	// Runs the program's Main; once the window is up, hands it to whileOpen, then presses Close.
	private static void RunProgram(Action<TfrmLogonWall> whileOpen)
	{
		// A WinForms Timer ticks on the UI thread only once Main's message loop is running, so the
		// callback finds the shown window, and stopping it first keeps it to a single tick.
		Timer timer = new Timer { Interval = 1500 };
		timer.Tick += (sender, e) =>
		{
			timer.Stop();
			TfrmLogonWall shown = (TfrmLogonWall)Application.OpenForms[0];
			whileOpen(shown);
			TestSession.Field<ToolStripButton>(shown, "btnClose").PerformClick();
		};
		timer.Start();
		// Main is invoked with no arguments and must return 0 once the Close click has ended its
		// loop.
		Assert.Equal(0, typeof(TfrmLogonWall).Assembly.EntryPoint.Invoke(null, null));
	}

	[Fact]
	public void StartShowsTheProfileAndCloseWritesListAndPlaceBack()
	{
		using(TestSession session = new TestSession())
		{
			string image = session.Image("a.png", 64, 36);
			// gone.png is never created, so the loaded list keeps only the one existing image and
			// the saved profile drops the missing entry.
			session.WriteProfile(-1, "1|" + image, "1|" + Path.Combine(session.Dir, "gone.png"));
			int items = -1;
			string title = null;
			RunProgram(shown =>
			{
				items = TestSession.Field<ListView>(shown, "lvImages").Items.Count;
				title = shown.Text + "|" + TestSession.Field<ToolStripLabel>(shown, "lblTitle").Text;
				// Close stores this position, with Left 120 expected under the user's registry
				// key, and the second run must open at the same place.
				shown.Location = new System.Drawing.Point(120, 90);
			});
			Assert.Equal("Logon Wallpaper|Logon Wallpaper", title);
			Assert.Equal(1, items);
			Assert.Contains("1|" + image, File.ReadAllLines(TestSession.ProfileFile));
			Assert.DoesNotContain("gone.png", File.ReadAllText(TestSession.ProfileFile));
			using(RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LogonWallpaper"))
			{
				Assert.Equal(120, (int)key.GetValue("Left"));
			}

			System.Drawing.Point place = System.Drawing.Point.Empty;
			RunProgram(shown =>
			{
				items = TestSession.Field<ListView>(shown, "lvImages").Items.Count;
				place = shown.Location;
			});
			Assert.Equal(1, items);
			Assert.Equal(new System.Drawing.Point(120, 90), place);
		}
	}

	[Fact]
	public void MaximizeButtonTogglesMaximizedAndNormal()
	{
		using(TestSession session = new TestSession())
		{
			TfrmLogonWall form = session.Open();
			ToolStripButton maximize = TestSession.Field<ToolStripButton>(form, "btnMaximize");
			maximize.PerformClick();
			Assert.Equal(FormWindowState.Maximized, form.WindowState);
			maximize.PerformClick();
			Assert.Equal(FormWindowState.Normal, form.WindowState);
		}
	}

	private static TLSStringList* List(params string[] files)
	{
		// The caller owns the returned list and frees it with STR_FreeStringList after passing it
		// to OnAddImage.
		TLSStringList* pList = LSModule.STR_NewStringList();
		foreach(string file in files)
		{
			LSModule.STR_AddString(pList, file, 1);
		}
		return pList;
	}

	[Fact]
	public void AddTakesImagesAndRefusesOtherFilesAndDuplicates()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			TfrmLogonWall form = session.Open();
			string image = session.Image("a.jpg", 320, 180);
			string text = Path.Combine(session.Dir, "notes.txt");
			File.WriteAllText(text, "no image");
			TLSStringList* pList = List(image);
			Assert.True(form.OnAddImage(pList));
			// Adding the same list a second time returns false because that file is already in the
			// list view.
			Assert.False(form.OnAddImage(pList));
			LSModule.STR_FreeStringList(pList);
			pList = List(text);
			Assert.False(form.OnAddImage(pList));
			LSModule.STR_FreeStringList(pList);

			ListViewItem item = Assert.Single(session.Images.Items.Cast<ListViewItem>());
			TLogonWall wall = (TLogonWall)item.Tag;
			Assert.Equal(image, new string(wall.pFileName));
			Assert.Equal("a.jpg", new string(wall.pName));
			Assert.True(wall.bValid && wall.bActive && item.Checked);
			// For a 320×180 source, the large image list is expected to hold the thumbnail at
			// 192×108.
			Assert.Equal(new System.Drawing.Size(192, 108), session.Images.LargeImageList.Images[item.ImageIndex].Size);
		}
	}

	[Fact]
	public void DroppedFilesAreAddedAndOtherMessagesPass()
	{
		using(TestSession session = new TestSession())
		{
			session.WriteProfile(-1);
			TfrmLogonWall form = session.Open();
			string image = session.Image("dropped.png", 160, 90);
			// DROPFILES as the shell builds it: names at offset 20, wide, ended by two zeros.
			byte[] names = Encoding.Unicode.GetBytes(image + "\0\0");
			IntPtr pDrop = Marshal.AllocHGlobal(20 + names.Length);
			Marshal.Copy(new byte[20], 0, pDrop, 20);
			// pFiles at offset 0 holds 20 as the start of the names, and fWide at offset 16 set to
			// 1 marks them as UTF-16, while the point and fNC fields stay zero from the copy
			// above.
			Marshal.WriteInt32(pDrop, 0, 20);
			Marshal.WriteInt32(pDrop, 16, 1);
			Marshal.Copy(names, 0, pDrop + 20, names.Length);
			Message drop = Message.Create(form.Handle, 0x0233, pDrop, IntPtr.Zero);
			Message other = Message.Create(form.Handle, 0x0200, pDrop, IntPtr.Zero);
			// The filter returns true for the drop message because it handled it, and false for
			// the other message so that one goes on to the window.
			Assert.True(form.m_MsgFilter.PreFilterMessage(ref drop));
			Assert.False(form.m_MsgFilter.PreFilterMessage(ref other));
			Marshal.FreeHGlobal(pDrop);
			Assert.Equal(image, new string(((TLogonWall)session.Images.Items[0].Tag).pFileName));
		}
	}

	private static string[] SavedImages()
	{
		// The profile's first two lines come before the image entries, so what remains is one
		// "active|path" line per image.
		return File.ReadAllLines(TestSession.ProfileFile).Skip(2).ToArray();
	}

	[Fact]
	public void RemovedImagesLeaveTheSavedProfile()
	{
		using(TestSession session = new TestSession())
		{
			string first = session.Image("first.png", 64, 36);
			string second = session.Image("second.png", 64, 36);
			session.WriteProfile(-1, "1|" + first, "1|" + second);
			TfrmLogonWall form = session.Open();
			session.Images.Items[0].Selected = true;
			Assert.True(form.OnRmvImage());
			// STR_UpdateListView with true is expected to store the list view back into the
			// profile, so only the second image's line remains.
			Assert.True(LSModule.STR_UpdateListView(session.pLogonWall, session.Images, true));
			Assert.Equal(new[] { "1|" + second }, SavedImages());
		}
	}

	[Fact]
	public void UncheckedImageIsSavedInactive()
	{
		using(TestSession session = new TestSession())
		{
			string image = session.Image("first.png", 64, 36);
			session.WriteProfile(-1, "1|" + image);
			session.Open();
			// Unchecking the item changes its TLogonWall tag at once, before any save, and the
			// save then writes the image with a leading 0.
			session.Images.Items[0].Checked = false;
			Assert.False(((TLogonWall)session.Images.Items[0].Tag).bActive);
			Assert.True(LSModule.STR_UpdateListView(session.pLogonWall, session.Images, true));
			Assert.Equal(new[] { "0|" + image }, SavedImages());
		}
	}

	[Fact]
	public void OpenShowsTheImageInTheShell()
	{
		using(TestSession session = new TestSession())
		{
			string image = session.Image("open.png", 64, 36);
			session.WriteProfile(-1, "1|" + image);
			// ShellLog gives the file in which the session records what the shell was asked to
			// open, and it is read back after OnOpenImage.
			string log = session.ShellLog();
			TfrmLogonWall form = session.Open();
			session.Images.Items[0].Selected = true;
			Assert.True(form.OnOpenImage());
			Assert.Equal(new[] { image }, TestSession.Read(log));
		}
	}
}
