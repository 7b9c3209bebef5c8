// Stand-in for the game's API server: a program on the loopback URL it is given
// (--urls http://127.0.0.1:PORT), whose routes under /api/ answer the scripts' requests from what
// they send and what it keeps in memory. Its receipt check is a billing stand-in that answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class GameServer
{
	class User
	{
		public int idx, flag_number, player_count;
		public string player_id, nickname, league, token = "";
		public Dictionary<int, int> trophy = new Dictionary<int, int>();
		public Dictionary<int, long> best = new Dictionary<int, long>();
		public Dictionary<string, int> game_info;
		public List<object> rewards = new List<object> { new { title = "welcome", coin = 100 } };
	}

	List<User> users = new List<User>();
	Dictionary<string, User> by_token = new Dictionary<string, User>();

	public static void Main(string[] args)
	{
		Build(args).Run();
	}

	public static WebApplication Build(string[] args)
	{
		WebApplication app = WebApplication.Create(args);
		GameServer server = new GameServer();
		app.Map("/api/{name}", async (HttpContext context, string name) =>
		{
			IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
			lock (server)
				return server.answer(name, context.Request.Headers["hk_token"], form, context.Request.Query);
		});
		return app;
	}

	IResult answer(string name, string token, IFormCollection form, IQueryCollection query)
	{
		string arg(string key) => form.ContainsKey(key) ? form[key] : query[key];
		int number(string key) => int.Parse(arg(key));
		if (name == "testuser")
			return login(arg("id"), arg("id"));
		if (name == "userwithgoogleplayerid" || name == "user")
			return login(arg("player_id"), arg("nickname"));
		if (string.IsNullOrEmpty(token))
			return Results.Text("TokenIsNull", statusCode: StatusCodes.Status401Unauthorized);
		if (!by_token.TryGetValue(token, out User user))
			return Results.Text("TokenExpired", statusCode: StatusCodes.Status401Unauthorized);

		bool single = name.StartsWith("singleplay"), has_mode = arg("mode") != null;
		int mode = has_mode ? number("mode") : 0;
		Func<User, long> score = u => !has_mode ? u.trophy.Values.Sum() : single ? u.best.GetValueOrDefault(mode) : u.trophy.GetValueOrDefault(mode);
		switch (single ? name.Substring("singleplay".Length) : name)
		{
		case "flags":
			if (form.ContainsKey("flag_number"))
				user.flag_number = number("flag_number");
			return Results.Json(new { user.flag_number });
		case "multiplayscoresv2":
			JsonElement result = JsonDocument.Parse(arg("play_result")).RootElement;
			int play_mode = result.GetProperty("mode").GetInt32();
			int win_point = result.GetProperty("scores").GetArrayLength() - result.GetProperty("myrank").GetInt32() + 1;
			user.trophy[play_mode] = user.trophy.GetValueOrDefault(play_mode) + win_point;
			return Results.Json(new { win_point, trophy = user.trophy[play_mode] });
		case "scoresv2":
			user.best[mode] = Math.Max(user.best.GetValueOrDefault(mode), long.Parse(arg("score")));
			return Results.Json(new { score = user.best[mode] });
		case "topflagrankings":
			return list(rank_flags(score).Take(number("count")));
		case "userflagrankings":
			return list(rank_users(users.Where(u => u.flag_number == user.flag_number), score));
		case "topuserrankings":
			return list(rank_users(users, score).Take(number("count")));
		case "userrankings":
			return list(rank_users(users, score).Where(entry => (int)entry["user_idx"] == user.idx));
		case "gmrewardlist":
			return list(user.rewards);
		case "gmreward":
			List<object> given = user.rewards;
			user.rewards = new List<object>();
			return list(given);
		case "usergameinfov2":
			user.game_info = form.Keys.ToDictionary(key => key, key => int.Parse(form[key]));
			return Results.Json(new { result = 0 });
		case "usergameinfo":
			Dictionary<string, int> info = users.ElementAtOrDefault(number("user_idx") - 1)?.game_info;
			if (info == null)
				return Results.Json(new { result = 1 });
			return Results.Json(new { result = 0, data = info.Where(field => !new[] { "coin", "rune", "trophy" }.Contains(field.Key)).ToDictionary() });
		case "verifyreceipt":
			return Results.Json(new { result = 1 });
		case "startgame":
			user.league = arg("league");
			user.player_count = number("player_count");
			return Results.Json(new { result = 0 });
		}
		return Results.NotFound();
	}

	IResult login(string player_id, string nickname)
	{
		User user = users.FirstOrDefault(u => u.player_id == player_id);
		if (user == null)
			users.Add(user = new User { idx = users.Count + 1, player_id = player_id, nickname = nickname });
		by_token.Remove(user.token);
		user.token = Guid.NewGuid().ToString("N");
		by_token[user.token] = user;
		return Results.Json(new { user.token, user.flag_number, user.player_id, user.nickname, rank = 0, best_flag_number = 0, state = 0,
			user_flag_rank = 0, cs_code = 0, singleplay_best_flag_number = 0, multiplay_score = user.trophy.Values.Sum() });
	}

	static IResult list<T>(IEnumerable<T> entries)
	{
		return Results.Json(new { list = entries.ToList() });
	}

	IEnumerable<Dictionary<string, object>> rank_users(IEnumerable<User> of, Func<User, long> score)
	{
		return of.OrderByDescending(score).Select((u, i) => new Dictionary<string, object>
			{ ["rank"] = i + 1, ["score"] = score(u), ["player_id"] = u.player_id, ["nickname"] = u.nickname, ["user_idx"] = u.idx });
	}

	IEnumerable<Dictionary<string, object>> rank_flags(Func<User, long> score)
	{
		return users.Where(u => u.flag_number > 0).GroupBy(u => u.flag_number).OrderByDescending(flag => flag.Sum(score))
			.Select((flag, i) => new Dictionary<string, object> { ["rank"] = i + 1, ["score"] = flag.Sum(score), ["flag_number"] = flag.Key });
	}
}
