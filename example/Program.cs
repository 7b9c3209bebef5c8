/*
 * Builds a scene of three cameras, a camera shake, a capture manager and an API manager, then
 * plays it by calling Engine.Frame in a loop. Main samples how far the shake moves the main
 * camera, saves a snapshot as a PNG, then logs in through a Google Play sign-in and prints the
 * answers to a batch of API requests. Coroutines and HTTP answers advance only while frames run,
 * so every wait goes through Scene.run_until.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using XUtil;

/// <summary>
/// Unity's part: builds the scene in code, sets the serialized fields as the serializer would, and
/// runs frames.
/// </summary>
public class Scene
{
	public Camera main_camera, capture_camera, gui_camera;
	public CCaptureManager capture;
	public CCameraShake shake;
	public CMirotraApiManager api;

	public Scene(string api_server_url)
	{
		// All engine state is static, so this clears objects and coroutines left by an earlier
		// Scene and sets the platform back to Android.
		Engine.Reset();
		main_camera = add<Camera>("Main Camera", ("backgroundColor", new Color(0.19f, 0.3f, 0.47f)));
		// Camera.main finds cameras only by this exact tag, so without it Camera.main is null.
		main_camera.gameObject.tag = "MainCamera";
		capture_camera = add<Camera>("Capture Camera", ("backgroundColor", new Color(0.2f, 0.6f, 0.3f)), ("enabled", false));
		gui_camera = add<Camera>("GUI Camera", ("backgroundColor", new Color(0.9f, 0.7f, 0.1f)));
		// The object is already active here, so any Awake on CUIManager runs inside AddComponent,
		// before gui_camera is assigned.
		gui_camera.gameObject.AddComponent<CUIManager>().gui_camera = gui_camera;
		capture = add<CCaptureManager>("Capture Manager", ("camera_for_capture", capture_camera), ("ui_marks_with_capture", new GameObject[0]));
		shake = add<CCameraShake>("Camera Shake", ("duration", 0.5f), ("shaking_object", main_camera.gameObject), ("delay", 0.2f));
		api = add<CMirotraApiManager>("Api Manager", ("API_SERVER_URL", api_server_url));
	}

	/// <summary>
	/// Creates the object inactive so AddComponent does not wake the component, sets the named
	/// fields by reflection, public or not, then activates it so Awake already sees them. An
	/// unknown field name makes GetField return null and SetValue throw a NullReferenceException.
	/// </summary>
	static T add<T>(string name, params (string field, object value)[] fields) where T : Component, new()
	{
		GameObject game_object = new GameObject(name);
		game_object.SetActive(false);
		T component = game_object.AddComponent<T>();
		foreach ((string field, object value) in fields)
			typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
		game_object.SetActive(true);
		return component;
	}

	/// <summary>
	/// Runs frames until done, for at most the given seconds; tells whether it is done.
	/// </summary>
	public static bool run_until(Func<bool> done, double seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < seconds)
		{
			Engine.Frame();
			Thread.Sleep(5);
		}
		// Checked once more after the loop, so a condition met during the last frame still counts;
		// done runs at least twice, which matters when it has side effects, as Main's sampling
		// does.
		return done();
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		// With no arguments it talks to a server on the loopback address, port 5080; a second
		// argument sets the PNG path.
		Scene scene = new Scene(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api");

		Transform shaken = scene.main_camera.transform;
		Vector3 before = shaken.localPosition;
		float farthest = 0;
		scene.shake.begin_shake();
		// The condition always returns false, so this runs the full second and only samples the
		// position after each frame, keeping the largest distance from the start.
		Scene.run_until(() =>
		{
			Vector3 p = shaken.localPosition;
			farthest = Math.Max(farthest, MathF.Sqrt((p.x - before.x) * (p.x - before.x) + (p.y - before.y) * (p.y - before.y) + (p.z - before.z) * (p.z - before.z)));
			return false;
		}, 1);
		Console.WriteLine("shake: moved up to {0:F3}, back at ({1}, {2}, {3})", farthest, shaken.localPosition.x, shaken.localPosition.y, shaken.localPosition.z);

		scene.capture.snapshot();
		scene.capture.save_to_file(args.Length > 1 ? args[1] : "capture.png");

		CMirotraApiManager api = scene.api;
		bool logged_in = false, done = false;
		api.add_error_callback(() => Console.WriteLine("error callback"));
		api.add_login_callback((token, player_id, flag_number, nickname, rank, best_flag_number, state, user_flag_rank, cs_code, singleplay_best_flag_number, multiplay_score) =>
		{
			Console.WriteLine("login: token {0}, player {1} ({2}), flag {3}, multiplay score {4}", token, player_id, nickname, flag_number, multiplay_score);
			logged_in = true;
		});
		api.initialize();
		GooglePlayConnection.SignIn("g-1001", "Slugger");
		// Waits up to the default ten seconds for the login callback and ends Main quietly if it
		// never comes.
		if (!Scene.run_until(() => logged_in))
			return;

		// The requests go out without waiting; only get_flag, sent last, sets done, so the final
		// wait relies on answers coming back in sending order.
		api.send(CHKRequestMaker.select_flag(3, flag => Console.WriteLine("select_flag: " + flag)));
		api.send(CHKRequestMaker.save_multiplay_score_v2(SERVER_GAME_MODE.NORMAL, 1,
			new List<RequestParam_MultiplayResult_v2> { new RequestParam_MultiplayResult_v2 { homerun_count = 5, rank = 1, multiplay_rank = 3 }, new RequestParam_MultiplayResult_v2 { homerun_count = 2, rank = 2, multiplay_rank = 4 } },
			(win_point, trophy) => Console.WriteLine("save_multiplay_score_v2: win point {0}, trophy {1}", win_point, trophy)));
		api.send(CHKRequestMaker.get_topflag_rankings(10, list => Console.WriteLine("get_topflag_rankings: " + MiniJSON.jsonEncode(list))));
		api.send(CHKRequestMaker.save_singleplay_score(new RequestParam_SingleplayResult { mode = SINGLEPLAY_SERVER_GAME_MODE.NORMAL, score = 1234 }, score => Console.WriteLine("save_singleplay_score: best " + score)));
		api.send(CHKRequestMaker.receive_gm_reward(table => Console.WriteLine("receive_gm_reward: " + MiniJSON.jsonEncode(table))));
		api.send(CHKRequestMaker.get_flag(flag => { Console.WriteLine("get_flag: " + flag); done = true; }));
		Scene.run_until(() => done);
	}
}
