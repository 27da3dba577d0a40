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
	public class ServerTests
	{
		private static T Request<T>() where T : PhpConnect
		{
			Engine.RegisterScene("Requests", () => new GameObject("Requests").AddComponent<T>());
			Engine.Start("Requests");
			return Object.FindObjectOfType<T>();
		}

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
				Game.NewInstall();
				register = Request<RequestPlayerId>();
				Game.Run(register, register.Post(5));
				Assert.Equal(pid, register.PlayerId);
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
			Game.NewInstall();
			var fresh = Request<DownloadMasterFile>();
			Assert.False(fresh.HasAllMasterFiles());
		}

		[Fact]
		public void ArrivalFloorRankingNamesAndPurchasesAreAnswered()
		{
			var server = Game.StartServer();
			try
			{
				var ranking = Registered<Ranking>();
				Game.Run(ranking, ranking.Post(0, 5));
				Assert.True(ranking.NoRankingData);

				ranking.gameObject.AddComponent<Metal.Player.Player>();
				Metal.Player.Player.Instance.ArrivalFloor = 12;
				var arrival = ranking.gameObject.AddComponent<UpdateArrivalQuest>();
				Game.Run(ranking, arrival.Post(5));
				Assert.False(arrival.HasErrorCode);
				Assert.Equal("1", arrival.rank);

				var name = ranking.gameObject.AddComponent<SaveName>();
				Game.Run(ranking, name.Post("ばかもの", 5));
				Assert.True(name.HasNgWord);
				Game.Run(ranking, name.Post("まほうつかい", 5));
				Assert.False(name.HasErrorCode);

				Game.Run(ranking, ranking.Post(0, 5));
				Assert.Equal(1, ranking.Page);
				Assert.Equal(1, ranking.MaximumPage);
				Assert.Equal(12, ranking.rankingList[0].stg);
				Assert.Equal(1, ranking.rankingList[0].me);
				Assert.Equal("まほうつかい", ranking.rankingList[0].name);

				var purchase = ranking.gameObject.AddComponent<StartPurchase>();
				Game.Run(ranking, purchase.Post("jp.co.peltalin.metal.strong", 5));
				Game.Run(ranking, purchase.Post("jp.co.peltalin.metal.strong", 5));
				Assert.Equal(2, purchase.PaymentId);
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
