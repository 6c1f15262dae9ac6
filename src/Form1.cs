using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Maxifier
{
	/// <summary>
	/// The main window: shows and saves the settings in the INI file beside the executable, and
	/// on a one-second timer starts Media Center on the chosen page and keeps its window at
	/// g_rect.
	/// </summary>
	internal unsafe class Form1 : Form
	{
		internal static string IniPath = Path.ChangeExtension(typeof(Form1).Assembly.Location, ".ini");
		// The pages that getPage knows, in the order of their numbers.
		static readonly string[] Pages = { "Start Page", "Live TV", "TV Guide", "Recorded TV", "Music Library", "Picture Library", "Scheduled Recordings", "Video Library" };
		// Media Center's window rectangle in Win32 edge form, in tagRECT's order.
		static readonly string[] Edges = { "Left", "Top", "Right", "Bottom" };
		static Dictionary<string, IntPtr> ansi = new Dictionary<string, IntPtr>();

		internal CheckBox startMC = new CheckBox();
		internal ComboBox startPage = new ComboBox();
		internal CheckBox watchMC = new CheckBox();
		internal NumericUpDown[] edges = new NumericUpDown[4];
		internal Button save = new Button();
		Timer timer = new Timer();

		static Form1()
		{
			// The tray program's /nav:N parameters, by getPageString's table.
			Module1.sp = A("/nav:0");
			Module1.ltv = A("/nav:1");
			Module1.tvg = A("/nav:2");
			Module1.rtv = A("/nav:4");
			Module1.ml = A("/nav:5");
			Module1.pl = A("/nav:6");
			Module1.shr = A("/nav:7");
			Module1.vl = A("/nav:8");
		}

		internal Form1()
		{
			Text = "Settings";
			ClientSize = new System.Drawing.Size(350, 105);
			startMC.SetBounds(10, 10, 90, 20);
			startMC.Text = "Start on";
			startPage.SetBounds(100, 8, 170, 20);
			startPage.DropDownStyle = ComboBoxStyle.DropDownList;
			startPage.Items.AddRange(Pages);
			watchMC.SetBounds(10, 40, 90, 20);
			watchMC.Text = "Keep at";
			save.SetBounds(10, 72, 75, 23);
			save.Text = "Save";
			save.Click += saveClick;
			Controls.AddRange(new Control[] { startMC, startPage, watchMC, save });
			for (int i = 0; i < 4; i++)
			{
				edges[i] = new NumericUpDown();
				edges[i].SetBounds(100 + i * 60, 38, 55, 20);
				edges[i].Minimum = -99999;
				edges[i].Maximum = 99999;
				Controls.Add(edges[i]);
			}
			readSettings();
			timer.Interval = 1000;
			timer.Tick += timerTick;
			timer.Start();
		}

		/// <summary>
		/// An ANSI copy of the string for Module1, made once and kept for the run.
		/// </summary>
		static sbyte* A(string s)
		{
			IntPtr p;
			if (!ansi.TryGetValue(s, out p))
			{
				p = Marshal.StringToHGlobalAnsi(s);
				ansi[s] = p;
			}
			return (sbyte*)p;
		}

		static int startPageNumber()
		{
			fixed (sbyte* name = Module1.g_startPage.text)
			{
				return Module1.getPage(name);
			}
		}

		void readSettings()
		{
			sbyte* file = A(IniPath);
			Module1.g_startMC = Module1.doReadIni(A("Settings"), A("StartMC"), 0, file) != 0;
			Module1.g_watchMC = Module1.doReadIni(A("Settings"), A("WatchMC"), 0, file) != 0;
			Module1.g_showMethod = Module1.doReadIni(A("Settings"), A("ShowMethod"), 0, file);
			fixed (sbyte* text = Module1.g_startPage.text)
			{
				Module1.doReadIni(A("Settings"), A("StartPage"), A("Start Page"), file, text, sizeof(StartPageBuffer));
			}
			tagRECT rect;
			int* edge = &rect.left;
			for (int i = 0; i < 4; i++)
			{
				edge[i] = Module1.doReadIni(A("Settings"), A(Edges[i]), 0, file);
				edges[i].Value = edge[i];
			}
			Module1.setWindowRect(&rect);
			startMC.Checked = Module1.g_startMC;
			watchMC.Checked = Module1.g_watchMC;
			int page = startPageNumber();
			startPage.SelectedIndex = Array.FindIndex(Pages, name => Module1.getPage(name) == page);
		}

		void write(string key, string data)
		{
			IntPtr p = Marshal.StringToHGlobalAnsi(data);
			Module1.doWriteIni(A("Settings"), A(key), (sbyte*)p, A(IniPath));
			Marshal.FreeHGlobal(p);
		}

		void saveClick(object sender, EventArgs e)
		{
			write("StartMC", startMC.Checked ? "1" : "0");
			write("StartPage", (string)startPage.SelectedItem);
			write("WatchMC", watchMC.Checked ? "1" : "0");
			for (int i = 0; i < 4; i++)
				write(Edges[i], edges[i].Value.ToString());
			Module1.doFlushIni(A(IniPath));
			readSettings();
		}

		/// <summary>
		/// Starts Media Center on the start page: through its tray applet's navigate message when
		/// that runs, else by running the tray program with the page's /nav:N parameter.
		/// </summary>
		bool startMediaCenter()
		{
			int page = startPageNumber();
			HWND__* tray = Module1.FindWindowA(A("Media Center Tray Applet"), null);
			if (tray == null)
			{
				sbyte* dir = stackalloc sbyte[260];
				Module1.GetWindowsDirectoryA(dir, 260);
				HINSTANCE__* result = Module1.ShellExecuteA(null, A("open"), A(new string(dir) + "\\ehome\\ehTray.exe"), Module1.getPageString(page), null, 1);
				return (long)result > 32;
			}
			uint answer;
			// SMTO_ABORTIFHUNG; g_showMethod is the startup state, 0 the last used one.
			return Module1.SendMessageTimeoutA(tray, Module1.RegisterWindowMessageA(A("Media Center Navigate To Page")), (uint)page, Module1.g_showMethod, 2, 5000, &answer) != 0;
		}

		void timerTick(object sender, EventArgs e)
		{
			if (Module1.g_startMC && !Module1.g_mcStarted)
			{
				Module1.g_mcStarted = startMediaCenter();
			}
			if (Module1.g_watchMC)
			{
				HWND__* window = Module1.FindWindowA(A("eHome Render Window"), null);
				if (window != null)
				{
					Module1.MoveWindow(window, Module1.g_rect.X, Module1.g_rect.Y, Module1.g_rect.Width, Module1.g_rect.Height, 1);
				}
			}
		}
	}
}
