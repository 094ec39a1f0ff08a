// Stands in for Unity Test Tools (an editor add-on, not on any package registry): the calls that the
// level-graph nodes' self tests make. Results go to the console and are kept for a test to read.
using System.Collections.Generic;
using UnityEngine;

public static class IntegrationTest
{
	public static readonly List<string> Failures = new List<string>();
	public static int Passes;

	public static void Pass()
	{
		Passes++;
		Debug.Log("IntegrationTest passed");
	}

	public static void Fail(string reason)
	{
		Failures.Add(reason);
		Debug.LogError("IntegrationTest failed: " + reason);
	}
}

namespace UnityTest
{
	public enum TestResultState : byte
	{
		Skipped = 2,
		Success = 4,
		Failure = 5,
		Error = 6,
		Cancelled = 7
	}
}
