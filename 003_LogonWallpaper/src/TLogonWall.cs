using System;
using System.Runtime.InteropServices;

public class TLogonWall : tag_TLogonWall, IDisposable
{
    private unsafe void ReleaseStrings()
    {
        sbyte* ptr = pName;
        if (ptr != null)
        {
            Module1.FreeMemory(ptr);
        }
        // Clearing each pointer after freeing it makes a repeated Dispose skip the free rather
        // than release the same block twice.
        pName = null;
        sbyte* ptr2 = pFileName;
        if (ptr2 != null)
        {
            Module1.FreeMemory(ptr2);
        }
        pFileName = null;
        sbyte* ptr3 = pszPara1;
        if (ptr3 != null)
        {
            Module1.FreeMemory(ptr3);
        }
        pszPara1 = null;
        sbyte* ptr4 = pszPara2;
        if (ptr4 != null)
        {
            Module1.FreeMemory(ptr4);
        }
        pszPara2 = null;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Strings are released only on explicit Dispose; the false path frees nothing.
        if (disposing)
        {
            ReleaseStrings();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
