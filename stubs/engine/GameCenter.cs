// Stand-in for the Game Center sign-in plug-in: the members the scripts call, and SignIn, the call
// that the host makes when a player signs in or fails to.
using System;
using System.Security.Cryptography;
using System.Text;

public class ISN_Result
{
	public bool IsSucceeded;
}

public class GK_PlayerSignatureResult : ISN_Result
{
	public byte[] Signature;
	public byte[] Salt;
	public string PublicKeyUrl;
	public long Timestamp;
}

public class GK_Player
{
	public string Id;
	public string Alias;
}

public static class GameCenterManager
{
	public static event Action<ISN_Result> OnAuthFinished;
	public static event Action<GK_PlayerSignatureResult> OnPlayerSignatureRetrieveResult;
	public static GK_Player Player { get; private set; }

	public static void SignIn(string id, string alias, bool succeeded)
	{
		Player = new GK_Player { Id = id, Alias = alias };
		OnAuthFinished?.Invoke(new ISN_Result { IsSucceeded = succeeded });
	}

	// Signs the player's id, a random salt and the time with SHA-256.
	public static void RetrievePlayerSignature()
	{
		GK_PlayerSignatureResult result = new GK_PlayerSignatureResult { IsSucceeded = true, Salt = RandomNumberGenerator.GetBytes(8) };
		result.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		result.Signature = SHA256.HashData(Encoding.UTF8.GetBytes(Player.Id + Convert.ToBase64String(result.Salt) + result.Timestamp));
		result.PublicKeyUrl = "https://gamecenter.stand-in/public.cer";
		OnPlayerSignatureRetrieveResult?.Invoke(result);
	}
}
