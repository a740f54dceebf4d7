using System.Threading;

internal static class Module1
{
	// The service's own LS owner, made by DoRunSer and freed once by FreeResources.
	public static unsafe TLSOwner* g_pLSOwner;

	public static bool g_bShutdown;

	public static bool g_bWaitShutdown;

	// Set while DoRunSer runs.
	public static bool g_sbSerRun;

	public static unsafe void asq(TLSStringList* pList)
	{
		LSModule.STR_FreeStringList(pList);
	}

	public static unsafe void asw(TLSOwner* pLSOwner)
	{
		LSModule.STR_FreeLSOwner(pLSOwner);
	}

	public static void auw(uint dwMilliseconds)
	{
		Thread.Sleep((int)dwMilliseconds);
	}
}
