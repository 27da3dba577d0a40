/*
 * Plays the battle scenes with a simulated pointer. Quest enters a battle from Home, running an
 * optional callback before the Quest tap (saved values) and another once the QuestManager exists
 * (quest data, before the first wave plays). The helpers aim the finger so that the brush, six
 * units above it, lands on an enemy; PaintUntilDown sweeps it until the enemy falls, and ClearWave
 * repeats that for every standing enemy, using the panel buttons while zoomed. The tests check
 * lock-on, waves, level-ups, the HUD, fairies, enemy actions, bosses, the ending, the brush's
 * scale and treasure boxes.
 */
using System;
using System.Linq;
using Metal.Enemys;
using Metal.Gui;
using Metal.Gui.Home.Shop.Items;
using Metal.Host;
using Metal.Host.Scenes;
using Metal.Player;
using Metal.Quest;
using Metal.Security;
using Metal.Time;
using Metal.Zoom;
using UnityEngine;
using Xunit;

namespace Metal.Tests
{
	/// <summary>
	/// The battle: Master, Quest and Gui, the result, and the ending, played with the pointer.
	/// </summary>
	public class QuestTests : IDisposable
	{
		/// <summary>
		/// A new server for each test, because xUnit makes a new instance per fact.
		/// </summary>
		private readonly GameServer.Server server = Game.StartServer();

		public void Dispose()
		{
			server.Stop();
			Assert.Empty(Engine.Errors);
		}

		private static QuestManager Manager
		{
			// Null until the battle scene has created its manager; Quest waits on that.
			get { return QuestManager.Instance; }
		}

		/// <summary>
		/// From Home (saved values set first) through the Quest button into the battle.
		/// </summary>
		private static void Quest(Action saved = null, Action loaded = null)
		{
			Game.Home();
			if (saved != null)
			{
				// Runs on Home before the Quest tap, so the battle scene reads these values when
				// it loads.
				saved();
			}
			Assert.True(Commands.Click("Quest"));
			Game.Wait(() => Manager != null);
			if (loaded != null)
			{
				// Runs once the manager exists but while the fade is still playing, so changes to
				// quest data apply before the first wave is fought.
				loaded();
			}
			Game.Wait(() => !Metal.Scene.TransitionManager.Instance.IsFade);
			Game.Frames(30);
		}

		private static Enemy[] Standing
		{
			// Active enemies only; treasure boxes are left out because they are not painted down.
			get { return Manager.Enemys.Where(e => e.isActiveAndEnabled && !(e is TreasureBox)).ToArray(); }
		}

		/// <summary>
		/// Taps each enemy's information panel in turn and paints it down: the whole wave.
		/// </summary>
		private static void ClearWave()
		{
			int level = Manager.quest.Level;
			// Waits until the wave is out and no enemy is still entering, since entering enemies
			// cannot be painted yet.
			Game.Until(() => Standing.Length > 0 && !Standing.Any(e => e.IsAdvent));
			while (Standing.Length > 0)
			{
				var enemy = Standing[0];
				if (LockOnManager.Instance.IsZoom)
				{
					var panels = Engine.AllObjects().Where(o => o.name == "EnemyButton" && o.activeInHierarchy).ToList();
					// Panel buttons are named "EnemyButton N" with N counted from 1, so the index
					// of the panel showing the target's name is shifted by one.
					Game.Tap("EnemyButton " + (panels.FindIndex(p => p.transform.parent.GetComponent<EnemyInformation>().NameText.text == enemy.Name) + 1));
				}
				PaintUntilDown(enemy);
			}
			Release();
		}

		/// <summary>
		/// The finger where the brush, six units above it, lands on the enemy's middle.
		/// </summary>
		private static void Point(Enemy enemy, float dx = 0f, float dy = 0f)
		{
			// Example: for an enemy 40 units tall at y = 0 with no offset, the finger goes to y =
			// 20 - 6 = 14, and the brush lands at 20.
			var middle = enemy.transform.position + new Vector3(dx, enemy.PixelManager.Height / 2f + dy - 6f, 0f);
			// z = -2 is the depth at which the point is projected to the screen.
			var screen = Camera.main.WorldToScreenPoint(new Vector3(middle.x, middle.y, -2f));
			Input.SetPointer(true, screen.x, screen.y);
		}

