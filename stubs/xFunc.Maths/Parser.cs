// Replacement for the xFunc maths library (not served here): the parser of what the user types
// into a formula and of what the expressions' ToString writes. Text it cannot read throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.ComplexNumbers;
using xFunc.Maths.Expressions.LogicalAndBitwise;
using xFunc.Maths.Expressions.Matrices;
using xFunc.Maths.Expressions.Programming;
using xFunc.Maths.Expressions.Trigonometric;

namespace xFunc.Maths
{
    /// <summary>
    /// Precedence from loose to tight: | ⊽ ⊕, then &amp; ⊼, then comparisons, + -, * / and implied
    /// multiplication (2x, 3(x+1), xy), a leading minus, ^ (from the right), a trailing !. Functions
    /// are read by their lowercased type name or the short name the app shows, as name(arg,...);
    /// {a,b} is a vector and {{a,b},{c,d}} a matrix.
    /// </summary>
    public class Parser
    {
        private static readonly Regex NumberPattern = new Regex(@"\G([0-9]+\.?[0-9]*|\.[0-9]+)(E[+-]?[0-9]+)?");

        private static readonly Dictionary<char, Func<IExpression, IExpression, IExpression>> Operators = new Dictionary<char, Func<IExpression, IExpression, IExpression>>
        {
            ['+'] = (l, r) => new Add(l, r),
            ['-'] = (l, r) => new Sub(l, r),
            ['*'] = (l, r) => new Mul(l, r),
            ['/'] = (l, r) => new Div(l, r),
            ['≡'] = (l, r) => new Equal(l, r),
            ['≠'] = (l, r) => new NotEqual(l, r),
            ['≤'] = (l, r) => new LessOrEqual(l, r),
            ['<'] = (l, r) => new LessThan(l, r),
            ['≥'] = (l, r) => new GreaterOrEqual(l, r),
            ['>'] = (l, r) => new GreaterThan(l, r),
            ['&'] = (l, r) => new Expressions.LogicalAndBitwise.And(l, r),
            ['|'] = (l, r) => new Expressions.LogicalAndBitwise.Or(l, r),
            ['⊼'] = (l, r) => new NAnd(l, r),
            ['⊽'] = (l, r) => new NOr(l, r),
            ['⊕'] = (l, r) => new XOr(l, r),
        };

        /// <summary>
        /// Every expression written as name(...), by its lowercased type name, and the short names.
        /// </summary>
        private static readonly Dictionary<string, List<Type>> Functions = CreateFunctions();

        private static Dictionary<string, List<Type>> CreateFunctions()
        {
            var functions = new Dictionary<string, List<Type>>();
            void Add(string name, Type type)
            {
                if (!functions.TryGetValue(name, out List<Type> types))
                    functions[name] = types = new List<Type>();
                types.Add(type);
            }

            foreach (Type type in typeof(Parser).Assembly.GetExportedTypes())
            {
                if (!type.IsAbstract && (type.IsSubclassOf(typeof(UnaryExpression)) || type.IsSubclassOf(typeof(DifferentParametersExpression)) || type == typeof(Log) || type == typeof(Root)))
                    Add(type.Name.ToLowerInvariant(), type);
            }
            Add("asin", typeof(Arcsin));
            Add("acos", typeof(Arccos));
            Add("atan", typeof(Arctan));
            Add("acot", typeof(Arccot));
            Add("arg", typeof(Phase));
            Add("det", typeof(Determinant));
            Add("round", typeof(RoundUnary));
            return functions;
        }

        public IExpression Parse(string function)
        {
            if (string.IsNullOrWhiteSpace(function))
                throw new ArgumentException("There is nothing to parse.", nameof(function));

            var reader = new Reader(function);
            IExpression result = reader.Binary(1);
            if (reader.Peek() != '\0')
                throw reader.Error("Unexpected '" + reader.Peek() + "'");
            return result;
        }

        private class Reader
        {
            private readonly string text;
            private int position;

            public Reader(string text)
            {
                this.text = text;
            }

            public Exception Error(string message) => new FormatException(message + " at " + position + " in \"" + text + "\".");

            public char Peek()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
                return position < text.Length ? text[position] : '\0';
            }

            private bool Take(char c)
            {
                if (Peek() != c)
                    return false;
                position++;
                return true;
            }

