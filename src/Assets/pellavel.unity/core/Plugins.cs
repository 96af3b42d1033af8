/*
 * Forwards a string message to a method on a scene GameObject found by name, using SendMessage;
 * Init does nothing.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class Plugins
	{
		public static void Init()
		{
		}

		public delegate void UnitySendMessageCallback(string obj, string method, string msg);

		// ReSharper disable once UnusedMember.Local
		private static void UnitySendMessage(string obj, string method, string msg)
		{
			// An empty object name or method name is ignored, and a name that finds no object
			// sends nothing.
			if (string.IsNullOrEmpty(obj) || string.IsNullOrEmpty(method))
				return;
			var g = GameObject.Find(obj);
			if (g)
				g.SendMessage(method, msg);		
		}
	}
}
