using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Util {
    /// <summary>
    /// The functions that expressions may call by name. A delegate returns double and takes
    /// doubles, a string (given as a string argument), an EvaluatorVariables first (the evaluation
    /// context) or a double[] last (every remaining argument); see EvaluatorFunctionExpression.
    /// Names that start with '@' take their arguments as raw text, e.g. @Inventory(coins).
    /// </summary>
    public static class EvaluatorFunctions {
        private class Function {
            public Delegate Delegate;
            // Constant functions with constant arguments are folded by Condense.
            public bool Constant;
            // Random functions give another value on each call.
            public bool Random;
        }

        private static readonly Dictionary<string, Function> functions = new Dictionary<string, Function>();
        private static readonly System.Random random = new System.Random();

        static EvaluatorFunctions() {
            AddFunction("abs", (Func<double, double>)Math.Abs);
            AddFunction("floor", (Func<double, double>)Math.Floor);
            AddFunction("ceil", (Func<double, double>)Math.Ceiling);
            AddFunction("round", (Func<double, double>)(a => Math.Round(a, MidpointRounding.AwayFromZero)));
            AddFunction("sqrt", (Func<double, double>)Math.Sqrt);
            AddFunction("exp", (Func<double, double>)Math.Exp);
            AddFunction("log", (Func<double, double>)Math.Log);
            AddFunction("pow", (Func<double, double, double>)Math.Pow);
            AddFunction("min", (Func<double[], double>)(a => a.Length == 0 ? 0.0 : a.Min()));
            AddFunction("max", (Func<double[], double>)(a => a.Length == 0 ? 0.0 : a.Max()));
            AddFunction("clamp", (Func<double, double, double, double>)((a, low, high) => Math.Max(low, Math.Min(high, a))));
            // Both branches are evaluated; only the condition picks the result.
            AddFunction("if", (Func<double, double, double, double>)((condition, a, b) => condition.IsNonZero() ? a : b));
            // random(a, b): a real number in [a, b). randomInt(a, b): a whole number from a to b.
            AddRandomFunction("random", (Func<double, double, double>)((a, b) => a + NextDouble() * (b - a)));
            AddRandomFunction("randomInt", (Func<double, double, double>)((a, b) => Math.Floor(a + NextDouble() * (Math.Floor(b) - a + 1))));
        }

        private static double NextDouble() {
            lock (random) {
                return random.NextDouble();
            }
        }

        private static void AddRandomFunction(string name, Delegate function) {
            functions[name] = new Function { Delegate = function, Constant = false, Random = true };
        }

        public static bool HasFunction(string name) {
            lock (functions) {
                return functions.ContainsKey(name);
            }
        }

        /// <summary>
        /// Registers or replaces a function. Pass constant false when the result can change for the
        /// same arguments (save-game lookups), so that Condense never folds it.
        /// </summary>
        public static void AddFunction(string name, Delegate function, bool constant = true) {
            lock (functions) {
                functions[name] = new Function { Delegate = function, Constant = constant };
            }
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double> function, bool constant = true) {
            AddFunction(name, (Delegate)function, constant);
        }

        /// <summary>
        /// Gets the delegate for the name, null if unknown.
        /// </summary>
        internal static Delegate GetFunction(string name, out bool constant, out bool isRandom) {
            Function function;
            lock (functions) {
                functions.TryGetValue(name, out function);
            }
            constant = function != null && function.Constant;
            isRandom = function != null && function.Random;
            return function == null ? null : function.Delegate;
        }
    }
}
