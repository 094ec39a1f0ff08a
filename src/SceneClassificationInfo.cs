/*
 * Extension methods that look up per-classification bundle settings in parallel arrays indexed by
 * the enum's integer value. Each array must therefore keep one entry per Classifications member,
 * in declaration order.
 */
using UnityEngine;
using Rebar;
using Rebar.Util;

public static class SceneClassificationInfo
{
	public const uint SharedAssetBundleCRC = 1;

	private static readonly string[] Names = new string[]
	{
		"mainscenes",
		"mainassets",
	};
	
	private static readonly bool[] ReadOnLaunch = new bool[]
	{
		true,
		true,		
	};
	
	private static readonly bool[] Resizable = new bool[]
	{
		true,
		true,
	};
	
	private static readonly bool[] LoadAsScenes = new bool[]
	{
		true,
		false
	};
	
	private static readonly bool[] Remote = new bool[]
	{
		false,
		false
	};
	public static string GetFileName(this Classifications c)
	{
		return Names[(int)c];
	}
	
	/// <summary>
	/// Returns the same shared CRC for every classification and scale.
	/// </summary>
	public static uint GetCRC(this Classifications c, float scale)
	{
		return SharedAssetBundleCRC;
	}
	
	public static bool IsResizable(this Classifications c)
	{
		return Resizable[(int)c];
	}
	
	public static bool IsRemote(this Classifications c)
	{
		return Remote[(int)c];
	}
	
	public static bool CanLoadAsScenes(this Classifications c)
	{
		return LoadAsScenes[(int)c];
	}
	
	public static bool ShouldReadOnLaunch(this Classifications c)
	{
		// A remote classification is never read on launch, whatever ReadOnLaunch says.
		return !IsRemote(c) && ReadOnLaunch[(int)c];
	}

	public enum Classifications
	{
		LocalScene,
		LocalAsset,
	}
}
