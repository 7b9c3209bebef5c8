// Stand-in for the Google Play sign-in plug-in: the members the scripts call, and SignIn, the call
// that the host makes when a player signs in.
using System;

public class GooglePlayPlayer
{
	public string playerId;
	public string name;
}

public class GooglePlayManager
{
	public GooglePlayPlayer player;
}

public class SA_Singleton<T> where T : new()
{
	public static T Instance { get; } = new T();
}

public static class GooglePlayConnection
{
	public static event Action ActionPlayerConnected;

	public static void SignIn(string playerId, string name)
	{
		SA_Singleton<GooglePlayManager>.Instance.player = new GooglePlayPlayer { playerId = playerId, name = name };
		ActionPlayerConnected?.Invoke();
	}
}
