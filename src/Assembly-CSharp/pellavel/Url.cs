/*
 * Escapes text for use inside a URL, and opens a URL through the platform.
 */
using System;
using UnityEngine;

namespace pellavel
{
	public static class Url
	{
		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s);
		}

		public static void Open(string url)
		{
			Application.OpenURL(url);
		}
	}
}
