/*
 * Tests Form1 and Module1 against real INI files and X windows: each test writes the settings file
 * beside the executable, builds a Form1 on it and pumps its one-second timer with Pump until the
 * expected effect shows. Module1's globals and the settings file are shared by all tests, so Start
 * resets g_mcStarted before each window. Launches are observed through a shell script at WINDIR's
 * ehome\ehTray.exe that records its arguments, and window moves through xmessage windows read back
 * with xwininfo.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Maxifier;
using Xunit;

public unsafe class Tests
{
	/// <summary>
	/// Each call makes a new unmanaged ANSI copy, with no cache as in Form1.A.
	/// </summary>
	static sbyte* A(string s)
	{
		return (sbyte*)Marshal.StringToHGlobalAnsi(s);
	}

	// Writes the settings file and shows the main window on it.
	static Form1 Start(string settings)
	{
		File.WriteAllText(Form1.IniPath, "[Settings]\n" + settings);
		Module1.g_mcStarted = false;
		Form1 form = new Form1();
		form.Show();
		return form;
	}

	// Lets the window's timer tick until done, for a few seconds at most.
	static bool Pump(Func<bool> done, int seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		// The timer only ticks while DoEvents runs here, and the result is done() checked once
		// more after the deadline.
		while (!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(50);
		}
		return done();
	}

	static HWND__* Find(string windowClass)
	{
		return Module1.FindWindowA(A(windowClass), null);
	}

	[Fact]
	public void StartReadsTheSettings()
	{
		using (Form1 form = Start("StartPage=live tv\nLeft=100\nTop=50\nRight=1380\nBottom=770\nStartMC=1\n"))
		{
			Assert.True(Module1.g_startMC);
			Assert.False(Module1.g_watchMC);
			// The rectangle is read from edges: width 1380 - 100 = 1280 and height 770 - 50 = 720.
			Assert.Equal(new Rectangle(100, 50, 1280, 720), Module1.g_rect);
			Assert.True(form.startMC.Checked);
			Assert.Equal("Live TV", form.startPage.SelectedItem);
			Assert.Equal(1380, form.edges[2].Value);
		}
	}

	[Fact]
	public void SaveWritesTheWindowsValues()
	{
		using (Form1 form = Start("StartMC=1\nStartPage=Nowhere\nShowMethod=3\n"))
		{
			// An unknown start page name maps to page 0, so the list selects "Start Page".
			Assert.Equal("Start Page", form.startPage.SelectedItem);
			form.startMC.Checked = false;
			form.watchMC.Checked = true;
			form.startPage.SelectedItem = "Music Library";
			form.edges[0].Value = -20;
			form.edges[2].Value = 620;
			form.save.PerformClick();
			string ini = File.ReadAllText(Form1.IniPath);
			Assert.Matches("startpage += Music Library\n", ini);
			// ShowMethod has no control on the form, yet it is still in the file after saving.
			Assert.Matches("showmethod += 3\n", ini);
			Assert.Matches("left += -20\n", ini);
			Assert.False(Module1.g_startMC);
			Assert.True(Module1.g_watchMC);
			// Top and Bottom were absent and read as 0, so the height is 0; the width is 620 -
			// (-20) = 640.
			Assert.Equal(new Rectangle(-20, 0, 640, 0), Module1.g_rect);
			fixed (sbyte* page = Module1.g_startPage.text)
			{
				Assert.Equal("Music Library", new string(page));
			}
		}
	}

	[Fact]
	public void PagesByNameAndNumber()
	{
		// getPage ignores case, takes both managed strings and ANSI pointers, and gives 0 for
		// unknown or empty names.
		Assert.Equal(2, Module1.getPage("tv GUIDE"));
		Assert.Equal(7, Module1.getPage(A("SCHEDULED recordings")));
		Assert.Equal(0, Module1.getPage("Radio"));
		Assert.Equal(0, Module1.getPage(""));
		// The static constructor fills the /nav strings that getPageString returns; 3 and 9 have
		// none.
		new Form1().Dispose();
		foreach (int page in new[] { 0, 1, 2, 4, 5, 6, 7, 8 })
			Assert.Equal("/nav:" + page, new string(Module1.getPageString(page)));
		Assert.True(Module1.getPageString(3) == null);
		Assert.True(Module1.getPageString(9) == null);
	}

	[Fact]
	public void IniRules()
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "[Settings]\nName=Recorded TV\nNumber=12\nWord=abc\n");
		sbyte* section = A("Settings");
		// A 6-byte buffer holds 5 characters and the terminator, so "Recorded TV" comes back as
		// "Recor".
		sbyte* text = stackalloc sbyte[6];
		Module1.doReadIni(section, A("Name"), A("none"), A(file), text, 6);
		Assert.Equal("Recor", new string(text));
		Module1.doReadIni(A("Other"), A("Name"), A("none"), A(file), text, 6);
		Assert.Equal("none", new string(text));
		Assert.Equal(12, Module1.doReadIni(section, A("Number"), -1, A(file)));
		// A value that is not a number gives the default.
		Assert.Equal(-1, Module1.doReadIni(section, A("Word"), -1, A(file)));
		Assert.Equal(-1, Module1.doReadIni(section, A("Number"), -1, A(file + ".missing")));
		Assert.Equal(1, Module1.doWriteIni(section, A("Number"), A("13"), A(file)));
		// Writing null data removes the key, so later reads give the default.
		Assert.Equal(1, Module1.doWriteIni(section, A("Word"), null, A(file)));
		Module1.doFlushIni(A(file));
		Assert.Equal(13, Module1.doReadIni(section, A("Number"), -1, A(file)));
		Assert.Equal(-1, Module1.doReadIni(section, A("Word"), -1, A(file)));
		Module1.doReadIni(section, A("Name"), A("none"), A(file), text, 6);
		Assert.Equal("Recor", new string(text));
		Assert.Equal(0, Module1.doWriteIni(section, A("Number"), A("1"), A("/nonexistent/x.ini")));
	}

	[Fact]
	public void StricmpAndWindowRect()
	{
		Assert.True(Module1.Stricmp(A("Live TV"), A("LIVE tv")));
		Assert.False(Module1.Stricmp(A("Live TV"), A("Live")));
		tagRECT rect;
		rect.left = 500;
		rect.top = 10;
		rect.right = 400;
		rect.bottom = 20;
		Module1.setWindowRect(&rect);
		// setWindowRect keeps the edges' order as given: width 400 - 500 = -100 and height 20 - 10
		// = 10.
		Assert.Equal(new Rectangle(500, 10, -100, 10), Module1.g_rect);
	}

	[Fact]
	public void StartsMediaCenterOnThePageOnce()
	{
		string windows = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ehome")).Parent.FullName;
		string started = windows + "/started";
		File.WriteAllText(windows + "/ehome/ehTray.exe", "#!/bin/sh\necho \"$@\" >> " + started + "\n");
		Process.Start("chmod", "+x " + windows + "/ehome/ehTray.exe").WaitForExit();
		// GetWindowsDirectoryA then returns the temp folder, so the launch runs the script.
		Environment.SetEnvironmentVariable("WINDIR", windows);
		using (Start("StartMC=1\nStartPage=TV Guide\n"))
		{
			Assert.True(Pump(() => File.Exists(started), 5));
			// Two more seconds of ticks show that g_mcStarted stops a second launch, which would
			// add a second line.
			Pump(() => false, 2);
			Assert.Equal("/nav:2\n", File.ReadAllText(started));
		}
		File.Delete(started);
		using (Start("StartMC=1\nStartPage=Radio\n"))
		{
			Assert.True(Pump(() => File.Exists(started), 5));
			Assert.Equal("/nav:0\n", File.ReadAllText(started));
		}
		File.Delete(started);
		// The tray window exists, so startMediaCenter sends the navigate message and runs nothing.
		Process tray = Process.Start("xmessage", "-name 'Media Center Tray Applet' tray");
		try
		{
			Assert.True(Pump(() => Find("Media Center Tray Applet") != null, 5));
			using (Start("StartMC=1\n"))
			{
				Assert.True(Pump(() => Module1.g_mcStarted, 5));
				Assert.False(File.Exists(started));
			}
		}
		finally
		{
			tray.Kill();
		}
	}

	static string Geometry()
	{
		Process info = Process.Start(new ProcessStartInfo("xwininfo", "-id " + (long)Find("eHome Render Window")) { UseShellExecute = false, RedirectStandardOutput = true });
		return Regex.Match(info.StandardOutput.ReadToEnd(), "-geometry (.*)").Groups[1].Value;
	}

	[Fact]
	public void KeepsTheWindowAtTheRectangle()
	{
		Process window = Process.Start("xmessage", "-name 'eHome Render Window' -geometry 200x100+300+200 window");
		try
		{
			Assert.True(Pump(() => Find("eHome Render Window") != null, 5));
			string rect = "Left=100\nTop=50\nRight=740\nBottom=410\n";
			using (Start("WatchMC=0\n" + rect))
			{
				Pump(() => false, 2);
				// With WatchMC off, the window keeps its own geometry.
				Assert.Equal("200x100+300+200", Geometry());
			}
			using (Start("WatchMC=1\n" + rect))
			{
				// Right 740 - Left 100 = 640 and Bottom 410 - Top 50 = 360, at 100,50.
				Assert.True(Pump(() => Geometry() == "640x360+100+50", 5));
				// Moved away, the window is put back at the rectangle by a later tick.
				Module1.MoveWindow(Find("eHome Render Window"), 0, 0, 50, 50, 1);
				Assert.True(Pump(() => Geometry() == "640x360+100+50", 5));
			}
		}
		finally
		{
			window.Kill();
		}
	}
}
