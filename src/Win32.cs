// The Win32 handle types and structures that Module1's imports name, as windows.h declares them,
// and the fixed-size ANSI char buffers of its globals.
internal struct HWND__ { public int unused; }
internal struct HINSTANCE__ { public int unused; }
internal struct HRGN__ { public int unused; }
internal struct HKEY__ { public int unused; }

internal struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

// Named only in imports that nothing calls; no member is read.
internal struct tagINPUT { }
internal struct _devicemodeA { }
internal struct _DISPLAY_DEVICEA { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _OSVERSIONINFOA { }

internal unsafe struct McDisplayBuffer
{
	public fixed sbyte text[32];
}

internal unsafe struct MainDisplayBuffer
{
	public fixed sbyte text[32];
}

internal unsafe struct StartPageBuffer
{
	public fixed sbyte text[256];
}
