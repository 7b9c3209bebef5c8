/// <summary>
/// Game modes and plain field classes handed to the request maker: each player's multiplay result,
/// one singleplay result, and a user's levels, character and bat choices, homerun count and
/// currencies. Both mode enums start at 1.
/// </summary>
public enum SERVER_GAME_MODE
{
	NORMAL = 1,
	RANK = 2,
}

public enum SINGLEPLAY_SERVER_GAME_MODE : byte
{
	NORMAL = 1,
	CHALLENGE = 2,
}

public class RequestParam_MultiplayResult_v2
{
	public int homerun_count;
	public byte rank;
	public byte multiplay_rank;
}

public class RequestParam_SingleplayResult
{
	public SINGLEPLAY_SERVER_GAME_MODE mode;
	public long score;
}

public class UserGameInfo
{
	public int account_level;
	public int best_char_level;
	public int best_bat_level;
	public int current_char_idx;
	public int current_char_level;
	public int current_bat_idx;
	public int current_bat_level;
	public int total_homerun_count;

	public int coin;
	public int rune;
	public int trophy;
}
