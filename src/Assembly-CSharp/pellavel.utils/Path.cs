/*
 * Joins two path parts with a separator; when one part is empty, returns the other.
 */
namespace pellavel.utils
{
	public static class Path
	{
		public static string MakePath(string path, string subpath, char separator)
		{
			if (string.IsNullOrEmpty(path))
				return subpath;
			if (string.IsNullOrEmpty(subpath))
				return path;
			return path + separator + subpath;
		}
	}
}
