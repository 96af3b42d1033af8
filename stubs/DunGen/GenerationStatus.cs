// Stand-in for DunGen's GenerationStatus (DunGen): the steps a generation goes through.
namespace DunGen
{
	public enum GenerationStatus
	{
		NotStarted,
		MainPath,
		Complete,
		Failed,
	}
}
