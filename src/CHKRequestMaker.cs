                    /*
                     * Builds CApiRequest objects for game server endpoints without sending them; a
                     * caller such as CMirotraApiManager.send does that and later calls the lambda
                     * with the decoded reply table. Each method packs its inputs into a WWWForm or
                     * into a query string, names the endpoint, and wraps the caller's typed
                     * delegate in a lambda that turns reply fields into typed values. Most score
                     * and ranking requests also carry CURRENT_RANKING_SEASON. Fields are read by
                     * key through ToString and Parse. As a result, a missing key throws a
                     * NullReferenceException and a non-numeric value throws a FormatException
                     * before the caller's delegate runs.
                     */
                    using UnityEngine;
using XUtil;
using System.Collections;
using System.Collections.Generic;

public static class CHKRequestMaker
{
	#region callbacks

	/// <summary>
	/// The argument order differs from CMirotraApiManager.LoginFunc, where player_id comes before
	/// flag_number, so the two delegates cannot stand in for each other.
	/// </summary>
	public delegate void callback_register_testuser(string hk_token, int flag_number, string player_id, string nickname, long rank, int best_flag_number, int state, long user_flag_rank, int cs_code, int singleplay_best_flag_number, int multiplay_score);
	/// <summary>
	/// Shared by select_flag and get_flag, which both read flag_number from the reply.
	/// </summary>
	public delegate void callback_get_flag(int flag);
	public delegate void callback_save_score_v2(int win_point, int trophy);
	public delegate void callback_ranking_list(ArrayList json_list);
	public delegate void callback_gm_reward(Hashtable table);
	public delegate void callback_save_score(long score);
	public delegate void callback_user_game_info(int result, UserGameInfo user_info);

	#endregion

	#region static api functions
	
	public static CApiRequest register_test_user(string platform, string id, callback_register_testuser callback)
	{
		// 파라미터 설정
		WWWForm form = new WWWForm();
		form.AddField("platform", platform);
		form.AddField("id", id);
		// The reply is converted field by field and handed on whole; this helper stores none of
		// it, the token included.
		return new CApiRequest("testuser", form, response => {
			string hk_token = response["token"].ToString();
			int flag_number = int.Parse(response["flag_number"].ToString());
			string player_id = response["player_id"].ToString();
			string nickname = response["nickname"].ToString();
			long rank = long.Parse(response["rank"].ToString());
			int best_flag_number = int.Parse(response["best_flag_number"].ToString());
			int state = int.Parse(response["state"].ToString());
			long user_flag_rank = long.Parse(response["user_flag_rank"].ToString());
			int cs_code = int.Parse(response["cs_code"].ToString());
			int singleplay_best_flag_number = int.Parse(response["singleplay_best_flag_number"].ToString());
			int multiplay_score = int.Parse(response["multiplay_score"].ToString());
			
			callback(hk_token, flag_number, player_id, nickname, rank, best_flag_number, state, user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score);
		});
	}

	public static CApiRequest select_flag(int flag_number, callback_get_flag callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag_number", flag_number);

		// Posts the chosen flag to the same flags endpoint that get_flag reads.
		return new CApiRequest("flags", form, response => {
			int flag = int.Parse(response["flag_number"].ToString());
			callback(flag);
		});
	}

	public static CApiRequest get_flag(callback_get_flag callback)
	{
		// With a null form no body is attached, so this reads the flags endpoint instead of
		// posting to it.
		return new CApiRequest("flags", null, response => {
			int flag = int.Parse(response["flag_number"].ToString());
			callback(flag);
		});
	}

	/// <summary>
	/// Sends the results as one JSON string. For example, myrank 2 and one score with homerun_count
	/// 5, rank 1 and multiplay_rank 3 encode to a table holding mode, myrank 2 and a scores array
	/// with that single entry. An empty list gives an empty scores array.
	/// </summary>
	public static CApiRequest save_multiplay_score_v2(SERVER_GAME_MODE mode, byte myrank, List<RequestParam_MultiplayResult_v2> scores, callback_save_score_v2 callback)
	{
		// JSON 직렬화를 이용
		Hashtable param = new Hashtable();
		param.Add("mode", (int)mode);
		param.Add("myrank", myrank);
		ArrayList array = new ArrayList();
		for (int i = 0; i < scores.Count; i++)
		{
			Hashtable ht = new Hashtable();
			ht.Add("homerun_count", scores[i].homerun_count);
			ht.Add("rank", scores[i].rank);
			ht.Add("multiplay_rank", scores[i].multiplay_rank);
			array.Add (ht);
		}
		param.Add ("scores", array);

		// MiniJSON turns the nested Hashtable and ArrayList into text, because a WWWForm field
		// carries only a flat string.
		string score_string = MiniJSON.jsonEncode(param);

		WWWForm form = new WWWForm();
		form.AddField ("play_result", score_string);
		form.AddField ("season", CMirotraApiManager.CURRENT_RANKING_SEASON);

		return new CApiRequest("multiplayscoresv2", form, response => {
			int win_point = int.Parse(response["win_point"].ToString());
			int trophy = int.Parse(response ["trophy"].ToString ());

			callback(win_point, trophy);
		});
	}
	
	public static CApiRequest get_topflag_rankings(int count, callback_ranking_list callback)
	{
		// Values go straight into the query; count 50 gives topflagrankings?count=50&season=2.
		return new CApiRequest(string.Format("topflagrankings?count={0}&season={1}", count, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			// The as cast yields null when list is absent or is not an array, and the delegate
			// then receives null.
			callback(response["list"] as ArrayList);
		});
	}

