// Replacement for the xFunc maths library (not served here): the operators and the functions of
// one or two arguments that the app's formula editor inserts, draws and evaluates.
using System;
using System.Numerics;

namespace xFunc.Maths.Expressions
{
    public class Add : BinaryExpression
    {
        public Add(IExpression left, IExpression right) : base(left, right, '+', (a, b) => Calc.Arith('+', a, b)) { }
    }

    public class Sub : BinaryExpression
    {
        public Sub(IExpression left, IExpression right) : base(left, right, '-', (a, b) => Calc.Arith('-', a, b)) { }
    }

    public class Mul : BinaryExpression
    {
        public Mul(IExpression left, IExpression right) : base(left, right, '*', (a, b) => Calc.Arith('*', a, b)) { }
    }

    public class Div : BinaryExpression
    {
        public Div(IExpression left, IExpression right) : base(left, right, '/', (a, b) => Calc.Arith('/', a, b)) { }
    }

    public class Pow : BinaryExpression
    {
        public Pow(IExpression left, IExpression right) : base(left, right, '^', (a, b) => Calc.Arith('^', a, b)) { }
    }

    /// <summary>
    /// root(radicand,degree): Left is the radicand, Right the degree. An odd degree of a negative
    /// number is real.
    /// </summary>
    public class Root : BinaryExpression
    {
        public Root(IExpression left, IExpression right) : base(left, right, '\0', (a, b) =>
        {
            double n = Calc.Num(b);
            return a is double x && x < 0 && Math.Abs(n % 2) == 1 ? -Math.Pow(-x, 1 / n) : Calc.Arith('^', a, 1 / n);
        })
        { }
    }

    /// <summary>
    /// log(base,argument): Left is the base, Right the argument.
    /// </summary>
    public class Log : BinaryExpression
    {
        public Log(IExpression left, IExpression right) : base(left, right, '\0', (a, b) =>
            a is double x && b is double y && x > 0 && y > 0 ? Math.Log(y) / Math.Log(x) : (object)(Complex.Log(Calc.Cx(b)) / Complex.Log(Calc.Cx(a))))
        { }
    }

    public class UnaryMinus : UnaryExpression
    {
        public UnaryMinus(IExpression argument) : base(argument, (a, m) => Calc.Arith('*', -1d, a)) { }

        public override string ToString() => Calc.Enclose(this, "-" + Calc.Wrap(Argument, Calc.Precedence(Argument) < 6));
    }

    public class Sqrt : UnaryExpression
    {
        public Sqrt(IExpression argument) : base(argument, Calc.Real(Math.Sqrt, Complex.Sqrt)) { }
    }

    public class Abs : UnaryExpression
    {
        public Abs(IExpression argument) : base(argument, (a, m) => a is Complex z ? z.Magnitude : Math.Abs(Calc.Num(a))) { }
    }

    public class Exp : UnaryExpression
    {
        public Exp(IExpression argument) : base(argument, Calc.Fn(Math.Exp, Complex.Exp)) { }
    }

    public class Ln : UnaryExpression
    {
        public Ln(IExpression argument) : base(argument, Calc.Real(Math.Log, Complex.Log)) { }
    }

    public class Lg : UnaryExpression
    {
        public Lg(IExpression argument) : base(argument, Calc.Real(Math.Log10, Complex.Log10)) { }
    }

    public class Floor : UnaryExpression
    {
        public Floor(IExpression argument) : base(argument, Calc.Fn(Math.Floor)) { }
    }

    public class Ceil : UnaryExpression
    {
        public Ceil(IExpression argument) : base(argument, Calc.Fn(Math.Ceiling)) { }
    }

    public class RoundUnary : UnaryExpression
    {
        public RoundUnary(IExpression argument) : base(argument, Calc.Fn(x => Math.Round(x, MidpointRounding.AwayFromZero))) { }
    }

    /// <summary>
    /// The factorial that '!' writes; a negative or fractional argument throws.
    /// </summary>
    public class Fact : UnaryExpression
    {
        public Fact(IExpression argument) : base(argument, Calc.Fn(x =>
        {
            if (x < 0 || x != Math.Floor(x))
                throw new ArgumentException("The factorial needs a whole number that is not negative");
            double result = 1;
            for (int i = 2; i <= Math.Min(x, 171); i++)
                result *= i;
            return result;
        }))
        { }
    }

