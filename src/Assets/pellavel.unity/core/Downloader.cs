/*
 * Wraps UnityWebRequest GET downloads. An instance starts a text request when it is constructed
 * and is then polled through done, error and text. DownloadTexture instead runs a texture request
 * as a coroutine and reports the result through a callback. An instance owns its request until
 * Dispose releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Random = pellavel.math.Random;

namespace pellavel.unity
{
	public class Downloader : IDisposable
	{
		private UnityWebRequest m_webRequest;
		
		/// <summary>
		/// These properties read the live request, so they must not be used after Dispose has set
		/// it to null.
		/// </summary>
		public bool done { get { return m_webRequest.isDone; } }
		public bool error { get { return m_webRequest.isHttpError || m_webRequest.isNetworkError; } }
		public string text { get { return m_webRequest.downloadHandler.text; } }
        
        public Downloader(string url)
        {
	        m_webRequest = UnityWebRequest.Get(url);
	        m_webRequest.SendWebRequest();	     
        }

        public void Dispose()
        {
	        if (m_webRequest != null)
	        {
		        m_webRequest.Dispose();
		        m_webRequest = null;
	        }
        }

        /// <summary>
        /// This is a plain reference check, so any non-null instance converts to true, even one
        /// that has been disposed.
        /// </summary>
        public static implicit operator bool(Downloader r)
        {
	        return r != null;
        }
        
		public static void DownloadTexture(string url, Action<Texture2D, string> callback)
		{
			Coroutiner.StartCoroutine(DownloadTextureInt(url, callback));
		}

		private static IEnumerator DownloadTextureInt(string url, Action<Texture2D, string> callback)
		{
			// The using block disposes the request after the callback has run. In the callback
			// exactly one of the texture and the error string is non-null.
			using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url, true))
			{
				yield return webRequest.SendWebRequest();
				if (webRequest.isNetworkError || webRequest.isHttpError)
					callback?.Invoke(null, webRequest.error);
				else
					callback?.Invoke(DownloadHandlerTexture.GetContent(webRequest), null);
			}
		}
	}
}
