using UnityEngine;
using Rebar.Util;

public class EvaluatorDestroyOnStart : MonoBehaviour
{
    public string InfixFunction;

    /// <summary>
    /// Evaluated once with a null context; a non-zero result destroys the object before Start.
    /// </summary>
    void Awake ()
    {
        bool functionIsIdenticallyZero;
        EvaluatorFunc func = ExpressionParser.ParseInfixToFunction(InfixFunction, out functionIsIdenticallyZero);

        double result = func(null);
        if (result.IsNonZero())
        {
            Destroy(gameObject);
        }
    }
}
