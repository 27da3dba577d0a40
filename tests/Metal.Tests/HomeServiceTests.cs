/*
 * Drives the Home screen's paid and social features end to end. Each test starts a new install
 * through Game.Home, writes SecurePrefs values, and taps named buttons or screen points, while the
 * per-test GameServer records payments and ranking entries. Values that Home reads only when it
 * loads are written first and then applied by reloading the scene with BackHome. Tutorials advance
 * by taps from Touch, whose coordinates are in the 750x1334 screen. Dispose stops the server and
 * fails the test if the engine logged any error.
 */
using System.IO;
using Metal.Ad;
using Metal.Gui.Home.Shop.Items;
using Metal.Host;
using Metal.Security;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Metal.Tests
{
	/// <summary>
	/// Paid items, ranking, tutorials, ads and sharing on the Home screen.
	/// </summary>
	public class HomeServiceTests : System.IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each fact, so every test gets its own server on a fresh
		/// port, and METAL_SERVER_URL points at it before the test body runs.
		/// </summary>
		private readonly GameServer.Server server = Game.StartServer();

		public void Dispose()
		{
			server.Stop();
			// Catches errors the engine logged that the test's own asserts never looked at.
			Assert.Empty(Engine.Errors);
		}

		/// <summary>
		/// A finger's tap at a point of the 750x1334 screen, then the typing time of a line.
		/// </summary>
		private static void Touch(float x, float y)
		{
			// Waits 90 frames after the tap, through the three-argument overload below.
			Touch(x, y, 90);
		}

		[Fact]
		public void PaidItemsCheckTheMonthAndAgeAndTheStoreAnswersUnpaid()
		{
			Game.Home();
			// Written before the shop opens; with this monthly total and a January 2015 birthday,
			// the purchase is refused with the under-15 message.
			SecurePrefs.SetInt("TotalPaymentOfMonth", 4950);
			Game.Tap("Shop");
			Game.Tap("PowerPay");
			Commands.Type("BirthdayYear", "2015");
			Commands.Type("BirthdayMonth", "1");
			Game.Tap("BirthdayOK");
			Assert.Contains("15歳未満は購入できません", Game.Screen);
			// The age and month check refuses the purchase before any request reaches the server.
			Assert.Empty(server.Payments);
			Game.Tap("DialogOK");

			// With the monthly total back at 0 the purchase gets past the check. The request
			// reaches the server, but the purchase fails, so neither the level nor the monthly
			// total changes.
			SecurePrefs.SetInt("TotalPaymentOfMonth", 0);
			Game.Tap("PowerPay");
			Game.Wait(() => Game.Screen.Contains("text DialogTitle: エラー"));
			Assert.Single(server.Payments);
			Assert.Equal(0, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(0, SecurePrefs.GetInt("TotalPaymentOfMonth"));
		}

		[Fact]
		public void RankingAsksANameThenShowsItsPages()
		{
			// Twelve other players with scores 100 down to 89, all ahead of the new install's
			// player, who therefore ranks 13th.
			for (int i = 0; i < 12; i++)
			{
				server.Record("other" + i, 100 - i, "ほか");
			}
			Game.Home();
			Game.Tap("Ranking");
			// A new install has no ranking name yet, so the name form comes first.
			Game.Wait(() => Game.Screen.Contains("RankingNameSave"));
			Game.RefusedNames("RankingName", "RankingNameSave");
			Commands.Type("RankingName", "まほう");
			Game.Tap("RankingNameSave");
			// The screen prints a disabled button as "button X (disabled)", so matching the
			// newline means the back button is enabled again and the page has finished loading.
			Game.Wait(() => Game.Screen.Contains("text RankingName: まほう") && Game.Screen.Contains("button RankingBack\n"));
			Assert.Contains("text RankingRank: 13", Game.Screen);
			Assert.DoesNotContain("RankingNameSave", Game.Screen);
			Game.Tap("RankingTop");
			Game.Wait(() => Game.Screen.Contains("text RankingFloor: 100") && Game.Screen.Contains("button RankingBack\n"));
			Assert.Contains("button RankingPrev (disabled)", Game.Screen);
			Game.Tap("RankingNext");
			// 89 is the score of the last of the twelve others (100 - 11); the next page is also
			// the last one, so Next is disabled there.
			Game.Wait(() => Game.Screen.Contains("text RankingFloor: 89") && Game.Screen.Contains("button RankingBack\n"));
			Assert.Contains("button RankingNext (disabled)", Game.Screen);
			Game.Tap("RankingPrev");
			Game.Wait(() => Game.Screen.Contains("text RankingFloor: 100") && Game.Screen.Contains("button RankingBack\n"));
			Assert.DoesNotContain("text RankingFloor: 89", Game.Screen);
			Game.Tap("RankingBack");
			Assert.DoesNotContain("RankingTop", Game.Screen);
		}
	
		/// <summary>
		/// Home again with the saved values of the test, as after a quest.
		/// </summary>
		private static void BackHome()
		{
			// Loads Home directly, without the title's transition, so its scripts read the values
			// the test has just saved; the three frames let the load and the scripts' start-up
			// run.
			SceneManager.LoadScene("Home");
			Game.Frames(3);
		}

		/// <summary>
		/// Taps through a tutorial's lines (outside every mask hole) until it has ended.
		/// </summary>
		private static void Talk(string tutorial)
		{
			// At most 40 taps. GameObject.Find only returns active objects, so the loop stops once
			// the tutorial object is gone or inactive.
			for (int i = 0; i < 40 && GameObject.Find(tutorial) != null; i++)
			{
				Touch(375, 100);
			}
			Assert.Null(GameObject.Find(tutorial));
		}

		private static void Touch(float x, float y, int frames)
		{
			// Game.Frames is passed as the frame runner the tap command uses; the extra frames
			// then let the tutorial's next line finish typing.
			Commands.Run("tap " + x + " " + y, Game.Frames);
			Game.Frames(frames);
		}

		[Fact]
		public void TheWeaponTutorialGivesGoldAndGuidesThroughRealShopButtons()
		{
			Game.Home();
			// Without FirstQuest the reloaded Home starts the weapon tutorial; 200 frames let it
			// open.
			SecurePrefs.DeleteKey("FirstQuest");
			BackHome();
			Game.Frames(200);
			Assert.Contains("おお　まほうつかい", Game.Screen);
			for (int i = 0; i < 6; i++)
			{
				Touch(375, 100, 90);
			}
			Assert.Equal(1000, Metal.Player.Player.Instance.Money);
			// Eight x,y pairs, tapped in order, each inside the mask hole that the tutorial opens
			// at that step.
			var holes = new[] { 630, 720, 374, 849, 374, 680, 374, 514, 374, 849, 374, 680, 374, 514, 90, 1134 };
			for (int i = 0; i < holes.Length; i += 2)
			{
				Touch(holes[i], holes[i + 1], 90);
			}
			Assert.Equal(2, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(2, SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL));
			Assert.Equal(2, SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL));
			// All three weapons end at level 2, and 750 of the 1000 gold the tutorial gave is
			// spent.
			Assert.Equal(250, Metal.Player.Player.Instance.Money);
			Touch(375, 100, 90);
			// Only five frames, so the fade into the quest is still running when it is checked.
			Touch(375, 720, 5);
			Assert.True(Metal.Scene.TransitionManager.Instance.IsFade);
			Assert.True(SecurePrefs.HasKey("FirstQuest"));
		}

		[Fact]
		public void AWeaponTutorialCutShortByQuittingGivesItsGoldAndLevelsOnTheNextStart()
		{
			Game.Home();
			SecurePrefs.DeleteKey("FirstQuest");
			BackHome();
			Game.Frames(200);
			Touch(375, 100);
			// Restart keeps XDG_CONFIG_HOME, so the same saved values are read on the next start.
			Game.Restart();
			Game.Start();
			Game.ToScene("Home");
			// After one tap and a quit, the next start applies the tutorial's outcome, the same as
			// finishing it: levels 2 and 250 gold.
			Assert.Equal(2, SecurePrefs.GetInt(Power.KEY_POWER_LEVEL));
			Assert.Equal(2, SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL));
			Assert.Equal(2, SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL));
			Assert.Equal(250, Metal.Player.Player.Instance.Money);
		}

		[Fact]
		public void TheAdTutorialEndsOnTheRewardedVideoWhichPaysGold()
		{
			Game.Home();
			// A clear count of 2 makes the reloaded Home open the ad tutorial.
			SecurePrefs.SetInt("QuestClearCount", 2);
			BackHome();
			Game.Frames(200);
			for (int i = 0; i < 7; i++)
			{
				Touch(375, 100, 90);
			}

			Assert.Contains("button MovieAd", Game.Screen);
			// This point lands on the rewarded-video button; the 200 frames let the video run and
			// pay out.
			Touch(625, 910, 200);
			Assert.Null(GameObject.Find("AdTutorial"));
			Assert.True(Metal.Player.Player.Instance.Money > 0);
			Assert.DoesNotContain("button MovieAd", Game.Screen);
		}

		[Fact]
		public void TheFairyTutorialOpensAtContactLevelNine()
		{
			Game.Home();
			// ContactLevel 9 makes the reloaded Home open the fairy tutorial, which gives 1500
			// gold.
			SecurePrefs.SetInt("ContactLevel", 9);
			BackHome();
			Game.Frames(200);
			for (int i = 0; i < 9; i++)
			{
				Touch(375, 100, 90);
			}
			Assert.Equal(1500, Metal.Player.Player.Instance.Money);
			var holes = new[] { 630, 720, 375, 990, 374, 680, 374, 849, 374, 849, 374, 849 };
			for (int i = 0; i < holes.Length; i += 2)
			{
				Touch(holes[i], holes[i + 1], 90);
			}
			Talk("OptionTutorial");
			Assert.Equal(1, SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW));
			Assert.Equal(3, SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL));
			// Follow costs 1050 and three option levels cost 100, 108 and 117, so 1500 - 1375 =
			// 125 gold is left.
			Assert.Equal(1500 - 1050 - 100 - 108 - 117, Metal.Player.Player.Instance.Money);
		}

		[Fact]
		public void BossAndHeroLettersShowOnceEachAtTheirThresholds()
		{
			Game.Home();
			// Saved values that make one letter show for each defeated boss and one for the hero
			// when Home reloads.
			SecurePrefs.SetInt("CrushLevel", 19);
			SecurePrefs.SetInt("CrushHero", 1);
			BackHome();
			Game.Frames(200);
			Assert.Contains("みごとにまおうを", Game.Screen);
			Talk("CrushBoss1Floor1");
			Talk("CrushBoss2Floor1");
			// After the first two letters have been talked through, the third is still on screen.
			Assert.NotNull(GameObject.Find("CrushBoss3Floor1"));
			Talk("CrushHero");
			BackHome();
			Game.Frames(200);
			// On the second reload no letter from the king comes back: each one shows only once.
			Assert.DoesNotContain("王様", Game.Screen);
			Game.Tap("TermsOpen");
			Game.Tap("TermsOK");
			Assert.DoesNotContain("TermsOK", Game.Screen);
		}

		[Fact]
		public void BannersFollowTheShopAndOptionsAndTheInterstitialComesEveryThirdClear()
		{
			Game.Home();
			// The ad plugin's Shown list holds the placements that are currently visible.
			Assert.Contains(Advertiser.HOME_LOWER_BIG, AMoAdUnityPlugin.Shown);
			Assert.DoesNotContain(Advertiser.INTERSTITIAL_AD, AMoAdUnityPlugin.Shown);
			Game.Tap("Shop");
			Assert.Contains(Advertiser.HOME_UPPER_SMALL, AMoAdUnityPlugin.Shown);
			Assert.DoesNotContain(Advertiser.HOME_LOWER_BIG, AMoAdUnityPlugin.Shown);
			Game.Tap("ShopBack");
			Game.Tap("Option");
			Assert.DoesNotContain(Advertiser.HOME_LOWER_BIG, AMoAdUnityPlugin.Shown);
			Game.Tap("OptionClose");
			Assert.Contains(Advertiser.HOME_LOWER_BIG, AMoAdUnityPlugin.Shown);
			Assert.DoesNotContain(Advertiser.HOME_UPPER_SMALL, AMoAdUnityPlugin.Shown);
			// With these values the reload makes the interstitial due, and 30 frames are enough
			// for it to show.
			SecurePrefs.SetInt("ContactLevel", 9);
			SecurePrefs.SetInt("QuestClearCount", 3);
			SecurePrefs.SetInt("CrushBoss1Floor1", 0);
			BackHome();
			Game.Frames(30);
			Assert.Contains(Advertiser.INTERSTITIAL_AD, AMoAdUnityPlugin.Shown);
		}

		[Fact]
		public void SharingHandsFloorGoldLevelAndScreenshotToTheAndroidBridge()
		{
			Game.Home();
			Metal.Network.Social.TweetConnector.PickUpMoney = 345;
			SecurePrefs.SetInt(Const.KEY_PLAYER_LEVEL, 7);
			var output = new StringWriter();
			var console = System.Console.Out;
			// The Android bridge prints its calls to the console, so console output is captured
			// here; the finally block restores it even when a tap assert fails.
			System.Console.SetOut(output);
			try
			{
				Game.Tap("Twitter");
				Game.Tap("Facebook");
			}
			finally
			{
				System.Console.SetOut(console);
			}
			var calls = output.ToString();
			// The share text carries 0 cleared quests, the 345 gold set above and player level 7.
			Assert.Contains("putExtra(android.intent.extra.TEXT, 勇者は0クエストクリアした。拾ったお金345 勇者のレベル7)", calls);
			Assert.Contains("setPackage(com.twitter.android)", calls);
			Assert.Contains("setPackage(com.facebook.katana)", calls);
			Assert.Contains("startActivity", calls);
		}
	
		[Fact]
		public void ACancelledPurchaseReportsThePaymentIdThatStartPurchaseReceived()
		{
			Game.Home();
			// The purchase settings are static and tests run one at a time, so the finally block
			// restores PaymentDeclined for the tests that follow.
			UnityEngine.Purchasing.UnityPurchasing.failureReason = UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled;
			try
			{
				Game.Tap("Shop");
				Game.Tap("SizePay");
				// Payments is keyed by payment id; the wait ends once the entry for id 1 no longer
				// holds -1, that is, once the cancel has been reported.
				Game.Wait(() => server.Payments.Count == 1 && server.Payments[1] != -1);
			}
			finally
			{
				UnityEngine.Purchasing.UnityPurchasing.failureReason = UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined;
			}
			Assert.Equal(2, server.Payments[1]);
			// A cancel by the user closes quietly, without an error dialog.
			Assert.DoesNotContain("dialog", Game.Screen);
		}
	}
}
