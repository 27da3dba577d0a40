/*
 * Singleton that counts a Timer down one frame per Update unless paused. Timer stores the
 * remaining time as whole frames at 60 per second.
 */
namespace Metal.Time
{
	using UnityEngine;

	public class TimeManager : SingletonBehaviour<TimeManager>
	{
		[SerializeField]
		private Timer timer;

		private bool isPause = false;

		public static readonly float LIMIT = 40f;

		public Timer Timer
		{
			get
			{
				return this.timer;
			}
		}

		private void Awake()
		{
			Instance = this;
			this.timer = new Timer(LIMIT);
		}

		private void Update()
		{
			if (this.isPause)
			{
				return;
			}

			// Counts rendered frames, not real time, so at 30 fps a 40-second timer takes about 80
			// seconds.
			this.timer.CountDown();
		}

		public void Pause()
		{
			this.isPause = true;
		}

		public void Resume()
		{
			this.isPause = false;
		}

		/// <summary>
		/// Replaces the timer with 0.01 s. floor(0.01×60) is 0 frames, so IsStop is true at once
		/// while SetSecond reads 0.01.
		/// </summary>
		public void End()
		{
			this.timer = new Timer(0.01f);
		}
	}

	[System.Serializable]
	public class Timer
	{
		[SerializeField]
		private int frame;

		public Timer(float second = 0.0f)
		{
			// A 40-second limit gives floor(2400) = 2400 frames, and Second reads 2400/60 = 40.
			this.frame = Mathf.FloorToInt(second * 60.0f);
			this.SetSecond = second;
		}

		public float Second
		{
			get
			{
				return this.frame / 60.0f;
			}
		}

		public bool IsStop
		{
			get
			{
				return this.frame <= 0;
			}
		}

		public float SetSecond
		{
			get;
			private set;
		}

		public void CountDown()
		{
			if (!this.IsStop)
			{
				--this.frame;
			}
		}

		public void Charge(float second)
		{
			this.frame += Mathf.FloorToInt(second * 60.0f);
		}

		public void Consume(float second)
		{
			// No floor is applied here, so frame can go below zero. IsStop treats any value of 0
			// or less as stopped.
			this.frame -= Mathf.FloorToInt(second * 60.0f);
		}
	}
}
