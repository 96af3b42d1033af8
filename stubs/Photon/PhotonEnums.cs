// Stand-in for PUN's enums (ConnectionState, DisconnectCause, CloudRegionCode, ViewSynchronization, OwnershipOption, CustomAuthenticationType).
public enum ConnectionState
{
	Disconnected,
	Connecting,
	Connected,
	Disconnecting
}

public enum DisconnectCause
{
	/// <summary>
	/// PUN has many more causes; this stub has one.
	/// </summary>
	ExceptionOnConnect
}

public enum CloudRegionCode : byte
{
	none,
	eu,
	us,
	usw,
	cae,
	sa,
	asia,
	jp,
	kr,
	@in,
	au,
	ru,
	rue
}

public enum ViewSynchronization
{
	Off,
	UnreliableOnChange
}

public enum OwnershipOption
{
	Fixed,
	Takeover,
	Request
}

public enum CustomAuthenticationType : byte
{
	None
}
