// Stand-in for DunGen's IKeySpawnable (DunGen): a place that spawns a key.
namespace DunGen
{
	public interface IKeySpawnable
	{
		void SpawnKey(Key key, KeyManager manager);
	}
}
