/*
 * Turns objects into strings and back by passing each call straight to Serializer.
 */
using UnityEngine;

namespace rpg.game
{
	public class DataSerializer_Json : IDataSerializer<string>
	{
		public string Serialize<T>(T data)
		{
			return Serializer.Serialize<T>(data);
		}

		public T Deserialize<T>(string data)
		{
			return Serializer.Deserialize<T>(data);
		}
	}

}
