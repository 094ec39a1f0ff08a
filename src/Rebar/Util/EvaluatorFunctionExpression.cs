/*
 * Expression-tree nodes for an evaluator that call delegates, combine conditions, and read or
 * write variables. CreateFunctionExpression inspects a delegate by reflection and turns a bad
 * signature into a constant 0.0 node. For up to three plain double arguments it returns a node
 * holding a typed Func; otherwise it returns a general node that packs arguments into an object
 * array and calls DynamicInvoke. Every node evaluates against a context passed by ref, which
 * assignment can create and function calls can replace. IsConstant combines a per-node flag with
 * the node's children, and CondenseNonConstant rebuilds a node from condensed children.
 */
using System;
using System.Linq;

namespace Rebar.Util {
    // Function expressions call a user-specified function.
    // We use reflection to extract the parameters from the function and then
    // evaluate the function using an array of parameters.
    public class EvaluatorFunctionExpression : EvaluatorExpression {

        // The function to invoke.
        private readonly Delegate Function;

        // Whether we're also constant (in addition to our arguments).
        private readonly bool Constant;

        // Whether we have a variable numbers of arguments.
        private readonly bool Varargs;

        /// <summary>
        /// True when the delegate's first parameter is an EvaluatorVariables. That slot receives
        /// the evaluation context and takes no entry from Args, so Args[i] lines up with parameter
        /// i + 1.
        /// </summary>
        private readonly bool FirstIsContext;

        // The arguments that will be passed to the function when we evaluate it.
        private readonly EvaluatorExpression[] Args;

        private EvaluatorFunctionExpression(Delegate function, bool constant, bool varargs, bool firstIsContext, EvaluatorExpression[] args) {
            Function = function;
            Constant = constant;
            Varargs = varargs;
            FirstIsContext = firstIsContext;
            Args = args;
        }

        /// <summary>
        /// Builds the node that calls function with args, where constant marks the function itself
        /// as constant. logErrors only controls warnings: every failed check still yields a 0.0
        /// constant node rather than throwing.
        /// </summary>
        public static EvaluatorExpression CreateFunctionExpression(Delegate function, bool logErrors, bool constant, EvaluatorExpression[] args) {
            if (function.Method.ReturnType != typeof(double)) {
                if (logErrors) {
                    Log.W("Invalid function return type " + function.Method.ReturnType);
                }
                return new EvaluatorConstantExpression(0.0);
            }

            var parameters = function.Method.GetParameters();
            // A trailing parameter whose element type is double, such as double[], collects every
            // argument left over after the fixed ones.
            var varargs = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType.GetElementType() == typeof(double);
            var context = parameters.Length > 0 && parameters[0].ParameterType == typeof(EvaluatorVariables);
            // For example, with parameters (EvaluatorVariables, double, double[]), nonvarcount is
            // 2 and one argument is required once the context is excluded, so any count from one
            // upward is accepted.
            var nonvarcount = parameters.Length - (varargs ? 1 : 0);
            // Too few arguments are rejected, and surplus ones unless the function takes varargs.
            if (varargs ? nonvarcount - (context ? 1 : 0) > args.Length : nonvarcount - (context ? 1 : 0) != args.Length) {
                if (logErrors) {
                    Log.W("Parameter list length does not match argument count");
                }
                return new EvaluatorConstantExpression(0.0);
            }
            // simple means every parameter is a plain double, which must hold before the delegate
            // can be cast to a Func type below.
            var simple = !varargs && !context;
            // Walks only the fixed parameters after the context. Each must be a double, or a
            // string matched to a string literal argument whose text is handed over unevaluated.
            for (var i = context ? 1 : 0; i < nonvarcount; i++) {
                if (parameters[i].ParameterType == typeof(double)) {
                    // Passing directly.
                } else if (i == 0 && context == true) {
                    simple = false;
                } else if (parameters[i].ParameterType == typeof(string) && args[i - (context ? 1 : 0)] is EvaluatorStringExpression) {
                    // Passing a string directly.
                    simple = false;
                } else {
                    if (logErrors) {
                        Log.W("Parameter type (" + parameters[i].ParameterType + ") is not valid for the argument specified (" + args[i - (context ? 1 : 0)].GetType() + ")");
                    }
                    return new EvaluatorConstantExpression(0.0);
                }
            }

            // Small all-double signatures get dedicated nodes that call a typed Func directly,
            // with no reflection or boxing. Four or more arguments fall through to the general
            // node.
            if (simple && args.Length < 4) {
                switch (args.Length) {
                case 0:
                    return new EvaluatorNullaryFunctionExpression((Func<double>)(object)function, constant);
                case 1:
                    return new EvaluatorUnaryExpression((Func<double, double>)(object)function, args[0], constant);
                case 2:
                    return new EvaluatorBinaryExpression((Func<double, double, double>)(object)function, args[0], args[1], constant);
                case 3:
                    return new EvaluatorTernaryExpression((Func<double, double, double, double>)(object)function, args[0], args[1], args[2], constant);
                }
            }

            return new EvaluatorFunctionExpression(function, constant, varargs, context, args);
        }

