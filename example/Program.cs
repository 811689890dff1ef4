using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. Builds the scene, runs frames at 60 per second and reads one command a
/// line from standard input; the game's log is printed as it comes. End of input quits.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Scene scene = Scene.Build();
		scene.Wait(0.5f);
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			try
			{
				Console.Write(scene.Command(line));
			}
			catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is ArgumentException)
			{
				Console.WriteLine("? " + exception.Message);
			}
		}
		if (EngineHost.QuitRequested)
		{
			Console.WriteLine("Application quit");
		}
	}

	public static float Number(string _text)
	{
		return float.Parse(_text, CultureInfo.InvariantCulture);
	}
}
