// Stand-in for PUN's TypedLobby, TypedLobbyInfo and LobbyType: a lobby is known by its name and type.
public enum LobbyType : byte
{
	Default,
	SqlLobby
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();

	internal string Name;
	internal LobbyType Type;

	internal TypedLobby()
	{
		Name = "";
	}

	public TypedLobby(string name, LobbyType type)
	{
		Name = name;
		Type = type;
	}

	internal bool SameAs(TypedLobby other)
	{
		return other != null && (Name ?? "") == (other.Name ?? "") && Type == other.Type;
	}

	public override string ToString()
	{
		return string.Format("lobby '{0}'[{1}]", Name, Type);
	}
}

public class TypedLobbyInfo : TypedLobby
{
}
