using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Xunit;

/// <summary>
/// A scene whose API manager talks to a server stand-in of its own, on a free loopback port.
/// </summary>
public class ServerTest : IDisposable
{
	protected WebApplication server = GameServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
	protected Scene scene;
	protected CMirotraApiManager api;

	public ServerTest()
	{
		server.StartAsync().Wait();
		scene = new Scene(server.Urls.First() + "/api");
		api = scene.api;
	}

	public void Dispose()
	{
		server.StopAsync().Wait();
	}

	// The token of a new login of the test user id.
	protected string register(string id)
	{
		string token = null;
		api.send(CHKRequestMaker.register_test_user("test", id, (hk_token, _, _, _, _, _, _, _, _, _, _) => token = hk_token), true);
		Assert.True(Scene.run_until(() => token != null));
		return token;
	}

	// Sends the request that make builds around the callback, and gives what the callback got.
	protected T call<T>(Func<Action<T>, CApiRequest> make)
	{
		T got = default;
		bool done = false;
		api.send(make(value => { got = value; done = true; }));
		Assert.True(Scene.run_until(() => done));
		return got;
	}
}
