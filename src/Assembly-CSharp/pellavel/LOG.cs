/*
 * Keeps an in-memory copy of every message, each prefixed with the frame number last given to
 * SetCurrentFrame, and sends the same text to the Unity console at the matching level. The
 * formatted variants build the text first and then go through the plain ones.
 */
using System;
using System.Text;
using UnityEngine;

namespace pellavel
{
	public static class LOG
	{
		const int MAX_LOG_LENGTH = 1 << 20;

		static readonly StringBuilder m_log = new StringBuilder();
		static int m_frame;

		public static void SetCurrentFrame(int frame)
		{
			m_frame = frame;
		}

		public static string GetLog()
		{
			lock (m_log)
				return m_log.ToString();
		}

		static string Write(object[] parts)
		{
			string text = string.Concat(parts);
			lock (m_log)
			{
				// Once the buffer passes 1 << 20 characters, its older half is dropped, so the log
				// stays bounded and the latest messages are kept.
				if (m_log.Length > MAX_LOG_LENGTH)
					m_log.Remove(0, m_log.Length / 2);
				m_log.Append('[').Append(m_frame).Append("] ").AppendLine(text);
			}
			return text;
		}

		public static void Log(params object[] parts)
		{
			Debug.Log(Write(parts));
		}

		public static void LogF(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void Warning(params object[] parts)
		{
			Debug.LogWarning(Write(parts));
		}

		public static void Error(params object[] parts)
		{
			Debug.LogError(Write(parts));
		}

		public static void ErrorF(string format, params object[] args)
		{
			Error(string.Format(format, args));
		}

		public static void Exception(string message, Exception ex)
		{
			Error(message, " ", ex);
		}

		public static void ExceptionF(Exception ex, string format, params object[] args)
		{
			Exception(string.Format(format, args), ex);
		}
	}
}
