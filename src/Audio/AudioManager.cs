/*
 * Singleton that owns one AudioSource instance per prefab, keyed by prefab name, and plays sounds
 * by that name, ignoring unknown names. Music keeps a single current track: starting a track fades
 * the previous one out over a number of frames. The Mute flag sets the global listener volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Metal.Audio
{
	[RequireComponent(typeof(AudioListener))]
	public class AudioManager : SingletonBehaviour<AudioManager>
	{
		//AudioSourceが貼ってあるプレハブ（SE用 / BGM用）
		[SerializeField]
		private GameObject[] audioSources;
		//サウンドのプレハブを貯めておくための辞書
		private Dictionary<string, AudioSource> dictionary;
		//現在再生中のサウンド（管理用）
		private string current;

		private bool mute;

		private void Awake()
		{
			//シングルトンオブジェクトとして他のオブジェクトから参照できるようにする
			Instance = this;

			//辞書初期化
			dictionary = new Dictionary<string, AudioSource>();
			// Dictionary.Add throws on a second prefab with the same name, so prefab names must be
			// unique.
			for (int i = 0; i < audioSources.Length; i++)
			{
				//プレハブの複製
				GameObject gameObject = Instantiate(audioSources[i]);
				//ヒエラルキーで自身の子にする
				gameObject.transform.SetParent(this.transform);
				//複製元の名前で保存して管理出来るようにしておく
				AudioSource audioSource = gameObject.GetComponent<AudioSource>();
				//辞書に登録する時のnameが混乱しないように複製前のオブジェクトの名前を使っている
				dictionary.Add(audioSources[i].name, audioSource);
			}
		}

		public bool Mute
		{
			get { return mute; }
			set
			{
				mute = value;

				if (value) { AudioListener.volume = 0; }
				else { AudioListener.volume = 1; }
			}
		}

		public bool Exist(string name) { return dictionary.ContainsKey(name); }

		// 音が再生中かを判定
		public bool Playing(string name)
		{
			if (!Exist(name)) { return false; }

			return dictionary[name].isPlaying;
		}

		// 引数nameのAudioClipを再生
		public void PlaySound(string name)
		{
			if (!Exist(name)) { return; }

			//音を再生
			dictionary[name].Play();
		}

		//音楽を再生して、以前流れていた曲を停止する
		public void PlayMusic(string name, int fade = 30)
		{
			if (!Exist(name))
			{
				return;
			}

			StopMusic(fade);

			current = name;

			dictionary[name].volume = 1;
			dictionary[name].Play();
		}

		//音楽を停止する
		public void StopMusic(int fadeOut = 30)
		{
			if (string.IsNullOrEmpty(current)) { return; }

			if (!Exist(current)) { return; }

			StartCoroutine(FadeOut(current, fadeOut));
			// Clearing current lets FadeOut see whether the same track was started again during
			// the fade.
			current = null;
		}

		private IEnumerator FadeOut(string name, float frame)
		{
			if (!Exist(name)) { yield break; }

			dictionary[name].volume = 1;

			//frame分だけ音量を少しずつ減らす
			float delta = 1 / frame;
			// The fade counts frames, not seconds: the default of 30 lowers the volume by 1/30
			// each frame. A frame value of 0 makes delta infinite, skips the loop and stops the
			// track at once.
			while (frame > 0)
			{
				dictionary[name].volume -= delta;
				frame--;
				yield return null;
				// PlayMusic of this track since the fade began keeps it playing.
				if (current == name) { yield break; }
			}
			dictionary[name].volume = 0;
			dictionary[name].Stop();
		}
	}
}
