/*
 * Shows the boss chase time on the rider canvas as MM:SS.t. Each frame the parsed "BossChaseTime"
 * expression is evaluated against the save game's local variables and converted to whole tenths of
 * a second. The text is rebuilt only when that integer changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class BossChaseCounter : MonoBehaviour, IAcceptsGameSceneController
{
    private const string Format = "{0:D2}:{1:D2}.{2:D1}";

    public GameSceneController GameController;

    public Text TimeText;

    private EvaluatorFunc GetTime;

    private int lastTime;

    void IAcceptsGameSceneController.SetGameSceneController(GameSceneController controller)
    {
        GameController = controller;

        bool containsRandomness;
        // Update does nothing until this runs, because GetTime stays null until then.
        GetTime = ExpressionParser.ParseInfixToFunction("BossChaseTime", out containsRandomness);

        transform.SetParent(GameController.RiderCanvas.transform, false);
    }

    private void Update()
    {
        if (GetTime != null)
        {
            // Multiplying by 10 and truncating gives tenths, so 12.37 becomes 123.
            int time = (int)(GetTime(GameController.SaveGame.Variables.LocalContext) * 10);
            if (time != lastTime)
            { 
                lastTime = time;
                TimeText.text = FormatTime(time);
            }
        }
    }

    /// <summary>
    /// The given time must be in tenths of a second.
    /// </summary>
    public static string FormatTime(int tenthsOfSeconds)
    {
        // For 1234 tenths this gives minutes 2, seconds (1234 - 1200) / 10 = 3 and tenths 4,
        // printed as 02:03.4. Once minutes are capped at 99, the remainders can overflow, so
        // seconds and tenths are capped too.
        int minutes = tenthsOfSeconds / 600;
        if (minutes > 99)
        {
            minutes = 99;
        }
        int seconds = (tenthsOfSeconds - (minutes * 600)) / 10;
        if (seconds > 99)
        { 
            seconds = 99;
        }
        int tenths = tenthsOfSeconds - minutes * 600 - seconds * 10;
        if (tenths > 9)
        { 
            tenths = 9;
        }

        return string.Format(Format, minutes, seconds, tenths);
    }
}
