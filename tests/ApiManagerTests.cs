/*
 * Tests the API manager against a live server: logins through Google Play, Game Center or a
 * registered test user's token, answers in order, a failed request holding the queue until retry,
 * and token renewal. Each login callback is recorded in logins as player id, nickname and whether
 * a token came, such as "g-1 Slugger True".
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ApiManagerTests : ServerTest
{
	List<string> logins = new List<string>();

	public ApiManagerTests()
	{
		api.add_login_callback((token, player_id, flag_number, nickname, rank, best_flag_number, state, user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score) =>
			logins.Add(string.Join(" ", player_id, nickname, token.Length > 0)));
	}

	[Fact]
	public void GooglePlayLoginGivesTheTokenThatLaterRequestsCarry()
	{
		api.initialize();
		GooglePlayConnection.SignIn("g-1", "Slugger");
		// Sent while the login is in flight, it waits for the login and carries its token.
		Assert.Equal(0, call<int>(back => CHKRequestMaker.get_flag(flag => back(flag))));
		// Keeps frames running a little longer so that a second, unwanted login would still show
		// up in logins.
		Scene.run_until(() => false, 0.2);
		Assert.Equal(new[] { "g-1 Slugger True" }, logins);
	}

	[Fact]
	public void TestUserRequestsComeBackInOrder()
	{
		api.on_testuser_registered(register("t-1"), "t-1");
		List<int> flags = new List<int>();
		api.send(CHKRequestMaker.select_flag(3, flags.Add));
		api.send(CHKRequestMaker.get_flag(flags.Add));
		api.send(CHKRequestMaker.select_flag(5, flags.Add));
		api.send(CHKRequestMaker.get_flag(flags.Add));
		Assert.True(Scene.run_until(() => flags.Count == 4));
		// Each get_flag sees the flag chosen by the select_flag sent just before it, so the
		// answers arrive in sending order.
		Assert.Equal(new[] { 3, 3, 5, 5 }, flags);
	}

	[Fact]
	public void AFailedRequestStaysAtTheHeadUntilRetryAndClearRequestsDropsIt()
	{
		int errors = 0;
		List<string> seen = new List<string>();
		api.add_error_callback(() => errors++);
		string token = register("t-2");

		// The manager has no token yet, so this request is expected to fail and fire the error
		// callback once.
		api.send(CHKRequestMaker.get_flag(flag => seen.Add("first")));
		Assert.True(Scene.run_until(() => errors == 1));
		api.send(CHKRequestMaker.get_flag(flag => seen.Add("second")));
		Scene.run_until(() => false, 0.3);
		Assert.Empty(seen);
		api.on_testuser_registered(token, "t-2");
		api.retry();
		Assert.True(Scene.run_until(() => seen.Count == 2));
		Assert.Equal(new[] { "first", "second" }, seen);

		// A null token makes the next request fail; clear_requests then drops it, so it is never
		// answered and seen[2] is the request sent after.
		api.on_testuser_registered(null, null);
		api.send(CHKRequestMaker.get_flag(flag => seen.Add("dropped")));
		Assert.True(Scene.run_until(() => errors == 2));
		api.clear_requests();
		api.on_testuser_registered(token, "t-2");
		api.send(CHKRequestMaker.get_flag(flag => seen.Add("after clear")));
		Assert.True(Scene.run_until(() => seen.Count == 3));
		Assert.Equal("after clear", seen[2]);
	}

	[Fact]
	public void AnExpiredTokenLogsInAgainThroughGooglePlayAndResendsTheRequest()
	{
		GooglePlayConnection.SignIn("g-2", "Renewer");
		string expired = register("g-2");
		// The second registration replaces the first token on the server, so the request below
		// meets an expired token.
		register("g-2");
		api.on_testuser_registered(expired, "g-2");
		Assert.Equal(0, call<int>(back => CHKRequestMaker.get_flag(flag => back(flag))));
		// The nickname is g-2, not Renewer, because the server's login finds the existing user by
		// player id and keeps its first nickname.
		Assert.Equal(new[] { "g-2 g-2 True" }, logins);
	}

	[Fact]
	public void GameCenterLoginOnIosAfterAFailedAuthAndTokenRenewalThroughIt()
	{
		Application.platform = RuntimePlatform.IPhonePlayer;
		api.initialize();
		GameCenterManager.SignIn("gc-1", "Ace", false);
		Scene.run_until(() => false, 0.2);
		Assert.Empty(logins);
		GameCenterManager.SignIn("gc-1", "Ace", true);
		Assert.True(Scene.run_until(() => logins.Count == 1));
		Assert.Equal("gc-1 Ace True", logins[0]);

		// Registering again expires the Game Center token, so get_flag needs a second login
		// through Game Center.
		register("gc-1");
		Assert.Equal(0, call<int>(back => CHKRequestMaker.get_flag(flag => back(flag))));
		Assert.Equal(2, logins.Count);
	}
}