		/// <summary>
		/// Holds the finger on the enemy, moving over it as a player paints, until it falls.
		/// </summary>
		private static void PaintUntilDown(Enemy enemy, int max = 1500)
		{
			for (int i = 0; i < max && enemy.gameObject.activeSelf; i++)
			{
				// Sine and cosine with different rates move the finger up to 8 units around the
				// middle, so the brush sweeps over the body instead of one spot.
				Point(enemy, (float)Math.Sin(i * 0.7) * 8f, (float)Math.Cos(i * 0.5) * 8f);
				Engine.Frame();
			}
			Assert.False(enemy.gameObject.activeSelf, enemy.Name + " still stands");
		}

		private static void Release()
		{
			// Lifts the finger where it is and runs one frame so the release is seen.
			Input.SetPointer(false, Input.mousePosition.x, Input.mousePosition.y);
			Engine.Frame();
		}

		[Fact]
		public void AQuestLocksOnFreezesEnemiesEarnsAndEndsWithTheResult()
		{
			int rows = 0;
			Quest(() =>
			{
				var questCsv = System.IO.Path.Combine(Application.persistentDataPath, "Parameter/Quest.csv");
				// Counts the non-empty lines minus the header row before two comma-only rows are
				// appended; the assert below shows that such rows add no party.
				rows = System.IO.File.ReadAllLines(questCsv).Count(line => line.Length > 0) - 1;
				System.IO.File.AppendAllText(questCsv, ",,,,,,,,,,,,\n,,,,,,,,,,,,\n");
			});
			Assert.Equal(rows, Manager.quest.Partys.Length);
			var enemy = Manager.Enemys[0];
			Assert.Contains("text EnemyName: " + enemy.Name, Game.Screen);
			Point(enemy);
			Game.Frames(30);
			Assert.True(LockOnManager.Instance.IsZoom);
			Assert.Same(enemy, LockOnManager.Instance.detection.TargetEnemy);
			// Lock-on moves the camera forward from z = -460 by more than 300.
			Assert.True(Camera.main.transform.position.z > -460f + 300f);
			Game.Frames(30);
			Assert.True(enemy.PixelManager.MetalCount > 0);
			Assert.True(enemy.Life < enemy.Health);
			int level = Metal.Player.Player.Instance.Level;
			PaintUntilDown(enemy);
			Release();
			Assert.True(enemy.Life / enemy.Health <= enemy.DieHealthRatio);
			Assert.True(Metal.Player.Player.Instance.PickUpMoney > 0);
			// Level 1 is the second wave; ArrivalFloor follows it, and the hero's level stays the
			// same because this wave gave too little experience.
			Game.Until(() => Manager.quest.Level == 1 && Manager.Enemys[0].isActiveAndEnabled);
			Assert.Equal(1, Metal.Player.Player.Instance.ArrivalFloor);
			Assert.Equal(2, Manager.Enemys.Count(e => e.isActiveAndEnabled && !(e is TreasureBox)));
			Assert.Equal(level, Metal.Player.Player.Instance.Level);
			Game.Until(() => Game.Screen.Contains("があらわれた"));
			Assert.DoesNotContain("レベルが", Game.Screen);
			// The result gold is printed with N0 grouping; up to 2600 frames are allowed for the
			// quest to end and the result to show.
			Game.Until(() => Game.Screen.Contains("text ResultGold: " + Metal.Player.Player.Instance.PickUpMoney.ToString("N0")), 2600);
			Assert.Contains("text ResultQuest: 2", Game.Screen);
			// A tap on the result screen returns to Home.
			Commands.Run("tap 375 600", Game.Frames);
			Game.Wait(() => Engine.ActiveScene == "Home");
		}

		[Fact]
		public void AWaveWhoseExperienceRaisesTheHerosLevelSaysSo()
		{
			Quest();
			int level = Metal.Player.Player.Instance.Level;
			// Clearing the wave brings the experience to exactly 100, which raises the hero by one
			// level.
			Metal.Player.Player.Instance.Experience = 100 - Manager.Enemys[0].Experience;
			ClearWave();
			Game.Until(() => Game.Screen.Contains("レベルが１あがった！"), 300);
			Assert.Equal(level + 1, Metal.Player.Player.Instance.Level);
		}
	
