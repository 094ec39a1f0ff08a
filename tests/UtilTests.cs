/*
 * Checks five utility behaviours: fetching server time from a local NTP responder, removing
 * notification observers, dictionary lookups with defaults, strict JSON object parsing, and cached
 * downloads routed through a host map. The time and download tests drive the shared engine with
 * bounded loops that call Engine.Frame and sleep briefly, so each waits a few seconds at most
 * before asserting. Both tests point Engine.DataPath at a fresh temporary folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using DaveyM69.Components;
using Rebar.Util;
using Stubs.Ntp;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The engine stand-in is one static world: tests that use it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UtilTests
{
	// The trusted clock. TimeUtil asks the NTP replacement (one hour ahead of this machine);
	// once it answers, server time is known, game time follows it and the fetch ends.
	[Fact]
	public void GameTimeFollowsTheNtpServer()
	{
		// A unique folder per run means no data saved by earlier runs sits under the data path.
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "util-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		// The port actually used is read back from ntp.Port, and OffsetSeconds puts answers 3600 s
		// ahead of this machine so the asserts can tell server time from local time.
		using (NtpResponder ntp = new NtpResponder(0) { OffsetSeconds = 3600 })
		{
			ntp.Start();
			SNTPClient.ServerOverride = "127.0.0.1:" + ntp.Port;
			// Resetting the singleton drops any server time held from earlier tests.
			TimeManager.UnitTestResetInstance();
			bool received = false;
			object token = NotificationCenter.DefaultCenter.AddObserver(note => received = true, TimeUtil.ServerTimeReceivedNotification);

			TimeUtil.NeedAccurateTime();
			// A fetch begun by an earlier test (start-up) leaves NeedAccurateTime waiting on it.
			TimeManager.Instance.StartNTPTimeUpdates();
			// Up to 300 frames at 10 ms each, about 3 s, ending as soon as the notification
			// arrives.
			for (int i = 0; i < 300 && !received; i++)
			{
				Engine.Frame();
				Thread.Sleep(10);
			}
			NotificationCenter.DefaultCenter.RemoveObserver(token);

			Assert.True(received);
			Assert.True(TimeUtil.HasServerTime);
			// An hour ahead, with 10 s either side for round trip and polling delay.
			Assert.InRange((GameTime.Now - DateTime.UtcNow).TotalSeconds, 3590, 3610);
			Assert.InRange((TimeUtil.CurrentDate - DateTime.UtcNow).TotalSeconds, 3590, 3610);
			// Only one query reached the responder even though both NeedAccurateTime and
			// StartNTPTimeUpdates were called.
			Assert.Equal(1, ntp.RequestCount);

			// A start after a stop queries again.
			TimeManager.UnitTestResetInstance();
			// Stop then start must issue a fresh query, and the loop polls HasServerTime because
			// no observer is attached this time.
			TimeManager.Instance.StopNTPTimeUpdates();
			TimeManager.Instance.StartNTPTimeUpdates();
			for (int i = 0; i < 300 && !TimeManager.Instance.HasServerTime(); i++)
			{
				Engine.Frame();
				Thread.Sleep(10);
			}
			Assert.True(TimeManager.Instance.HasServerTime());
		}
	}

	class Listener
	{
		public int Count;
		public void Handle(Notification note) { Count++; }
	}

	static int staticCount;
	static void StaticHandle(Notification note) { staticCount++; }

	[Fact]
	public void ObserversAreRemovedByObjectNameTypeTokenAndSender()
	{
		NotificationCenter center = new NotificationCenter();
		Listener listener = new Listener();
		object sender = new object();
		int lambdaCount = 0;
		staticCount = 0;
		center.AddObserver(listener.Handle, "A");
		center.AddObserver(listener.Handle, "B");
		center.AddObserver(StaticHandle, "A");
		center.AddObserver(StaticHandle, "S", sender, false);
		// The lambda is removed later through this returned token.
		object token = center.AddObserver(note => lambdaCount++, "A");

		center.PostNotification("A", this);
		center.PostNotification("S", this);
		center.PostNotification("S", sender);
		// A from this reaches the listener, StaticHandle and the lambda; S from this skips the
		// handler bound to sender; S from sender reaches it, so the static count is 2.
		Assert.Equal(new[] { 1, 2, 1 }, new[] { listener.Count, staticCount, lambdaCount });

		center.RemoveObserver(listener, "B");
		// A static handler is named by its declaring type, so this drops StaticHandle from A only.
		center.RemoveObserver(typeof(UtilTests), "A");
		center.RemoveObserver(token);
		center.PostNotification("A");
		center.PostNotification("B");
		center.PostNotification("S", sender);
		// A now reaches only the listener (2), B reaches no one, and S from sender still reaches
		// StaticHandle (3).
		Assert.Equal(new[] { 2, 3, 1 }, new[] { listener.Count, staticCount, lambdaCount });

		// Without a name, every registration of listener is dropped.
		center.RemoveObserver(listener);
		center.RemoveObserver(typeof(UtilTests), "S", sender);
		center.PostNotification("A");
		center.PostNotification("S", sender);
		Assert.Equal(new[] { 2, 3 }, new[] { listener.Count, staticCount });
	}

	enum Category { Music, UI }

	[Fact]
	public void GetGivesTheDefaultForMissingKeysAndNullDictionariesAndConvertsValues()
	{
		Dictionary<string, object> dict = JSONObject.Parse("{\"n\": 3, \"f\": 1.5, \"cat\": \"UI\", \"child\": {\"s\": \"x\"}}").ToDictionary();
		Dictionary<string, object> none = null;

		// Get converts stored JSON values to the default's type: 3 to int, 1.5 to float, "UI" to
		// the enum.
		Assert.Equal(3, dict.Get("n", 0));
		Assert.Equal(1.5f, dict.Get("f", 0f));
		Assert.Equal(Category.UI, dict.Get("cat", Category.Music));
		Assert.Equal("x", dict.Get("child").Get("s", null));
		Assert.Equal(7, dict.Get("missing", 7));
		// A missing child still allows a chained Get, which falls through to its default.
		Assert.Equal("0", dict.Get("missing").Get("s", "0"));
		Assert.Equal("d", none.Get("s", "d"));
		Assert.False(none.Get<bool, string, object>("b", false));
		// The untyped GetList gives null here, the typed one an empty list.
		Assert.Null(none.GetList("l"));
		Assert.Empty(none.GetList<string>("l"));
		Assert.Equal(2, new Dictionary<string, int>().Get("k", 2));
	}

	[Fact]
	public void ParseGivesNullForTextThatIsNotOneJsonObject()
	{
		Assert.Null(JSONObject.Parse("{\"a\": }"));
		Assert.Null(JSONObject.Parse("[1, 2]"));
		Assert.Null(JSONObject.Parse("{\"a\": 1} trailing"));
		Assert.Null(JSONObject.Parse(null));
		JSONObject obj = JSONObject.Parse("{\"a\": [1, \"b\", {\"c\": null}], \"t\": true}");
		// Output is compact, with no spaces and keys in input order.
		Assert.Equal("{\"a\":[1,\"b\",{\"c\":null}],\"t\":true}", obj.ToString());
	}

	// The WWW cache downloads through the host map from a server on this machine.
	[Fact]
	public void WWWCache_FetchesThroughHostMapFromLoopback()
	{
		Engine.Reset();
		string oldDataPath = Engine.DataPath, dataPath = Path.Combine(Path.GetTempPath(), "util-www-" + Guid.NewGuid().ToString("N"));
		Engine.DataPath = dataPath;
		using HttpListener listener = new HttpListener();
		int port = 0;
		// Tries up to 20 random ports from 20000 to 60000 until Start succeeds.
		for (int attempt = 0; attempt < 20 && port == 0; attempt++)
		{
			int candidate = new System.Random().Next(20000, 60000);
			listener.Prefixes.Clear();
			listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/");
			try { listener.Start(); port = candidate; } catch (HttpListenerException) { }
		}
		// Answers one request, echoing its path, so the test sees the path kept through the host
		// map.
		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				HttpListenerContext context = listener.GetContext();
				byte[] body = Encoding.UTF8.GetBytes("hello " + context.Request.Url.AbsolutePath);
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (HttpListenerException) { }
		});
		// Requests for this hostname go to the loopback server instead.
		HostMap.Map("avatars.example.com", "127.0.0.1:" + port);

		WWW result = null;
		string file = "me.txt";
		IEnumerator routine = WWWCache.LoadFromCacheOrDownload("http://avatars.example.com/" + file, w => result = w);
		// The coroutine runs on a MonoBehaviour host, and Engine.Frame steps it.
		new GameObject("Runner").AddComponent<Runner>().StartCoroutine(routine);
		for (int i = 0; i < 500 && result == null; i++)
		{
			Engine.Frame();
			Thread.Sleep(5);
		}
		Assert.NotNull(result);
		Assert.Null(result.error);
		Assert.Equal("hello /" + file, result.text);
		Engine.DataPath = oldDataPath;
		// The cache folder is the data path plus "-cache".
		Directory.Delete(dataPath + "-cache", true);
	}

	class Runner : MonoBehaviour { }
}
