using System;
using System.Linq;
using Metal.Enemys;
using Metal.Gui;
using Metal.Gui.Home.Shop.Items;
using Metal.Host;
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
		private readonly GameServer.Server server = Game.StartServer();

		public void Dispose()
		{
			server.Stop();
		}

		private static string Screen
		{
			get { return Commands.Screen().Replace("\r", string.Empty); }
		}

		private static QuestManager Manager
		{
			get { return QuestManager.Instance; }
		}

		/// <summary>
		/// From Home (saved values set first) through the Quest button into the battle.
		/// </summary>
		private static void Quest(Action saved = null)
		{
			Game.Home();
			if (saved != null)
			{
				saved();
			}
			Assert.True(Commands.Click("Quest"));
			Game.Wait(() => Engine.ActiveScene == "Master" && !Metal.Scene.TransitionManager.Instance.IsFade && Manager != null);
			Game.Frames(30);
		}

		/// <summary>
		/// The finger where the brush, six units above it, lands on the enemy's middle.
		/// </summary>
		private static void Point(Enemy enemy, float dx = 0f, float dy = 0f)
		{
			var middle = enemy.transform.position + new Vector3(dx, enemy.PixelManager.Height / 2f + dy - 6f, 0f);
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
				Point(enemy, (float)Math.Sin(i * 0.7) * 8f, (float)Math.Cos(i * 0.5) * 8f);
				Engine.Frame();
			}
			Assert.False(enemy.gameObject.activeSelf, enemy.Name + " still stands");
		}

		private static void Release()
		{
			Input.SetPointer(false, Input.mousePosition.x, Input.mousePosition.y);
			Engine.Frame();
		}

		[Fact]
		public void AQuestLocksOnFreezesEnemiesEarnsAndEndsWithTheResult()
		{
			Quest();
			var enemy = Manager.Enemys[0];
			Assert.Contains("text EnemyName: " + enemy.Name, Screen);
			Point(enemy);
			Game.Frames(30);
			Assert.True(LockOnManager.Instance.IsZoom);
			Assert.Same(enemy, LockOnManager.Instance.detection.TargetEnemy);
			Assert.True(Camera.main.transform.position.z > -460f + 300f);
			Game.Frames(30);
			Assert.True(enemy.PixelManager.MetalCount > 0);
			Assert.True(enemy.Life < enemy.Health);
			PaintUntilDown(enemy);
			Release();
			Assert.True(enemy.Life / enemy.Health <= enemy.DieHealthRatio);
			Assert.True(Metal.Player.Player.Instance.PickUpMoney > 0);
			Game.Until(() => Manager.quest.Level == 1 && Manager.Enemys[0].isActiveAndEnabled);
			Assert.Equal(1, Metal.Player.Player.Instance.ArrivalFloor);
			Assert.Equal(2, Manager.Enemys.Count(e => e.isActiveAndEnabled && !(e is TreasureBox)));
			Game.Until(() => Screen.Contains("text ResultGold: " + Metal.Player.Player.Instance.PickUpMoney.ToString("N0")), 2600);
			Assert.Contains("text ResultQuest: 2", Screen);
			Commands.Run("tap 375 600", Game.Frames);
			Game.Wait(() => Engine.ActiveScene == "Home");
		}
	}
}
