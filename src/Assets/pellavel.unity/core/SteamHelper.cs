/*
 * Maps Steam language names to web locale codes, sets rich presence, and manages a single auth
 * session ticket. The first call to RequestAuthSessionTicket fetches the ticket and queues
 * callbacks until Steam's response arrives. Later callers get the stored result at once.
 * CancelAuthSessionTicket resets this state, so the next request fetches a new ticket.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using pellavel.utils;

namespace pellavel.unity
{
	public static class SteamHelper
	{
		public static bool initialized => SteamManager.Initialized;
		
		public static byte[] authSessionTicket { get; private set; }
		public static string authSessionTicketHexUtf8 { get; private set; }
		public static bool hasAuthSessionTicket { get; private set; }
		
		
		public static string GetCurrentGameLanguage()
		{
			return ConvertSteamLC2WebLC(SteamApps.GetCurrentGameLanguage());
		}
		
		/// <summary>
		/// Any name not in the switch is returned unchanged.
		/// </summary>
		public static string ConvertSteamLC2WebLC(string steamAPILanguageCode)
		{
			switch (steamAPILanguageCode)
			{
				case "english":	   return "en-US";
				case "russian":	   return "ru-RU";
				case "german":	   return "de-DE";
				case "french":	   return "fr-FR";
				case "schinese":	return "zh-CN";
				case "japanese":	return "ja-JP";
				case "brazilian":	return "pt-BR";
				case "spanish":	    return "es-ES";
			}
			return steamAPILanguageCode;
		}

		private static List<Action<bool>> m_requestAuthSessionTicketCallbacks = new List<Action<bool>>();
		private static Callback<GetAuthSessionTicketResponse_t> m_getAuthSessionTicketResponse;
		private static HAuthTicket m_hAuthTicket;
		private static bool m_hasAuthSessionTicketResponse;
		
		public static void RequestAuthSessionTicket(Action<bool> callback)
		{
			// A registered handler means a ticket was already requested, so this call only answers
			// the callback now or queues it.
			if (m_getAuthSessionTicketResponse != null)
			{
				if (callback != null)
				{
					if (m_hasAuthSessionTicketResponse)
						callback(hasAuthSessionTicket);
					else
						m_requestAuthSessionTicketCallbacks.Add(callback);
				}
				return;
			}

			m_getAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);

			if (callback != null)
				m_requestAuthSessionTicketCallbacks.Add(callback);

			//AuthSessionTicket
			var token = new byte[1024];
			uint ticketSize;
			// The ticket bytes are available at once, trimmed from the 1024-byte buffer to
			// ticketSize. Whether Steam accepted them is only known once
			// OnGetAuthSessionTicketResponse runs.
			m_hAuthTicket = SteamUser.GetAuthSessionTicket(token, token.Length, out ticketSize);
			authSessionTicket = pellavel.utils.Array.Clone(token, 0, (int)ticketSize);
			authSessionTicketHexUtf8 = pellavel.utils.String.ByteArrayToHexString(authSessionTicket);
		}
		
		/// <summary>
		/// Drops pending callbacks without calling them; the ticket bytes, the hex string and
		/// hasAuthSessionTicket keep their last values.
		/// </summary>
		public static void CancelAuthSessionTicket()
		{
			if (m_getAuthSessionTicketResponse != null)
			{
				m_getAuthSessionTicketResponse = null;
				m_requestAuthSessionTicketCallbacks.Clear();
				m_hasAuthSessionTicketResponse = false;
				SteamUser.CancelAuthTicket(m_hAuthTicket);
			}
		}

		private static void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
		{
			hasAuthSessionTicket = pCallback.m_eResult == EResult.k_EResultOK;
			m_hasAuthSessionTicketResponse = true;

			// Every queued callback gets the same result, and the list is then emptied so that
			// each callback runs once.
			m_requestAuthSessionTicketCallbacks.ForEach(c => c(hasAuthSessionTicket));
			m_requestAuthSessionTicketCallbacks.Clear();
		}

		public static void SetRichPresence_Status(string value)
		{
			SteamFriends.SetRichPresence("steam_display", value);
		}
		
		public static void SetRichPresence(string key, string value)
		{
			SteamFriends.SetRichPresence(key, value);
		}		
	}
}
