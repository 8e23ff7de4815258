// The host program: starts the game as Android would and reads commands from standard input, one
// a line, until quit or the end of input.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Minecolony.Example
{
	public static class Program
	{
		const string Usage = "commands: wait S | tap X Y | press X Y [X2 Y2] | move X Y [X2 Y2] | release | back | pause | resume | screen | quit";

		public static int Main(string[] args)
		{
			var host = new Host { RealTime = true };
			host.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				if (words[0] == "quit" && words.Length == 1)
				{
					break;
				}
				if (!Run(host, words))
				{
					Console.Error.WriteLine(Usage);
				}
			}
			host.Stop();
			return 0;
		}

		/// <summary>
		/// Every word after the command must parse as a number in the invariant culture, so "1.5"
		/// is read and "1,5" rejects the whole line before any host call. The method gives false
		/// for an unknown command or a wrong count of numbers: "tap 3" has one number and fails,
		/// and so does "quit 1".
		/// </summary>
		static bool Run(Host host, string[] words)
		{
			var numbers = new List<float>();
			for (int i = 1; i < words.Length; i++)
			{
				float n;
				if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n))
				{
					return false;
				}
				numbers.Add(n);
			}
			int count = numbers.Count;
			switch (words[0])
			{
				case "wait":
					if (count != 1) return false;
					host.Wait(numbers[0]);
					return true;
				case "tap":
					if (count != 2) return false;
					host.Tap(numbers[0], numbers[1]);
					return true;
				case "press":
				case "move":
					if (count != 2 && count != 4) return false;
					// Numbers pair up in order as (x, y): "press 10 20" gives one point, and
					// "press 10 20 30 40" gives two, (10, 20) and (30, 40).
					var points = new (float x, float y)[count / 2];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = (numbers[2 * i], numbers[2 * i + 1]);
					}
					if (words[0] == "press")
					{
						host.Press(points);
					}
					else
					{
						host.Move(points);
					}
					return true;
			}
			// Only commands without numbers are left, so a number on any of them makes the line
			// invalid.
			if (count != 0)
			{
				return false;
			}
			switch (words[0])
			{
				case "release": host.Release(); return true;
				case "back": host.Back(); return true;
				case "pause": host.Pause(); return true;
				case "resume": host.Resume(); return true;
				case "screen": Console.Write(host.Screen()); return true;
			}
			return false;
		}
	}
}
