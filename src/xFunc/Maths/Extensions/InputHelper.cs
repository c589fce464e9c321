using System;
using System.Linq;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.LogicalAndBitwise;
using xFunc.Maths.Expressions.Programming;
using MGMKeys = Microsoft.Xna.Framework.Input.Keys;

namespace xFunc.Maths.Extensions
{
    /// <summary>
    /// Extends input manager.
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Both lists are searched linearly with LINQ Contains, and a character should appear in
        /// only one of them, because callers may test IsConst and IsVariable in either order.
        /// </summary>
        private static readonly char[] CONSTANTS      = { 'π', 'e', 'F', 'ε', 'µ', 'c', 'g', 'G', 'h', 'α', 'σ', 'γ', 'i' };
        /// <summary>
        /// 'e', 'c', 'g', 'h' and 'i' are constants, not variables, so they are kept out of this
        /// list.
        /// </summary>
        private static readonly char[] VARIABLES      = { 'x', 'y', 'z', 'a', 'b', 'd', 'j', 'k', 'l', 'm', 'n', 'θ', 'φ', 't', 'u', 'v' };

        private const char THETA      = 'θ';
        private const char PHI        = 'φ';
        private const char PI         = 'π';

        #region Checker

        /// <summary>
        /// Gets a value indicating whether the <paramref name="key"/> is a number.
        /// </summary>
        /// <param name="key">The key to check.</param>
        public static bool IsDigit(MGMKeys key)
        {
            // The digit keys form two contiguous ranges in the Keys enum, the top row and the
            // numeric keypad, so range checks are enough here.
            return key >= MGMKeys.D0 && key <= MGMKeys.D9 || key >= MGMKeys.NumPad0 && key <= MGMKeys.NumPad9;
        }

        /// <summary>
        /// Converts the <paramref name="key"/> to number.
        /// </summary>
        /// <param name="key">The key to convert.</param>
        public static int? GetNumber(MGMKeys key)
        {
            // The number is the offset from D0 on the top row or from NumPad0 on the keypad. For
            // example, D7 gives 7 and NumPad3 gives 3.
            if (key >= MGMKeys.D0 && key <= MGMKeys.D9)
                return key - MGMKeys.D0;
            if (key >= MGMKeys.NumPad0 && key <= MGMKeys.NumPad9)
                return key - MGMKeys.NumPad0;

            // Any key outside both ranges returns null rather than throwing, which matches IsDigit
            // returning false.
            return null;
        }

        /// <summary>
        /// Converts the <paramref name="binary"/> to char.
        /// </summary>
        /// <param name="binary">The binary to convert.</param>
        public static char GetOperatorChar(BinaryExpression binary)
        {
            // The type checks stop at the first match, so a subclass of one of these types returns
            // its base type's character.
            if (binary is Add)
                return '+';
            if (binary is Sub)
                return '-';
            if (binary is Mul)
                return '*';
            if (binary is Div)
                return '/';
            // Equal maps to '≡', not '=', so its output differs from the assignment-style
            // character.
            if (binary is Equal)
                return '≡';
            if (binary is NotEqual)
                return '≠';
            if (binary is LessOrEqual)
                return '≤';
            if (binary is LessThan)
                return '<';
            if (binary is GreaterOrEqual)
                return '≥';
            if (binary is GreaterThan)
                return '>';
            // Both the bitwise and the programming forms of And map to one character, so the
            // result alone cannot tell them apart; the same holds for Or below.
            if (binary is xFunc.Maths.Expressions.LogicalAndBitwise.And || binary is xFunc.Maths.Expressions.Programming.And)
                return '&';
            if (binary is xFunc.Maths.Expressions.LogicalAndBitwise.Or || binary is xFunc.Maths.Expressions.Programming.Or)
                return '|';
            if (binary is NAnd)
                return '⊼';
            if (binary is NOr)
                return '⊽';
            if (binary is XOr)
                return '⊕';

            // Any other BinaryExpression, including a null argument, ends up here.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is operator.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsOperator(this char c)
        {
            // Only the four arithmetic signs count as operators; comparison and logical characters
            // from GetOperatorChar return false.
            switch (c)
            {
                case '+':
                case '-':
                case '*':
                case '/':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is variable.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsVariable(this char c)
        {
            return VARIABLES.Contains(c);
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is number.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsNumber(char c)
        {
            // char.IsNumber also accepts non-ASCII numeric characters such as superscripts and
            // fractions, not only '0'–'9'.
            return char.IsNumber(c);
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is a decimal point.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsComma(char c)
        {
            // Only '.' is accepted as the decimal separator, whatever the device culture.
            return c == '.';
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is constants.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsConst(this char c)
        {
            return CONSTANTS.Contains(c);
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is bracket.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsBracket(char c)
        {
            return c == '(' || c == ')';
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="c"/> is factorial.
        /// </summary>
        /// <param name="c">The char to check.</param>
        public static bool IsFact(char c)
        {
            return c == '!';
        }

        #endregion
    }
}
