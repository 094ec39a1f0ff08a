/*
 * Tree nodes for a numeric expression evaluator, each giving a double from GetValue while passing
 * a variable context by reference down the tree. Nodes that report IsConstant let Condense fold
 * them into a single constant node, and other nodes rebuild themselves through
 * CondenseNonConstant. Variable nodes look in the given context first and then in the shared
 * EvaluatorVariables.Instance. Sign nodes negate a child, and string nodes evaluate to NaN.
 */
using System;
using UnityEngine;

namespace Rebar.Util
{
    public abstract class EvaluatorGenericExpression<T>
    {
        /// <summary>
        /// Context is passed by reference so that variable nodes can hand the same reference on to
        /// EvaluatorVariables.GetValue.
        /// </summary>
        public abstract T GetValue(ref EvaluatorVariables context);

        protected EvaluatorGenericExpression()
        {

        }

        public virtual bool CanReturnType(Type type)
        {
            // Only an exact type match counts, so asking about object for a double expression
            // returns false.
            return type==typeof(T);
        }
    }

    public abstract class EvaluatorExpression:EvaluatorGenericExpression<double>
    {
        public abstract bool IsConstant { get; }

        protected EvaluatorExpression()
        {

        }

        /// <summary>
        /// Copies the argument into a local so the by-ref overload can be called, and a null
        /// context is allowed.
        /// </summary>
        public double GetValue(EvaluatorVariables context = null)
        {
            return GetValue(ref context);
        }

        /// <summary>
        /// Folding evaluates with a null context, so IsConstant must be true only when no variables
        /// are needed; for example, a sign node over the constant 3 becomes the constant -3.
        /// </summary>
        public EvaluatorExpression Condense()
        {
            if (IsConstant) 
                return new EvaluatorConstantExpression(GetValue());
            else
                return CondenseNonConstant();
        }

        protected virtual EvaluatorExpression CondenseNonConstant()
        {
            return this;
        }
    }

    public class EvaluatorSecureConstantExpression:EvaluatorExpression
    {
        private readonly SecureValue Value;

        public EvaluatorSecureConstantExpression(int value)
        {
            Value = value;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            return (int)Value;
        }

        /// <summary>
        /// Because this is false, Condense never folds this node into a plain
        /// EvaluatorConstantExpression.
        /// </summary>
        public override bool IsConstant { get { return false; } }
    }

    public class EvaluatorConstantExpression:EvaluatorExpression
    {
        private readonly double Value;

        public EvaluatorConstantExpression(double value)
        {
            Value = value;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            return Value;
        }

        public override bool IsConstant { get { return true; } }
    }

    public class EvaluatorStringExpression:EvaluatorExpression
    {
        public readonly String Value;

        public EvaluatorStringExpression(string value)
        {
            Value = value;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            // A string has no numeric value, and NaN carries through arithmetic, so negating it
            // still gives NaN.
            return double.NaN;
        }

        public override bool IsConstant
        {
            get
            {
                return false;
            }
        }

        protected override EvaluatorExpression CondenseNonConstant()
        {
            return this;
        }
    }
    
    public class EvaluatorVariableExpression:EvaluatorExpression
    {
        private readonly String VariableName;
        public EvaluatorVariableExpression(string name)
        {
            VariableName = name;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            // A name the local context lacks falls through to the global instance, so local
            // variables hide global ones of the same name.
            if (context != null && context.HasVariable(this.VariableName))
            {
                return context.GetValue(this.VariableName, ref context);
            }

            else
            {
                return EvaluatorVariables.Instance.GetValue(VariableName, ref context);
            }
            
        }

        public override bool IsConstant { get { return false; } }
    }

    public class EvaluatorSignExpression:EvaluatorExpression
    {
        private readonly EvaluatorExpression A;
        public EvaluatorSignExpression(EvaluatorExpression arg)
        {
            this.A = arg;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            return -this.A.GetValue(ref context);
        }

        public override bool IsConstant { get { return A.IsConstant; } }

        public static EvaluatorExpression WithSign(EvaluatorExpression arg, int sign)
        {
            // Any sign of zero or less gives a negation, so a sign of 0 negates.
            if (sign > 0)
                return arg;

            else
                return new EvaluatorSignExpression(arg);
        }

        /// <summary>
        /// Reached only when A is not constant, so the child is condensed recursively and the
        /// negation is kept.
        /// </summary>
        protected override EvaluatorExpression CondenseNonConstant()
        {
            return new EvaluatorSignExpression(this.A.Condense());
        }
    }
}
