using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metal.Tests
{
	/// <summary>
	/// A new install of the game in a fresh config folder, and the frames it runs.
	/// </summary>
	public static class Game
	{
		public static void NewInstall()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "metal-" + Guid.NewGuid()));
			Engine.Reset();
		}

		/// <summary>
		/// Quit and start again on the same install.
		/// </summary>
		public static void Restart()
		{
			Engine.Quit();
			Engine.Reset();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Engine.Frame();
			}
		}

		/// <summary>
		/// Runs frames until the condition holds; fails after max frames.
		/// </summary>
		public static void Until(Func<bool> condition, int max = 3000)
		{
			for (int i = 0; i < max && !condition(); i++)
			{
				Engine.Frame();
				if (i % 10 == 0)
				{
					System.Threading.Thread.Sleep(1);
				}
			}
			Assert.True(condition(), "condition not reached in " + max + " frames");
		}
	}
}
