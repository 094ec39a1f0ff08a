using Rebar.Common;
using Rebar.Util.DesignConsole;
using UnityEngine;

/// <summary>
/// Adds nothing to DesignConsoleScreen.
/// </summary>
public class DesignConsoleBrowseCompletedChallengeDataScreen : DesignConsoleScreen
{
}
