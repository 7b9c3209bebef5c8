                    /*
                     * Sends API requests one at a time from two first-in-first-out queues, urgent
                     * first, and runs the platform login that obtains the session token attached
                     * to later calls. send enqueues a request; call_api starts a coroutine for the
                     * head of the urgent queue, or else the head of the normal queue. On success
                     * the coroutine runs the request's callback, dequeues the request and pumps
                     * again. On failure the request stays at the head, and only retry or a token
                     * refresh moves things on. initialize hooks Game Center authentication on iOS
                     * or the Google Play connection elsewhere. The handler then posts the player's
                     * identity as an urgent request, and its reply sets hk_token and is passed to
                     * the login callback.
                     */
                    using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XUtil;

public class CMirotraApiManager : CSingletonMonobehaviour<CMirotraApiManager>
{
	/// <summary>
	/// Posted with login, score, ranking and start-game requests, so every request from one build
	/// reports the same season.
	/// </summary>
	public static readonly int CURRENT_RANKING_SEASON = 2;

	#region Members

	[SerializeField] private string API_SERVER_URL = "https://game-api.example/api";

	private Queue<CApiRequest> urgent_api_queue = new Queue<CApiRequest>();
	/// <summary>
	/// The urgent queue is checked first at each pump step, but a normal request already in flight
	/// is not interrupted.
	/// </summary>
	private Queue<CApiRequest> api_queue = new Queue<CApiRequest>();
	/// <summary>
	/// True while a request is in flight, so that only one is sent at a time.
	/// </summary>
	private bool is_calling;

	private delegate IEnumerator ApiQueue(string api, WWWForm form, OnApiSuccessCallback callback);

	private string hk_token;
	private string player_id;

	public delegate void Func();
	public delegate void LoginFunc(string token, string player_id, int flag_number, string nickname, long rank, int best_flag_number, int state, long user_flag_rank, int cs_code, int singleplay_best_flag_number, int multiplay_score);

	private Func on_error_callback;
	private LoginFunc on_login_callback;

	#endregion

	#region API functions

	/// <summary>
	/// Replaces any earlier callback; only one is kept.
	/// </summary>
	public void add_error_callback(Func callback)
	{
		on_error_callback = callback;
	}

	public void add_login_callback(LoginFunc callback)
	{
		on_login_callback = callback;
	}

	/// <summary>
	/// A failed request stays at the head of its queue, so this sends it again.
	/// </summary>
	public void retry()
	{
		call_api();
	}

	public void clear_requests()
	{
		urgent_api_queue.Clear();
		api_queue.Clear();
	}

	public void send(CApiRequest request, bool is_urgent=false)
	{
		if (is_urgent)
		{
			urgent_api_queue.Enqueue(request);

			// A count of 1 means the queue was empty before. If a normal request is in flight,
			// call_api returns early, and the urgent one is picked up when that request succeeds.
			// If the head failed earlier, later sends do not restart the pump.
			if (urgent_api_queue.Count == 1)
				call_api();
		}
		else
		{
			api_queue.Enqueue(request);
				
			if (api_queue.Count == 1)
				call_api();
		}
	}

	private void call_api()
	{
		if (is_calling)
			return;
		// Set to true only when there is something to send.
		is_calling = urgent_api_queue.Count > 0 || api_queue.Count > 0;

		if (urgent_api_queue.Count > 0)
			StartCoroutine(routine_urgent_call(urgent_api_queue.Peek()));
		else if (api_queue.Count > 0)
			StartCoroutine(routine_call(api_queue.Peek()));
	}

	/// <summary>
	/// API 서버에 요청하기 위해 WWW를 생성
	/// </summary>
	/// <returns>The www.</returns>
	/// <param name="request">Request.</param>

	private WWW make_www(CApiRequest request)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/x-www-form-urlencoded");
		headers.Add("version", "1");
		// The token header is added only once a login reply or on_testuser_registered has set
		// hk_token.
		if (!string.IsNullOrEmpty(hk_token))
			headers.Add("hk_token", hk_token);
		
		// API 서버를 호출
		byte[] form_data = null;
		// A null form leaves the body empty, so WWW issues a GET instead of a POST.
		if (request.form != null)
			form_data = request.form.data;
		
