/*
 * Makes random IDs from new GUIDs: either 15 bytes as 20 Base64 characters with '/' and '+'
 * replaced, or all 16 bytes as standard Base64.
 */
namespace rpg.game {
	public static class UniqueIDGenerator {
		public static string GenerateID() {
			return System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray(), 0, 15).Replace('/', '_').Replace('+', '-');
		}

		public static string GenerateFullID() {
			return System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());
		}
	}
}