	public static CApiRequest get_userflag_rankings(callback_ranking_list callback)
	{
		return new CApiRequest("userflagrankings", null, response => {
			callback(response["list"] as ArrayList);
		});
	}
	
	/// <summary>
	/// The mode enum is written as its number, so mode and season both appear as plain integers in
	/// the URL.
	/// </summary>
	public static CApiRequest get_topuser_rankings(int count, SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("topuserrankings?count={0}&mode={1}&season={2}", count, (int)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}
	
	public static CApiRequest get_user_rankings(SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("userrankings?mode={0}&season={1}", (int)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}

	/// <summary>
	/// The whole reply table is passed on unparsed; reading its contents is left to the delegate.
	/// </summary>
	public static CApiRequest get_gm_reward_list(callback_gm_reward callback)
	{
		return new CApiRequest("gmrewardlist", null, response => {
			callback(response);
		});
	}

	public static CApiRequest receive_gm_reward(callback_gm_reward callback)
	{
		return new CApiRequest("gmreward", null, response => {
			callback(response);
		});
	}

	public static CApiRequest save_singleplay_score(RequestParam_SingleplayResult param, callback_save_score callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("mode", (int)param.mode);
		// The score is posted as text through ToString, while the score in the reply is parsed as
		// a long.
		form.AddField("score", param.score.ToString());
		form.AddField("season", CMirotraApiManager.CURRENT_RANKING_SEASON);

		return new CApiRequest("singleplayscoresv2", form, response => {
			long score = long.Parse(response["score"].ToString());
			callback(score);
		});
	}
	
	public static CApiRequest get_singleplay_topflag_rankings(int count, SINGLEPLAY_SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("singleplaytopflagrankings?count={0}&mode={1}&season={2}", count, (byte)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}

	public static CApiRequest get_singleplay_userflag_rankings(SINGLEPLAY_SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("singleplayuserflagrankings?mode={0}&season={1}", (byte)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}

	public static CApiRequest get_singleplay_topuser_rankings(int count, SINGLEPLAY_SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("singleplaytopuserrankings?count={0}&mode={1}&season={2}", count, (byte)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}
	
	public static CApiRequest get_singleplay_user_rankings(SINGLEPLAY_SERVER_GAME_MODE mode, callback_ranking_list callback)
	{
		return new CApiRequest(string.Format("singleplayuserrankings?mode={0}&season={1}", (int)mode, CMirotraApiManager.CURRENT_RANKING_SEASON), null, response => {
			callback(response["list"] as ArrayList);
		});
	}

	/// <summary>
	/// Has no delegate, and the reply is ignored. The posted coin, rune and trophy fields are not
	/// among the eight fields get_user_game_info reads back.
	/// </summary>
	public static CApiRequest save_user_game_info(UserGameInfo param)
	{
		// 파라미터 설정
		WWWForm form = new WWWForm();
		form.AddField("account_level", param.account_level);
		form.AddField("best_char_level", param.best_char_level);
		form.AddField("best_bat_level", param.best_bat_level);
		form.AddField("current_char_idx", param.current_char_idx);
		form.AddField("current_char_level", param.current_char_level);
		form.AddField("current_bat_idx", param.current_bat_idx);
		form.AddField("current_bat_level", param.current_bat_level);
		form.AddField("total_homerun_count", param.total_homerun_count);

		form.AddField("coin", param.coin);
		form.AddField("rune", param.rune);
		form.AddField("trophy", param.trophy);

		return new CApiRequest("usergameinfov2", form, response => {
			return;
		});
	}

	public static CApiRequest get_user_game_info(long user_idx, callback_user_game_info callback)
	{
		return new CApiRequest(string.Format("usergameinfo?user_idx={0}", user_idx), null, response => {
			// A result of 0 means the data table is present. Any other value, such as 1, reaches
			// the delegate as callback(1, null).
			int result = int.Parse(response["result"].ToString());
			UserGameInfo user_info = null;
			if (result == 0)
			{
				// 데이터 뽑아내기
				Hashtable data = response["data"] as Hashtable;
				// If data is missing or is not a table, the cast gives null and the first lookup
				// throws.
				user_info = new UserGameInfo();
				user_info.account_level = int.Parse(data["account_level"].ToString());
				user_info.best_char_level = int.Parse(data["best_char_level"].ToString());
				user_info.best_bat_level = int.Parse(data["best_bat_level"].ToString());
				user_info.current_char_idx = int.Parse(data["current_char_idx"].ToString());
				user_info.current_char_level = int.Parse(data["current_char_level"].ToString());
				user_info.current_bat_idx = int.Parse(data["current_bat_idx"].ToString());
				user_info.current_bat_level = int.Parse(data["current_bat_level"].ToString());
				user_info.total_homerun_count = int.Parse(data["total_homerun_count"].ToString());
			}

			callback(result, user_info);
		});
	}

	public static CApiRequest post_verify_receipt(string receipt)
	{
		// 파라미터 설정
		WWWForm form = new WWWForm();
		// The receipt text is posted as given, and the reply is ignored.
		form.AddField("receipt", receipt);

		return new CApiRequest("verifyreceipt", form, response => {
			return;
		});
	}

	public static CApiRequest start_game(bool is_multiplay, byte player_count)
	{
		// Only two league names are ever sent. For example, start_game(true, 4) posts
		// league=multi, player_count=4 and season=2.
		string mode = string.Empty;
		if (is_multiplay)
			mode = "multi";
		else
			mode = "single";

		// 파라미터 설정
		WWWForm form = new WWWForm();
		form.AddField("league", mode);
		form.AddField("player_count", player_count);
		form.AddField ("season", CMirotraApiManager.CURRENT_RANKING_SEASON);

		return new CApiRequest("startgame", form, response => {
		});
	}

	#endregion

}
