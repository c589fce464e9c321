// Replacement for the xFunc maths library (not served here): the expression interface, the three
// base classes of the tree, numbers, variables, parameters and the angle measurement, written from
// the app's callers (TextExpression, InputExtensions, MathExtensions, the graphs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using xFunc.Maths.Expressions.Collections;

namespace xFunc.Maths.Analyzers
{
    public interface IAnalyzer<TResult>
    {
    }
}

namespace xFunc.Maths.Analyzers.Formatters
{
    public interface IFormatter
    {
    }
}

namespace xFunc.Maths.Expressions.Collections
{
    /// <summary>
    /// A named value that Variable reads while an expression runs; the graphs change Value per sample.
    /// </summary>
    public class Parameter
    {
        public Parameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        internal string Key { get; }

        public object Value { get; set; }
    }
}

namespace xFunc.Maths.Expressions
{
    public interface IExpression
    {
        IExpression Parent { get; set; }

        int ParametersCount { get; }

        object Execute();

        object Execute(ExpressionParameters parameters);
    }

    public enum AngleMeasurement
    {
        Degree,
        Radian,
        Gradian
    }

    public class ExpressionParameters
    {
        public ExpressionParameters(AngleMeasurement angleMeasurement)
        {
            AngleMeasurement = angleMeasurement;
        }

        public AngleMeasurement AngleMeasurement { get; }

        /// <summary>
        /// Looked up by name from the first entry on, so a bound loop variable put first hides an outer one.
        /// </summary>
        public List<Parameter> Variables { get; } = new List<Parameter>();

        /// <summary>
        /// A copy whose first variable is <paramref name="bound"/>, for sums, products, derivatives,
        /// integrals and solve.
        /// </summary>
        internal ExpressionParameters With(Parameter bound)
        {
            var copy = new ExpressionParameters(AngleMeasurement);
            copy.Variables.Add(bound);
            copy.Variables.AddRange(Variables);
            return copy;
        }
    }

    public class Number : IExpression
    {
        public Number(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public IExpression Parent { get; set; }

        public int ParametersCount => 0;

        public object Execute() => Value;

        public object Execute(ExpressionParameters parameters) => Value;

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A variable or one of the constants (π, e, i and the physical ones): a parameter of the same
    /// name wins over a constant.
    /// </summary>
    public class Variable : IExpression
    {
        public Variable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IExpression Parent { get; set; }

        public int ParametersCount => 0;

        public object Execute() => Execute(Calc.Default());

        public object Execute(ExpressionParameters parameters) => Calc.Lookup(parameters, Name);

        public override string ToString() => Name;
    }

    /// <summary>
    /// A function of one argument, written as name(argument) unless a subclass says otherwise.
    /// </summary>
    public abstract class UnaryExpression : IExpression
    {
        private readonly Func<object, AngleMeasurement, object> func;
        private IExpression argument;

        protected UnaryExpression(IExpression argument, Func<object, AngleMeasurement, object> func)
        {
            Argument = argument;
            this.func = func;
        }

        public IExpression Argument
        {
            get { return argument; }
            set { argument = Calc.Adopt(value, this); }
        }

        public IExpression Parent { get; set; }

        public int ParametersCount => 1;

        public object Execute() => Execute(Calc.Default());

        public object Execute(ExpressionParameters parameters) => func(Argument.Execute(parameters), parameters.AngleMeasurement);

        public override string ToString() => Calc.Name(this) + "(" + Argument + ")";
    }

    /// <summary>
    /// An operator written between its operands (op is its character), or, when op is '\0', a
    /// function of two arguments written as name(left,right).
    /// </summary>
    public abstract class BinaryExpression : IExpression
    {
        private readonly Func<object, object, object> func;
        private readonly char op;
        private IExpression left, right;

        protected BinaryExpression(IExpression left, IExpression right, char op, Func<object, object, object> func)
        {
            Left = left;
            Right = right;
            this.op = op;
            this.func = func;
        }

        public IExpression Left
        {
            get { return left; }
            set { left = Calc.Adopt(value, this); }
        }

        public IExpression Right
        {
            get { return right; }
            set { right = Calc.Adopt(value, this); }
        }

        public IExpression Parent { get; set; }

        public int ParametersCount => 2;

        internal int Precedence => Calc.Precedence(op);

        public object Execute() => Execute(Calc.Default());

        public object Execute(ExpressionParameters parameters) => func(Left.Execute(parameters), Right.Execute(parameters));

        /// <summary>
        /// Brackets an operand that binds more loosely, or as loosely on the side that the parser
        /// would group differently; '^' groups from the right and takes a signed exponent.
        /// </summary>
        public override string ToString()
        {
            if (op == '\0')
                return Calc.Name(this) + "(" + Left + "," + Right + ")";

            int l = Calc.Precedence(Left), r = Calc.Precedence(Right);
            bool pow = op == '^';
            return Calc.Enclose(this, Calc.Wrap(Left, pow ? l <= Precedence : l < Precedence) + op + Calc.Wrap(Right, pow ? r < 6 : r <= Precedence));
        }
    }

    /// <summary>
    /// An expression with a list of arguments (matrices, vectors, sums, integrals, conditions ...),
    /// written as name(arg,arg,...).
    /// </summary>
    public abstract class DifferentParametersExpression : IExpression
    {
        private IExpression[] arguments;

        protected DifferentParametersExpression(IExpression[] arguments, int count)
        {
            Arguments = arguments;
            ParametersCount = count;
        }

        public IExpression[] Arguments
        {
            get { return arguments; }
            set
            {
                arguments = value;
                foreach (IExpression argument in value)
                    Calc.Adopt(argument, this);
            }
        }

        public IExpression Parent { get; set; }

        public int ParametersCount { get; }

        public object Execute() => Execute(Calc.Default());

        public abstract object Execute(ExpressionParameters parameters);

        public override string ToString() => Calc.Name(this) + "(" + string.Join(",", Arguments.Select(a => a.ToString())) + ")";
    }
}
