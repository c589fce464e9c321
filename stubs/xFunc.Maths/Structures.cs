// Replacement for the xFunc maths library (not served here): matrices and vectors, sums and
// products, derivatives, integrals, solve and conditions, each with its arguments in the order the
// app's formula editor walks them.
using System.Linq;

namespace xFunc.Maths.Expressions.Matrices
{
    /// <summary>
    /// Rows of equal vectors, written {{a,b},{c,d}}; it evaluates to a matrix of numbers.
    /// </summary>
    public class Matrix : DifferentParametersExpression
    {
        public Matrix(int rows, int columns) : base(Enumerable.Range(0, rows).Select(i => (IExpression)new Vector(columns)).ToArray(), rows) { }

        public Vector this[int row]
        {
            get { return (Vector)Arguments[row]; }
            set { Arguments[row] = Calc.Adopt(value, this); }
        }

        public IExpression this[int row, int column] => this[row][column];

        public int SizeOfVectors => this[0].ParametersCount;

        public override object Execute(ExpressionParameters parameters)
        {
            var result = new Matrix(Arguments.Length, SizeOfVectors);
            for (int i = 0; i < Arguments.Length; i++)
                result[i] = (Vector)this[i].Execute(parameters);
            return result;
        }

        public override string ToString() => "{" + string.Join(",", Arguments.Select(a => a.ToString())) + "}";
    }

    /// <summary>
    /// Written {a,b,c}; it evaluates to a vector of numbers.
    /// </summary>
    public class Vector : DifferentParametersExpression
    {
        public Vector(int size) : base(new IExpression[size], size) { }

        public IExpression this[int index]
        {
            get { return Arguments[index]; }
            set { Arguments[index] = Calc.Adopt(value, this); }
        }

        public override object Execute(ExpressionParameters parameters)
        {
            var result = new Vector(Arguments.Length);
            for (int i = 0; i < Arguments.Length; i++)
                result[i] = new Number(Calc.Num(this[i].Execute(parameters)));
            return result;
        }

        public override string ToString() => "{" + string.Join(",", Arguments.Select(a => a.ToString())) + "}";
    }

    public class Determinant : UnaryExpression
    {
        public Determinant(IExpression argument) : base(argument, (a, m) => Calc.Eliminate(Calc.ToArray(a), out _, false)) { }
    }

    public class Inverse : UnaryExpression
    {
        public Inverse(IExpression argument) : base(argument, (a, m) =>
        {
            Calc.Eliminate(Calc.ToArray(a), out double[,] inverse, true);
            return Calc.FromArray(inverse);
        })
        { }
    }

    public class Transpose : UnaryExpression
    {
        public Transpose(IExpression argument) : base(argument, (a, m) =>
        {
            double[,] x = Calc.ToArray(a), t = new double[x.GetLength(1), x.GetLength(0)];
            for (int i = 0; i < x.GetLength(0); i++)
                for (int j = 0; j < x.GetLength(1); j++)
                    t[j, i] = x[i, j];
            return Calc.FromArray(t);
        })
        { }
    }
}

namespace xFunc.Maths.Expressions.Statistical
{
    /// <summary>
    /// sum(body,from,to,step,variable): the body added up while the variable runs from From to To.
    /// </summary>
    public class Sum : DifferentParametersExpression
    {
        public Sum(IExpression body, IExpression from, IExpression to, IExpression step, Variable variable) : base(new[] { body, from, to, step, variable }, 5) { }

        public IExpression Body => Arguments[0];

        public IExpression From => Arguments[1];

        public IExpression To => Arguments[2];

        public Variable Variable => (Variable)Arguments[4];

        public override object Execute(ExpressionParameters parameters) => Calc.Loop(this, parameters, '+');
    }

    /// <summary>
    /// product(body,from,to,step,variable).
    /// </summary>
    public class Product : DifferentParametersExpression
    {
        public Product(IExpression body, IExpression from, IExpression to, IExpression step, Variable variable) : base(new[] { body, from, to, step, variable }, 5) { }

        public IExpression Body => Arguments[0];

        public IExpression From => Arguments[1];

