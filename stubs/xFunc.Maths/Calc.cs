// Replacement for the xFunc maths library (not served here): the shared arithmetic, precedence and
// numeric methods behind the expression classes. Values are double, Complex, bool, or an evaluated
// Matrix or Vector of Numbers (which only det, inverse and transpose take).
using System;
using System.Collections.Generic;
using System.Globalization;
using Complex = System.Numerics.Complex;
using xFunc.Maths.Expressions.Collections;
using xFunc.Maths.Expressions.Matrices;

namespace xFunc.Maths.Expressions
{
    internal static class Calc
    {
        /// <summary>
        /// The letters a formula may use: InputHelper's variables, then its constants.
        /// </summary>
        internal const string Letters = "xyzabdjklmnθφtuv" + "πeFεµcgGhασγi";

        private static readonly Dictionary<string, object> Constants = new Dictionary<string, object>
        {
            ["π"] = Math.PI,
            ["e"] = Math.E,
            ["i"] = Complex.ImaginaryOne,
            ["F"] = 96485.33212,          // Faraday constant, C/mol
            ["ε"] = 8.8541878128e-12,     // vacuum permittivity, F/m
            ["µ"] = 1.25663706212e-6,     // vacuum permeability, N/A²
            ["c"] = 299792458d,           // speed of light, m/s
            ["g"] = 9.80665,              // standard gravity, m/s²
            ["G"] = 6.67430e-11,          // gravitational constant, m³/(kg·s²)
            ["h"] = 6.62607015e-34,       // Planck constant, J·s
            ["α"] = 7.2973525693e-3,      // fine-structure constant
            ["σ"] = 5.670374419e-8,       // Stefan–Boltzmann constant, W/(m²·K⁴)
            ["γ"] = 0.57721566490153286,  // Euler–Mascheroni constant
        };

        internal static ExpressionParameters Default() => new ExpressionParameters(AngleMeasurement.Radian);

        internal static IExpression Adopt(IExpression child, IExpression parent)
        {
            if (child != null)
                child.Parent = parent;
            return child;
        }

        internal static string Name(IExpression exp) => exp.GetType().Name.ToLowerInvariant();

        internal static object Lookup(ExpressionParameters parameters, string name)
        {
            foreach (Parameter parameter in parameters.Variables)
            {
                if (parameter.Key == name)
                    return parameter.Value is IConvertible value && !(value is bool) ? value.ToDouble(CultureInfo.InvariantCulture) : parameter.Value;
            }
            if (Constants.TryGetValue(name, out object constant))
                return constant;
            throw new KeyNotFoundException("Unknown variable: " + name);
        }

        #region Precedence

        internal static int Precedence(char op)
        {
            switch (op)
            {
                case '|': case '⊽': case '⊕': return 1;
                case '&': case '⊼': return 2;
                case '≡': case '≠': case '≤': case '<': case '≥': case '>': return 3;
                case '+': case '-': return 4;
                case '*': case '/': return 5;
                case '^': return 7;
                default: return 8;
            }
        }

        /// <summary>
        /// 6 is a leading minus; 8 is anything that needs no brackets (numbers, names, functions, and
        /// the app's text, which brackets itself).
        /// </summary>
        internal static int Precedence(IExpression exp)
        {
            if (exp is BinaryExpression binary)
                return binary.Precedence;
            return exp is UnaryMinus || (exp is Number number && number.Value < 0) ? 6 : 8;
        }

        internal static string Wrap(IExpression exp, bool brackets) => brackets ? "(" + exp + ")" : exp.ToString();

        /// <summary>
        /// A structure held in the app's formula text does not know the characters around it, so an
        /// operator there brackets itself.
        /// </summary>
        internal static string Enclose(IExpression exp, string text)
        {
            bool inText = exp.Parent != null && !(exp.Parent is UnaryExpression || exp.Parent is BinaryExpression || exp.Parent is DifferentParametersExpression);
            return inText ? "(" + text + ")" : text;
        }

        #endregion

        #region Values

        internal static double Num(object value)
        {
            if (value is double d)
                return d;
            if (value is Complex z && z.Imaginary == 0)
                return z.Real;
            throw new ArgumentException("A real number was expected, not " + value);
        }

        internal static Complex Cx(object value) => value is Complex z ? z : Num(value);

