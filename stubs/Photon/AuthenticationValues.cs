// Stand-in for PUN's AuthenticationValues: the values a client would authenticate with (held, never sent anywhere).
public class AuthenticationValues
{
	public string UserId { get; set; }
	public CustomAuthenticationType AuthType { get; set; }
}
