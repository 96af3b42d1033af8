/*
 * Read-only ad video zone and ad placement records, set once by the constructor, with zones adding
 * a currency; both types convert to bool for null tests.
 */
using UnityEngine;
using pellavel;
using pellavel.unity;
using pellavel.utils;
using pellavel.ui;

namespace pellavel.ads
{
	public class VideoZone
	{
		private string m_name;
		private string m_id;
		private string m_currency;
		
		public VideoZone(string _name, string _id, string _currency)
		{
			m_name = _name;
			m_id = _id;
			m_currency = _currency;
		}
		
		public string name { get { return m_name; } }
		public string id { get { return m_id; } }
		public string currency { get { return m_currency; } }
		
		/// <summary>
		/// This makes if (zone) false for a null zone, since != here compares references.
		/// </summary>
		public static implicit operator bool( VideoZone o )
		{
			return o != null;
		}
	}
	
	public class AdPlace
	{
		private string m_name;
		private string m_id;
		
		public AdPlace(string _name, string _id)
		{
			m_name = _name;
			m_id = _id;
		}
		
		public string name { get { return m_name; } }
		public string id { get { return m_id; } }
		
		/// <summary>
		/// Same null test as VideoZone.
		/// </summary>
		public static implicit operator bool( AdPlace o )
		{
			return o != null;
		}
	}
}
