/*
 * Singleton that fades the screen to a colour, loads a scene, and fades back. OnGUI draws a
 * full-screen texture at the current alpha. Input through the current event system is disabled for
 * the whole fade. Calling Fade while a fade runs stops the old coroutine and starts a new one from
 * the current alpha.
 */
namespace Metal.Scene
{
	using System.Collections;
	using Metal.Gui;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class TransitionManager : SingletonBehaviour<TransitionManager>
	{
		[SerializeField]
		private Texture2D fadeTexture;

		private Color fadeColor = Color.black;

		private Rect fadeTextureRect { get { return new Rect(0.0f, 0.0f, Screen.width, Screen.height); } }

		private float fadeAlpha = 0.0f;

		private bool isFade = false;

		private Coroutine coroutine;

		public bool IsFade
		{
			get
			{
				return this.isFade;
			}
		}

		private void Awake()
		{
			// The singleton setter keeps the first manager across scene loads and destroys later
			// duplicates.
			SingletonBehaviour<TransitionManager>.Instance = this;

			if (this.fadeTexture == null)
			{
				this.fadeTexture = new Texture2D(32, 32, TextureFormat.ARGB32, false);
			}
		}

		private void OnGUI()
		{
			if (!this.isFade)
			{
				return;
			}

			this.fadeColor.a = this.fadeAlpha;
			GUI.color = this.fadeColor;
			GUI.DrawTexture(this.fadeTextureRect, this.fadeTexture);
		}

		public void Fade(string scene, float second)
		{
			// fadeAlpha is not reset, so the new coroutine resumes from the current opacity. The
			// event system stays disabled until the new coroutine finishes.
			if (this.isFade)
			{
				this.StopCoroutine(this.coroutine);
			}

			this.coroutine = this.StartCoroutine(this.FadeCoroutine(scene, second, second));
		}

		public void Fade(string scene, float fadeOutSecond, float fadeInSecond)
		{
			if (this.isFade)
			{
				this.StopCoroutine(this.coroutine);
			}

			this.coroutine = this.StartCoroutine(this.FadeCoroutine(scene, fadeOutSecond, fadeInSecond));
		}

		private IEnumerator FadeCoroutine(string scene, float fadeOutSecond, float fadeInSecond)
		{
			this.isFade = true;

			if (SingletonBehaviour<EventSystemManager>.Instance.current != null)
			{
				SingletonBehaviour<EventSystemManager>.Instance.current.enabled = false;
			}

			while (this.isFade)
			{
				// Lerp clamps its third argument to 0..1, so each frame adds
				// deltaTime/fadeOutSecond. A 1-second fade at 60 fps takes about 60 frames. A time
				// of 0 gives an infinite ratio, clamped to 1, so the fade completes in one frame.
				this.fadeAlpha += Mathf.Lerp(0.0f, 1.0f, Time.deltaTime / fadeOutSecond);

				if (this.fadeAlpha >= 1.0f)
				{
					break;
				}

				yield return null;
			}

			// A single-mode load replaces the open scenes. This manager survives because the
			// singleton setter marked it DontDestroyOnLoad.
			SceneManager.LoadScene(scene);

			while (this.isFade)
			{
				this.fadeAlpha -= Mathf.Lerp(0.0f, 1.0f, Time.deltaTime / fadeInSecond);

				if (this.fadeAlpha <= 0.0f)
				{
					break;
				}

				yield return null;
			}

			if (SingletonBehaviour<EventSystemManager>.Instance.current != null)
			{
				SingletonBehaviour<EventSystemManager>.Instance.current.enabled = true;
			}

			// Cleared only after input is re-enabled, so IsFade stays true for the whole fade-out,
			// load and fade-in.
			this.isFade = false;
		}
	}
}
