// Stand-in for the native file browser plugin (NativeFileBrowser): would show a path in the system's file browser; there is none.
public static class NativeFileBrowser
{
	public static void Open(string path)
	{
	}
}
