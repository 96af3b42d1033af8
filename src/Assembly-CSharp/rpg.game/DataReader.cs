namespace rpg.game {

    // Reads stored data of type ST through a reader and turns it into objects through a serializer.
    public class DataReader<ST> : IDataReader {
        private IDataReader m_reader;
        private IDataSerializer<ST> m_serializer;

        public DataReader(IDataReader reader, IDataSerializer<ST> serializer) {
            m_reader = reader;
            m_serializer = serializer;
        }

        public bool Exist(string id) {
            return m_reader.Exist(id);
        }

        public T Load<T>(string id) {
            if (typeof(T) == typeof(ST)) {
                return m_reader.Load<T>(id);
            }
            ST data = m_reader.Load<ST>(id);
            if (data == null) {
                return default(T);
            }
            return m_serializer.Deserialize<T>(data);
        }
    }
}
