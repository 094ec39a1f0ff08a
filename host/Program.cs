// The host example: does the Unity player's part and no more. It registers a builder for each scene the
// code loads, loads the first scene, runs frames, and reads the player's input, one event a line, answering
// with what the scene shows. Scenes are not written: each builder creates the scene's root objects with the
// game's own components, found by name in Assembly-CSharp (a component that is not in the build yet is
// reported, not faked).
using System;
using System.Collections.Generic;
using System.IO;
using Prime31;
using Stubs.Servers;
using UnityEngine;
using UnityEngine.Networking;

public static class Program
{
	/// <summary>
	/// The replacement servers by name ("config", "studio"), for the input "server NAME stop|start".
	/// </summary>
	public static readonly Dictionary<string, ReplacementServer> Servers = new Dictionary<string, ReplacementServer>();
	/// <summary>The NTP replacement ("ntp" in --down and "server NAME stop|start").</summary>
	public static Stubs.Ntp.NtpResponder Ntp;

	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
		var down = new List<string>();
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data")
			{
				data = Path.GetFullPath(args[i + 1]);
			}
			else if (args[i] == "--down")
			{
				// Replacement servers that stay down from the start: "config", "studio", "ntp".
				down.AddRange(args[i + 1].Split(','));
			}
		}
		Directory.CreateDirectory(data);
		// The replacement servers the code's clients are pointed at on this machine. The NTP replacement
		// answers this machine's clock moved by NTP_OFFSET seconds; SNTP_SERVER, where set, is asked instead.
		// Started once for its port, it stays down if asked.
		Ntp = new Stubs.Ntp.NtpResponder(0) { OffsetSeconds = double.Parse(Environment.GetEnvironmentVariable("NTP_OFFSET") ?? "0", System.Globalization.CultureInfo.InvariantCulture) };
		Ntp.Start();
		if (Environment.GetEnvironmentVariable("SNTP_SERVER") == null)
		{
			DaveyM69.Components.SNTPClient.ServerOverride = "127.0.0.1:" + Ntp.Port;
		}
		if (down.Contains("ntp"))
		{
			Ntp.Stop();
		}
		// The catalog's URL and mirror, and the studio's server (content and recovery), answer from
		// ServerData next to the host; their hosts are mapped here, the URLs stay as the code writes them.
		string serverData = Path.Combine(AppContext.BaseDirectory, "ServerData");
		Servers["config"] = new ConfigServer(Path.Combine(serverData, "config"));
		Servers["studio"] = new StudioServer(Path.Combine(serverData, "studio"));
		foreach (var server in Servers)
		{
			if (!down.Contains(server.Key))
			{
				server.Value.Start();
			}
		}
		HostMap.Map("config.example", Servers["config"].Address);
		HostMap.Map("s3.amazonaws.com", Servers["config"].Address);
		HostMap.Map(Rebar.Sauron.Sauron.HostName, Servers["studio"].Address);
		// The game's side of Play Games, as its console would define it: the achievements the catalog
		// names, and one quest for the quests menu.
		foreach (var id in new[] { "ach_distance_1", "ach_distance_2", "ach_distance_3", "ach_coins_1", "ach_coins_2" })
		{
			PlayGameServices.Achievements.Add(new GPGAchievementMetadata { achievementId = id, state = 1 });
		}
		PlayGameServices.Quests.Add(new GPGQuest { questId = "quest_distance", name = "Go the distance", questDescription = "Travel 100 m for 40 cat cash.",
			state = (int)GPGQuestState.OPEN, currentMilestone = new GPGQuestMilestone { questId = "quest_distance", questMilestoneId = "quest_distance_1",
				eventId = GameQuests.DistanceX, targetCount = 100, rewardData = "{\"awd\":{\"prm\":40}}", state = (int)GPGQuestMilestoneState.NOT_STARTED } });
		// The local player's friends on the Play Games stand-in, with their best distances at Thief River Falls.
		Prime31.PlayGameServices.Leaderboards["leaderboard_thief_river_falls"] = new List<Prime31.GPGScore>
		{
			new Prime31.GPGScore { leaderboardId = "leaderboard_thief_river_falls", playerId = "friend-1", displayName = "Ana", value = 120, isSocial = true },
			new Prime31.GPGScore { leaderboardId = "leaderboard_thief_river_falls", playerId = "friend-2", displayName = "Ben", value = 260, isSocial = true },
		};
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
		Ntp.Stop();
		foreach (var server in Servers.Values)
		{
			server.Stop();
		}
		return 0;
	}
}
