// Stand-in for the maker's licence service, which can't be had here. It refuses every request: no key
// is made or accepted, and the program stays unregistered.
public static class LSLicenceServer
{
	public static bool Ask(string sProduct, string sKey)
	{
		return false;
	}
}
