/*
 * Gathers native Windows, C runtime and registry entry points with the program's shared static
 * state and a few helpers over them, and starts the program from Main by running Maxifier.Form1.
 * getPage turns a page name into a number, and getPageString maps that number back to one of the
 * static string pointers. The doReadIni, doWriteIni and doFlushIni wrappers sit on the
 * profile-file APIs, and doKeyIsDown polls the keyboard. The static fields are process-wide, and
 * nothing in this class locks them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

internal unsafe class Module1
{
	/// <summary>
	/// getPageString hands out these eight pointers by page number. Static pointers start as null,
	/// so callers get null until something assigns them.
	/// </summary>
	internal static sbyte* pl;
	internal static sbyte* ml;
	internal static sbyte* vl;
	internal static sbyte* shr;
	internal static sbyte* tvg;
	internal static sbyte* rtv;
	internal static sbyte* ltv;
	internal static sbyte* sp;

	internal static bool g_watchMC = false;
	internal static bool g_mcStarted = false;
	/// <summary>
	/// setWindowRect fills this from a Win32 RECT and converts right/bottom edges into
	/// Width/Height.
	/// </summary>
	internal static Rectangle g_rect;
	internal static int g_showMethod = 0;
	internal static bool g_enableHotKeys = false;
	internal static bool g_showSplash = true;
	internal static bool g_startMC = false;
	internal static bool g_autoStart = false;
	internal static McDisplayBuffer g_mcDisplay;
	internal static MainDisplayBuffer g_mainDisplay;
	internal static StartPageBuffer g_startPage;

	/// <summary>
	/// C runtime functions use the Cdecl calling convention, so it is set here and on the other
	/// MSVCR80 imports. Each of these imports needs that DLL to be loadable at call time.
	/// </summary>
	[DllImport("MSVCR80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
	public static extern int clock();

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SetForegroundWindow(HWND__* hWnd);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern HWND__* GetForegroundWindow();

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int PostMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern uint SendInput(uint nInputs, tagINPUT* pInputs, int cbSize);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, uint dwExtraInfo);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int MoveWindow(HWND__* hWnd, int x, int y, int nWidth, int nHeight, int bRepaint);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SetWindowLongA(HWND__* hWnd, int nIndex, int dwNewLong);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int GetWindowLongA(HWND__* hWnd, int nIndex);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SetWindowPos(HWND__* hWnd, HWND__* hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int ShowWindow(HWND__* hWnd, int nCmdShow);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int IsIconic(HWND__* hWnd);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SystemParametersInfoA(uint uiAction, uint uiParam, void* pvParam, uint fWinIni);

	/// <summary>
	/// Returns zero on failure or timeout. The window's reply goes into lpdwResult, which the
	/// caller must point at writable storage.
	/// </summary>
	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SendMessageTimeoutA(HWND__* hWnd, uint Msg, uint wParam, int lParam, uint fuFlags, uint uTimeout, uint* lpdwResult);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern uint RegisterWindowMessageA(sbyte* lpString);

	/// <summary>
	/// numberOfElements is the full capacity of strDest, not the space left after its current text.
	/// </summary>
	[DllImport("MSVCR80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
	public static extern int strncat_s(sbyte* strDest, uint numberOfElements, sbyte* strSource, uint count);

	[DllImport("SHELL32.dll", SetLastError=true)]
	public static extern HINSTANCE__* ShellExecuteA(HWND__* hwnd, sbyte* lpVerb, sbyte* lpFile, sbyte* lpParameters, sbyte* lpDirectory, int nShowCmd);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern uint GetWindowsDirectoryA(sbyte* lpBuffer, uint uSize);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int GetSystemMetrics(int nIndex);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern HWND__* FindWindowA(sbyte* lpClassName, sbyte* lpWindowName);

	[DllImport("MSVCR80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
	public static extern int strncpy_s(sbyte* strDest, uint numberOfElements, sbyte* strSource, uint count);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int EnumDisplaySettingsA(sbyte* lpszDeviceName, uint iModeNum, _devicemodeA* lpDevMode);

	[DllImport("MSVCR80.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
	public static extern int _stricmp(sbyte* string1, sbyte* string2);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int EnumDisplayDevicesA(sbyte* lpDevice, uint iDevNum, _DISPLAY_DEVICEA* lpDisplayDevice, uint dwFlags);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SetWindowRgn(HWND__* hWnd, HRGN__* hRgn, int bRedraw);

	[DllImport("GDI32.dll", SetLastError=true)]
	public static extern HRGN__* CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int GetClientRect(HWND__* hWnd, tagRECT* lpRect);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int GetWindowRect(HWND__* hWnd, tagRECT* lpRect);

	/// <summary>
	/// Returns a short whose high bit is set while the key is held. doKeyIsDown tests that bit.
	/// </summary>
	[DllImport("USER32.dll", SetLastError=true)]
	public static extern short GetAsyncKeyState(int vKey);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern void Sleep(uint dwMilliseconds);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int IsWindowVisible(HWND__* hWnd);

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern uint GetModuleFileNameA(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize);
// New Code for Hotkey Control

	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int UnregisterHotKey(HWND__* hWnd, int id);

	/// <summary>
	/// The same hWnd and id pair must later be passed to UnregisterHotKey to release the
	/// combination.
	/// </summary>
	[DllImport("USER32.dll", SetLastError=true)]
	public static extern int RegisterHotKey(HWND__* hWnd, int id, uint fsModifiers, uint vk);
// End new Code

// From here on down --- Ini registry code
	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegDeleteKeyA(HKEY__* hKey, sbyte* lpSubKey);

	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegDeleteValueA(HKEY__* hKey, sbyte* lpValueName);

	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegSetValueExA(HKEY__* hKey, sbyte* lpValueName, uint Reserved, uint dwType, byte* lpData, uint cbData);

	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegCreateKeyExA(HKEY__* hKey, sbyte* lpSubKey, uint Reserved, sbyte* lpClass, uint dwOptions, uint samDesired, _SECURITY_ATTRIBUTES* lpSecurityAttributes, HKEY__** phkResult, uint* lpdwDisposition);

	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegCloseKey(HKEY__* hKey);

	/// <summary>
	/// lpcbData is in/out: it holds the buffer size on entry and the byte count written on return.
	/// </summary>
	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegQueryValueExA(HKEY__* hKey, sbyte* lpValueName, uint* lpReserved, uint* lpType, byte* lpData, uint* lpcbData);

	[DllImport("ADVAPI32.dll", SetLastError=true)]
	public static extern int RegOpenKeyExA(HKEY__* hKey, sbyte* lpSubKey, uint ulOptions, uint samDesired, HKEY__** phkResult);

	/// <summary>
	/// The structure's size field must be filled in before the call, or Windows rejects it.
	/// </summary>
	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern int GetVersionExA(_OSVERSIONINFOA* lpVersionInformation);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern uint GetPrivateProfileIntA(sbyte* lpAppName, sbyte* lpKeyName, int nDefault, sbyte* lpFileName);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern uint GetPrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName);

	[DllImport("KERNEL32.dll", SetLastError=true)]
	public static extern int WritePrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpString, sbyte* lpFileName);

	/// <summary>
	/// Unsuffixed alias that forwards to the ANSI SendMessageA, so callers need not choose the A
	/// variant.
	/// </summary>
	internal static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return SendMessageA(hWnd, Msg, wParam, lParam);
	}

	/// <summary>
	/// Inverse of getPage. The numbers 0, 1, 2 and 4 to 8 each return a pointer. Number 3 has no
	/// case, and it and any other unmatched number return null, so callers must check before
	/// dereferencing.
	/// </summary>
	internal static sbyte* getPageString(int num)
	{
		switch (num)
		{
			case 0:
				return sp;
			case 1:
				return ltv;
			case 2:
				return tvg;
			case 4:
				return rtv;
			case 5:
				return ml;
			case 6:
				return pl;
			case 7:
				return shr;
			case 8:
				return vl;
		}
		return null;
	}

	/// <summary>
	/// The short is sign-extended to int, so masking with 0x8000 still isolates the "currently
	/// down" bit. The low "pressed since last call" bit is ignored. For example, a result of -32768
	/// (0x8000) gives true.
	/// </summary>
	internal static bool doKeyIsDown(int vKey)
	{
		return (GetAsyncKeyState(vKey) & 0x8000) != 0;
	}

	/// <summary>
	/// Matching ignores case, so "live tv" gives 1. Unknown names, and null (string.Compare ranks
	/// null below any string), fall through to 0. That is the same number as "Start Page", so
	/// callers cannot tell a bad name from the start page. The numbers are not contiguous: no name
	/// gives 3.
	/// </summary>
	internal static int getPage(string page)
	{
		if (string.Compare(page, "Start Page", true) == 0)
			return 0;
		if (string.Compare(page, "Live TV", true) == 0)
			return 1;
		if (string.Compare(page, "TV Guide", true) == 0)
			return 2;
		if (string.Compare(page, "Recorded TV", true) == 0)
			return 4;
		if (string.Compare(page, "Scheduled Recordings", true) == 0)
			return 7;
		if (string.Compare(page, "Video Library", true) == 0)
			return 8;
		if (string.Compare(page, "Music Library", true) == 0)
			return 5;
		if (string.Compare(page, "Picture Library", true) == 0)
			return 6;
		return 0;
	}

	/// <summary>
	/// Builds a managed string from the null-terminated 8-bit text, then uses the same name
	/// matching as the string overload.
	/// </summary>
	internal static int getPage(sbyte* page)
	{
		return getPage(new string(page));
	}

	/// <summary>
	/// Converts edge coordinates to size. For example, left 100 and right 900 give X 100 and Width
	/// 800. The input is not validated, so an inverted rectangle yields a negative size.
	/// </summary>
	internal static void setWindowRect(tagRECT* r)
	{
		g_rect.X = r->left;
		g_rect.Y = r->top;
		g_rect.Width = r->right - r->left;
		g_rect.Height = r->bottom - r->top;
	}

	/// <summary>
	/// Windows Forms needs a single-threaded apartment on the UI thread.
	/// </summary>
	[STAThread]
	internal static int Main(string[] args)
	{
		// Both settings must be applied before any window is created. Application.Run blocks until
		// Form1 closes, and the method then always returns 0.
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new Maxifier.Form1());
		return 0;
	}

	/// <summary>
	/// _stricmp returns 0 on a case-insensitive match, so this collapses its ordering result into a
	/// plain equality test.
	/// </summary>
	internal static bool Stricmp(sbyte* s1, sbyte* s2)
	{
		return _stricmp(s1, s2) == 0;
	}

	/// <summary>
	/// Passing null for section, key and value asks Windows to write its cached copy of the profile
	/// file to disk, without changing any entry.
	/// </summary>
	internal static void doFlushIni(sbyte* Filename)
	{
		WritePrivateProfileStringA(null, null, null, Filename);
	}

	/// <summary>
	/// result must hold at least size bytes. Default is copied when the key is missing. The
	/// character count returned by the API is discarded, so a truncated value cannot be detected
	/// here.
	/// </summary>
	internal static void doReadIni(sbyte* Section, sbyte* Key, sbyte* Default, sbyte* Filename, sbyte* result, int size)
	{
		GetPrivateProfileStringA(Section, Key, Default, result, (uint)size, Filename);
	}

	/// <summary>
	/// Default comes back when the key is absent. The unsigned result is cast to int, so very large
	/// stored values wrap negative.
	/// </summary>
	internal static int doReadIni(sbyte* Section, sbyte* Key, int Default, sbyte* Filename)
	{
		return (int)GetPrivateProfileIntA(Section, Key, Default, Filename);
	}

	/// <summary>
	/// Normalizes the Win32 BOOL, where any nonzero value means success, into exactly 1 or 0.
	/// </summary>
	internal static int doWriteIni(sbyte* Section, sbyte* Key, sbyte* Data, sbyte* Filename)
	{
		return WritePrivateProfileStringA(Section, Key, Data, Filename) != 0 ? 1 : 0;
	}
}
