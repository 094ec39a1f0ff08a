using System;
using System.Collections.Generic;

namespace Rebar.Util {
    /// <summary>
    /// A variable read through the evaluating context, which it may replace.
    /// </summary>
    public delegate double ContextVariableGetter(ref EvaluatorVariables context);

    /// <summary>
    /// A parsed expression ready to run against a context (null for none).
    /// </summary>
    public delegate double EvaluatorFunc(EvaluatorVariables context);

    /// <summary>
    /// The value behind a variable name: a number, a getter, a context getter or an expression.
    /// Getters and expressions are evaluated on every read, against the context being evaluated.
    /// </summary>
    public class VariableValue {
        private readonly double Number;
        private readonly Func<double> Getter;
        private readonly ContextVariableGetter ContextGetter;
        private readonly EvaluatorExpression Expression;

        private VariableValue(double number, Func<double> getter, ContextVariableGetter contextGetter, EvaluatorExpression expression) {
            Number = number;
            Getter = getter;
            ContextGetter = contextGetter;
            Expression = expression;
        }

        public double GetValue(ref EvaluatorVariables context) {
            if (ContextGetter != null) {
                return ContextGetter(ref context);
            } else if (Getter != null) {
                return Getter();
            } else if (Expression != null) {
                return Expression.GetValue(ref context);
            }
            return Number;
        }

        public static implicit operator VariableValue(double number) {
            return new VariableValue(number, null, null, null);
        }

        public static implicit operator VariableValue(Func<double> getter) {
            return getter == null ? null : new VariableValue(0, getter, null, null);
        }

        public static implicit operator VariableValue(ContextVariableGetter getter) {
            return getter == null ? null : new VariableValue(0, null, getter, null);
        }

        public static implicit operator VariableValue(EvaluatorExpression expression) {
            return expression == null ? null : new VariableValue(0, null, null, expression);
        }
    }

    /// <summary>
    /// A scope of named variables and context values. Instance is the global scope; any other
    /// scope falls back to it for names it does not hold. Unknown names read 0.
    /// The tables are locked because chunk generation writes variables from a worker thread.
    /// </summary>
    public class EvaluatorVariables {
        public static readonly EvaluatorVariables Instance = new EvaluatorVariables();

        private readonly Dictionary<string, VariableValue> variables = new Dictionary<string, VariableValue>();
        private readonly Dictionary<string, object> contextValues = new Dictionary<string, object>();

        /// <summary>
        /// Reads evaluate against this scope; writes store a number.
        /// </summary>
        public double this[string name] {
            get {
                var context = this;
                return GetValue(name, ref context);
            }
            set {
                SetVariable(name, value);
            }
        }

        public void Add(string name, double value) {
            SetVariable(name, value);
        }

        public void Add(string name, Func<double> getter) {
            SetVariable(name, getter);
        }

        public void SetVariable(string name, double value) {
            SetVariable(name, (VariableValue)value);
        }

        public void SetVariable(string name, Func<double> getter) {
            SetVariable(name, (VariableValue)getter);
        }

        public void SetVariable(string name, ContextVariableGetter getter) {
            SetVariable(name, (VariableValue)getter);
        }

        /// <summary>
        /// Stores an infix expression, evaluated on each read. Text that does not parse reads 0.
        /// </summary>
        public void SetVariable(string name, string expression) {
            var parsed = ExpressionParser.ParseInfixToExpression(expression);
            if (parsed == null) {
                Log.W("Variable " + name + " has an invalid expression: " + expression);
                parsed = new EvaluatorConstantExpression(0);
            }
            SetVariable(name, (VariableValue)parsed);
        }

        public void SetVariable(string name, VariableValue value) {
            lock (variables) {
                variables[name] = value;
            }
        }

        /// <summary>
        /// This scope's own value for the name, or null; the global scope is not consulted.
        /// </summary>
        public VariableValue GetVariable(string name) {
            VariableValue value;
            lock (variables) {
                variables.TryGetValue(name, out value);
            }
            return value;
        }

        public bool HasVariable(string name) {
            return GetVariable(name) != null;
        }

        public bool RemoveVariable(string name) {
            lock (variables) {
                return variables.Remove(name);
            }
        }

        /// <summary>
        /// Evaluates the name against the given context: this scope's value, else the global one,
        /// else 0.
        /// </summary>
        public double GetValue(string name, ref EvaluatorVariables context) {
            var value = GetVariable(name);
            if (value != null) {
                return value.GetValue(ref context);
            } else if (this != Instance) {
                return Instance.GetValue(name, ref context);
            }
            return 0.0;
        }

        public void SetContextValue(string key, object value) {
            lock (contextValues) {
                contextValues[key] = value;
            }
        }

        /// <summary>
        /// The object stored under the key in this scope, else in the global one, else the default.
        /// </summary>
        public T GetContextValue<T>(string key, T defaultValue = default(T)) {
            object value;
            lock (contextValues) {
                contextValues.TryGetValue(key, out value);
            }
            if (value is T) {
                return (T)value;
            } else if (this != Instance) {
                return Instance.GetContextValue(key, defaultValue);
            }
            return defaultValue;
        }
    }
}
