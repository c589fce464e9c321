/*
 * Keeps an editing cursor over expression trees using static state: one focused expression for the
 * whole program, plus a cursor index and a previous index for each node, stored in two
 * dictionaries keyed by node. CursorLeft and CursorRight start from the focused node and either
 * move its index within it or pass focus to a sibling, a neighbouring cell or the nearest
 * enclosing text node. Focus then walks down into the chosen node to a text, variable or number
 * leaf, picking the first or last part by comparing the parent's previous and current index.
 * SetCursorIndex must be the route for index changes, because it records the previous index that
 * this direction check depends on. The rest are type tests and casts, matrix and vector cell
 * lookup, recursive validation that parses text nodes, and a stored cursor position that raises an
 * event when set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Matrices;
using xFunc.Maths.Expressions.Statistical;
using xFunc.Maths.Extensions;

namespace xFunc.Maths
{
    /// <summary>
    /// All members are static, so the focus and every stored index are shared by every expression
    /// tree in the process.
    /// </summary>
    public static class InputExtensions
    {
        /// <summary>
        /// Both dictionaries exist before any extension method runs, so lookups never meet a null
        /// map.
        /// </summary>
        static InputExtensions()
        {
            cursorIndexes = new Dictionary<IExpression, int>();
            lastIndexes = new Dictionary<IExpression, int>();
        }

        /// <summary>
        /// After this call GetCursorIndex returns 0 and GetLastIndex returns -1 for the node, the
        /// same as for a node never touched; the focused expression is not cleared.
        /// </summary>
        public static void Reset(this IExpression exp)
        {
            lastIndexes.Remove(exp);
            cursorIndexes.Remove(exp);
        }

        /// <summary>
        /// A node with no stored index also counts as being at its first index, because the lookup
        /// defaults to 0.
        /// </summary>
        public static bool IsFirstIndex(this IExpression exp)
        {
            return exp.GetCursorIndex() == 0;
        }

        /// <summary>
        /// Only variables and text nodes can report an end position: a variable counts as one
        /// character wide, so index 1 is its end, and a text "abc" ends at index 3; every other
        /// type returns false.
        /// </summary>
        public static bool IsLastIndex(this IExpression exp)
        {
            if (exp is Variable && exp.GetCursorIndex() == 1)
                return true;

            if (exp is TextExpression && (exp as TextExpression).Text.Length == exp.GetCursorIndex())
                return true;
            return false;
        }

        /// <summary>
        /// Negative indexes are ignored, and so is an index past the end of a text node; other node
        /// types take any non-negative value.
        /// </summary>
        public static void SetCursorIndex(this IExpression exp, int index)
        {
            TextExpression txt = exp as TextExpression;
            if (index >= 0)
            {
                if (txt == null || index <= txt.Text.Length)
                {
                    // Save last index
                    int current = GetCursorIndex(exp);
                    // Storing the old index here lets IsIndexFromLeft and IsIndexFromRight tell
                    // the direction of the move, e.g. going from 2 to 3 leaves last 2 and current
                    // 3, which reads as coming from the left.
                    SetLastIndex(exp, current);

                    // An index that is rejected above leaves both the cursor and the last index
                    // untouched.
                    cursorIndexes[exp] = index;
                }
            }
        }

        /// <summary>
        /// Goes through SetCursorIndex, so the end bound for text and the record of the previous
        /// index both apply.
        /// </summary>
        public static void IncrementIndex(this IExpression exp)
        {
            SetCursorIndex(exp, exp.GetCursorIndex() + 1);
        }

        /// <summary>
        /// At index 0 this asks for -1, which SetCursorIndex ignores, so neither index changes.
        /// </summary>
        public static void DecrementIndex(this IExpression exp)
        {
            SetCursorIndex(exp, exp.GetCursorIndex() - 1);
        }

        /// <summary>
        /// True only when the direct parent is a binary expression and this node is its Left
        /// operand; a node with no parent gives false.
        /// </summary>
        public static bool IsLeftNode(this IExpression exp)
        {
            return exp.Parent is BinaryExpression && ((BinaryExpression)exp.Parent).Left == exp;
        }

        /// <summary>
        /// Mirror of IsLeftNode for the Right operand.
        /// </summary>
        public static bool IsRightNode(this IExpression exp)
        {
            return exp.Parent is BinaryExpression && ((BinaryExpression)exp.Parent).Right == exp;
        }

        /// <summary>
        /// Counts the characters of the integer part as printed, so 12.7 gives 2 and -5 gives 2
        /// because the minus sign is counted; NaN gives 0.
        /// </summary>
        public static int GetLength(this Number number)
        {
            if (number == null)
                throw new ArgumentNullException();
            if (double.IsNaN(number.Value))
                return 0;
            // The cast to int drops the fractional digits before the length is taken.
            return ((int)number.Value).ToString().Length;
        }

        /// <summary>
        /// Moves the cursor one step left from the focused expression; does nothing when nothing is
        /// focused.
        /// </summary>
        public static void CursorLeft()
        {
            IExpression child = GetFocusedExpression();
            if (child != null)
            {
                int childIndex = child.GetCursorIndex();
                // Still inside the node: step back one position instead of leaving it.
                if (childIndex > 0)
                {
                    child.DecrementIndex();
                    TextExpression txtChild = child as TextExpression;
                    // After stepping back inside text, an embedded expression at the new position
                    // takes focus, so the cursor enters it from its right side.
                    if (txtChild != null)
                    {
                        IExpression fChild = txtChild.CurrentExpression;
                        if (fChild != null) {
                            fChild.Focus();
                        }
                    }
                }
                else if (childIndex == 0)
                {
                    // Leftward order among a sum's parts is Arguments[0], then [2], then [1], then
                    // [4], and leaving Variable exits the sum.
                    if (child.Parent.IsSum())
                    {
                        Sum sum = child.Parent.AsSum();
                        if (child == sum.Variable)
                        {
                            // Focus goes to the nearest enclosing text node without moving its
                            // cursor; setting its last index one below the current one makes
                            // IsIndexFromLeft true for that text node.
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                        else if (child == sum.Arguments[1])
                        {
                            sum.Arguments[4].Focus();
                        }
                        else if (child == sum.Arguments[2])
                        {
                            sum.Arguments[1].Focus();
                        }
                        else if (child == sum.Arguments[0])
                        {
                            sum.Arguments[2].Focus();
                        }
                    }
                    else if (child.Parent.IsProduct())
                    {
                        Product product = child.Parent.AsProduct();
                        if (child == product.Variable)
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                        else if (child == product.Arguments[1])
                        {
                            product.Arguments[4].Focus();
                        }
                        else if (child == product.Arguments[2])
                        {
                            product.Arguments[1].Focus();
                        }
                        else if (child == product.Arguments[0])
                        {
                            product.Arguments[2].Focus();
                        }
                    }
                    else if (child.Parent.IsIntegral())
                    {
                        DefiniteIntegral integral = child.Parent.AsDefiniteIntegral();
                        if (child == integral.Left)
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                        else if (child == integral.Right)
                        {
                            integral.Left.Focus();
                        }
                        else if (child == integral.Body)
                        {
                            integral.Right.Focus();
                        }
                        else if (child == integral.Variable)
                        {
                            integral.Body.Focus();
                        }
                    }
                    else if(child.Parent.IsDerivative())
                    {
                        Derivative deriv = child.Parent.AsDerivative();
                        if(child == deriv.Variable)
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                        else if(child == deriv.Expression)
                        {
                            deriv.Variable.Focus();
                        }
                    }
                    else if(child.Parent is NDerivative)
                    {
                        NDerivative deriv = child.Parent as NDerivative;
                        if(child == deriv.Variable)
                        {
                            deriv.Number.Focus();
                        }
                        else if(child == deriv.Expression)
                        {
                            deriv.Variable.Focus();
                        }
                        else if(child == deriv.Number)
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                    }
                    else if(child.Parent.IsMatrix() || child.Parent.IsVector())
                    {
                        var parent = child.Parent.AsDifferentParameters();
                        int row = child.GetRowIndex();
                        int col = child.GetColumnIndex();
                        // Only matrix cells can have a column above 0, since GetColumnIndex
                        // returns 0 for vector elements, so the cast to Matrix holds here.
                        if(col > 0)
                        {
                            var matrix = parent.AsMatrix();
                            ((Vector)matrix.Arguments[row]).Arguments[col - 1].Focus();
                        }
                        else if(row > 0)
                        {
                            // Example for a 2x3 matrix: moving left from row 1, column 0 lands on
                            // row 0, column 2, the last column of the row above.
                            if (parent.IsMatrix())
                            {
                                var matrix = parent.AsMatrix();
                                ((Vector)matrix.Arguments[row - 1]).Arguments[matrix.GetColumnSize() - 1].Focus();
                            }
                            else if (parent.IsVector())
                            {
                                var vector = parent.AsVector();
                                vector[row - 1].Focus();
                            }
                        }
                        else
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                    }
                    else if (child.Parent is Root)
                    {
                        if (child.IsLeftNode())
                        {
                            BinaryExpression root = child.Parent as BinaryExpression;
                            root.Right.Focus();
                        }
                        else
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                    }
                    else if(child.Parent is Condition)
                    {
                        Condition cond = (Condition)child.Parent;
                        MultiCondition mult = (MultiCondition)cond.Parent;
                        
                        // The child's position is found by reference among the condition's
                        // arguments; -1 stays when it is not found.
                        int index = -1;
                        for(int i = 0; i < cond.Arguments.Length; i++)
                        {
                            var arg = cond.Arguments[i];
                            if (arg == child)
                            {
                                index = i;
                                break;
                            }
                        }
                        // Moves to the previous argument of the same condition, then to the
                        // previous condition, and exits only from the first argument of the first
                        // condition.
                        if(index > 0)
                        {
                            cond.Arguments[index - 1].Focus();
                        }
                        else
                        {
                            int i = mult.Arguments.ToList().IndexOf(cond);
                            if(i > 0)
                            {
                                mult.Arguments[i - 1].Focus();
                            }
                            else
                            {
                                child.FocusParent();
                                var expr = GetFocusedExpression();
                                expr.SetLastIndex(expr.GetCursorIndex() - 1);
                            }
                        }
                    }
                    else if(child.Parent is MultiCondition)
                    {
                        Console.WriteLine();
                    }
                    else if(child.Parent is Solve eq)
                    {
                        if (child == eq.Argument)
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                        else if (child == eq.Variable)
                        {
                            eq.Argument.Focus();
                        }
                    }
                    else
                    {
                        if (child.IsRightNode())
                        {
                            BinaryExpression binary = child.Parent as BinaryExpression;
                            binary.Left.Focus();
                        }
                        else
                        {
                            child.FocusParent();
                            var expr = GetFocusedExpression();
                            expr.SetLastIndex(expr.GetCursorIndex() - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the cursor one step right from the focused expression; does nothing when nothing
        /// is focused.
        /// </summary>
        public static void CursorRight()
        {
            IExpression child = GetFocusedExpression();
            if (child != null)
            {
                // Nodes that never report an end (numbers, for instance) always take this branch
                // and only have their index increased.
                if (!child.IsLastIndex())
                {
                    // When an embedded expression sits at the cursor, focus enters it and the
                    // text's own index is left unchanged.
                    if (child is TextExpression)
                    {
                        IExpression curr = (child as TextExpression).CurrentExpression;
                        if (curr != null)
                            curr.Focus();
                        else
                            child.IncrementIndex();
                    }
                    else
                        child.IncrementIndex();
                }
                else
                {
                    // Rightward order is Variable, Arguments[1], [2], [0]; leaving Arguments[0]
                    // exits the sum.
                    if (child.Parent.IsSum())
                    {
                        Sum sum = child.Parent.AsSum();
                        if (child == sum.Variable)
                        {
                            sum.Arguments[1].Focus();
                        }
                        else if (child == sum.Arguments[1])
                        {
                            sum.Arguments[2].Focus();
                        }
                        else if (child == sum.Arguments[2])
                        {
                            sum.Arguments[0].Focus();
                        }
                        else if (child == sum.Arguments[0])
                        {
                            // After focus moves to the enclosing text, its index is increased so
                            // the cursor sits just past the embedded node.
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.Parent.IsProduct())
                    {
                        Product product = child.Parent.AsProduct();
                        if (child == product.Variable)
                        {
                            product.Arguments[1].Focus();
                        }
                        else if (child == product.Arguments[1])
                        {
                            product.Arguments[2].Focus();
                        }
                        else if (child == product.Arguments[2])
                        {
                            product.Arguments[0].Focus();
                        }
                        else if (child == product.Arguments[0])
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.Parent.IsIntegral())
                    {
                        DefiniteIntegral integral = child.Parent.AsDefiniteIntegral();
                        if (child == integral.Left)
                        {
                            integral.Right.Focus();
                        }
                        else if (child == integral.Right)
                        {
                            integral.Body.Focus();
                        }
                        else if (child == integral.Body)
                        {
                            integral.Variable.Focus();
                        }
                        else if (child == integral.Variable)
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if(child.Parent.IsDerivative())
                    {
                        Derivative deriv = child.Parent.AsDerivative();
                        if(child == deriv.Variable)
                        {
                            deriv.Expression.Focus();
                        }
                        else if (child == deriv.Expression)
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.Parent is NDerivative)
                    {
                        NDerivative deriv = child.Parent as NDerivative;
                        if (child == deriv.Number)
                        {
                            deriv.Variable.Focus();
                        }
                        else if (child == deriv.Variable)
                        {
                            deriv.Expression.Focus();
                        }
                        else if (child == deriv.Expression)
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.Parent is MultiCondition)
                    {
                        Console.WriteLine("");
                    }
                    else if(child.Parent is Condition)
                    {
                        Condition cond = (Condition)child.Parent;
                        MultiCondition mult = (MultiCondition)cond.Parent;

                        int index = -1;
                        for (int i = 0; i < cond.Arguments.Length; i++)
                        {
                            var arg = cond.Arguments[i];
                            if (arg == child)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index < cond.Arguments.Length - 1)
                        {
                            // The condition's own index is increased before focus moves to the
                            // next argument.
                            child.Parent.IncrementIndex();
                            cond.Arguments[index + 1].Focus();
                        }
                        else
                        {
                            int i = mult.Arguments.ToList().IndexOf(cond);
                            if (i < mult.Arguments.Length - 1)
                            {
                                mult.Arguments[i + 1].Focus();
                            }
                            else
                            {
                                // The child's index is increased, then focus goes to the text that
                                // encloses the condition and that text's index is increased past
                                // it.
                                child.IncrementIndex();
                                child.Parent.FocusParent();
                                GetFocusedExpression().IncrementIndex();
                            }
                        }
                    }
                    else if(child.Parent is Solve eq)
                    {
                        if (child == eq.Argument)
                        {
                            eq.Variable.Focus();
                        }
                        else if (child == eq.Variable)
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if(child.Parent.HasDifferentParameters() && !(child.Parent is Round))
                    {
                        var parent = child.Parent.AsDifferentParameters();
                        int row = child.GetRowIndex();
                        int col = child.GetColumnIndex();

                        // For a vector GetColumnSize is 1, so this holds only for a matrix cell
                        // that is not in the last column.
                        if (col < parent.GetColumnSize() - 1)
                        {
                            Matrix mat = parent.AsMatrix();
                            ((Vector)mat.Arguments[row]).Arguments[col + 1].Focus();
                        }
                        else if(row < parent.GetRowSize() - 1)
                        {
                            var matrix = parent.AsMatrix();
                            if(matrix != null)
                            {
                                ((Vector)matrix.Arguments[row + 1]).Arguments[0].Focus();
                            }
                            else
                            {
                                var vector = parent.AsVector();
                                if(vector != null)
                                {
                                    vector[row + 1].Focus();
                                }
                            }
                        }
                        else
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.Parent is Root)
                    {
                        if (child.IsRightNode())
                        {
                            BinaryExpression root = child.Parent as BinaryExpression;
                            root.Left.Focus();
                        }
                        else
                        {
                            child.FocusParent();
                            GetFocusedExpression().IncrementIndex();
                        }
                    }
                    else if (child.IsLeftNode())
                    {
                        BinaryExpression binary = child.Parent as BinaryExpression;
                        binary.Right.Focus();
                    }
                    else
                    {
                        child.FocusParent();
                        GetFocusedExpression().IncrementIndex();
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain to the nearest text node and focuses it; with no text ancestor
        /// the focus stays where it was.
        /// </summary>
        private static void FocusParent(this IExpression exp)
        {
            if(exp.Parent != null)
            {
                if(exp.Parent is TextExpression)
                {
                    focusedExpression = exp.Parent;
                }
                else
                {
                    FocusParent(exp.Parent);
                }
            }
        }

        /// <summary>
        /// A node with no recorded last index (-1) and cursor 0 counts as entered from the left.
        /// </summary>
        public static bool IsIndexFromLeft(this IExpression exp)
        {
            return exp.GetLastIndex() < exp.GetCursorIndex();
        }

        /// <summary>
        /// When the two indexes are equal, this and IsIndexFromLeft are both false.
        /// </summary>
        public static bool IsIndexFromRight(this IExpression exp)
        {
            return exp.GetCursorIndex() < exp.GetLastIndex();
        }

        /// <summary>
        /// Looks only at direct children, unlike IsAnyChildFocused, which searches the whole
        /// subtree.
        /// </summary>
        public static bool IsChildFocused(this IExpression exp)
        {
            bool focused = false;
            if(exp is UnaryExpression)
            {
                focused = ((UnaryExpression)exp).Argument.IsFocused();
            }
            else if(exp is BinaryExpression)
            {
                focused = ((BinaryExpression)exp).Left.IsFocused() || ((BinaryExpression)exp).Right.IsFocused();
            }
            else if(exp is Matrix)
            {
                foreach(Vector vec in ((Matrix)exp).Arguments)
                {
                    foreach(var arg in vec.Arguments)
                    {
                        focused = arg.IsFocused();
                        if (focused)
                            break;
                    }
                    if (focused)
                        break;
                }
            }
            else if(exp is DifferentParametersExpression)
            {
                focused = ((DifferentParametersExpression)exp).Arguments.Any(a => a.IsFocused());
            }
            return focused;
        }

        /// <summary>
        /// Descends until it reaches a text, variable or number node, which becomes the single
        /// focused expression; types not listed here leave the focus unchanged.
        /// </summary>
        public static void Focus(this IExpression exp)
        {
            if(exp is UnaryExpression)
            {
                ((UnaryExpression)exp).Argument.Focus();
            }
            else if(exp is BinaryExpression && !(exp is Root))
            {
                // The direction of the parent's last index change picks the side: coming from the
                // left enters at Left, otherwise at Right.
                if(exp.Parent.IsIndexFromLeft())
                {
                    ((BinaryExpression)exp).Left.Focus();
                }
                else
                {
                    ((BinaryExpression)exp).Right.Focus();
                }
            }
            else if(exp is Root)
            {
                // Sides are swapped for a root, matching the Right-before-Left order used by the
                // cursor methods.
                if (exp.Parent.IsIndexFromLeft())
                {
                    ((BinaryExpression)exp).Right.Focus();
                }
                else
                {
                    ((BinaryExpression)exp).Left.Focus();
                }
            }
            else if(exp is TextExpression)
            {
                // Text nodes are focus targets themselves and are not descended into; CursorLeft
                // and CursorRight pick embedded nodes through CurrentExpression.
                focusedExpression = exp;
            }
            else if(exp is Matrix)
            {
                Matrix mat = (Matrix)exp;
                // Entering from the left goes to the first cell; otherwise to the last cell of the
                // last row, whose width comes from SizeOfVectors.
                if (exp.Parent.IsIndexFromLeft())
                {
                    mat[0, 0].Focus();
                }
                else
                {
                    mat[mat.Arguments.Length - 1, mat.SizeOfVectors - 1].Focus();
                }
            }
            else if(exp is Vector)
            {
                Vector vec = exp.AsVector();
                if (exp.Parent.IsIndexFromLeft())
                {
                    vec[0].Focus();
                }
                else
                {
                    vec[vec.Arguments.Length - 1].Focus();
                }
            }
            else if(exp is Variable)
            {
                focusedExpression = exp;
            }
            else if(exp is Sum)
            {
                Sum sum = exp.AsSum();
                // For sums and the integral, derivative and solve nodes below, equal last and
                // current indexes in the parent match neither test, so nothing gets focus.
                if (sum.Parent.IsIndexFromLeft())
                    sum.Variable.Focus();
                else if (sum.Parent.IsIndexFromRight())
                    sum.Arguments[0].Focus();
            }
            else if(exp is Product)
            {
                Product product = exp.AsProduct();
                if (product.Parent.IsIndexFromLeft())
                    product.Variable.Focus();
                else if (product.Parent.IsIndexFromRight())
                    product.Body.Focus();
            }
            else if(exp is DefiniteIntegral)
            {
                DefiniteIntegral integral = exp.AsDefiniteIntegral();
                if (integral.Parent.IsIndexFromLeft())
                    integral.Left.Focus();
                else if (integral.Parent.IsIndexFromRight())
                    integral.Variable.Focus();
            }
            else if(exp is Derivative)
            {
                Derivative deriv = exp as Derivative;
                if (deriv.Parent.IsIndexFromLeft())
                    deriv.Variable.Focus();
                else if (deriv.Parent.IsIndexFromRight())
                    deriv.Expression.Focus();
            }
            else if(exp is NDerivative)
            {
                NDerivative deriv = exp as NDerivative;
                if (deriv.Parent.IsIndexFromLeft())
                    deriv.Number.Focus();
                else if (deriv.Parent.IsIndexFromRight())
                    deriv.Expression.Focus();
            }
            else if(exp is Number)
            {
                focusedExpression = exp;
            }
            else if(exp is MultiCondition multiCondition)
            {
                if (exp.Parent.IsIndexFromLeft())
                    multiCondition.Arguments[0].Focus();
                else if (exp.Parent.IsIndexFromRight())
                    multiCondition.Arguments[multiCondition.Arguments.Length - 1].Focus();
            }
            else if(exp is Condition cond)
            {
                // The direction is read from the grandparent because a condition's direct parent
                // is the multi-condition, which has its own index.
                if (exp.Parent.Parent.IsIndexFromLeft())
                    cond.Arguments[0].Focus();
                else if (exp.Parent.Parent.IsIndexFromRight())
                    cond.Arguments[cond.Arguments.Length - 1].Focus();
            }
            else if(exp is Solve eq)
            {
                if (eq.Parent.IsIndexFromLeft())
                    eq.Argument.Focus();
                else if (eq.Parent.IsIndexFromRight())
                    eq.Variable.Focus();
            }
        }

        /// <summary>
        /// Nodes without a stored entry report 0.
        /// </summary>
        public static int GetCursorIndex(this IExpression exp)
        {
            if (!cursorIndexes.ContainsKey(exp))
                return 0;
            return cursorIndexes[exp];
        }

        /// <summary>
        /// Nodes without a stored entry report -1, so any first move reads as coming from the left.
        /// </summary>
        public static int GetLastIndex(this IExpression exp)
        {
            if (!lastIndexes.ContainsKey(exp))
                return -1;
            return lastIndexes[exp];
        }

        /// <summary>
        /// Writes the direction record without touching the cursor; used by CursorLeft when it
        /// leaves a node.
        /// </summary>
        private static int SetLastIndex(this IExpression exp, int index)
        {
            return lastIndexes[exp] = index;
        }

        /// <summary>
        /// Returns false for every node while nothing has been focused yet.
        /// </summary>
        public static bool IsFocused(this IExpression exp)
        {
            return focusedExpression != null && focusedExpression == exp;
        }
         
        public static IExpression GetFocusedExpression()
        {
            return focusedExpression;
        }

        /// <summary>
        /// Returns the same instance when it is already text; anything else gets wrapped in a new
        /// TextExpression.
        /// </summary>
        public static TextExpression ToTextExpression(this IExpression exp)
        {
            if (exp == null)
                throw new ArgumentNullException("exp");
            TextExpression txt = exp as TextExpression;
            if (txt == null)
                txt = new TextExpression(exp);
            return txt;
        }

        public static bool IsBodyOfSum(this IExpression exp)
        {
            return exp.Parent is Sum && (exp.Parent as Sum).Body == exp;
        }

        public static bool IsBodyOfProduct(this IExpression exp)
        {
            return exp.Parent is Product && (exp.Parent as Product).Body == exp;
        }

        public static bool IsBodyOfDerivative(this IExpression exp)
        {
            return exp.Parent is Derivative && (exp.Parent as Derivative).Expression == exp;
        }

        public static bool IsChildOfIntegral(this IExpression exp)
        {
            return exp.Parent is DefiniteIntegral;
        }

        public static bool IsChildOfLog(this IExpression exp)
        {
            return exp.Parent is Log;
        }

        /// <summary>
        /// Also matches a node wrapped in one text node whose own parent is a division.
        /// </summary>
        public static bool IsAnyChildOfDiv(this IExpression exp)
        { 
            return exp.Parent is Div || (exp.Parent is TextExpression && exp.Parent.Parent is Div);
        }

        public static bool IsChildOfSum(this IExpression exp)
        {
            return exp.Parent is Sum;
        }

        public static bool IsChildOfProduct(this IExpression exp)
        {
            return exp.Parent is Product;
        }

        public static bool IsBodyOfIntegral(this IExpression exp)
        {
            return exp.Parent is DefiniteIntegral && (exp.Parent as DefiniteIntegral).Body == exp;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when the node is the right
        /// operand of a Pow or a Root, or when any ancestor is, checked recursively.
        /// </summary>
        public static bool IsChildOfExponent(this IExpression exp)
        {
            if(exp != null && exp.Parent != null)
            {
                if(exp.Parent is Pow && exp.IsRightNode() || (exp.Parent is Root && exp.IsRightNode()) || exp.Parent.IsChildOfExponent())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike IsChildFocused this includes the node itself and searches every level; the search
        /// stops at the first focused node it finds.
        /// </summary>
        public static bool IsAnyChildFocused(this IExpression exp)
        {
            if (exp == null)
                return false;
            if (exp.IsFocused())
                return true;
            if(exp is UnaryExpression un)
            {
                return un.Argument.IsAnyChildFocused();
            }
            else if(exp is BinaryExpression bin)
            {
                return bin.Left.IsAnyChildFocused() || bin.Right.IsAnyChildFocused();
            }
            else if(exp is DifferentParametersExpression dif)
            {
                foreach(var arg in dif.Arguments)
                {
                    if (arg.IsAnyChildFocused())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only the direct parent, unlike IsChildOfExponent.
        /// </summary>
        public static bool IsExponent(this IExpression exp)
        {
            return exp != null && exp.Parent is Pow && (exp.Parent as Pow).Right == exp;
        }

        /// <summary>
        /// Non-text nodes never count as empty.
        /// </summary>
        public static bool IsEmpty(this IExpression exp)
        {
            return exp is TextExpression && string.IsNullOrEmpty((exp as TextExpression).Text);
        }

        /// <summary>
        /// Searches every ancestor but not the node itself; a null node or a root returns false.
        /// </summary>
        public static bool IsChildOf<T>(this IExpression exp) where T : IExpression
        {
            return exp != null && exp.Parent != null && (exp.Parent is T || exp.Parent.IsChildOf<T>());
        }

        public static bool IsBinary(this IExpression exp)
        {
            return exp is BinaryExpression;
        }

        public static bool IsUnary(this IExpression exp)
        {
            return exp is UnaryExpression;
        }

        public static bool IsVariable(this IExpression exp)
        {
            return exp is Variable;
        }

        public static bool IsText(this IExpression exp)
        {
            return exp is TextExpression;
        }

        public static bool IsNumber(this IExpression exp)
        {
            return exp is Number;
        }

        public static bool HasDifferentParameters(this IExpression exp)
        {
            return exp is DifferentParametersExpression;
        }

        public static BinaryExpression AsBinary(this IExpression exp)
        {
            return exp as BinaryExpression;
        }

        public static UnaryExpression AsUnary(this IExpression exp)
        {
            return exp as UnaryExpression;
        }

        public static Number AsNumber(this IExpression exp)
        {
            return exp as Number;
        }

        public static Variable AsVariable(this IExpression exp)
        {
            return exp as Variable;
        }

        public static TextExpression AsText(this IExpression exp)
        {
            return exp as TextExpression;
        }

        public static DifferentParametersExpression AsDifferentParameters(this IExpression exp)
        {
            return exp as DifferentParametersExpression;
        }

        public static bool IsMatrix(this IExpression exp)
        {
            return exp is Matrix;
        }

        public static bool IsVector(this IExpression exp)
        {
            return exp is Vector;
        }

        public static bool IsSum(this IExpression exp)
        {
            return exp is Sum;
        }

        public static bool IsPow(this IExpression exp)
        {
            return exp is Pow;
        }

        public static bool IsRoot(this IExpression exp)
        {
            return exp is Root;
        }

        public static bool IsProduct(this IExpression exp)
        {
            return exp is Product;
        }

        public static bool IsIntegral(this IExpression exp)
        {
            return exp is DefiniteIntegral;
        }

        public static bool IsDerivative(this IExpression exp)
        {
            return exp is Derivative;
        }

        public static Derivative AsDerivative(this IExpression exp)
        {
            return exp as Derivative;
        }

        public static Sum AsSum(this IExpression exp)
        {
            return exp as Sum;
        }

        public static Product AsProduct(this IExpression exp)
        {
            return exp as Product;
        }

        public static DefiniteIntegral AsDefiniteIntegral(this IExpression exp)
        {
            return exp as DefiniteIntegral;
        }

        public static Root AsRoot(this IExpression exp)
        {
            return exp as Root;
        }

        public static Matrix AsMatrix(this IExpression exp)
        {
            return exp as Matrix;
        }

        public static Vector AsVector(this IExpression exp)
        {
            return exp as Vector;
        }

        /// <summary>
        /// The width is read from the first row only, e.g. a 2x3 matrix gives 3; anything that is
        /// not a matrix counts as one column.
        /// </summary>
        public static int GetColumnSize(this DifferentParametersExpression exp)
        {
            if (exp.IsMatrix())
                return exp.AsMatrix().Arguments[0].ParametersCount;
            else
                return 1;
        }

        /// <summary>
        /// A matrix gives its row count, a vector its length, and any other type 1.
        /// </summary>
        public static int GetRowSize(this DifferentParametersExpression exp)
        {
            Matrix mat;
            if((mat = exp as Matrix) != null)
            {
                return mat.Arguments.Length;
            }
            Vector vec;
            if ((vec = exp as Vector) != null)
            {
                return vec.Arguments.Length;
            }
            return 1;
        }

        /// <summary>
        /// Returns -1 when the parent is missing, is not a matrix or vector, or the node is not
        /// found; a vector element always reports column 0 without being looked up.
        /// </summary>
        public static int GetColumnIndex(this IExpression exp)
        {
            DifferentParametersExpression differentExp;
            if((differentExp = exp.Parent.AsDifferentParameters()) != null)
            {
                if(!(differentExp is Vector))
                {
                    Matrix mat;
                    if((mat = differentExp.AsMatrix()) != null)
                    {
                        // Cells are scanned column by column and matched by reference.
                        for (int i = 0; i < differentExp.GetColumnSize(); i++)
                        {
                            for (int j = 0; j < differentExp.GetRowSize(); j++)
                            {
                                if (((Vector)mat.Arguments[j]).Arguments[i] == exp)
                                    return i;
                            }
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// A vector element reports its position; a matrix cell reports its row, e.g. the cell at
        /// row 1, column 2 of a 2x3 matrix gives 1.
        /// </summary>
        public static int GetRowIndex(this IExpression exp)
        {
            DifferentParametersExpression differentExp;
            if ((differentExp = exp.Parent.AsDifferentParameters()) != null)
            {
                Vector vec;
                if((vec = differentExp.AsVector()) != null)
                {
                    for (int i = 0; i < vec.Arguments.Length; i++)
                    {
                        if (vec[i] == exp)
                            return i;
                    }
                }
                Matrix mat;
                if ((mat = differentExp.AsMatrix()) != null)
                {
                    for (int i = 0; i < differentExp.GetColumnSize(); i++)
                    {
                        for (int j = 0; j < differentExp.GetRowSize(); j++)
                        {
                            if (((Vector)mat.Arguments[j]).Arguments[i] == exp)
                                return j;
                        }
                    }
                }
            }
            return -1; 
        }

        /// <summary>
        /// Parameters are column then row, but the lookup goes through the row vector first.
        /// </summary>
        public static IExpression GetCell(this Matrix mat, int column, int row)
        {
            return ((Vector)mat.Arguments[row]).Arguments[column];
        }

        /// <summary>
        /// Replaces the reference held in the row vector's argument array.
        /// </summary>
        public static void SetCell(this Matrix mat, int column, int row, IExpression value)
        {
            ((Vector)mat.Arguments[row]).Arguments[column] = value;
        }

        /// <summary>
        /// Validates recursively and records the outcome on each visited node through
        /// SetValidState.
        /// </summary>
        public static bool Validate(this IExpression exp)
        {
            if (exp == null)
                throw new ArgumentNullException("exp");
            bool result = false;
            if (exp.IsBinary())
            {
                BinaryExpression binary = exp.AsBinary();
                // && stops early, so when Left fails, Right is neither validated nor given a
                // recorded state.
                result = binary.Left.Validate() && binary.Right.Validate();
            }
            else if (exp.IsUnary())
            {
                UnaryExpression unary = exp.AsUnary();
                result = unary.Argument.Validate();
            }
            else if (exp.IsVariable())
            {
                result = true;
            }
            else if (exp.IsNumber())
            {
                result = true;
            }
            else if (exp.HasDifferentParameters())
            {
                result = true;
                DifferentParametersExpression parameters = exp.AsDifferentParameters();
                // Every parameter is validated, even after a failure, so each one gets its state
                // recorded.
                foreach (var param in parameters.Arguments)
                {
                    if (!param.Validate())
                        result = false;
                }
            }
            else if (exp is TextExpression)
            {
                TextExpression text = exp.AsText();
                // Empty text and any type not handled above stay invalid.
                if (!text.IsEmpty())
                {
                    try
                    {
                        // Non-empty text counts as valid only when the shared parser returns a
                        // result for its string form.
                        result = testParser.Parse(text.ToString()) != null;
                    }
                    catch (Exception e)
                    {
                        #region Catch and handle Exceptions
                        // A parse error is written to the console and the result stays false.
                        Console.WriteLine(e.Message);
                        #endregion
                    }
                }
            }
            exp.SetValidState(result);
            return result;
        }

        /// <summary>
        /// Stores the position and then notifies subscribers with a null sender, since the class is
        /// static.
        /// </summary>
        public static void SetCursorPos(int x, int y)
        {
            CursorPosX = x;
            CursorPosY = y;
            CursorIndexChanged?.Invoke(null, EventArgs.Empty);
        }

        public static int GetCursorPosX()
        {
            return CursorPosX;
        }

        public static int GetCursorPosY()
        {
            return CursorPosY;
        }

        /// <summary>
        /// Both coordinates start at 0 until SetCursorPos is called.
        /// </summary>
        static int CursorPosX, CursorPosY;
        public static event EventHandler CursorIndexChanged;
        /// <summary>
        /// A single parser instance is shared by every Validate call.
        /// </summary>
        static Parser testParser = new Parser();
        static Dictionary<IExpression, int> cursorIndexes;
        static Dictionary<IExpression, int> lastIndexes;
        /// <summary>
        /// Null until the first Focus reaches a leaf; only Focus and FocusParent change it.
        /// </summary>
        static IExpression focusedExpression;
    }
}
