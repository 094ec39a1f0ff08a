/*
 * Parses InfixFunction in Awake, evaluates it with a null argument, and destroys this GameObject
 * when the result is nonzero.
 */
using UnityEngine;
using Rebar.Util;

public class EvaluatorDestroyOnStart : MonoBehaviour
{
    public string InfixFunction;

    void Awake ()
    {
        bool containsRandomness;
        EvaluatorFunc func = ExpressionParser.ParseInfixToFunction(InfixFunction, out containsRandomness);

        double result = func(null);
        if (result.IsNonZero())
        {
            Destroy(gameObject);
        }
    }
}
