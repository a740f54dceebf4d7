using System.Threading;

internal static class Module1
{
	// The service's own LS owner, made by DoRunSer and freed once by FreeResources.
	public static unsafe TLSOwner* g_pLSOwner;

	public static bool g_bShutdown;

	public static bool g_bWaitShutdown;

	// Set while DoRunSer runs.
	public static bool g_sbSerRun;

	public static unsafe void FreeStringList(TLSStringList* pList)
	{
		LSModule.STR_FreeStringList(pList);
	}

	public static unsafe void FreeLSOwner(TLSOwner* pLSOwner)
	{
		LSModule.STR_FreeLSOwner(pLSOwner);
	}

	public static void Sleep(uint dwMilliseconds)
	{
		Thread.Sleep((int)dwMilliseconds);
	}
}