		[Fact]
		public void TheFirstQuestShowsTheControlsGuidePausedAndEndsAt32Seconds()
		{
			// Without FirstQuest, the Start button leads to the Master scene and its controls
			// guide instead of Home.
			Game.NewInstall();
			Game.Start();
			Game.ToScene("Master");
			Game.Frames(3);
			Assert.Contains("text OperatingPage1:", Game.Screen);
			Assert.DoesNotContain("button OperatingPrev", Game.Screen);
			float paused = TimeManager.Instance.Timer.Second;
			Game.Frames(60);
			// The timer does not move while the guide is open.
			Assert.Equal(paused, TimeManager.Instance.Timer.Second);
			Game.Tap("OperatingNext");
			Game.Tap("OperatingPrev");
			Assert.Contains("text OperatingPage1:", Game.Screen);
			Game.Tap("OperatingNext");
			Game.Tap("OperatingNext");
			Assert.Contains("text OperatingPage3:", Game.Screen);
			Assert.DoesNotContain("button OperatingNext", Game.Screen);
			Game.Tap("OperatingStart");
			Assert.DoesNotContain("Operating", Game.Screen);
			float last = 0f;
			// Runs up to 2400 frames, until the quest stops; the last reading is the time it ended
			// at, 32 seconds within 0.1.
			for (int i = 0; i < 2400 && QuestManager.running; i++)
			{
				last = TimeManager.Instance.Timer.Second;
				Engine.Frame();
			}
			Assert.InRange(last, 31.9f, 32.1f);
			Game.Wait(() => Engine.ActiveScene == "Home");
		}

		[Fact]
		public void TheHudShowsTimeLevelGoldBannerMessagesAndTheLog()
		{
			Quest(null, () => Game.Frames(2));
			Assert.Contains("text BattleMessage: スライム があらわれた", Game.Screen);
			Assert.Contains("text PlayerLevel: 1", Game.Screen);
			Assert.Contains("text PickUpMoney: 0", Game.Screen);
			Assert.Contains("text QuestLevel: 1", Game.Screen);
			// The time shows 30 to 39 seconds with two decimals.
			Assert.Matches("text Time: 3[0-9]\\.[0-9]{2}", Game.Screen);
			Debug.LogWarning("ゆうしゃは　ねむっている");
			// A warning log is shown in the on-screen log with a yellow "[!]" prefix.
			Assert.Contains("log <color=yellow>[!]</color> ゆうしゃは　ねむっている", Game.Screen);
			Manager.quest.Next();
			Game.Frames(1);
			Assert.Contains("text QuestLevelBanner: Quest 2", Game.Screen);
		}

		[Fact]
		public void FairiesFollowTheWeaponAndFireHomingBullets()
		{
			Quest(() => SecurePrefs.SetInt(OptionFollow.KEY_OPTION_FOLLOW, 2));
			// Two follow levels give two fairies.
			Assert.Equal(2, Engine.AllObjects().Count(o => o.GetComponent<Option>() != null));
			var enemy = Manager.Enemys[0];
			for (int i = 0; i < 120; i++)
			{
				Point(enemy, (float)Math.Sin(i * 0.7) * 8f, 0f);
				Engine.Frame();
			}
			// The fairies fire while the finger sweeps across the enemy.
			Assert.True(Engine.AllObjects().Count(o => o.GetComponent<HomingBullet>() != null) > 0);
		}

		[Fact]
		public void EnemiesCountDownAttackToStunAndHealTheWeakest()
		{
			// AchieveLevel 2 gives a wave with a golem in it.
			Quest(() => SecurePrefs.SetInt("AchieveLevel", 2));
			var golem = Standing.First(e => e.Name.StartsWith("ゴーレム"));
			Assert.Contains("text AttackCount:", Game.Screen);
			for (int i = 0; i < 300 && golem.PixelManager.MetalCount == 0; i++)
			{
				Point(golem);
				Engine.Frame();
			}
			Release();
			Assert.True(golem.PixelManager.MetalCount > 0);
			Game.Until(() => GameObject.Find("Stun") != null, 600);
			Game.Frames(1);
			// The stun shakes the camera, so its rotation differs from identity.
			Assert.NotEqual(Quaternion.identity, Camera.main.transform.rotation);
			Game.Until(() => GameObject.Find("Healing") != null, 600);
			int last = golem.PixelManager.MetalCount;
			// The lambda keeps the previous count in last and is true once the metal on the golem
			// shrinks between frames, that is, once the heal has removed some of it.
			Game.Until(() =>
			{
				bool healed = golem.PixelManager.MetalCount < last;
				last = golem.PixelManager.MetalCount;
				return healed;
			}, 120);
		}

