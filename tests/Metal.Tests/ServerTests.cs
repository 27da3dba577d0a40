/*
 * Drives the game's request components through the Engine and Game helpers against a locally
 * started server. Each test starts the server, runs the component's coroutines with Game.Run and
 * stops the server in a finally block. Dispose fails any test during which the engine recorded
 * errors.
 */
using System.IO;
using Metal.Host;
using Metal.Network.Server;
using UnityEngine;
using Xunit;

namespace Metal.Tests
{
	/// <summary>
	/// The game's own request classes against the server stand-in.
	/// </summary>
	public class ServerTests : System.IDisposable
	{
		public void Dispose()
		{
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// Registers a scene that adds a fresh T component, starts it, then looks the component up
		/// to hand back.
		/// </summary>
		private static T Request<T>() where T : PhpConnect
		{
			Engine.RegisterScene("Requests", () => new GameObject("Requests").AddComponent<T>());
			Engine.Start("Requests");
			return Object.FindObjectOfType<T>();
		}

		/// <summary>
		/// Resets install state, then posts a RequestPlayerId on the same object so the returned T
		/// acts for a registered player.
		/// </summary>
		private static T Registered<T>() where T : PhpConnect
		{
			Game.NewInstall();
			var request = Request<T>();
			var register = request.gameObject.AddComponent<RequestPlayerId>();
			Game.Run(request, register.Post(5));
			return request;
		}

		[Fact]
		public void RegisteringKeepsOnePidPerDeviceAndKeepsItWithoutServer()
		{
			var server = Game.StartServer();
			try
			{
				var register = Registered<RequestPlayerId>();
				long pid = register.PlayerId;
				Assert.NotEqual(0, pid);
				// A new install posting again must get the same pid.
				Game.NewInstall();
				register = Request<RequestPlayerId>();
				Game.Run(register, register.Post(5));
				Assert.Equal(pid, register.PlayerId);
				// Without a server the post reports an error yet keeps the stored pid.
				Game.NoServer();
				register = Request<RequestPlayerId>();
				Game.Run(register, register.Post(5));
				Assert.True(register.IsResponceError);
				Assert.Equal(pid, register.PlayerId);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void MasterFilesAreDownloadedOnceAndMissingWithoutServer()
		{
			var server = Game.StartServer();
			try
			{
				var check = Registered<CheckMasterFile>();
				var download = check.gameObject.AddComponent<DownloadMasterFile>().Set("checkFile", check);
				Game.Run(check, check.CheckFile());
				Game.Run(check, download.DownloadFile());
				Assert.True(download.HasAllMasterFiles());
				var enemy = Path.Combine(Application.persistentDataPath, "Parameter/Enemy.csv");
				Assert.Contains("スライム", File.ReadAllText(enemy));
				Assert.Equal(check.masterFileInfo["Enemy.csv"].hash, Metal.Security.SecurePrefs.GetString("hash-Enemy.csv"));
				// With the in-memory state cleared, a second check and download pass leaves
				// hasMasterFile empty.
				check.masterFileInfo.Clear();
				download.hasMasterFile.Clear();
				Game.Run(check, check.CheckFile());
				Game.Run(check, download.DownloadFile());
				Assert.Empty(download.hasMasterFile);
			}
			finally
			{
				server.Stop();
			}
			// After the server stops and the install is reset, a fresh component reports the files
			// as missing.
			Game.NewInstall();
			var fresh = Request<DownloadMasterFile>();
			Assert.False(fresh.HasAllMasterFiles());
		}
	}
}
