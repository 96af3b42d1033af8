/*
 * Missing data gives default(T); data that is already of type T is returned without conversion;
 * anything else goes through the serializer.
 */
namespace rpg.game
{
	// reads data stored as ST and deserializes it
	public class DataReader<ST> : IDataReader
	{
		IDataReader m_reader;
		IDataSerializer<ST> m_serializer;

		public DataReader(IDataReader reader, IDataSerializer<ST> serializer)
		{
			m_reader = reader;
			m_serializer = serializer;
		}

		public bool Exist(string id)
		{
			return m_reader.Exist(id);
		}

		public T Load<T>(string id)
		{
			var data = m_reader.Load<ST>(id);
			if (data == null)
				return default(T);
			// For example, asking for ST itself skips the serializer.
			if (data is T)
				return (T)(object)data;
			return m_serializer.Deserialize<T>(data);
		}
	}
}
