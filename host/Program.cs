// The host example: does the Unity player's part and no more. It registers a builder for each scene the
// code loads, loads the first scene, runs frames, and reads the player's input, one event a line, answering
// with what the scene shows. Scenes are not written: each builder creates the scene's root objects with the
// game's own components, found by name in Assembly-CSharp (a component that is not in the build yet is
// reported, not faked).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data")
			{
				data = Path.GetFullPath(args[i + 1]);
			}
		}
		Directory.CreateDirectory(data);
		// The replacement servers the code's clients are pointed at on this machine.
		var ntp = new Stubs.Ntp.NtpResponder(0);
		ntp.Start();
		DaveyM69.Components.SNTPClient.ServerOverride = "127.0.0.1:" + ntp.Port;
		Engine.DataPath = data;
		Scenes.Register();
		Engine.LoadScene(Scenes.First);
		Engine.Frames(3);
		Console.WriteLine(View.Describe());

		var commands = new Commands();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			try
			{
				commands.Run(line);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
			if (!Engine.QuitRequested)
			{
				Console.WriteLine(View.Describe());
			}
		}
		Engine.Quit();
		ntp.Stop();
		return 0;
	}
}
