/*
 * Frees four unmanaged string pointers inherited from tag_TLogonWall through the IDisposable
 * pattern; Dispose() calls Dispose(true), which releases them.
 */
using System;
using System.Runtime.InteropServices;

public class TLogonWall : tag_TLogonWall, IDisposable
{
    private unsafe void ReleaseStrings()
    {
        if (pName != null)
        {
            Module1.FreeMemory(pName);
        }
        // Setting each pointer to null after freeing it makes a repeated call skip that field
        // rather than free it again.
        pName = null;
        if (pFileName != null)
        {
            Module1.FreeMemory(pFileName);
        }
        pFileName = null;
        if (pszPara1 != null)
        {
            Module1.FreeMemory(pszPara1);
        }
        pszPara1 = null;
        if (pszPara2 != null)
        {
            Module1.FreeMemory(pszPara2);
        }
        pszPara2 = null;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Strings are released only when disposing is true; a call with false frees nothing.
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