        /// <summary>
        /// Rebuilds the argument array on every call. The context fills slot 0 when expected,
        /// string literals pass their Value, other fixed arguments are evaluated in order, and any
        /// remaining Args are evaluated into a double array for the last slot.
        /// </summary>
        public override double GetValue(ref EvaluatorVariables context) {
            var nonvarparams = Function.Method.GetParameters();
            var parameters = new object[nonvarparams.Length];
            if (FirstIsContext) {
                parameters[0] = context;
            }
            var contextOffset = FirstIsContext ? 1 : 0;
            for (var i = 0; i < parameters.Length - (Varargs ? 1 : 0) - contextOffset; i++) {
                if (nonvarparams[i + contextOffset].ParameterType == typeof(string) && Args[i] is EvaluatorStringExpression) {
                    parameters[i + contextOffset] = ((EvaluatorStringExpression)Args[i]).Value;
                } else {
                    parameters[i + contextOffset] = Args[i].GetValue(ref context);
                }
            }
            if (Varargs) {
                // For example, parameters (EvaluatorVariables, string, double, double[]) with four
                // Args give offset 4 - 1 - 1 = 2 and count 4 - 2 = 2. So Args[2] and Args[3] fill
                // the array, while Args[0] and Args[1] went to slots 1 and 2.
                var offset = nonvarparams.Length - 1 - contextOffset;
                var count = Args.Length - offset;
                var array = new double[count];
                for (var i = 0; i < count; i++) {
                    array[i] = Args[offset + i].GetValue(ref context);
                }
                parameters[nonvarparams.Length - 1] = array;
            }

            if (FirstIsContext) {
                var result = (double)Function.DynamicInvoke(parameters);
                // Reads slot 0 back after the call, so the caller's context becomes whatever the
                // invocation left there.
                context = (EvaluatorVariables)parameters[0];
                return result;
            } else {
                return (double)Function.DynamicInvoke(parameters);    
            }
        }

        public override bool IsConstant {
            get {
                // A call counts as constant only when the function is flagged constant and every
                // argument is constant; with no arguments the flag alone decides.
                return Constant && Args.All(a => a.IsConstant);
            }
        }
            
        protected override EvaluatorExpression CondenseNonConstant() {
            var condensedArgs = new EvaluatorExpression[Args.Length];
            for (var i = 0; i < condensedArgs.Length; i++) {
                condensedArgs[i] = Args[i].Condense();
            }
            // Rebuilds through the factory so the condensed call can still become a dedicated
            // node. The signature already passed validation, so logging is off, and constant is
            // false so the rebuilt node is never itself treated as constant.
            return CreateFunctionExpression(Function, false, false, condensedArgs);
        }
    }


    /// <summary>
    /// Calls a function that takes no arguments; since nothing else feeds it, IsConstant is exactly
    /// the flag, which defaults to true.
    /// </summary>
    public class EvaluatorNullaryFunctionExpression : EvaluatorExpression {
        private readonly Func<double> Function;
        private readonly bool Constant;

        public EvaluatorNullaryFunctionExpression(Func<double> function, bool constant = true) {
            Function = function;
            Constant = constant;
        }
            
        public override double GetValue(ref EvaluatorVariables context) {
            return Function.Invoke();
        }

        public override bool IsConstant {
            get {
                return Constant;
            }
        }
    }
        
    /// <summary>
    /// Evaluates its single argument and passes it to a typed Func. When condensed, it keeps the
    /// same function with the constant flag set to false, so only the argument changes.
    /// </summary>
    public class EvaluatorUnaryExpression : EvaluatorExpression {
        private readonly Func<double, double> Function;
        private readonly EvaluatorExpression A;
        private readonly bool Constant;

        public EvaluatorUnaryExpression(Func<double, double> function, EvaluatorExpression arg, bool constant = true) {
            Function = function;
            A = arg;
            Constant = constant;
        }

        public override double GetValue(ref EvaluatorVariables context) {
            return Function.Invoke(A.GetValue(ref context));
        }

