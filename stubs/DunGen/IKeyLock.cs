// Stand-in for DunGen's IKeyLock (DunGen): told which key opens a lock.
namespace DunGen
{
	public interface IKeyLock
	{
		void OnKeyAssigned(Key key, KeyManager manager);
	}
}
