// Stand-in for PUN's RaiseEventOptions, ReceiverGroup and EventCaching: who gets a raised event.
public enum ReceiverGroup : byte
{
	Others,
	All,
	MasterClient
}

public enum EventCaching : byte
{
	DoNotCache
}

public class RaiseEventOptions
{
	public EventCaching CachingOption;
	public ReceiverGroup Receivers;
	public int[] TargetActors;
}
