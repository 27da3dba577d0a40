using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metal.Tests
{
	/// <summary>
	/// A new install of the game in a fresh config folder, and the frames it runs.
	/// </summary>
	public static class Game
	{
		public static void NewInstall()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "metal-" + Guid.NewGuid()));
			Engine.Reset();
		}

		/// <summary>
		/// Quit and start again on the same install.
		/// </summary>
		public static void Restart()
		{
			Engine.Quit();
			Engine.Reset();
		}

		/// <summary>
		/// The server stand-in on a free 127.0.0.1 port, where the game's URLs point.
		/// </summary>
		public static GameServer.Server StartServer()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new GameServer.Server(port, GameServer.Server.FindData(AppDomain.CurrentDomain.BaseDirectory));
			server.Start();
			Environment.SetEnvironmentVariable("METAL_SERVER_URL", "http://127.0.0.1:" + port);
			return server;
		}

		/// <summary>
		/// Points the game at a port where nothing listens.
		/// </summary>
		public static void NoServer()
		{
			Environment.SetEnvironmentVariable("METAL_SERVER_URL", "http://127.0.0.1:9");
		}

		/// <summary>
		/// Runs a coroutine of the game on its owner until it ends.
		/// </summary>
		public static void Run(MonoBehaviour owner, IEnumerator routine)
		{
			bool finished = false;
			owner.StartCoroutine(Wrap(routine, () => finished = true));
			Wait(() => finished);
		}

		private static IEnumerator Wrap(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		/// <summary>
		/// What the host's screen command prints.
		/// </summary>
		public static string Screen
		{
			get { return Metal.Host.Commands.Screen().Replace("\r", string.Empty); }
		}

		/// <summary>
		/// The host's click on a named button, which must take it, and two frames.
		/// </summary>
		public static void Tap(string button)
		{
			Assert.True(Metal.Host.Commands.Click(button), button + " took no tap");
			Frames(2);
		}

		/// <summary>
		/// A name that is not hiragana, then one with an NG word: each refused with the king's
		/// message, whose dialog is closed.
		/// </summary>
		public static void RefusedNames(string field, string save)
		{
			Assert.True(Metal.Host.Commands.Type(field, "abc"));
			Tap(save);
			Assert.Contains("ひらがな", Screen);
			Tap("DialogOK");
			Metal.Host.Commands.Type(field, "ばかもの");
			Tap(save);
			Wait(() => Screen.Contains("しようできない"));
			Tap("DialogOK");
		}

		/// <summary>
		/// Starts the game as the host does: its scenes, then Title.
		/// </summary>
		public static void Start()
		{
			Metal.Host.Program.RegisterScenes();
			Engine.Start("Title");
			Frames(2);
		}

		/// <summary>
		/// From Title, the Start button, until the scene has faded in.
		/// </summary>
		public static void ToScene(string scene)
		{
			Assert.True(Metal.Host.Commands.Click("Start"));
			Wait(() => Engine.ActiveScene == scene && !Metal.Scene.TransitionManager.Instance.IsFade);
		}

		/// <summary>
		/// A new install that has played once, started on the Home screen.
		/// </summary>
		public static void Home()
		{
			NewInstall();
			Metal.Security.SecurePrefs.SetInt("FirstQuest", 1);
			Start();
			ToScene("Home");
			Frames(2);
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Engine.Frame();
			}
		}

		/// <summary>
		/// Runs frames, a millisecond apart, until the condition holds (a server's answer).
		/// </summary>
		public static void Wait(Func<bool> condition)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			bool done = condition();
			while (!done && clock.Elapsed.TotalSeconds < 20)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
				done = condition();
			}
			Assert.True(done, "condition not reached in 20 s");
		}

		/// <summary>
		/// Runs frames until the condition holds; fails after max frames.
		/// </summary>
		public static void Until(Func<bool> condition, int max = 3000)
		{
			bool done = condition();
			for (int i = 0; i < max && !done; i++)
			{
				Engine.Frame();
				done = condition();
			}
			Assert.True(done, "condition not reached in " + max + " frames");
		}
	}
}
