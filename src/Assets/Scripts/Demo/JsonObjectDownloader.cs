/*
 * Wraps a Downloader for one URL and deserializes its text into T once it finishes without error.
 * Before that, or after an error, GetObject returns default(T).
 */
using System;
using pellavel.unity;



namespace rpg
{


	public class JsonObjectDownloader<T> : IDisposable
	{
		Downloader m_downloader;

		public bool done { get { return m_downloader.done; } }

		public JsonObjectDownloader( string url )
		{
			m_downloader = new Downloader( url );
		}

		public void Dispose()
		{
			if ( m_downloader != null ) {
				m_downloader.Dispose();
				m_downloader = null;
			}
		}

		public T GetObject()
		{
			if ( done && !m_downloader.error )
				return Serializer.Deserialize<T>( m_downloader.text );

			return default( T );
		}

		public bool Update()
		{
			return m_downloader.done;
		}
	}


}
