/*
 * Plays Title and Home the way a user would, with a fresh GameServer for each test: named taps
 * through Game.Tap, typed text, the Escape key, and frame-by-frame waits for server answers. The
 * tests cover failed connections, banking the gold picked up in a quest, shop prices and locks,
 * sound and renaming, and saved values surviving a restart. Dispose stops the server and asserts
 * that the engine logged no errors.
 */
using Metal.Audio;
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
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void WithoutServerTheKingsDialogShowsAndItsButtonReenablesStart()
		{
			// Port 9 is set after the per-test server stops, so the Start request fails and the
			// king's connection-error dialog opens.
			server.Stop();
			Game.NoServer();
			Game.NewInstall();
			Game.Start();
			Game.Tap("Start");
			Game.Wait(() => Game.Screen.Contains("text DialogTitle: 通信エラー"));
			// Start stays disabled while the dialog is open. The newline check below matches only
			// the enabled form of the button.
			Assert.Contains("button Start (disabled)", Game.Screen);
			Game.Tap("DialogOK");
			Assert.DoesNotContain("dialog", Game.Screen);
			Assert.Contains("button Start\n", Game.Screen);
			Assert.Equal("Title", Engine.ActiveScene);
		}

		[Fact]
		public void HomeBanksThePickedUpGoldAndShowsFloorAndRank()
		{
			Game.NewInstall();
			SecurePrefs.SetInt("FirstQuest", 1);
			Game.Start();
			// Reaching Home banks the picked-up gold: 100 + 500 = 600, after which PickUpMoney is
			// back at 0.
			Metal.Player.Player.Instance.Money = 100;
			Metal.Player.Player.Instance.PickUpMoney = 500;
			Metal.Player.Player.Instance.ArrivalFloor = 12;
			Game.ToScene("Home");
			Assert.True(new Metal.Network.Server.DownloadMasterFile().HasAllMasterFiles());
			// Rank 1 because this player is the only record on the fresh server.
			Game.Wait(() => Game.Screen.Contains("text Rank: 1位") && Metal.Player.Player.Instance.PickUpMoney == 0);
			Game.Frames(2);
			Assert.Equal(600, Metal.Player.Player.Instance.Money);
			Assert.Contains("text PlayerMoney: 600", Game.Screen);
			Assert.Contains("text Floor: 12", Game.Screen);
		}

		[Fact]
		public void TheShopSellsLevelsForGoldAndLocksTheFairySide()
		{
			Game.Home();
			Metal.Player.Player.Instance.Money = 1300;
			Game.Tap("Shop");
			Assert.Contains("text PowerCost: 100G", Game.Screen);
			// The fairy tab stays disabled until ContactLevel reaches 9.
			Assert.Contains("button FairyTab (disabled)", Game.Screen);
			Game.Tap("PowerUp");
			Game.Tap("SizeUp");
			Game.Tap("RapidUp");
			Assert.False(Commands.Click("FairyLevelUp"));
			// The first level of power, size and rapid costs 100, 110 and 120, so 1300 - 330 = 970
			// gold is left.
			Assert.Equal(1300 - 100 - 110 - 120, Metal.Player.Player.Instance.Money);
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(1, SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL));
			Assert.Equal(1, SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL));
			Assert.Equal(0, SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL));
			// After one power level its price rises from 100G to 108G.
			Assert.Contains("text PowerCost: 108G", Game.Screen);
			// The back key closes the shop just as ShopBack does.
			Input.PressKey(KeyCode.Escape);
			Game.Frames(2);
			Assert.DoesNotContain("ShopBack", Game.Screen);
			Assert.True(GameObject.Find("ShopIcon").GetComponent<Animator>().enabled);

			SecurePrefs.SetInt("ContactLevel", 9);
			Metal.Player.Player.Instance.Money = 1050;
			Game.Tap("Shop");
			Assert.Contains("button FairyTab\n", Game.Screen);
			// FairyFollowUp takes no click until the fairy tab is shown.
			Assert.False(Commands.Click("FairyFollowUp"));
			Game.Tap("FairyTab");
			Game.Tap("FairyFollowUp");
			Assert.Equal(1, SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW));
			Assert.Equal(0, Metal.Player.Player.Instance.Money);
			// With the fairy tab shown and no gold left, the weapon buttons take no click.
			Assert.False(Commands.Click("PowerUp"));
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Game.Tap("ShopBack");
			Assert.False(GameObject.Find("ShopIcon").GetComponent<Animator>().enabled);
		}

		[Fact]
		public void OptionsMuteAndRenameThroughTheServer()
		{
			Game.Home();
			Game.Frames(60);
			Assert.True(AudioManager.Instance.Playing("bgm_home_01"));
			Game.Tap("Sound");
			Assert.Equal(0f, AudioListener.volume);
			Game.Frames(60);
			Game.Tap("Sound");
			Game.Frames(60);
			Assert.True(AudioManager.Instance.Playing("bgm_home_01"));
			Game.Tap("Sound");
			// Two taps in a row mute and then unmute again, and the music keeps playing.
			Game.Tap("Sound");
			Game.Frames(60);
			Assert.True(AudioManager.Instance.Playing("bgm_home_01"));
			Game.Tap("Option");
			Game.Tap("OptionSpeaker");
			Assert.Equal(0f, AudioListener.volume);
			Game.Tap("NameChange");
			Game.RefusedNames("Name", "NameSave");
			Commands.Type("Name", "まほうつかい");
			Game.Tap("NameSave");
			Game.Wait(() => Game.Screen.Contains("text CurrentName: まほうつかい"));
			// The accepted name comes back from the server and is saved under KEY_USER_ID.
			Assert.Equal("まほうつかい", SecurePrefs.GetString(Const.KEY_USER_ID));
		}

		[Fact]
		public void ProgressSurvivesQuitAndRestart()
		{
			Game.Home();
			long pid = SecurePrefs.GetLong("playerIdPrefs");
			Metal.Player.Player.Instance.Money = 500;
			Game.Tap("Shop");
			Game.Tap("PowerUp");
			SecurePrefs.SetString(Const.KEY_USER_ID, "まほう");
			Game.Restart();
			Game.Start();
			Game.ToScene("Home");
			// PowerUp costs 100, so 500 becomes 400, and that value is what survives the restart.
			Assert.Equal(400, Metal.Player.Player.Instance.Money);
			Assert.Equal(1, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(pid, SecurePrefs.GetLong("playerIdPrefs"));
			Assert.Equal("まほう", SecurePrefs.GetString(Const.KEY_USER_ID));
		}
	}
}
