// Tests of the engine stand-in's rules that the game rests on: raycasts against the ground's
// shapes, bodies falling under gravity, WWW over loopback through the host map, IMGUI clicks.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class EngineRestTests
{
	[Fact]
	public void Raycast_HitsEdgeAndPolygonSurface_AndMissesOutsideLayerMask()
	{
		Engine.Reset();
		GameObject ground = new GameObject("Ground Collider");
		ground.layer = 10;
		ground.transform.position = new Vector3(0f, -1f, 0f);
		ground.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-10f, 0f), new Vector2(0f, 0f), new Vector2(10f, 10f) };

		RaycastHit2D hit = Physics2D.Raycast(new Vector2(4f, 20f), Vector2.down, float.PositiveInfinity, 1536);
		Assert.NotNull(hit.collider);
		Assert.Equal(4f, hit.point.x, 3);
		Assert.Equal(3f, hit.point.y, 3);
		Assert.Null(Physics2D.Raycast(new Vector2(4f, 20f), Vector2.down, float.PositiveInfinity, 1 << 9).collider);
		Assert.Null(Physics2D.Raycast(new Vector2(4f, 20f), Vector2.down, 10f, 1536).collider);

		GameObject block = new GameObject("Block");
		block.layer = 9;
		block.transform.position = new Vector3(4f, 5f, 0f);
		block.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
		hit = Physics2D.Raycast(new Vector2(4f, 20f), Vector2.down, float.PositiveInfinity, 1536);
		Assert.Same(block.GetComponent<PolygonCollider2D>(), hit.collider);
		Assert.Equal(6f, hit.point.y, 3);
		Assert.Equal(Vector2.up, hit.normal);
	}

	[Fact]
	public void Body_FallsUnderGravityOverFrames_KinematicStays()
	{
		Engine.Reset();
		Rigidbody2D body = new GameObject("Body").AddComponent<Rigidbody2D>();
		Rigidbody2D anchor = new GameObject("Anchor").AddComponent<Rigidbody2D>();
		anchor.isKinematic = true;
		for (int i = 0; i < 30; i++)
			Engine.Frame();
		Assert.True(body.velocity.y < -1f);
		Assert.True(body.position.y < -0.5f);
		Assert.Equal(Vector2.zero, anchor.position);
	}

	[Fact]
	public void WWWCache_FetchesThroughHostMapFromLoopback()
	{
		Engine.Reset();
		string oldDataPath = Engine.DataPath, dataPath = Path.Combine(Path.GetTempPath(), "engine-rest-" + Guid.NewGuid().ToString("N"));
		Engine.DataPath = dataPath;
		using HttpListener listener = new HttpListener();
		int port = 0;
		for (int attempt = 0; attempt < 20 && port == 0; attempt++)
		{
			int candidate = new System.Random().Next(20000, 60000);
			listener.Prefixes.Clear();
			listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/");
			try { listener.Start(); port = candidate; } catch (HttpListenerException) { }
		}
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
		HostMap.Map("avatars.example.com", "127.0.0.1:" + port);

		WWW result = null;
		string file = "me.txt";
		IEnumerator routine = WWWCache.LoadFromCacheOrDownload("http://avatars.example.com/" + file, w => result = w);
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
		Directory.Delete(dataPath + "-cache", true);
	}

	[Fact]
	public void GUILayout_ButtonAnswersOnlyTheGivenClick()
	{
		Engine.Reset();
		GUI.ClickNext("edit");
		Assert.False(GUILayout.Button("Enabled"));
		Assert.True(GUILayout.Button("edit"));
		Assert.False(GUILayout.Button("edit"));
		Assert.Contains(new GUIRecord("Button", "edit"), GUI.Recorded);
	}

	class Runner : MonoBehaviour { }
}