        public IExpression To => Arguments[2];

        public Variable Variable => (Variable)Arguments[4];

        public override object Execute(ExpressionParameters parameters) => Calc.Loop(this, parameters, '*');
    }
}

namespace xFunc.Maths.Expressions
{
    /// <summary>
    /// derivative(body,variable): the slope at the variable's current value.
    /// </summary>
    public class Derivative : DifferentParametersExpression
    {
        public Derivative(IExpression body, Variable variable) : base(new[] { body, variable }, 2) { }

        public IExpression Expression => Arguments[0];

        public Variable Variable => (Variable)Arguments[1];

        public override object Execute(ExpressionParameters parameters) =>
            Calc.Derivative(Calc.Function(Expression, Variable, parameters), Calc.Num(Calc.Lookup(parameters, Variable.Name)), 1);
    }

    /// <summary>
    /// nderivative(body,order,variable): the derivative of the given order at the variable's
    /// current value.
    /// </summary>
    public class NDerivative : DifferentParametersExpression
    {
        public NDerivative(IExpression body, IExpression number, Variable variable) : base(new[] { body, number, variable }, 3) { }

        public IExpression Expression => Arguments[0];

        public IExpression Number => Arguments[1];

        public Variable Variable => (Variable)Arguments[2];

        public override object Execute(ExpressionParameters parameters) =>
            Calc.Derivative(Calc.Function(Expression, Variable, parameters), Calc.Num(Calc.Lookup(parameters, Variable.Name)), Calc.Num(Number.Execute(parameters)));
    }

    /// <summary>
    /// definiteintegral(body,variable,lower,upper): Left is the lower bound, Right the upper.
    /// </summary>
    public class DefiniteIntegral : DifferentParametersExpression
    {
        public DefiniteIntegral(IExpression body, Variable variable, IExpression left, IExpression right) : base(new[] { body, variable, left, right }, 4) { }

        public IExpression Body => Arguments[0];

        public Variable Variable => (Variable)Arguments[1];

        public IExpression Left => Arguments[2];

        public IExpression Right => Arguments[3];

        public override object Execute(ExpressionParameters parameters) =>
            Calc.Integral(Calc.Function(Body, Variable, parameters), Calc.Num(Left.Execute(parameters)), Calc.Num(Right.Execute(parameters)));
    }

    /// <summary>
    /// solve(argument,variable): a root of the argument, searched from the variable's current
    /// value (or 0 when it has none).
    /// </summary>
    public class Solve : DifferentParametersExpression
    {
        public Solve(IExpression argument, Variable variable) : base(new[] { argument, variable }, 2) { }

        public IExpression Argument => Arguments[0];

        public Variable Variable => (Variable)Arguments[1];

        public override object Execute(ExpressionParameters parameters)
        {
            double start = parameters.Variables.Exists(p => p.Key == Variable.Name) ? Calc.Num(Calc.Lookup(parameters, Variable.Name)) : 0;
            return Calc.Root(Calc.Function(Argument, Variable, parameters), start);
        }
    }

    /// <summary>
    /// condition(expression,logic): the expression's value where the logic holds, else NaN.
    /// </summary>
    public class Condition : DifferentParametersExpression
    {
        public Condition(IExpression[] arguments, int count) : base(arguments, count) { }

        public IExpression Expression => Arguments[0];

        public IExpression ConditionLogic => Arguments[1];

        public override object Execute(ExpressionParameters parameters) =>
            (bool)ConditionLogic.Execute(parameters) ? Expression.Execute(parameters) : double.NaN;
    }

    /// <summary>
    /// multicondition(condition(...),...): the expression of the first condition whose logic holds,
    /// else NaN.
    /// </summary>
    public class MultiCondition : DifferentParametersExpression
    {
        public MultiCondition(Condition[] arguments, int count) : base(arguments, count) { }

        public override object Execute(ExpressionParameters parameters)
        {
            foreach (Condition condition in Arguments.Cast<Condition>())
            {
                if ((bool)condition.ConditionLogic.Execute(parameters))
                    return condition.Expression.Execute(parameters);
            }
            return double.NaN;
        }
    }
}
