/*
 * Checks each request maker call against the server's answers: win points and trophies, best
 * singleplay scores and the flag and user rankings built from them, GM rewards, user game info,
 * and requests sent without callbacks. ranking() prints a list as space-separated rank:key=score
 * entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RequestMakerTests : ServerTest
{
	string ranking(ArrayList list, string key)
	{
		return string.Join(" ", list.Cast<Hashtable>().Select(entry => entry["rank"] + ":" + entry[key] + "=" + entry["score"]));
	}

	// Two users, a of flag 1 and b of flag 2; b stays logged in.
	void two_users(System.Action<string> play)
	{
		foreach ((string id, int flag) in new[] { ("a", 1), ("b", 2) })
		{
			// Each user gets its own token and picks its flag before playing, so its scores count
			// toward that flag.
			api.on_testuser_registered(register(id), id);
			call<int>(back => CHKRequestMaker.select_flag(flag, f => back(f)));
			play(id);
		}
	}

	[Fact]
	public void MultiplayScoresGiveWinPointsAndTrophiesThatRankFlagsAndUsers()
	{
		// There are three result entries. With rank 1 for a and 3 for b, the server's win point
		// (entries minus own rank plus one) is 3 - 1 + 1 = 3 for a and 3 - 3 + 1 = 1 for b, and
		// these become their first trophies.
		List<RequestParam_MultiplayResult_v2> scores = Enumerable.Range(1, 3).Select(i => new RequestParam_MultiplayResult_v2 { homerun_count = i, rank = (byte)i }).ToList();
		two_users(id => Assert.Equal(id == "a" ? (3, 3) : (1, 1), call<(int, int)>(back =>
			CHKRequestMaker.save_multiplay_score_v2(SERVER_GAME_MODE.NORMAL, (byte)(id == "a" ? 1 : 3), scores, (win_point, trophy) => back((win_point, trophy))))));

		// Flag 1 holds only a's 3 trophies and flag 2 only b's 1; the flag ranking covers b's flag
		// only, the top user list is cut to one, and b ranks second overall.
		Assert.Equal("1:1=3 2:2=1", ranking(call<ArrayList>(back => CHKRequestMaker.get_topflag_rankings(10, list => back(list))), "flag_number"));
		Assert.Equal("1:b=1", ranking(call<ArrayList>(back => CHKRequestMaker.get_userflag_rankings(list => back(list))), "player_id"));
		Assert.Equal("1:a=3", ranking(call<ArrayList>(back => CHKRequestMaker.get_topuser_rankings(1, SERVER_GAME_MODE.NORMAL, list => back(list))), "player_id"));
		Assert.Equal("2:b=1", ranking(call<ArrayList>(back => CHKRequestMaker.get_user_rankings(SERVER_GAME_MODE.NORMAL, list => back(list))), "player_id"));
	}

	[Fact]
	public void SingleplayKeepsTheBestScoreThatRanksFlagsAndUsers()
	{
		RequestParam_SingleplayResult play(long score) => new RequestParam_SingleplayResult { mode = SINGLEPLAY_SERVER_GAME_MODE.NORMAL, score = score };
		two_users(id =>
		{
			// a saves 900 then 700 and keeps 900; b saves 500 then 700 and keeps 700, the better
			// of its two.
			call<long>(back => CHKRequestMaker.save_singleplay_score(play(id == "a" ? 900 : 500), score => back(score)));
			Assert.Equal(id == "a" ? 900 : 700, call<long>(back => CHKRequestMaker.save_singleplay_score(play(700), score => back(score))));
		});

		SINGLEPLAY_SERVER_GAME_MODE mode = SINGLEPLAY_SERVER_GAME_MODE.NORMAL;
		// With a count of 1 only flag 1's 900 is listed; b is the one logged in, so the flag and
		// own rankings are b's.
		Assert.Equal("1:1=900", ranking(call<ArrayList>(back => CHKRequestMaker.get_singleplay_topflag_rankings(1, mode, list => back(list))), "flag_number"));
		Assert.Equal("1:b=700", ranking(call<ArrayList>(back => CHKRequestMaker.get_singleplay_userflag_rankings(mode, list => back(list))), "player_id"));
		Assert.Equal("1:a=900 2:b=700", ranking(call<ArrayList>(back => CHKRequestMaker.get_singleplay_topuser_rankings(10, mode, list => back(list))), "player_id"));
		Assert.Equal("2:b=700", ranking(call<ArrayList>(back => CHKRequestMaker.get_singleplay_user_rankings(mode, list => back(list))), "player_id"));
	}

	[Fact]
	public void ReceivingGmRewardsHandsOverTheListAndEmptiesIt()
	{
		api.on_testuser_registered(register("r"), "r");
		// Each new user starts with one pending reward.
		ArrayList pending = call<Hashtable>(back => CHKRequestMaker.get_gm_reward_list(table => back(table)))["list"] as ArrayList;
		Assert.Single(pending);
		Assert.Equal(pending, call<Hashtable>(back => CHKRequestMaker.receive_gm_reward(table => back(table)))["list"] as ArrayList);
		Assert.Empty(call<Hashtable>(back => CHKRequestMaker.get_gm_reward_list(table => back(table)))["list"] as ArrayList);
	}

	[Fact]
	public void UserGameInfoIsReadBackByUserIndex()
	{
		api.on_testuser_registered(register("u"), "u");
		// Sent without a callback; the call below queues behind it, so the info is saved before it
		// is read.
		api.send(CHKRequestMaker.save_user_game_info(new UserGameInfo { account_level = 7, current_bat_idx = 2, total_homerun_count = 41, coin = 5 }));
		(int result, UserGameInfo info) = call<(int, UserGameInfo)>(back => CHKRequestMaker.get_user_game_info(1, (result, info) => back((result, info))));
		Assert.Equal((0, 7, 2, 41), (result, info.account_level, info.current_bat_idx, info.total_homerun_count));
		// Index 2 names no user with saved info here, so the answer is result 1 and a null object.
		Assert.Equal((1, null), call<(int, UserGameInfo)>(back => CHKRequestMaker.get_user_game_info(2, (result, info) => back((result, info)))));
	}

	[Fact]
	public void ReceiptAndGameStartAreAcceptedInTurn()
	{
		api.on_testuser_registered(register("s"), "s");
		// Neither request has a callback; get_flag answering 0 after them shows the queue got past
		// both.
		api.send(CHKRequestMaker.post_verify_receipt("receipt"));
		api.send(CHKRequestMaker.start_game(true, 4));
		Assert.Equal(0, call<int>(back => CHKRequestMaker.get_flag(flag => back(flag))));
	}
}