		[Fact]
		public void SwipingToTheEdgeOrTappingAPanelSwitchesTheTarget()
		{
			// Boxes are turned off so the three standing enemies are the only targets, in slot
			// order.
			Quest(() => SecurePrefs.SetInt("AchieveLevel", 2), () => Manager.quest.Current.treasureBoxPercent = 0);
			var enemies = Standing;
			Point(enemies[0]);
			Game.Until(() => LockOnManager.Instance.IsZoom);
			Assert.Same(enemies[0], LockOnManager.Instance.detection.TargetEnemy);
			// Swiping right to the screen's edge moves the target to the next enemy; on the last
			// enemy it stays.
			Swipe(500, 740);
			Assert.Same(enemies[1], LockOnManager.Instance.detection.TargetEnemy);
			Release();
			Game.Frames(60);
			Game.Tap("EnemyButton 3");
			Assert.Same(enemies[2], LockOnManager.Instance.detection.TargetEnemy);
			Swipe(500, 740);
			Assert.Same(enemies[2], LockOnManager.Instance.detection.TargetEnemy);
			Release();
			Game.Tap("EnemyButton 1");
			// Swiping left to the edge from the first enemy keeps the first one.
			Swipe(250, 10);
			Assert.Same(enemies[0], LockOnManager.Instance.detection.TargetEnemy);
		}

		/// <summary>
		/// The finger held and moved sideways from one x to another.
		/// </summary>
		private static void Swipe(int from, int to)
		{
			// Steps of 20 pixels, so to - from must be a multiple of 20 or x passes to and never
			// equals it; the 240-pixel swipes used here take 12 frames.
			for (int x = from; x != to; x += Math.Sign(to - from) * 20)
			{
				Input.SetPointer(true, x, Input.mousePosition.y);
				Engine.Frame();
			}
		}

		[Fact]
		public void EveryTenthLevelABossEntersAndItsDefeatIsRecorded()
		{
			Quest(() =>
			{
				// Starting at level 8, one cleared wave reaches level 9, where a boss enters;
				// power 120 makes painting quick.
				SecurePrefs.SetInt("AchieveLevel", 8);
				SecurePrefs.SetInt(Power.KEY_POWER_LEVEL, 120);
			});
			ClearWave();
			Game.Until(() => Manager.quest.Level == 9);
			float paused = TimeManager.Instance.Timer.Second;
			Game.Frames(120);
			// The timer is paused while the boss enters.
			Assert.Equal(paused, TimeManager.Instance.Timer.Second);
			Game.Until(() => Manager.Enemys[0].isActiveAndEnabled && Manager.Enemys[0].IsBoss, 400);
			// The boss's first appearance records ContactLevel 9, and its defeat records
			// CrushLevel 9.
			Assert.Equal(9, SecurePrefs.GetInt("ContactLevel"));
			Game.Until(() => Game.Screen.Contains("わたしが　おうのなかの　ゆうしゃだ。"), 300);
			var minion = Standing.Single(e => !e.IsBoss);
			PaintUntilDown(Standing.Single(e => e.IsBoss));
			Release();
			Game.Until(() => !LockOnManager.Instance.IsAction);
			Assert.Equal(9, SecurePrefs.GetInt("CrushLevel"));
			Point(minion);
			Game.Until(() => LockOnManager.Instance.IsZoom);
			Game.Frames(10);
			// Once the finger is on the minion, the camera centres on it, to one decimal place.
			Assert.Equal(minion.CenterPosition.x, Camera.main.transform.position.x, 1);
			ClearWave();
		}

