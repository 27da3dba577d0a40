/*
 * Builds the first scene out of plain objects: a camera, an event system, the audio, transition,
 * player and Tapjoy objects, and a canvas whose logo, start button and dialog are handed to a
 * TitleManager. Sound turns each clip name into an AudioSource prefab, and those prefabs fill the
 * AudioManager's audioSources. One CheckMasterFile component is shared, because the TitleManager
 * and the DownloadMasterFile both get the same instance.
 */
using System.Linq;
using Metal.Audio;
using Metal.Gui;
using Metal.Network.Server;
using Metal.Scene;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Metal.Host.Scenes
{
	/// <summary>
	/// The first scene: what lives from here on (sound, fades, the player) and the start button.
	/// </summary>
	public static class Title
	{
		/// <summary>
		/// Sound loops a clip only when its exact name is in this array.
		/// </summary>
		private static readonly string[] music = { "bgm_btl_01", "bgm_btl_boss_01", "bgm_home_01", "bgm_title_01" };

		private static readonly string[] sounds =
		{
			"jingle_btl_boss_app_01", "jingle_btl_boss_mid_app_01", "jingle_lv_up_01", "jingle_quest_clear_01",
			"se_btl_alert", "se_btl_attack_hit_01", "se_btl_attack_shoot_01", "se_btl_boss_dead_01", "se_btl_cam_in_01",
			"se_btl_cam_lock_change_01", "se_btl_coin_get_01", "se_btl_ene_attack_blow_01", "se_btl_ene_attack_blow_02",
			"se_btl_ene_attack_cry_01", "se_btl_ene_dead_01", "se_btl_ene_freeze_01", "se_btl_ene_freeze_all_01",
			"se_btl_ene_heel_01", "se_btl_sword_sla_mighty_01", "se_btl_sword_sla_normal_01", "se_btl_treasure_open_01",
			"se_coin_get_01", "se_text_scroll_01", "se_ui_button_def_01", "se_ui_button_quest_start_01", "se_ui_button_wpn_lv_up_01",
		};

		/// <summary>
		/// One AudioSource prefab per sound: music loops, jingles last two seconds, effects half one.
		/// </summary>
		public static GameObject Sound(string name)
		{
			return Engine.Prefab(name, prefab =>
			{
				var source = prefab.AddComponent<AudioSource>();
				source.loop = music.Contains(name);
				// Music falls to 0.5 as well: bgm_title_01 loops and gets 0.5, while
				// jingle_lv_up_01 gets 2.
				source.length = name.StartsWith("jingle") ? 2f : 0.5f;
			});
		}

		/// <summary>
		/// Every scene holds one; the first one lives on, later ones destroy themselves.
		/// </summary>
		public static void EventSystem()
		{
			var events = Editor.Add<EventSystem>("EventSystem");
			events.gameObject.AddComponent<EventSystemManager>().Set("eventSystem", events);
		}

		public static void Build()
		{
			Editor.Add<Camera>("Main Camera");
			EventSystem();
			// Concat keeps the order, so the 4 music prefabs come first and the 26 sounds follow,
			// 30 in all.
			Editor.Add<AudioManager>("AudioManager").Set("audioSources", music.Concat(sounds).Select(Sound).ToArray());
			Editor.Add<TransitionManager>("TransitionManager");
			Editor.Add<Player.Player>("Player");
			Editor.Add<TapjoyUnityInit>("TapjoyUnity");
			var canvas = Editor.Canvas("TitleCanvas");
			var manager = Editor.Add<TitleManager>("TitleManager");
			// Held in a local so that the same component reaches both the TitleManager and the
			// DownloadMasterFile below.
			var check = manager.gameObject.AddComponent<CheckMasterFile>();
			manager.Set("animator", Editor.Add<Animator>("Logo", canvas))
				.Set("startButton", Editor.Button("Start", canvas, "スタート"))
				.Set("playerId", manager.gameObject.AddComponent<RequestPlayerId>())
				.Set("checkFile", check)
				.Set("download", manager.gameObject.AddComponent<DownloadMasterFile>().Set("checkFile", check))
				.Set("dialog", Editor.Dialog(canvas));
		}
	}
}
