/*
 * Holds compile-time build constants and static build settings. BuildDate is constructed from a
 * raw tick count, ExtraBundles lists asset bundle paths, and BundleScales holds the scale factors
 * 1, 0.5 and 0.25.
 */
using System;

public class BuildInfo
{
	public const int BuildNumber = 725;
	public const string BuildName = "google";
	public const string VersionNumber = "1.0.2";
	public const string BundleIdentifier = "com.valdarel.oblevia";
	public const bool Beta = false;
	public const string BuildComputer = "Build Machine iMac";
	
	public static readonly DateTime BuildDate = new DateTime(635929693759762150L);
	public static readonly bool CorruptData = false;

	public static readonly float[] BundleScales = new float[] {1.0f, 0.5f, 0.25f};

	public static readonly string[] ExtraBundles = new string[] {
		"levels/arctic",
		"levels/mountain",
		"levels/forest"
	};
}