		[Fact]
		public void AfterTheLastBossHomeLeadsToTheEndingWhereTheHeroFallsWithTheCredits()
		{
			Game.Home();
			SecurePrefs.SetInt("CrushLevel", 349);
			// Writes 0 under the full type name of every type whose name starts with CrushBoss.
			foreach (var seen in typeof(Metal.Event.Tutorial.Base).Assembly.GetTypes().Where(t => t.Name.StartsWith("CrushBoss")))
			{
				SecurePrefs.SetInt(seen.ToString(), 0);
			}
			SecurePrefs.SetInt("AchieveLevel", 345);
			SecurePrefs.SetInt(Power.KEY_POWER_LEVEL, 150);
			Game.Tap("Quest");
			Game.Wait(() => Engine.ActiveScene == "Ending" && Manager != null && !Metal.Scene.TransitionManager.Instance.IsFade);
			var hero = Manager.Enemys[0];
			// The hero's texture has to load before it can be painted.
			Game.Until(() => hero.PixelManager.texture != null && hero.isActiveAndEnabled && !hero.IsAdvent, 400);
			Assert.Equal("ゆうしゃ", hero.Name);
			Assert.Contains("text EnemyName: ゆうしゃ", Game.Screen);
			bool credits = false;
			for (int i = 0; i < 3000 && !SecurePrefs.HasKey("CrushHero"); i++)
			{
				Point(hero, (float)Math.Sin(i * 0.7) * 10f, (float)Math.Cos(i * 0.5) * 10f);
				Engine.Frame();
				// The credits text is only on screen for part of the fight, so any frame that
				// shows it counts.
				credits |= Game.Screen.Contains("スタッフロール");
			}
			Release();
			Assert.True(credits);
			Assert.True(SecurePrefs.HasKey("CrushHero"));
			Game.Until(() => Game.Screen.Contains("text ResultGold:"), 1500);
			Game.Frames(200);
			// Tapping the result returns to Home, which shows the hero's letter.
			Commands.Run("tap 375 600", Game.Frames);
			Game.Wait(() => Engine.ActiveScene == "Home" && Game.Screen.Contains("みごとにまおうと"));
		}
	
		[Fact]
		public void TheBrushTakesItsWidthFromScaleXAndItsHeightFromScaleY()
		{
			Quest(() => SecurePrefs.SetInt(Size.KEY_SIZE_LEVEL, 10));
			var scale = GameObject.Find("BrushReticle").transform.localScale;
			// Size level 10 scales the brush's width and height by two different functions.
			Assert.Equal(WeaponParameter.GetScaleX(10), scale.x);
			Assert.Equal(WeaponParameter.GetScaleY(10), scale.y);
			Assert.NotEqual(scale.x, scale.y);
		}

		[Fact]
		public void EachTreasureBoxPaysOnlyTheGoldOfItsOwnWave()
		{
			Quest(null, () =>
			{
				foreach (var party in Manager.quest.Partys)
				{
					party.treasureBoxPercent = 100;
				}
			});
			// The treasure box sits in the slot right after the enemy slots.
			var box = Manager.Enemys[Battle.Slots];
			Assert.True(box.isActiveAndEnabled);
			ClearWave();
			Game.Until(() => Manager.quest.Level == 1 && box.isActiveAndEnabled && Standing.Length == 2 && !Standing.Any(e => e.IsAdvent));
			int gold = Standing.Sum(e => e.Money);
			int before = Metal.Player.Player.Instance.PickUpMoney;
			// The finger taps the box when it is the target; otherwise it sweeps from x = 600 to
			// 740 at y = 667 to move the target onto the box. At most 900 frames.
			for (int i = 0; i < 900 && !TreasureBox.IsOpen(box); i++)
			{
				if (LockOnManager.Instance.detection.TargetEnemy == box)
				{
					Point(box);
				}
				else
				{
					Input.SetPointer(true, 600 + (i % 8) * 20, 667);
				}
				Engine.Frame();
			}
			Assert.True(TreasureBox.IsOpen(box));
			int paid = Metal.Player.Player.Instance.PickUpMoney - before;
			// The box pays 105% to 125% of this wave's enemy gold, for example 210 to 250 for a
			// wave worth 200.
			Assert.InRange(paid, (int)(gold * 1.05f), (int)(gold * 1.25f));
			Point(box);
			Game.Frames(30);
			// Pointing at the opened box again pays nothing more.
			Assert.Equal(before + paid, Metal.Player.Player.Instance.PickUpMoney);
			Game.Until(() => !box.gameObject.activeSelf, 200);
		}
	}
}
