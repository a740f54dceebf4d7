using System.Runtime.InteropServices;

// The native structures of the LS library. Each is unmanaged, allocated zeroed with
// LSModule.STR_AllocMemory and freed once; the offsets the form reads are kept exactly, and a field
// has a name only where LSModule reads it.

[StructLayout(LayoutKind.Explicit, Size = 112)]
public unsafe struct TLSOwner
{
	// Every LSMessageFilter that holds the owner adds one; Module1.FreeLSOwner frees it when the last
	// is gone.
	[FieldOffset(0)] public int iRefCount;
	// Window handle of the program's main window (DoShowNormal writes it); dialogs are owned by it.
	[FieldOffset(28)] public int hWndParent;
	// The lines of the language file, key=value.
	[FieldOffset(40)] public TLSStringList* pTexts;
	// The profile: the file the wallpaper is written to, the image applied last (-1: none yet) and the
	// memory block that holds the images.
	[FieldOffset(48)] public sbyte* pTargetFile;
	[FieldOffset(56)] public int iLastImage;
	[FieldOffset(60)] public int iImages;
}

[StructLayout(LayoutKind.Explicit, Size = 720)]
public struct TLSUserConfig
{
}

[StructLayout(LayoutKind.Explicit, Size = 1820)]
public unsafe struct TLogonWallpaper
{
	[FieldOffset(0)] public TLSOwner* pLSOwner;
	[FieldOffset(726)] public byte bElevated;
	// The same memory block as the owner's iImages: the image list of the profile.
	[FieldOffset(1816)] public int iImages;
}

// A list of strings, each with a byte flag (for images: active).
[StructLayout(LayoutKind.Sequential)]
public unsafe struct TLSStringList
{
	public int iCount;
	public int iSize;
	public sbyte** ppItems;
	public byte* pFlags;
}

public struct TLSFile
{
}

public struct TLSDragFiles
{
}

public struct TLSErrHandler
{
}

public struct TLSSkin
{
}

public struct tag_TLSLngFil
{
}

public struct HWND__
{
}

public class tag_TLogonWall
{
	public unsafe sbyte* pName;
	public unsafe sbyte* pFileName;
	public unsafe sbyte* pszPara1;
	public unsafe sbyte* pszPara2;
	public bool bValid;
	public bool bActive;
}
