using System;
using System.Linq;
using System.Reflection;
using Metal.Animation;
using Metal.Ad;
using Metal.Enemys;
using Metal.Enemys.Pixel;
using Metal.Event.EventListener;
using Metal.Event.Tutorial;
using Metal.Gui;
using Metal.Gui.Battle;
using Metal.Hero;
using Metal.Player;
using Metal.Quest;
using Metal.Resource;
using Metal.Scene;
using Metal.Time;
using Metal.Witch;
using Metal.Zoom;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Metal.Host.Scenes
{
	/// <summary>
	/// The battle: Master loads Quest and Gui; Ending holds the same battle with the ending's
	/// manager and loads EndingGui.
	/// </summary>
	public static class Battle
	{
		/// <summary>
		/// Enemy slots: five enemies, then the treasure box.
		/// </summary>
		public const int Slots = 5;

		public static void Master()
		{
			Title.EventSystem();
			Editor.Add<MasterScene>("MasterScene");
		}

		public static void Quest()
		{
			Build<QuestManager>();
		}

		public static void Ending()
		{
			Build<EndingQuestManager>();
		}

		/// <summary>
		/// A blank opaque placeholder for art the code names but nothing holds.
		/// </summary>
		private static Texture2D Blank(string name, int size)
		{
			var texture = new Texture2D(size, size) { name = name };
			// SetPixels needs exactly width × height colors, 576 for the 24-pixel boxes.
			texture.SetPixels(Enumerable.Repeat(Color.white, size * size).ToArray());
			return texture;
		}

		/// <summary>
		/// An effect that plays its animation once, then hides itself for reuse.
		/// </summary>
		private static GameObject Effect(string name)
		{
			return Engine.Prefab(name, prefab =>
			{
				prefab.AddComponent<Animator>();
				prefab.AddComponent<AnimationDestroyer>();
			});
		}

		private static GameObject Particles(string name)
		{
			return Engine.Prefab(name, prefab => prefab.AddComponent<ParticleSystem>());
		}

		private static ObjectPool Pool(GameObject owner, GameObject prefab)
		{
			return owner.AddComponent<ObjectPool>().Set("prefab", prefab);
		}

		/// <summary>
		/// Background layers: (material, ratio range) of Background's private FadeMaterial.
		/// </summary>
		private static Array Layers(params float[][] ranges)
		{
			// FadeMaterial is private, so reflection builds it. If it, Range or their fields are
			// renamed, a lookup gives null and the build fails with an exception.
			var type = typeof(Background).GetNestedType("FadeMaterial", BindingFlags.NonPublic);
			// GetNestedType without flags finds public types only, so Range must stay public
			// inside FadeMaterial.
			var range = type.GetNestedType("Range");
			var layers = Array.CreateInstance(type, ranges.Length);
			for (int i = 0; i < ranges.Length; i++)
			{
				object layer = Activator.CreateInstance(type);
				object ratio = Activator.CreateInstance(range);
				// min and max are set before ratio is stored in the layer, and the layer is filled
				// before it goes into the array. If these are structs, each store copies the box,
				// so later changes would be lost.
				range.GetField("min").SetValue(ratio, ranges[i][0]);
				range.GetField("max").SetValue(ratio, ranges[i][1]);
				type.GetField("material").SetValue(layer, new Material { name = "Background" + i });
				type.GetField("ratio").SetValue(layer, ratio);
				layers.SetValue(layer, i);
			}
			return layers;
		}

		private static void Build<T>() where T : QuestManager
		{
			Title.EventSystem();
			var camera = Editor.Add<Camera>("Main Camera");
			camera.transform.position = new Vector3(0f, 12f, -460f);
			var shaker = camera.gameObject.AddComponent<CameraShaker>();
			Editor.Add<TimeManager>("TimeManager");
			Editor.Add<TouchEventListener>("TouchEventListener");
			Editor.Add<QuestAdViewer>("QuestAdViewer");

			var background = Editor.Add<Background>("Background");
			background.gameObject.AddComponent<MeshRenderer>();
			background.Set("materials", Layers(new[] { 1f, 0f }, new[] { 0f, 1f }))
				.Set("backgroundPrefab", Engine.Prefab("BackgroundLayer", prefab => prefab.AddComponent<MeshRenderer>()))
				.Set("flashColor", Color.white).Set("damageColor", new Color(1f, 0f, 0f, 0.5f));

			var witch = Editor.Add<WitchActor>("Witch");
			witch.Set("witchAnimator", witch.gameObject.AddComponent<Animator>()).Set("witchHandAnimator", Editor.Add<Animator>("WitchHand", witch));

			var weapon = Editor.Add<Weapon>("Weapon");
			var brush = Editor.Object("Brush", weapon);
			var paint = Editor.Object("PaintReticle", weapon);
			witch.gameObject.AddComponent<BrushSizeChange>().Set("brush", brush);
			var bulletHit = Effect("BulletHit");
			var bullet = Engine.Prefab("HomingBullet", prefab => prefab.AddComponent<HomingBullet>().Set("hitEffectPrefab", bulletHit));
			var options = Enumerable.Range(0, 5).Select(i => Engine.Prefab("Option" + (i + 1), prefab =>
			{
				var option = prefab.AddComponent<Option>();
				// Home positions step 6 apart along x: Option1 at -12, then -6, 0, 6, and Option5
				// at 12. Each option has its own bullet pool on its prefab.
				option.Set("color", Color.white).Set("homePosition", new Vector3(-12f + 6f * i, -6f, 0f)).Set("pool", Pool(prefab, bullet));
			})).ToArray();
			weapon.Set("battleCamera", camera).Set("brushRaticle", Editor.Object("BrushReticle", weapon).transform).Set("paintRaticle", paint.transform)
				.Set("brush", brush.transform).Set("optionPrefabs", options).Set("background", background).Set("cameraShaker", shaker)
				.Set("witch", witch).Set("hitEffectPrefab", Effect("Hit")).Set("stunEffectPrefab", Engine.Prefab("Stun", prefab => { }));

			var detection = Editor.Add<EnemyDetection>("EnemyDetection").Set("reticle", paint);
			var lockOn = Editor.Add<LockOnManager>("LockOnManager");
			Func<string, SpriteRenderer> guide = name => Editor.Add<SpriteRenderer>(name, lockOn);
			lockOn.Set("detection", detection).Set("whereReticle", lockOn.gameObject.AddComponent<WhereReticle>().Set("reticle", paint.transform))
				.Set("battleCamera", camera).Set("rightGuide", new[] { guide("RightGuide"), guide("RightGuideWide") })
				.Set("leftGuide", new[] { guide("LeftGuide"), guide("LeftGuideWide") });

			// The manager is named after its type: QuestManager or EndingQuestManager.
			var manager = Editor.Add<T>(typeof(T).Name);
			var counter = Engine.Prefab("Counter", prefab => prefab.AddComponent<TextMesh>());
			var information = Engine.Prefab("EnemyInformation", prefab =>
			{
				prefab.AddComponent<RectTransform>();
				var info = prefab.AddComponent<EnemyInformation>();
				info.Set("lifeBar", Editor.Image("LifeBar", prefab.transform));
				Editor.Text("EnemyName", prefab.transform);
				var button = Editor.Button("EnemyButton", prefab.transform);
				info.Set("enemyButton", button);
				Editor.Object("TargetMarker", prefab.transform);
				Editor.Text("AttackCount", prefab.transform).gameObject.AddComponent<RectTransform>();
			});
			var healing = Particles("Healing");
			// A quest has six slots, enemies 0 to 4 and the box at 5. The ending has one.
			var enemies = new Enemy[typeof(T) == typeof(EndingQuestManager) ? 1 : Slots + 1];
			for (int i = 0; i < enemies.Length; i++)
			{
				// In the one-slot ending the only slot is an Enemy, never the box.
				var slot = i < Slots || enemies.Length == 1 ? Editor.Add<Enemy>("Enemy" + i) : Editor.Add<TreasureBox>("TreasureBox");
				// This is false only for the ending's single slot.
				slot.enabled = enemies.Length > 1;
				var gloss = Editor.Add<EnemyGloss>("Gloss", slot);
				gloss.Set("mesh", gloss.gameObject.AddComponent<MeshRenderer>());
				slot.Set("gloss", gloss).Set("weapon", weapon).Set("counterPrefab", counter).Set("informationPrefab", information).Set("healingEffectPrefab", healing);
				slot.gameObject.AddComponent<PixelManager>().Set("meshModifier", slot.gameObject.AddComponent<PixelMeshModifier>()).Set("gloss", gloss);
				enemies[i] = slot;
			}
			// In the ending Last() is an Enemy, so the cast gives null and the box art is skipped.
			var box = enemies.Last() as TreasureBox;
			if (box != null)
			{
				box.Set("openTexture", Blank("TreasureBoxOpen", 24)).Set("openEffectPrefab", Particles("TreasureOpen").GetComponent<ParticleSystem>());
			}
			manager.Set("background", background).Set("cameraShaker", shaker).Set("explosionPrefab", Particles("Explosion"))
				.Set("slashEffectPool", Pool(manager.gameObject, Effect("Slash"))).Set("slashStrongEffectPool", Pool(manager.gameObject, Effect("SlashStrong")))
				.Set("weapon", weapon).Set("enemyCreator", new EnemyCreator().Set("closeTexture", Blank("TreasureBoxClose", 24)))
				.Set("enemys", enemies).Set("quest", new Metal.Quest.Quest()).Set("resultDialogPrefab", ResultDialog());

			Editor.Add<HeroActor>("Hero").Set("animator", Editor.Add<Animator>("HeroBody"));
			var canvas = Editor.Canvas("QuestCanvas");
			var bar = Editor.Add<QuestProgressBar>("QuestProgressBar", canvas);
			bar.Set("witchBar", Editor.Rect("WitchBar", bar)).Set("bar", Editor.Rect("Bar", bar))
				.Set("subBossIcons", Enumerable.Range(1, 6).Select(i => Editor.Rect("SubBoss" + i, bar)).ToArray());
			// The controls guide is built for the ending too, as both managers share this builder.
			Operating();
		}

		/// <summary>
		/// The controls guide of the first quest: three pages and its buttons.
		/// </summary>
		private static void Operating()
		{
			var operating = Editor.Add<Operating>("Operating");
			var canvas = Editor.Canvas("OperatingCanvas", operating);
			canvas.enabled = false;
			var mask = Editor.Add<InputMask>("OperatingMask", canvas);
			mask.Set("finger", Editor.Rect("OperatingFinger", mask)).Set("panels", Enumerable.Range(0, 4).Select(i => Editor.Rect("OperatingPanel" + i, mask)).ToArray());
			var pages = new[] { "ゆびで　てきをおさえて　ロックオン", "おさえたまま　まほうのふでで　ぬる", "はしへ　スワイプで　つぎのてきへ" };
			var frames = pages.Select((text, i) => Editor.Text("OperatingPage" + (i + 1), canvas, text).gameObject).ToArray();
			Array.ForEach(frames, frame => frame.SetActive(false));
			operating.Set("canvas", canvas).Set("inputMask", mask).Set("message", Editor.Object("OperatingMessage", canvas))
				.Set("frames", frames)
				.Set("prevButton", Editor.Button("OperatingPrev", canvas, "まえ")).Set("nextButton", Editor.Button("OperatingNext", canvas, "つぎ"))
				.Set("startButton", Editor.Button("OperatingStart", canvas, "スタート")).Set("quitButton", Editor.Button("OperatingQuit", canvas, "とじる"));
		}

		private static GameObject ResultDialog()
		{
			return Engine.Prefab("ResultDialog", prefab =>
			{
				prefab.AddComponent<RectTransform>();
				prefab.AddComponent<Canvas>();
				var dialog = prefab.AddComponent<ResultDialog>();
				var quest = Editor.Text("ResultQuest", prefab.transform);
				dialog.Set("text", string.Empty).Set("questText", quest).Set("goldText", Editor.Text("ResultGold", prefab.transform))
					.Set("questTextAnimator", quest.gameObject.AddComponent<TypefaceAnimator>());
			});
		}

		/// <summary>
		/// The battle HUD over the quest (Gui) or over the ending (EndingGui).
		/// </summary>
		public static void Gui()
		{
			Title.EventSystem();
			var guiCamera = Editor.Add<Camera>("GuiCamera");
			var canvas = Editor.Canvas("BattleCanvas");
			canvas.gameObject.AddComponent<CanvasAdjuster>().Set("canvas", canvas).Set("guiCamera", guiCamera);
			Editor.Rect("EnemyInformationFrame", canvas);
			Editor.Add<TimeViewer>("TimeViewer", canvas).Set("audioMixer", new AudioMixer())
				.Set("timeText", Editor.Text("Time", canvas)).Set("emphasisTimeText", Editor.Text("TimeCountDown", canvas));
			Editor.Add<PlayerLevelViewer>("PlayerLevelViewer", canvas).Set("playerLevelText", Editor.Text("PlayerLevel", canvas));
			Editor.Add<PlayerMoneyViewer>("PlayerMoneyViewer", canvas).Set("playerMoneyText", Editor.Text("PickUpMoney", canvas));
			Editor.Add<QuestLevelViewer>("QuestLevelViewer", canvas).Set("questCountText", Editor.Text("QuestLevel", canvas));
			var sub = Editor.Rect("SubQuestLevel", canvas);
			Editor.Text("SubQuestLevelText", sub);
			Editor.Add<ChangeQuestLevelInfo>("ChangeQuestLevelInfo", canvas).Set("questLevelInfo", Editor.Text("QuestLevelBanner", canvas)).Set("subQuestLevelObject", sub.gameObject);
			Editor.Add<FpsViewer>("FpsViewer", canvas).Set("text", Editor.Text("Fps", canvas));
			var message = Editor.Add<MessageManager>("MessageManager");
			message.Set("battleMessage", Editor.Text("BattleMessage", message));
			Editor.Add<LogManager>("LogManager");
		}
	}
}
