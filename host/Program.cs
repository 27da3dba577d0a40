using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Metal.Host.Scenes;
using UnityEngine;

namespace Metal.Host
{
	/// <summary>
	/// Stands in for the Unity player: registers the scenes, loads Title, runs 60 frames a second
	/// and reads the commands on standard input until quit or its end.
	/// </summary>
	public static class Program
	{
		public static void RegisterScenes()
		{
			Engine.RegisterScene("Title", Title.Build);
			Engine.RegisterScene("Home", Home.Build);
			Engine.RegisterScene("Master", Battle.Master);
			Engine.RegisterScene("Quest", Battle.Quest);
			Engine.RegisterScene("Gui", Battle.Gui);
			Engine.RegisterScene("Ending", Battle.Ending);
			Engine.RegisterScene("EndingGui", Battle.Gui);
		}

		public static void Main(string[] args)
		{
			RegisterScenes();
			Engine.Start("Title");
			var lines = new BlockingCollection<string>();
			// Console.ReadLine blocks, so a background thread reads input while frames keep
			// running. The process can end while that thread still waits.
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					lines.Add(line);
				}
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			var clock = Stopwatch.StartNew();
			long frame = 0;
			Action<int> frames = count =>
			{
				for (int i = 0; i < count; i++)
				{
					Engine.Frame();
					frame++;
					// This is how early the frame is on a fixed 60 Hz schedule from the start,
					// e.g. frame 3 is due at 50 ms. Late frames don't sleep, so they run back to
					// back until caught up.
					int ahead = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
					if (ahead > 0)
					{
						Thread.Sleep(ahead);
					}
				}
			};
			frames(1);
			// The loop stops once input has ended and every line has been taken, or when a command
			// returns false.
			while (!lines.IsCompleted)
			{
				string line;
				if (lines.TryTake(out line))
				{
					if (!Commands.Run(line, frames))
					{
						break;
					}
				}
				else
				{
					frames(1);
				}
			}
			Engine.Quit();
		}
	}
}
