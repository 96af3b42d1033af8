/*
 * Stores string data as entries in a DotNetZip archive that is read from, and written back to, a
 * byte array. An optional password protects the archive. Subproviders share one ZipFileWrapper and
 * add their own path prefix. So when Save swaps in the reloaded archive, every provider built from
 * the same root sees the change.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace rpg.game
{
	public class DataProvider_Zip : IDataProviderExt
	{
		/// <summary>
		/// The archive and its password bytes are held together in this shared holder, so that
		/// replacing the zip updates every subprovider at once.
		/// </summary>
		class ZipFileWrapper
		{
			public Ionic.Zip.ZipFile zip;
			public byte[] p;
		}

		private DataProvider_Zip(ZipFileWrapper zip, string subpath, Func<string, string> pathModifier = null)
		{
			m_zip = zip;
			m_subpath = subpath;
			m_pathModifier = pathModifier;
		}

		public DataProvider_Zip(byte[] data, string p)
		{
			try
			{
				// A null array starts a new empty archive. Data that cannot be read is logged and
				// also replaced with an empty archive, so the constructor does not throw.
				if (data == null)
				{
					m_zip = new ZipFileWrapper {zip = new Ionic.Zip.ZipFile()};
				}
				else
				{
					m_zip = new ZipFileWrapper {zip = Ionic.Zip.ZipFile.Read(new MemoryStream(data))};
				}
			}
			catch (System.Exception e)
			{
				pellavel.LOG.Exception("DataProvider_Zip", e);
				m_zip = new ZipFileWrapper {zip = new Ionic.Zip.ZipFile()};
			}

			if (!string.IsNullOrEmpty(p))
			{
				m_zip.p = pellavel.utils.String.AsciiStringToBytes(p);
				m_zip.zip.Password = p;
			}
		}

		/// <summary>
		/// Writes the archive to bytes, then reads those bytes back as the live archive, so that
		/// entries come from the saved archive again and not from their in-memory sources. The
		/// fresh ZipFile has no password, so the stored one is set again.
		/// </summary>
		public byte[] Save()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				m_zip.zip.Save(stream);
				byte[] data = stream.ToArray();

				m_zip.zip = Ionic.Zip.ZipFile.Read(new MemoryStream(data));
				if (m_zip.p != null)
				{
					m_zip.zip.Password = pellavel.utils.String.AsciiBytesToString(m_zip.p);
				}
				return data;
			}
		}

		/// <summary>
		/// Unlike the in-memory provider, backslashes are not replaced here, so the entry name is
		/// whatever Path.Combine produces on the platform.
		/// </summary>
		private string GetPath(string sub)
		{
			if (m_pathModifier != null)
			{
				sub = m_pathModifier(sub);
			}
			return Path.Combine(m_subpath, sub);
		}

		private Ionic.Zip.ZipEntry Get(string id)
		{
			string path = GetPath(id);
			return m_zip.zip[path];
		}

		public bool Exist(string id)
		{
			Ionic.Zip.ZipEntry entry = Get(id);
			// Directory entries do not count as stored data.
			return (entry != null) && !entry.IsDirectory;
		}

		public T Load<T>(string id)
		{
			if (typeof(T) == typeof(string))
			{
				return (T)(object)LoadString(id);
			}
			else
			{
				throw new System.NotImplementedException();
			}
		}

		private string LoadString(string id)
		{
			Ionic.Zip.ZipEntry entry = Get(id);
			if (entry == null)
			{
				return null;
			}
			if (entry.Source == Ionic.Zip.ZipEntrySource.Stream)
			{
				// written since the zip was read: not in the archive yet, read it from its source
				entry.InputStream.Position = 0;
				// The reader leaves the entry's stream open, and the stream is rewound afterwards,
				// so that a later Save can still read it from the start.
				using (StreamReader reader = new StreamReader(entry.InputStream, System.Text.Encoding.UTF8, true, 1024, true))
				{
					string s = reader.ReadToEnd();
					entry.InputStream.Position = 0;
					return s;
				}
			}
			// The buffer is sized to the entry's uncompressed length, and it is rewound after
			// extraction so the reader starts at the first byte.
			using (MemoryStream stream = new MemoryStream((int)entry.UncompressedSize))
			{
				entry.Extract(stream);
				stream.Position = 0;
				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public void Save<T>(string id, T data)
		{
			if (typeof(T) == typeof(string))
			{
				SaveString(id, (string)(object)data);
			}
			else
			{
				throw new System.NotImplementedException();
			}
		}

		private void SaveString(string id, string data)
		{
			string path = GetPath(id);

			// UpdateEntry replaces an entry that already exists at the path or adds a new one.
			m_zip.zip.UpdateEntry(path, data);
		}

		public void Delete(string id)
		{
			if (Exist(id))
			{
				m_zip.zip.RemoveEntry(GetPath(id));
			}
		}

		public void DeleteFolder(string path)
		{
			// An empty path would select entries at the root, so the call does nothing in that
			// case.
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			m_zip.zip.RemoveSelectedEntries(GetPath(path) + "/*");
		}

		public IDataProviderExt GetSubprovider(string path, System.Func<string, string> pathModifier = null)
		{
			return new DataProvider_Zip(m_zip, GetPath(path), (pathModifier != null) ? pathModifier : m_pathModifier);
		}

		private ZipFileWrapper m_zip;
		private string m_subpath = "";
		private System.Func<string, string> m_pathModifier;
	}
}