        private static double Factor(AngleMeasurement measurement) =>
            measurement == AngleMeasurement.Degree ? Math.PI / 180 : measurement == AngleMeasurement.Gradian ? Math.PI / 200 : 1;

        internal static Func<object, AngleMeasurement, object> Fn(Func<double, double> f, Func<Complex, Complex> c = null) =>
            (a, m) => a is Complex z && c != null ? (object)c(z) : f(Num(a));

        /// <summary>
        /// A trigonometric function: the argument is an angle in the given measurement.
        /// </summary>
        internal static Func<object, AngleMeasurement, object> Trig(Func<double, double> f, Func<Complex, Complex> c) =>
            (a, m) => a is Complex z ? (object)c(z * Factor(m)) : f(Num(a) * Factor(m));

        /// <summary>
        /// An inverse trigonometric function: the result is an angle in the given measurement.
        /// </summary>
        internal static Func<object, AngleMeasurement, object> Arc(Func<double, double> f) => (a, m) => f(Num(a)) / Factor(m);

        /// <summary>
        /// Ln, Lg and Sqrt: a negative real argument gives a complex result.
        /// </summary>
        internal static Func<object, AngleMeasurement, object> Real(Func<double, double> f, Func<Complex, Complex> c) =>
            (a, m) => a is double d && d >= 0 ? f(d) : (object)c(Cx(a));

        internal static Func<object, object, object> Compare(Func<double, double, bool> f) => (a, b) => f(Num(a), Num(b));

        internal static bool Equal(object a, object b) => a is bool || b is bool ? Equals(a, b) : Cx(a) == Cx(b);

        /// <summary>
        /// Logic on two bools, or bitwise on two whole numbers.
        /// </summary>
        internal static Func<object, object, object> Logic(Func<bool, bool, bool> f, Func<long, long, long> g) =>
            (a, b) => a is bool p && b is bool q ? f(p, q) : (object)(double)g((long)Num(a), (long)Num(b));

        internal static object Arith(char op, object a, object b)
        {
            if (a is double x && b is double y)
            {
                switch (op)
                {
                    case '+': return x + y;
                    case '-': return x - y;
                    case '*': return x * y;
                    case '/': return x / y;
                }
                double r = Math.Pow(x, y);
                // A negative base to a fractional power has a complex value.
                return double.IsNaN(r) && !double.IsNaN(x) && !double.IsNaN(y) ? (object)Complex.Pow(x, y) : r;
            }
            Complex u = Cx(a), v = Cx(b);
            switch (op)
            {
                case '+': return u + v;
                case '-': return u - v;
                case '*': return u * v;
                case '/': return u / v;
                default: return Complex.Pow(u, v);
            }
        }

        #endregion

        #region Matrices

        /// <summary>
        /// An evaluated matrix as rows and columns; a vector is one column.
        /// </summary>
        internal static double[,] ToArray(object value)
        {
            if (value is Matrix matrix)
            {
                var result = new double[matrix.Arguments.Length, matrix.SizeOfVectors];
                for (int i = 0; i < result.GetLength(0); i++)
                    for (int j = 0; j < result.GetLength(1); j++)
                        result[i, j] = Num(matrix[i][j].Execute());
                return result;
            }
            if (value is Vector vector)
            {
                var result = new double[vector.Arguments.Length, 1];
                for (int i = 0; i < result.GetLength(0); i++)
                    result[i, 0] = Num(vector[i].Execute());
                return result;
            }
            throw new ArgumentException("A matrix was expected, not " + value);
        }

        internal static Matrix FromArray(double[,] values)
        {
            var matrix = new Matrix(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < values.GetLength(0); i++)
                for (int j = 0; j < values.GetLength(1); j++)
                    matrix[i][j] = new Number(values[i, j]);
            return matrix;
        }