    /// <summary>
    /// round(argument,digits).
    /// </summary>
    public class Round : DifferentParametersExpression
    {
        public Round(IExpression argument, IExpression digits) : base(new[] { argument, digits }, 2) { }

        public override object Execute(ExpressionParameters parameters) =>
            Math.Round(Calc.Num(Arguments[0].Execute(parameters)), (int)Calc.Num(Arguments[1].Execute(parameters)), MidpointRounding.AwayFromZero);
    }
}

namespace xFunc.Maths.Expressions.Trigonometric
{
    public class Sin : UnaryExpression
    {
        public Sin(IExpression argument) : base(argument, Calc.Trig(Math.Sin, Complex.Sin)) { }
    }

    public class Cos : UnaryExpression
    {
        public Cos(IExpression argument) : base(argument, Calc.Trig(Math.Cos, Complex.Cos)) { }
    }

    public class Tan : UnaryExpression
    {
        public Tan(IExpression argument) : base(argument, Calc.Trig(Math.Tan, Complex.Tan)) { }
    }

    public class Cot : UnaryExpression
    {
        public Cot(IExpression argument) : base(argument, Calc.Trig(x => 1 / Math.Tan(x), z => 1 / Complex.Tan(z))) { }
    }

    public class Sec : UnaryExpression
    {
        public Sec(IExpression argument) : base(argument, Calc.Trig(x => 1 / Math.Cos(x), z => 1 / Complex.Cos(z))) { }
    }

    public class Csc : UnaryExpression
    {
        public Csc(IExpression argument) : base(argument, Calc.Trig(x => 1 / Math.Sin(x), z => 1 / Complex.Sin(z))) { }
    }

    public class Arcsin : UnaryExpression
    {
        public Arcsin(IExpression argument) : base(argument, Calc.Arc(Math.Asin)) { }
    }

    public class Arccos : UnaryExpression
    {
        public Arccos(IExpression argument) : base(argument, Calc.Arc(Math.Acos)) { }
    }

    public class Arctan : UnaryExpression
    {
        public Arctan(IExpression argument) : base(argument, Calc.Arc(Math.Atan)) { }
    }

    public class Arccot : UnaryExpression
    {
        public Arccot(IExpression argument) : base(argument, Calc.Arc(x => Math.PI / 2 - Math.Atan(x))) { }
    }

    public class Arcsec : UnaryExpression
    {
        public Arcsec(IExpression argument) : base(argument, Calc.Arc(x => Math.Acos(1 / x))) { }
    }

    public class Arccsc : UnaryExpression
    {
        public Arccsc(IExpression argument) : base(argument, Calc.Arc(x => Math.Asin(1 / x))) { }
    }
}

namespace xFunc.Maths.Expressions.Hyperbolic
{
    public class Sinh : UnaryExpression
    {
        public Sinh(IExpression argument) : base(argument, Calc.Fn(Math.Sinh, Complex.Sinh)) { }
    }

    public class Cosh : UnaryExpression
    {
        public Cosh(IExpression argument) : base(argument, Calc.Fn(Math.Cosh, Complex.Cosh)) { }
    }

    public class Tanh : UnaryExpression
    {
        public Tanh(IExpression argument) : base(argument, Calc.Fn(Math.Tanh, Complex.Tanh)) { }
    }

    public class Coth : UnaryExpression
    {
        public Coth(IExpression argument) : base(argument, Calc.Fn(x => 1 / Math.Tanh(x), z => 1 / Complex.Tanh(z))) { }
    }

    public class Sech : UnaryExpression
    {
        public Sech(IExpression argument) : base(argument, Calc.Fn(x => 1 / Math.Cosh(x), z => 1 / Complex.Cosh(z))) { }
    }

    public class Csch : UnaryExpression
    {
        public Csch(IExpression argument) : base(argument, Calc.Fn(x => 1 / Math.Sinh(x), z => 1 / Complex.Sinh(z))) { }
    }

