using System;
using System.Runtime.InteropServices;

internal static class Module1
{
	public static unsafe void FreeMemory(sbyte* pMemory)
	{
		Marshal.FreeHGlobal((IntPtr)pMemory);
	}

	public static unsafe void bgq(TLSStringList* pList)
	{
		LSModule.STR_FreeStringList(pList);
	}

	public static unsafe void bgw(TLSOwner* pLSOwner)
	{
		LSModule.STR_FreeLSOwner(pLSOwner);
	}
}
