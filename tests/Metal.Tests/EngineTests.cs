/*
 * Checks three player-loop rules through the game's own classes: a music fade, a quest timer that
 * pauses, and a singleton that keeps its first instance. Each test builds a scene through Scene,
 * then steps it with Game.Frames, and xUnit calls Dispose after each test to fail it on any error
 * the engine logged.
 */
using Metal.Audio;
using Metal.Gui;
using Metal.Host;
using Metal.Security;
using Metal.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Metal.Tests
{
	/// <summary>
	/// The rules of the player loop that the game's scripts rest on, through the game's classes.
	/// </summary>
	public class EngineTests : System.IDisposable
	{
		public void Dispose()
		{
			Assert.Empty(Engine.Errors);
		}

		private static AudioSource Sound(GameObject prefab)
		{
			var source = prefab.AddComponent<AudioSource>();
			source.loop = true;
			return source;
		}

		/// <summary>
		/// Starts from a fresh install, so state from an earlier test does not carry over, then
		/// registers build as the scene named Test and loads it.
		/// </summary>
		private static void Scene(System.Action build)
		{
			Game.NewInstall();
			Engine.RegisterScene("Test", build);
			Engine.Start("Test");
		}

		[Fact]
		public void StopMusicFadesTheTrackOverItsFramesAndStopsIt()
		{
			Scene(() => Editor.Add<AudioManager>("AudioManager").Set("audioSources", new[] { Engine.Prefab("bgm_home_01", p => Sound(p)) }));
			var audio = AudioManager.Instance;
			var source = audio.GetComponentInChildren<AudioSource>();
			audio.PlayMusic("bgm_home_01");
			audio.StopMusic(30);
			Game.Frames(15);
			// Fifteen of the thirty fade frames have passed, so the track is halfway down and
			// still counts as playing.
			Assert.InRange(source.volume, 0.4f, 0.5f);
			Assert.True(audio.Playing("bgm_home_01"));
			Game.Frames(15);
			Assert.Equal(0f, source.volume);
			Assert.False(audio.Playing("bgm_home_01"));
		}

		[Fact]
		public void TheQuestTimerRunsOutAfter2400FramesAndStopsWhilePaused()
		{
			Scene(() => Editor.Add<TimeManager>("TimeManager"));
			var time = TimeManager.Instance;
			Game.Frames(1200);
			time.Pause();
			Game.Frames(600);
			// The 1200 running frames of 1/60 s each add up to 20 s, and the 600 paused frames add
			// nothing.
			Assert.Equal(20f, time.Timer.Second, 2);
			time.Resume();
			// This brings the running frames to 2399, one short of 2400; the next frame makes the
			// timer stop.
			Game.Frames(1199);
			Assert.False(time.Timer.IsStop);
			Game.Frames(1);
			Assert.True(time.Timer.IsStop);
		}

		[Fact]
		public void ASingletonKeepsTheFirstInstanceAndDestroysASecond()
		{
			Scene(() =>
			{
				Editor.Add<EventSystemManager>("First");
				Editor.Add<EventSystemManager>("Second");
			});
			Game.Frames(1);
			Assert.Equal("First", EventSystemManager.Instance.name);
			Assert.Null(GameObject.Find("Second"));
		}
	}
}