        public override bool IsConstant {
            get {
                return Constant && A.IsConstant;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant() {
            return new EvaluatorUnaryExpression(Function, A.Condense(), false);
        }
    }
        
    public class EvaluatorBinaryExpression : EvaluatorExpression {
        private readonly Func<double, double, double> Function;
        private readonly EvaluatorExpression A;
        private readonly EvaluatorExpression B;
        private readonly bool Constant;

        public EvaluatorBinaryExpression(Func<double, double, double> function, EvaluatorExpression argA, EvaluatorExpression argB, bool constant = true) {
            Function = function;
            A = argA;
            B = argB;
            Constant = constant;
        }

        public override double GetValue(ref EvaluatorVariables context) {
            return Function.Invoke(A.GetValue(ref context), B.GetValue(ref context));
        }

        public override bool IsConstant {
            get {
                return Constant && A.IsConstant && B.IsConstant;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant() {
            return new EvaluatorBinaryExpression(Function, A.Condense(), B.Condense(), false);
        }
    }

    /// <summary>
    /// Logical AND that yields 1 or 0 and evaluates B only when A is nonzero, so effects in B, such
    /// as an assignment, happen only in that case.
    /// </summary>
    public class ShortCircuitAndExpression : EvaluatorExpression {
        private readonly EvaluatorExpression A;
        private readonly EvaluatorExpression B;

        public ShortCircuitAndExpression(EvaluatorExpression argA, EvaluatorExpression argB) {
            A = argA;
            B = argB;
        }

        public override double GetValue(ref EvaluatorVariables context) {
            return A.GetValue(ref context).IsNonZero() && B.GetValue(ref context).IsNonZero() ? 1 : 0;
        }

        public override bool IsConstant {
            get {
                // A constant zero A fixes the result at 0 whatever B is, so B then need not be
                // constant. A is evaluated here with no context.
                return A.IsConstant && (!A.GetValue(null).IsNonZero() || B.IsConstant);
            }
        }
    }

    /// <summary>
    /// Logical OR counterpart of the AND node: B runs only when A is zero.
    /// </summary>
    public class ShortCircuitOrExpression : EvaluatorExpression {
        private readonly EvaluatorExpression A;
        private readonly EvaluatorExpression B;

        public ShortCircuitOrExpression(EvaluatorExpression argA, EvaluatorExpression argB) {
            A = argA;
            B = argB;
        }

        public override double GetValue(ref EvaluatorVariables context) {
            return A.GetValue(ref context).IsNonZero() || B.GetValue(ref context).IsNonZero() ? 1 : 0;
        }

        public override bool IsConstant {
            get {
                // A constant nonzero A fixes the result at 1, so B then need not be constant.
                return A.IsConstant && (A.GetValue(null).IsNonZero() || B.IsConstant);
            }
        }
    }

    /// <summary>
    /// Three-argument call node that invokes a typed Func directly, with arguments evaluated in the
    /// order A, B, C.
    /// </summary>
    public class EvaluatorTernaryExpression : EvaluatorExpression {
        private readonly Func<double, double, double, double> Function;
        private readonly EvaluatorExpression A;
        private readonly EvaluatorExpression B;
        private readonly EvaluatorExpression C;
        private readonly bool Constant;

        public EvaluatorTernaryExpression(Func<double, double, double, double> function, EvaluatorExpression argA, EvaluatorExpression argB, EvaluatorExpression argC, bool constant = true) {
            Function = function;
            A = argA;
            B = argB;
            C = argC;
            Constant = constant;
        }

        public override double GetValue(ref EvaluatorVariables context) {
            return Function.Invoke(A.GetValue(ref context), B.GetValue(ref context), C.GetValue(ref context));
        }

        public override bool IsConstant {
            get {
                return Constant && A.IsConstant && B.IsConstant && C.IsConstant;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant() {
            return new EvaluatorTernaryExpression(Function, A.Condense(), B.Condense(), C.Condense(), false);
        }
    }

    public class EvaluatorAssignmentExpression : EvaluatorExpression {
        private readonly string VariableName;
        private readonly EvaluatorExpression B;

        public EvaluatorAssignmentExpression(string variableName, EvaluatorExpression arg) {
            VariableName = variableName;
            B = arg;
        }

        /// <summary>
        /// Evaluates B before touching the context, then creates a variable set if none was passed,
        /// so the caller sees the new value through the ref. The value is returned so the
        /// assignment can sit inside a larger expression.
        /// </summary>
        public override double GetValue(ref EvaluatorVariables context) {
            var value = B.GetValue(ref context);
            if (context == null) {
                context = new EvaluatorVariables();
            }
            context.SetVariable(VariableName, (VariableValue)value);
            return value;
        }

        public override bool IsConstant {
            get {
                // Never constant, since folding it away would drop the variable write.
                return false;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant() {
            return new EvaluatorAssignmentExpression(VariableName, B.Condense());
        }
    }

    public class EvaluatorNullCoalescingExpression : EvaluatorExpression {
        private readonly string VariableName;
        private readonly EvaluatorExpression B;

        public EvaluatorNullCoalescingExpression(string variableName, EvaluatorExpression arg) {
            VariableName = variableName;
            B = arg;
        }

        /// <summary>
        /// Looks in the local context first, then in the global EvaluatorVariables.Instance, and
        /// evaluates the fallback B only when neither holds the variable. For example, with x set
        /// only globally, the global value is returned and B never runs.
        /// </summary>
        public override double GetValue(ref EvaluatorVariables context) {
            if (context != null && context.HasVariable(VariableName)) {
                return context.GetValue(VariableName, ref context);
            } else if (EvaluatorVariables.Instance.HasVariable(VariableName)) {
                return EvaluatorVariables.Instance.GetValue(VariableName, ref context);
            } else {
                return B.GetValue(ref context);
            }
        }

        public override bool IsConstant {
            get {
                // Never constant, because the result depends on which variables exist when it
                // runs.
                return false;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant() {
            return new EvaluatorNullCoalescingExpression(VariableName, B.Condense());
        }
    }
}