        /// <summary>
        /// Gauss–Jordan elimination with partial pivoting on a square matrix: the determinant, and
        /// the inverse when <paramref name="wantInverse"/> is set (a singular matrix then throws).
        /// </summary>
        internal static double Eliminate(double[,] a, out double[,] inverse, bool wantInverse)
        {
            int n = a.GetLength(0);
            if (n != a.GetLength(1))
                throw new ArgumentException("A square matrix was expected");
            inverse = new double[n, n];
            for (int i = 0; i < n; i++)
                inverse[i, i] = 1;
            double det = 1;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                        p = r;
                if (a[p, c] == 0)
                {
                    if (wantInverse)
                        throw new ArgumentException("The matrix is singular");
                    return 0;
                }
                if (p != c)
                {
                    det = -det;
                    for (int j = 0; j < n; j++)
                    {
                        (a[p, j], a[c, j]) = (a[c, j], a[p, j]);
                        (inverse[p, j], inverse[c, j]) = (inverse[c, j], inverse[p, j]);
                    }
                }
                double pivot = a[c, c];
                det *= pivot;
                for (int j = 0; j < n; j++)
                {
                    a[c, j] /= pivot;
                    inverse[c, j] /= pivot;
                }
                for (int r = 0; r < n; r++)
                {
                    double f = a[r, c];
                    if (r == c || f == 0)
                        continue;
                    for (int j = 0; j < n; j++)
                    {
                        a[r, j] -= f * a[c, j];
                        inverse[r, j] -= f * inverse[c, j];
                    }
                }
            }
            return det;
        }

        #endregion

        #region Numerics

        /// <summary>
        /// The body as a real function of one variable, bound first in the parameters.
        /// </summary>
        internal static Func<double, double> Function(IExpression body, Variable variable, ExpressionParameters parameters)
        {
            var bound = new Parameter(variable.Name, 0d);
            ExpressionParameters inner = parameters.With(bound);
            return x =>
            {
                bound.Value = x;
                return Num(body.Execute(inner));
            };
        }

        /// <summary>
        /// Sum (op '+') or Product (op '*'): the body at From, From + Step, ... up to To.
        /// </summary>
        internal static object Loop(DifferentParametersExpression loop, ExpressionParameters parameters, char op)
        {
            IExpression[] a = loop.Arguments;
            double from = Num(a[1].Execute(parameters)), to = Num(a[2].Execute(parameters)), step = Num(a[3].Execute(parameters));
            if (!(step > 0))
                throw new ArgumentException("The step must be positive");
            var bound = new Parameter(((Variable)a[4]).Name, 0d);
            ExpressionParameters inner = parameters.With(bound);
            object result = op == '+' ? 0d : 1d;
            for (int k = 0; from + k * step <= to + step * 1e-9; k++)
            {
                bound.Value = from + k * step;
                result = Arith(op, result, a[0].Execute(inner));
            }
            return result;
        }

        /// <summary>
        /// The n-th central difference over h^n, with h balancing rounding and truncation.
        /// </summary>
        internal static double Derivative(Func<double, double> f, double x, double order)
        {
            if (order < 0 || order != Math.Floor(order))
                throw new ArgumentException("The order of a derivative must be a whole number that is not negative");
            int n = (int)order;
            double h = Math.Pow(2.2e-16, 1.0 / (n + 2)) * Math.Max(1, Math.Abs(x)), sum = 0, c = 1;
            for (int k = 0; k <= n; k++)
            {
                sum += c * f(x + (n / 2.0 - k) * h);
                c = -c * (n - k) / (k + 1);
            }
            return sum / Math.Pow(h, n);
        }

        /// <summary>
        /// Composite Simpson's rule over 1000 intervals.
        /// </summary>
        internal static double Integral(Func<double, double> f, double a, double b)
        {
            const int n = 1000;
            double h = (b - a) / n, sum = f(a) + f(b);
            for (int i = 1; i < n; i++)
                sum += f(a + i * h) * (i % 2 == 1 ? 4 : 2);
            return sum * h / 3;
        }

        /// <summary>
        /// Newton's method from the start value, then from a few others; NaN when none converges.
        /// </summary>
        internal static double Root(Func<double, double> f, double start)
        {
            foreach (double first in new[] { start, 1, -1, 10, -10, 100, -100 })
            {
                double x = first;
                for (int i = 0; i < 100 && !double.IsNaN(x) && !double.IsInfinity(x); i++)
                {
                    double fx = f(x);
                    if (fx == 0)
                        return x;
                    double step = fx / Derivative(f, x, 1);
                    x -= step;
                    if (Math.Abs(step) <= 1e-12 * (1 + Math.Abs(x)))
                    {
                        if (Math.Abs(f(x)) < 1e-6)
                            return x;
                        break;
                    }
                }
            }
            return double.NaN;
        }

        #endregion
    }
}