		return new WWW(string.Format("{0}/{1}", API_SERVER_URL, request.uri), form_data, headers);
	}

	IEnumerator routine_urgent_call(CApiRequest request)
	{
		WWW www = make_www(request);
		yield return www;
		// Cleared as soon as the reply arrives, before success or failure is handled.
		is_calling = false;
		
		if (string.IsNullOrEmpty(www.error))
		{
			request.callback(MiniJSON.jsonDecode(www.text) as Hashtable);

			// Dequeued only after the callback. If the callback throws, for example on a failed
			// Parse, the coroutine stops here, the request stays queued and nothing further is
			// pumped until retry.
			urgent_api_queue.Dequeue();
			call_api();
		}
		else if (on_error_callback != null)
		{
			// An urgent failure only reports the error; the request stays at the head for retry.
			on_error_callback();
		}
	}

	IEnumerator routine_call(CApiRequest request)
	{
		WWW www = make_www(request);
		yield return www;
		is_calling = false;

		if (string.IsNullOrEmpty(www.error))
		{
			request.callback(MiniJSON.jsonDecode(www.text) as Hashtable);

			api_queue.Dequeue();
			call_api();
		}
		else if (www.text.Equals("TokenExpired"))
		{
			// TOKEN 만료됨 => TOKEN을 지우고 FLAG PLAY JSON을 얻어와서 세팅 후 다시 진행
			hk_token = string.Empty;

			// The failed request stays at the head of api_queue while login is re-sent as an
			// urgent request. Once that reply sets the new token and is dequeued, call_api sends
			// the original request again with the fresh header.
			request_hk_token();
		}
		else if (www.text.Equals("TokenIsNull"))
		{
			if (on_error_callback != null)
				on_error_callback();
		}
		else
		{
			if (on_error_callback != null)
				on_error_callback();
		}
	}

	#endregion

	#region 초기화

	public void initialize()
	{
		// iOS uses Game Center; every other platform uses Google Play.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			initialize_for_ios_gamecenter();
		else
			// google play client init
			initialize_for_google_play();
	}

	void request_hk_token()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			request_ios_player_info();
		else
			on_android_connected_for_mirotra_api();
	}

	/// <summary>
	/// One flag is shared by both setup paths, so the platform event is subscribed at most once.
	/// </summary>
	bool is_initialized;

	void initialize_for_google_play()
	{
		if (!is_initialized)
		{
			is_initialized = true;
			
			GooglePlayConnection.ActionPlayerConnected += on_android_connected_for_mirotra_api;
		}
	}

	void on_android_connected_for_mirotra_api()
	{
		// Acts only while there is no token, and unsubscribes so that later connection events do
		// not log in again; direct calls from request_hk_token still reach this method.
		if (string.IsNullOrEmpty(hk_token))
		{
			GooglePlayConnection.ActionPlayerConnected -= on_android_connected_for_mirotra_api;
			on_google_token_loaded(string.Empty);
		}
	}
	
	void on_google_token_loaded(string access_token)
	{
		WWWForm form = new WWWForm();
		form.AddField ("season", CURRENT_RANKING_SEASON);
		form.AddField("player_id", SA_Singleton<GooglePlayManager>.Instance.player.playerId);
		form.AddField("nickname", SA_Singleton<GooglePlayManager>.Instance.player.name);

		send(new CApiRequest("userwithgoogleplayerid", form, response => 
		{
			// The token is stored before the login callback runs, so that callback and later
			// requests see it.
			hk_token = response["token"].ToString();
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
			
			on_login_succeeded(player_id, flag_number, nickname, rank, best_flag_number, state,
			                   user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score);
		}), true);	// urgent call
	}

	void on_login_succeeded(string player_id, int flag_number, string nickname, long rank, int best_flag_number, int state,
	                        long user_flag_rank, int cs_code, int singleplay_best_flag_number, int multiplay_score)
	{
		if (on_login_callback != null)
			on_login_callback(hk_token, player_id, flag_number, nickname, rank, best_flag_number, state, user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score);
	}

	void initialize_for_ios_gamecenter()
	{
		if (!is_initialized)
		{
			is_initialized = true;

			GameCenterManager.OnAuthFinished += on_ios_auth_finished;
		}
	}
	
	void on_ios_auth_finished(ISN_Result res)
	{
		if (res.IsSucceeded)
		{
			GameCenterManager.OnAuthFinished -= on_ios_auth_finished;

			request_ios_player_info();
		}
	}

	void request_ios_player_info()
	{
		// Subscribes before asking for the signature, and the handler unsubscribes itself, so each
		// request is matched to one result.
		GameCenterManager.OnPlayerSignatureRetrieveResult += on_ios_player_signature_loaded;
		GameCenterManager.RetrievePlayerSignature();
	}

	void on_ios_player_signature_loaded(GK_PlayerSignatureResult result)
	{
		GameCenterManager.OnPlayerSignatureRetrieveResult -= on_ios_player_signature_loaded;
		
		if (result.IsSucceeded)
		{
			// The signature and salt bytes are Base64-encoded so they can be posted as form text.
			string signature = System.Convert.ToBase64String(result.Signature);
			string salt = System.Convert.ToBase64String(result.Salt);
			
			WWWForm form = new WWWForm();
			form.AddField("season", CURRENT_RANKING_SEASON);
			form.AddField("nickname", GameCenterManager.Player.Alias);
			form.AddField("platform", "apple");
			form.AddField("player_id", GameCenterManager.Player.Id);
			form.AddField("publickey_url", result.PublicKeyUrl);
			form.AddField("signature", signature);
			form.AddField("salt", salt);
			form.AddField("timestamp", result.Timestamp.ToString());
			
			// 로그인 요청
			send(new CApiRequest("user", form, response => {
				hk_token = response["token"].ToString();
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
				
				on_login_succeeded(player_id, flag_number, nickname, rank, best_flag_number, state,
				                   user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score);
			}), true);
		}
		else if (on_error_callback != null)
		{
			on_error_callback();
		}
	}

	#endregion

	#region for v2

	/// <summary>
	/// Sets the token directly without a platform login; later requests send it in the hk_token
	/// header.
	/// </summary>
	public void on_testuser_registered(string token, string player_id)
	{
		hk_token = token;
		this.player_id = player_id;
	}

	#endregion
}
