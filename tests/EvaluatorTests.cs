/*
 * Tests the expression evaluator: infix and RPN parsing, precedence, variable lookup between local
 * contexts and the global EvaluatorVariables.Instance, expression and getter variables,
 * assignment, short-circuiting, registered functions, Condense, randomness detection and parse
 * failures. EvaluatorVariables.Instance and EvaluatorFunctions keep their entries across tests.
 * That is why the names set here carry an EvalTest or evalTest prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using Xunit;

public class EvaluatorTests
{
    /// <summary>
    /// Parses and evaluates in one step; a null context is allowed. Parsing bad text gives null, so
    /// only valid text is passed here.
    /// </summary>
    static double Eval(string infix, EvaluatorVariables context = null)
    {
        return ExpressionParser.ParseInfixToExpression(infix).GetValue(context);
    }

    [Fact]
    public void InfixOperatorsVariablesAndContexts()
    {
        Assert.Equal(7, Eval("1 + 2 * 3"));
        // This gives -4, not 4, so ^ binds tighter than unary minus: -(2^2).
        Assert.Equal(-4, Eval("-2 ^ 2"));
        // Comparisons and logic give 1 for true: 10 % 4 is 2, so every part is 1 and the result is
        // 1.
        Assert.Equal(1, Eval("10 % 4 == 2 && !(3 < 1) && 2 >= 2"));
        Assert.Equal(5, Eval("max(1, 5, 3) * True"));

        EvaluatorVariables.Instance["EvalTest.Global"] = 4;
        var local = new EvaluatorVariables();
        local["level"] = 3;
        // Local names win, global names are the fallback, unknown names read 0.
        Assert.Equal(3 * 2 + 4, Eval("level * 2 + EvalTest.Global + EvalTest.Unknown", local));
        // Reading a name through the local indexer also falls back to the global value.
        Assert.Equal(4, local["EvalTest.Global"]);

        // An expression variable reads the caller's context, as catalog values read "value".
        EvaluatorVariables.Instance.SetVariable("EvalTest.Scaled", "value * 1.5");
        var context = new EvaluatorVariables();
        context["value"] = 10;
        // The text variable is evaluated against the caller's context: 10 * 1.5 = 15.
        Assert.Equal(15, Eval("EvalTest.Scaled", context));

        // A context getter sees the evaluating context and its context values.
        context.SetContextValue("Owner", "sled");
        EvaluatorVariables.Instance.SetVariable("EvalTest.Owner", (ref EvaluatorVariables c) => c.GetContextValue("Owner", "none") == "sled" ? 1 : 0);
        Assert.Equal(1, Eval("EvalTest.Owner", context));
        // local has no Owner context value, so the getter sees "none" and gives 0.
        Assert.Equal(0, Eval("EvalTest.Owner", local));

        // Assignment makes a context when none is given; ?? reads a variable or the fallback.
        EvaluatorVariables made = null;
        // made starts null and is passed by ref, so the assignment can create a context and hand
        // it back.
        ExpressionParser.ParseInfixToExpression("made = 6").GetValue(ref made);
        Assert.Equal(6, made["made"]);
        Assert.Equal(6, Eval("made ?? 9", made));
        Assert.Equal(9, Eval("made ?? 9"));
    }

    [Fact]
    public void AtFunctionsGetTextAndContext()
    {
        EvaluatorFunctions.AddFunction("@EvalTestCount", (EvaluatorVariables context, string id) => id == "coins" ? context["multiplier"] * 2 : -1, false);
        var context = new EvaluatorVariables();
        context["multiplier"] = 5;
        // The @ function gets its argument as text, bare or quoted: coins gives 5*2 = 10 and 'x'
        // gives -1. The total is 10 - 1 + 2 = 11.
        Assert.Equal(10 + 1, Eval("@EvalTestCount(coins) + @EvalTestCount('x') + 2", context));
        // Not constant, so Condense keeps it live.
        var expression = ExpressionParser.ParseInfixToExpression("@EvalTestCount(coins) * 1").Condense();
        context["multiplier"] = 1;
        Assert.Equal(2, expression.GetValue(context));
    }

    [Fact]
    public void ChallengeAvailabilityComesFromItsExpression()
    {
        var challenge = new Challenge(new Dictionary<string, object> { { "id", "evalTestChallenge" }, { "available", "EvalTest.Runs >= 3 && level < 5" } }, 0);
        var context = new EvaluatorVariables();
        context["level"] = 2;
        // EvalTest.Runs is not set yet, so it reads 0 and the condition fails.
        Assert.Equal(0, challenge.Available(context));
        EvaluatorVariables.Instance["EvalTest.Runs"] = 3;
        Assert.Equal(1, challenge.Available(context));
        // With no "available" entry, the challenge reports 1 even with no context.
        Assert.Equal(1, new Challenge(new Dictionary<string, object> { { "id", "evalTestDefault" } }, 1).Available(null));
    }

    [Fact]
    public void ShortCircuitSkipsTheRightSide()
    {
        var context = new EvaluatorVariables();
        // The left side decides both of these, so neither assignment runs and hit is never
        // created.
        Assert.Equal(0, Eval("0 && (hit = 1)", context));
        Assert.Equal(1, Eval("1 || (hit = 1)", context));
        Assert.False(context.HasVariable("hit"));
        Assert.Equal(1, Eval("1 && (hit = 2)", context));
        Assert.Equal(2, context["hit"]);
    }

    [Fact]
    public void RandomnessIsReportedAndNotFolded()
    {
        bool containsRandomness;
        // Folding would remove 0 * 3 but keeps random live. Twenty calls all fall in 1 to 2 and
        // give more than one value.
        var function = ExpressionParser.ParseInfixToFunction("random(1, 2) + 0 * 3", out containsRandomness, true);
        Assert.True(containsRandomness);
        var values = Enumerable.Range(0, 20).Select(i => function(null)).ToList();
        Assert.All(values, v => Assert.InRange(v, 1, 2));
        Assert.True(values.Distinct().Count() > 1);

        ExpressionParser.ParseInfixToFunction("floor(2.5)", out containsRandomness);
        Assert.False(containsRandomness);
    }

    [Fact]
    public void RpnExpressions()
    {
        var context = new EvaluatorVariables();
        context["level"] = 4;
        Assert.Equal(9, ExpressionParser.ParseRPNToExpression("level 2 * 1 +").GetValue(context));
        // The :3 suffix makes max take three operands.
        Assert.Equal(5, ExpressionParser.ParseRPNToExpression("1 5 3 max:3").GetValue());
        Assert.Equal(7, ExpressionParser.ParseRPNToExpression("x 7 =").GetValue(context));
        Assert.Equal(7, context["x"]);
        Assert.Equal(0, ExpressionParser.ParseRPNToExpression("0").GetValue());
    }

    [Fact]
    public void BadTextGivesNull()
    {
        // The cases are a dangling operator, an unclosed bracket, two values with no operator, an
        // unknown function, too many arguments, an unknown operator, an open quote, an
        // unregistered @ function and empty text.
        foreach (var text in new[] { "1 +", "(1", "1 2", "noSuchFunction(1)", "abs(1, 2)", "1 # 2", "'open", "@EvalTestMissing(x)", "" })
        {
            Assert.Null(ExpressionParser.ParseInfixToExpression(text));
        }
        Assert.Null(ExpressionParser.ParseRPNToExpression("1 +"));
        Assert.Null(ExpressionParser.ParseRPNToExpression("1 2"));
        bool containsRandomness;
        // The function form does not return null on bad text; its function returns 0.
        Assert.Equal(0, ExpressionParser.ParseInfixToFunction("1 +", out containsRandomness)(null));
        // Built directly, surplus arguments give the 0.0 node.
        var one = new EvaluatorConstantExpression(1);
        Assert.Equal(0, EvaluatorFunctionExpression.CreateFunctionExpression((Func<double, double>)(x => x), false, true, new EvaluatorExpression[] { one, one }).GetValue());
    }

    [Fact]
    public void ContextFirstVarargsKeepsEveryArgument()
    {
        // A function that takes the context first and then an array receives all three arguments:
        // 1 + 2 + 4 = 7.
        EvaluatorFunctions.AddFunction("evalTestSum", (Func<EvaluatorVariables, double[], double>)((context, values) => values.Sum()));
        Assert.Equal(7, Eval("evalTestSum(1, 2, 4)"));
    }

    [Fact]
    public void NonConstantThreeArgumentFunctionStaysLiveAfterCondense()
    {
        var calls = 0;
        EvaluatorFunctions.AddFunction("evalTestTick", (Func<double, double, double, double>)((a, b, c) => ++calls), false);
        var expression = ExpressionParser.ParseInfixToExpression("evalTestTick(1, 2, 3)").Condense().Condense();
        // Each call increments the counter, so two calls give 1 and 2. This holds only if neither
        // Condense folded the call into a constant.
        Assert.NotEqual(expression.GetValue(), expression.GetValue());
    }
}
