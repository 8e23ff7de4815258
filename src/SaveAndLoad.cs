/*
 * Saves and reads whole text files by name in the app's personal folder. LoadText returns an empty
 * string when the file does not exist.
 */
using System;
using System.IO;

namespace Minecolony
{
	public class SaveAndLoad
	{
		public void SaveText(string filename, string text)
		{
			string storagePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(storagePath, filename);
			// WriteAllText replaces any earlier content.
			File.WriteAllText(filePath, text);
		}

		public string LoadText(string filename)
		{
			string storagePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(storagePath, filename);

			if(File.Exists(filePath))
			{
				return File.ReadAllText(filePath);
			}
			else
			{
				return "";
			}
		}
	}
}