            private void Expect(char c)
            {
                if (!Take(c))
                    throw Error("'" + c + "' expected");
            }

            /// <summary>
            /// Levels 1 to 5 are the binary operators from Calc.Precedence; at level 5 an operand
            /// that follows directly is multiplied.
            /// </summary>
            public IExpression Binary(int level)
            {
                if (level > 5)
                    return Unary();

                IExpression left = Binary(level + 1);
                while (true)
                {
                    char c = Peek();
                    if (Operators.TryGetValue(c, out var create) && Calc.Precedence(c) == level)
                    {
                        position++;
                        left = create(left, Binary(level + 1));
                    }
                    else if (level == 5 && (char.IsDigit(c) || char.IsLetter(c) || c == '(' || c == '{'))
                    {
                        left = new Mul(left, Power());
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private IExpression Unary() => Take('-') ? new UnaryMinus(Unary()) : Power();

            private IExpression Power()
            {
                IExpression result = Primary();
                while (Take('!'))
                    result = new Fact(result);
                return Take('^') ? new Pow(result, Unary()) : result;
            }

            private List<IExpression> List()
            {
                var items = new List<IExpression> { Binary(1) };
                while (Take(','))
                    items.Add(Binary(1));
                return items;
            }

            private IExpression Primary()
            {
                char c = Peek();
                if (Take('('))
                {
                    IExpression result = Binary(1);
                    Expect(')');
                    return result;
                }
                if (Take('{'))
                {
                    List<IExpression> items = List();
                    Expect('}');
                    return MatrixOrVector(items);
                }

                Match number = NumberPattern.Match(text, position);
                if (number.Success)
                {
                    position += number.Length;
                    return new Number(double.Parse(number.Value, NumberStyles.Float, CultureInfo.InvariantCulture));
                }

                string name = Functions.Keys.Where(IsCall).OrderByDescending(k => k.Length).FirstOrDefault();
                if (name != null)
                {
                    position += name.Length;
                    Expect('(');
                    List<IExpression> arguments = List();
                    Expect(')');
                    return Create(name, arguments);
                }

                if (c != '\0' && Calc.Letters.IndexOf(c) >= 0)
                {
                    position++;
                    return new Variable(c.ToString());
                }
                throw Error(c == '\0' ? "The formula ends too early" : "Unexpected '" + c + "'");
            }

            private bool IsCall(string name)
            {
                int end = position + name.Length;
                if (end > text.Length || string.CompareOrdinal(text, position, name, 0, name.Length) != 0)
                    return false;
                while (end < text.Length && char.IsWhiteSpace(text[end]))
                    end++;
                return end < text.Length && text[end] == '(';
            }

            /// <summary>
            /// The first constructor that takes the arguments as they are, or as an array and its
            /// length (conditions).
            /// </summary>
            private IExpression Create(string name, List<IExpression> arguments)
            {
                foreach (var constructor in Functions[name].SelectMany(t => t.GetConstructors()))
                {
                    Type[] types = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                    if (types.Length == arguments.Count && arguments.Select((a, i) => types[i].IsInstanceOfType(a)).All(b => b))
                        return (IExpression)constructor.Invoke(arguments.ToArray());

                    if (types.Length == 2 && types[0].IsArray && types[1] == typeof(int) && arguments.All(types[0].GetElementType().IsInstanceOfType))
                    {
                        Array array = Array.CreateInstance(types[0].GetElementType(), arguments.Count);
                        for (int i = 0; i < arguments.Count; i++)
                            array.SetValue(arguments[i], i);
                        return (IExpression)constructor.Invoke(new object[] { array, arguments.Count });
                    }
                }
                throw Error(name + " does not take these " + arguments.Count + " arguments");
            }

            private static IExpression MatrixOrVector(List<IExpression> items)
            {
                int columns = (items[0] as Vector)?.ParametersCount ?? 0;
                if (columns > 0 && items.All(i => i is Vector row && row.ParametersCount == columns))
                {
                    var matrix = new Matrix(items.Count, columns);
                    for (int i = 0; i < items.Count; i++)
                        matrix[i] = (Vector)items[i];
                    return matrix;
                }

                var vector = new Vector(items.Count);
                for (int i = 0; i < items.Count; i++)
                    vector[i] = items[i];
                return vector;
            }
        }
    }
}