    public class Arsinh : UnaryExpression
    {
        public Arsinh(IExpression argument) : base(argument, Calc.Fn(Math.Asinh)) { }
    }

    public class Arcosh : UnaryExpression
    {
        public Arcosh(IExpression argument) : base(argument, Calc.Fn(Math.Acosh)) { }
    }

    public class Artanh : UnaryExpression
    {
        public Artanh(IExpression argument) : base(argument, Calc.Fn(Math.Atanh)) { }
    }

    public class Arcoth : UnaryExpression
    {
        public Arcoth(IExpression argument) : base(argument, Calc.Fn(x => Math.Atanh(1 / x))) { }
    }

    public class Arsech : UnaryExpression
    {
        public Arsech(IExpression argument) : base(argument, Calc.Fn(x => Math.Acosh(1 / x))) { }
    }

    public class Arcsch : UnaryExpression
    {
        public Arcsch(IExpression argument) : base(argument, Calc.Fn(x => Math.Asinh(1 / x))) { }
    }
}

namespace xFunc.Maths.Expressions.ComplexNumbers
{
    /// <summary>
    /// The argument (angle in radians) of a complex number.
    /// </summary>
    public class Phase : UnaryExpression
    {
        public Phase(IExpression argument) : base(argument, (a, m) => Calc.Cx(a).Phase) { }
    }
}

namespace xFunc.Maths.Expressions.LogicalAndBitwise
{
    public class And : BinaryExpression
    {
        public And(IExpression left, IExpression right) : base(left, right, '&', Calc.Logic((p, q) => p & q, (x, y) => x & y)) { }
    }

    public class Or : BinaryExpression
    {
        public Or(IExpression left, IExpression right) : base(left, right, '|', Calc.Logic((p, q) => p | q, (x, y) => x | y)) { }
    }

    public class XOr : BinaryExpression
    {
        public XOr(IExpression left, IExpression right) : base(left, right, '⊕', Calc.Logic((p, q) => p ^ q, (x, y) => x ^ y)) { }
    }

    public class NAnd : BinaryExpression
    {
        public NAnd(IExpression left, IExpression right) : base(left, right, '⊼', Calc.Logic((p, q) => !(p & q), (x, y) => ~(x & y))) { }
    }

    public class NOr : BinaryExpression
    {
        public NOr(IExpression left, IExpression right) : base(left, right, '⊽', Calc.Logic((p, q) => !(p | q), (x, y) => ~(x | y))) { }
    }
}

namespace xFunc.Maths.Expressions.Programming
{
    public class And : BinaryExpression
    {
        public And(IExpression left, IExpression right) : base(left, right, '&', (a, b) => (bool)a && (bool)b) { }
    }

    public class Or : BinaryExpression
    {
        public Or(IExpression left, IExpression right) : base(left, right, '|', (a, b) => (bool)a || (bool)b) { }
    }

    public class Equal : BinaryExpression
    {
        public Equal(IExpression left, IExpression right) : base(left, right, '≡', (a, b) => Calc.Equal(a, b)) { }
    }

    public class NotEqual : BinaryExpression
    {
        public NotEqual(IExpression left, IExpression right) : base(left, right, '≠', (a, b) => !Calc.Equal(a, b)) { }
    }

    public class LessThan : BinaryExpression
    {
        public LessThan(IExpression left, IExpression right) : base(left, right, '<', Calc.Compare((x, y) => x < y)) { }
    }

    public class LessOrEqual : BinaryExpression
    {
        public LessOrEqual(IExpression left, IExpression right) : base(left, right, '≤', Calc.Compare((x, y) => x <= y)) { }
    }

    public class GreaterThan : BinaryExpression
    {
        public GreaterThan(IExpression left, IExpression right) : base(left, right, '>', Calc.Compare((x, y) => x > y)) { }
    }

    public class GreaterOrEqual : BinaryExpression
    {
        public GreaterOrEqual(IExpression left, IExpression right) : base(left, right, '≥', Calc.Compare((x, y) => x >= y)) { }
    }
}
