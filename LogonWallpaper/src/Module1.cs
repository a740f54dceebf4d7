/*
 * Frees LS memory for the program: FreeMemory releases a block from Marshal's global heap, and the
 * others forward to LSModule.
 */
using System;
using System.Runtime.InteropServices;

internal static class Module1
{
	public static unsafe void FreeMemory(sbyte* pMemory)
	{
		Marshal.FreeHGlobal((IntPtr)pMemory);
	}

	public static unsafe void FreeStringList(TLSStringList* pList)
	{
		LSModule.STR_FreeStringList(pList);
	}

	public static unsafe void FreeLSOwner(TLSOwner* pLSOwner)
	{
		LSModule.STR_FreeLSOwner(pLSOwner);
	}
}
