/*
 * Adds IsNull; comparing as object uses reference equality, bypassing Unity's overloaded null
 * check.
 */
namespace pellavel.@extension
{
	public static class Object
	{
		public static bool IsNull(this object obj)
		{
			if (obj == null)
			{
				return true;
			}
			return false;
		}
	}
}
