using Metal.Gui.Home.Shop.Items;
using Metal.Host;
using Metal.Security;
using UnityEngine;
using Xunit;

namespace Metal.Tests
{
	/// <summary>
	/// Title and Home, driven as a user does: taps on named buttons, typed text, the back key.
	/// </summary>
	public class HomeTests : System.IDisposable
	{
		private GameServer.Server server = Game.StartServer();

		public void Dispose()
		{
			server.Stop();
		}

		private static string Screen
		{
			get { return Commands.Screen(); }
		}

		private static void Tap(string button)
		{
			Assert.True(Commands.Click(button), button + " took no tap");
			Game.Frames(2);
		}

		[Fact]
		public void WithoutServerTheKingsDialogShowsAndItsButtonReenablesStart()
		{
			server.Stop();
			Game.NoServer();
			Game.NewInstall();
			Game.Start();
			Tap("Start");
			Game.Wait(() => Screen.Contains("text DialogTitle: 通信エラー"));
			Assert.Contains("button Start (disabled)", Screen);
			Tap("DialogOK");
			Assert.DoesNotContain("dialog", Screen);
			Assert.Contains("button Start\n", Screen.Replace("\r", string.Empty));
			Assert.Equal("Title", Engine.ActiveScene);
		}

		[Fact]
		public void HomeBanksThePickedUpGoldAndShowsFloorAndRank()
		{
			Game.NewInstall();
			SecurePrefs.SetInt("FirstQuest", 1);
			Game.Start();
			Metal.Player.Player.Instance.Money = 100;
			Metal.Player.Player.Instance.PickUpMoney = 500;
			Metal.Player.Player.Instance.ArrivalFloor = 12;
			Game.ToScene("Home");
			Assert.True(new Metal.Network.Server.DownloadMasterFile().HasAllMasterFiles());
			Game.Wait(() => Screen.Contains("text Rank: 1位") && Metal.Player.Player.Instance.PickUpMoney == 0);
			Game.Frames(2);
			Assert.Equal(600, Metal.Player.Player.Instance.Money);
			Assert.Contains("text PlayerMoney: 600", Screen);
			Assert.Contains("text Floor: 12", Screen);
		}

		[Fact]
		public void TheShopSellsLevelsForGoldAndLocksTheFairySide()
		{
			Game.Home();
			Metal.Player.Player.Instance.Money = 1300;
			Tap("Shop");
			Assert.Contains("text PowerCost: 100G", Screen);
			Assert.Contains("button FairyTab (disabled)", Screen);
			Tap("PowerUp");
			Tap("SizeUp");
			Tap("RapidUp");
			Tap("FairyLevelUp");
			Assert.Equal(1300 - 100 - 110 - 120 - 100, Metal.Player.Player.Instance.Money);
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(1, SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL));
			Assert.Equal(1, SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL));
			Assert.Equal(1, SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL));
			Assert.Contains("text PowerCost: 108G", Screen);
			Assert.False(Commands.Click("FairyFollowUp"));
			Input.PressKey(KeyCode.Escape);
			Game.Frames(2);
			Assert.DoesNotContain("ShopBack", Screen);
			Assert.True(GameObject.Find("ShopIcon").GetComponent<Animator>().enabled);

			SecurePrefs.SetInt("ContactLevel", 9);
			Metal.Player.Player.Instance.Money = 1050;
			Tap("Shop");
			Assert.Contains("button FairyTab\n", Screen.Replace("\r", string.Empty));
			Tap("FairyFollowUp");
			Assert.Equal(1, SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW));
			Assert.Equal(0, Metal.Player.Player.Instance.Money);
			Assert.False(Commands.Click("PowerUp"));
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Tap("ShopBack");
			Assert.False(GameObject.Find("ShopIcon").GetComponent<Animator>().enabled);
		}

		[Fact]
		public void OptionsMuteAndRenameThroughTheServer()
		{
			Game.Home();
			Tap("Sound");
			Assert.Equal(0f, AudioListener.volume);
			Tap("Option");
			Tap("OptionSpeaker");
			Assert.Equal(1f, AudioListener.volume);
			Tap("NameChange");
			Assert.True(Commands.Type("Name", "abc"));
			Tap("NameSave");
			Assert.Contains("ひらがな", Screen);
			Tap("DialogOK");
			Commands.Type("Name", "ばかもの");
			Tap("NameSave");
			Game.Wait(() => Screen.Contains("しようできない"));
			Tap("DialogOK");
			Commands.Type("Name", "まほうつかい");
			Tap("NameSave");
			Game.Wait(() => Screen.Contains("text CurrentName: まほうつかい"));
			Assert.Equal("まほうつかい", SecurePrefs.GetString(Const.KEY_USER_ID));
		}

		[Fact]
		public void ProgressSurvivesQuitAndRestart()
		{
			Game.Home();
			long pid = SecurePrefs.GetLong("playerIdPrefs");
			Metal.Player.Player.Instance.Money = 500;
			Tap("Shop");
			Tap("PowerUp");
			SecurePrefs.SetString(Const.KEY_USER_ID, "まほう");
			Game.Restart();
			Game.Start();
			Game.ToScene("Home");
			Assert.Equal(400, Metal.Player.Player.Instance.Money);
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(pid, SecurePrefs.GetLong("playerIdPrefs"));
			Assert.Equal("まほう", SecurePrefs.GetString(Const.KEY_USER_ID));
		}
	}
}
