/*
 * Holds one editable field of a formula editor as a string in which each '$' marks an embedded
 * structure (a function, div, pow, log, root, matrix, vector, integral, sum, condition and so on),
 * kept in innerExpressions under the index of its '$'. When built from an existing expression
 * tree, GetText first replaces each structure with a fresh key char from the static map, and
 * InitWithExpression then swaps every key char for '$' and records the structure at that index,
 * while the children of each structure become nested TextExpression fields. The cursor lives in
 * InputExtensions: the Insert methods put a '$' at the cursor and register the new structure
 * there, Remove handles backspace by moving between fields or dissolving a structure, and edits
 * that add or drop chars shift the keys after them so each key still points at its '$'. ToString
 * splices the structures back into text, while the evaluation members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xFunc.Maths.Analyzers;
using xFunc.Maths.Analyzers.Formatters;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Hyperbolic;
using xFunc.Maths.Expressions.Matrices;
using xFunc.Maths.Expressions.Statistical;
using xFunc.Maths.Expressions.Trigonometric;

namespace xFunc.Maths.Extensions
{
    /// <summary>
    /// While a field of one of its structures has focus, this field keeps its own cursor on that
    /// structure's '$'. InsertUnary, Remove and RemoveAndFocus all rely on this to find the
    /// structure again by cursor index.
    /// </summary>
    public class TextExpression : IExpression
    {
        /// <summary>
        /// Shared by every instance and written only by StoreExpr; GetExpr reads it back by key
        /// while InitWithExpression turns key chars into '$'.
        /// </summary>
        private static Dictionary<char, IExpression> map = new Dictionary<char, IExpression>();
        /// <summary>
        /// Next key to hand out. It starts at 10000, the same bound InitWithExpression uses to tell
        /// key chars from ordinary text.
        /// </summary>
        private static short mapOffset = 10000;

        /// <summary>
        /// Plain chars plus one '$' per embedded structure. Outside the constructors it changes
        /// only through Text, so TextChanged fires.
        /// </summary>
        private string text;
        /// <summary>
        /// Maps the index of a '$' in Text to its structure. It stays null until first needed, so
        /// private code checks for null or goes through InnerExpressions, which creates it.
        /// </summary>
        private Dictionary<int, IExpression> innerExpressions;

        public TextExpression()
        {
            Visible = true;
            text = string.Empty;
        }

        /// <summary>
        /// A null string gives an empty field.
        /// </summary>
        public TextExpression(string t)
        {
            Visible = true;
            text = t ?? string.Empty;
        }

        /// <summary>
        /// Converts a whole expression tree into this field and its nested fields. Wrapping a
        /// TextExpression again is refused, which is why the matrix, vector and parameter branches
        /// of GetText reuse an existing TextExpression child instead of passing it here.
        /// </summary>
        public TextExpression(IExpression exp)
        {
            if (exp == null)
                throw new ArgumentNullException(nameof(exp));
            if (exp is TextExpression)
                throw new InvalidOperationException();

            Visible = true;
            InitWithExpression(exp);
        }

        /// <summary>
        /// Static, so a handler hears changes from every instance; the sender is the field whose
        /// text changed.
        /// </summary>
        public static event EventHandler TextChanged;

        public int MinParameters { get; set; }

        public int MaxParameters { get; set; }

        public int ParametersCount { get; set; }

        /// <summary>
        /// A field is text, never a matrix result, whatever structures it embeds.
        /// </summary>
        public bool ResultIsMatrix
        {
            get { return false; }
        }

        /// <summary>
        /// Creates the map on first read, unlike the innerExpressions field, which private code may
        /// still find null.
        /// </summary>
        public Dictionary<int, IExpression> InnerExpressions
        {
            get
            {
                if (innerExpressions == null)
                    innerExpressions = new Dictionary<int, IExpression>();
                return innerExpressions;
            }
        }

        public string Text
        {
            get { return text; }
            private set
            {
                // Only a real change raises TextChanged; assigning the same string is silent.
                if (text != value)
                {
                    text = value;
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Every constructor sets it to true.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// The structure this field belongs to, or null for a top-level field; RemoveFromParent and
        /// ToString both depend on it.
        /// </summary>
        public IExpression Parent { get; set; }

        private void InitWithExpression(IExpression exp)
        {
            Text = string.Empty;
            // GetText also changes exp: it stores structures in the static map, makes this field
            // their Parent and replaces their children with TextExpression fields.
            Text = GetText(exp);

            if (innerExpressions == null)
                innerExpressions = new Dictionary<int, IExpression>();
            else
                innerExpressions.Clear();

            // Each key char becomes exactly one '$', so index counts positions in the final Text
            // too. For example, a text of x, + and the key char 10000 stores that key's structure
            // at index 2 and yields x+$.
            string result = string.Empty;
            int index = 0;
            foreach (char ch in Text)
            {
                if (ch >= 10000)
                {
                    innerExpressions[index] = GetExpr(ch);
                    result += "$";
                }
                else
                {
                    result += ch.ToString();
                }
                index++;
            }
            Text = result;
        }

        /// <summary>
        /// Returns the next key char and advances the counter: the first call gives the char with
        /// code 10000, the next one 10001. The structure's Parent becomes this field, which owns it
        /// once InitWithExpression records it.
        /// </summary>
        private char StoreExpr(IExpression exp)
        {
            char key = (char)mapOffset;
            exp.Parent = this;
            map[key] = exp;
            mapOffset++;
            return key;
        }

        /// <summary>
        /// Finds the key by reference; Single throws InvalidOperationException unless exactly one
        /// entry holds exp.
        /// </summary>
        private char GetChar(IExpression exp)
        {
            return map.Where(p => p.Value == exp).Single().Key;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a char that StoreExpr did not
        /// issue.
        /// </summary>
        private IExpression GetExpr(char c)
        {
            return map[c];
        }

        /// <summary>
        /// Drops the text and every registered structure; the map object itself is kept.
        /// </summary>
        public void Clear()
        {
            Text = string.Empty;
            innerExpressions?.Clear();
        }

        /// <summary>
        /// Returns the text for a node. Structures that get their own editor (functions, matrices,
        /// vectors, conditions, multi-argument forms, div, pow, log and root) become a single key
        /// char. Their children are rewrapped as TextExpressions so they can be edited in place.
        /// Only add, mul and other plain binary operators are spelled out inline with their
        /// operator char. Any other node type is spelled as its own text, as a number is.
        /// </summary>
        private string GetText(IExpression exp)
        {
            // A variable or a number is spelled out directly and embeds nothing.
            if (exp is Variable variable)
            {
                return variable.Name;
            }

            if (exp is Number number)
            {
                return number.ToString();
            }

            if (exp is UnaryExpression unary)
            {
                // The unary node is stored whole and only its argument becomes a nested field. The
                // constructor throws if that argument is already a TextExpression.
                char key = StoreExpr(exp);
                unary.Argument = new TextExpression(unary.Argument);
                return key.ToString();
            }

            // Each row is rebuilt as a new Vector of wrapped cells and written back with
            // matrix[row], so the cells end up as TextExpression fields whose Parent is their row
            // vector.
            if (exp is Matrix matrix)
            {
                char key = StoreExpr(exp);
                for (int row = 0; row < InputExtensions.GetRowSize(matrix); row++)
                {
                    var newRow = new Vector(InputExtensions.GetColumnSize(matrix));
                    newRow.Parent = matrix;
                    var oldRow = (Vector)matrix.Arguments[row];
                    for (int column = 0; column < InputExtensions.GetColumnSize(matrix); column++)
                    {
                        IExpression item = oldRow.Arguments[column];
                        // An existing TextExpression cell is reused, because passing it to the
                        // constructor would throw.
                        TextExpression cell = item as TextExpression ?? new TextExpression(item);
                        // When item was already a TextExpression, cell is the same object, and the
                        // next line overwrites this Parent with the row.
                        item.Parent = cell;
                        cell.Parent = newRow;
                        newRow[column] = cell;
                    }
                    matrix[row] = newRow;
                }
                return key.ToString();
            }

            if (exp is Vector vector)
            {
                char key = StoreExpr(exp);
                // Unlike the matrix branch, no new vector is made: the Arguments array is swapped
                // for the wrapped items, whose Parent is the vector itself.
                var items = new TextExpression[vector.Arguments.Length];
                for (int i = 0; i < vector.Arguments.Length; i++)
                {
                    IExpression item = vector[i];
                    items[i] = item as TextExpression ?? new TextExpression(item);
                    item.Parent = items[i];
                    items[i].Parent = vector;
                }
                vector.Arguments = items;
                return key.ToString();
            }

            if (exp is MultiCondition multiCondition)
            {
                char key = StoreExpr(multiCondition);
                for (int i = 0; i < multiCondition.Arguments.Length; i++)
                {
                    // Arguments 0 and 1 of each Condition are replaced by fields for its
                    // expression and its logic, the same order InsertMultiCondition builds and
                    // Remove reads.
                    var condition = (Condition)multiCondition.Arguments[i];
                    condition.Parent = multiCondition;
                    var expression = new TextExpression(condition.Expression);
                    var logic = new TextExpression(condition.ConditionLogic);
                    expression.Parent = condition;
                    logic.Parent = condition;
                    condition.Arguments[0] = expression;
                    condition.Arguments[1] = logic;
                    multiCondition.Arguments[i] = condition;
                }
                return key.ToString();
            }

            if (exp is DifferentParametersExpression parameters)
            {
                char key = StoreExpr(exp);
                var arguments = new IExpression[parameters.Arguments.Length];
                for (int i = 0; i < parameters.Arguments.Length; i++)
                {
                    IExpression argument = parameters.Arguments[i];
                    // Variable arguments stay as they are and take the node as Parent; every other
                    // argument becomes a field.
                    if (!(argument is Variable))
                    {
                        arguments[i] = argument as TextExpression ?? new TextExpression(argument);
                        argument.Parent = arguments[i];
                        arguments[i].Parent = parameters;
                    }
                    else
                    {
                        argument.Parent = parameters;
                        arguments[i] = argument;
                    }
                }
                parameters.Arguments = arguments;
                return key.ToString();
            }

            if (exp is BinaryExpression binary)
            {
                // Brackets are added around an operand on the left of a pow, unless it is itself
                // div, pow, log or root. They are also added around add or sub under mul, and on
                // the right of a sub. For example, (a+b)*c keeps its grouping as "(a+b)*c", and
                // a-(b-c) as "a-(b-c)".
                bool needsBrackets =
                    (exp.Parent is Pow && InputExtensions.IsLeftNode(exp) && !(exp is Div) && !(exp is Pow) && !(exp is Log) && !(exp is Root))
                    || ((exp.Parent is Mul || (exp.Parent is Sub && InputExtensions.IsRightNode(exp))) && (exp is Add || exp is Sub));

                string result = string.Empty;
                if (needsBrackets)
                    result += "(";

                // These four become one key char with both sides as nested fields, so they are
                // edited as separate boxes rather than inline.
                if (binary is Div || binary is Pow || binary is Log || binary is Root)
                {
                    char key = StoreExpr(exp);
                    result = key.ToString();
                    binary.Left = new TextExpression(binary.Left);
                    binary.Right = new TextExpression(binary.Right);
                }
                else
                {
                    // Left text, operator char, right text, each by recursion, so a structure met
                    // deeper down still becomes a key char inside this same text.
                    result += GetText(binary.Left);
                    result += InputHelper.GetOperatorChar(binary).ToString();
                    result += GetText(binary.Right);
                }

                if (needsBrackets)
                    result += ")";

                return result;
            }

            // Any other node is spelled with its own ToString and embeds nothing.
            return exp.ToString();
        }

        /// <summary>
        /// Null means the index holds plain text or a '$' with no entry; only a negative index
        /// throws.
        /// </summary>
        public IExpression GetExpression(int index)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index));

            if (innerExpressions == null || !innerExpressions.ContainsKey(index))
                return null;

            return innerExpressions[index];
        }

        /// <summary>
        /// Replaces any structure already at index and makes this field its Parent. Text is not
        /// touched, so callers put the '$' there first, as the Insert methods do.
        /// </summary>
        public void SetExpression(IExpression exp, int index)
        {
            if (exp == null)
                throw new ArgumentNullException(nameof(exp));
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index));

            if (innerExpressions == null)
                innerExpressions = new Dictionary<int, IExpression>();

            exp.Parent = this;
            innerExpressions[index] = exp;
        }

        /// <summary>
        /// Null when the cursor sits at the end, past the last char.
        /// </summary>
        public char? CurrentCharacter
        {
            get
            {
                int index = InputExtensions.GetCursorIndex(this);
                if (index >= Text.Length)
                    return null;
                return Text[index];
            }
        }

        /// <summary>
        /// Same test as CurrentExpression, without checking that a structure is registered at the
        /// '$'.
        /// </summary>
        private bool IsExpressionSelected
        {
            get
            {
                int index = InputExtensions.GetCursorIndex(this);
                if (index >= Text.Length)
                    return false;
                return Text[InputExtensions.GetCursorIndex(this)] == '$';
            }
        }

        /// <summary>
        /// Only a '$' under the cursor can yield a structure; a '$' with no entry still gives null.
        /// </summary>
        public IExpression CurrentExpression
        {
            get
            {
                IExpression expression = null;
                int index = InputExtensions.GetCursorIndex(this);
                if (index < Text.Length && Text[index] == '$')
                    expression = GetExpression(index);
                return expression;
            }
        }

        public void RemoveCurrentExpression()
        {
            if (CurrentExpression != null)
            {
                int index = InputExtensions.GetCursorIndex(this);
                // The entry goes first, then the '$'; RearrangeAfterDelete then moves every later
                // key down one to match the shorter text, so keys 1 and 4 after removing at 1
                // leave only 3.
                RemoveExpression(index);
                Text = Text.Remove(index, 1);
                // The cursor steps back one, off the deleted position.
                InputExtensions.DecrementIndex(this);
                RearrangeAfterDelete(index);
                InputExtensions.Focus(this);
            }
        }

        /// <summary>
        /// Remove(true) dissolves the structure under the owner's cursor, which sits on that
        /// structure's '$' while one of its fields is being edited; focus then returns to the
        /// owner.
        /// </summary>
        private static void RemoveAndFocus(TextExpression owner)
        {
            owner.Remove(true);
            InputExtensions.Focus(owner);
        }

        /// <summary>
        /// Called when backspace reaches the start of a field. It decides what happens next from
        /// the kind of owning structure. It either dissolves the owning structure in the outer
        /// text, or moves focus to the earlier field. The casts assume the structure sits directly
        /// in a TextExpression, or, for a matrix made by InsertInverse or InsertTranspose, in that
        /// node.
        /// </summary>
        private void RemoveFromParent()
        {
            if (Parent == null)
                return;

            // The unary node's Parent is the field holding its '$', and that owner dissolves it
            // while keeping the argument text.
            if (Parent is UnaryExpression)
            {
                if (Parent.Parent is TextExpression)
                    RemoveAndFocus((TextExpression)Parent.Parent);
            }
            else if (Parent is BinaryExpression binaryParent)
            {
                // At the start of the left side, Log and plain binaries dissolve, while Root, Div
                // and Pow only hand focus back to the owning field.
                if (this == binaryParent.Left)
                {
                    if (!(Parent is Root) && !(Parent is Div) && !(Parent is Pow))
                    {
                        RemoveAndFocus((TextExpression)Parent.Parent);
                        return;
                    }
                    InputExtensions.Focus(Parent.Parent);
                    InputExtensions.Reset(Parent);
                    return;
                }

                if (this == binaryParent.Right)
                {
                    // At the start of the right side, Root, Div and Pow dissolve and join both
                    // sides in the owner; any other binary moves focus to its left side.
                    if (Parent is Root || Parent is Div || Parent is Pow)
                    {
                        RemoveAndFocus((TextExpression)Parent.Parent);
                        return;
                    }
                    InputExtensions.Focus(binaryParent.Left);
                }
            }
            else if (Parent is Matrix || Parent is Vector || Parent is DefiniteIntegral ||
                     Parent is Derivative || Parent is NDerivative || Parent is Solve)
            {
                RemoveAndFocus(Parent.Parent as TextExpression ?? (TextExpression)Parent.Parent.Parent);
            }
            else if (Parent is Condition condition && condition.Parent is MultiCondition multiCondition)
            {
                // The multi-condition, not the single condition, is the structure registered in
                // the owner.
                RemoveAndFocus((TextExpression)multiCondition.Parent);
            }
        }

        /// <summary>
        /// Called after one char at index has left Text. Every key above index moves down one, and
        /// all shifted entries are removed before any is re-added, so a moved key never overwrites
        /// one not yet moved. For example, keys 2, 5 and 7 after deleting at 2 become 4 and 6.
        /// </summary>
        private void RearrangeAfterDelete(int index)
        {
            if (innerExpressions == null)
                return;

            if (innerExpressions.TryGetValue(index, out IExpression removed) && removed != null)
                innerExpressions.Remove(index);

            var shifted = innerExpressions.Where(i => i.Key > index).ToArray();
            foreach (var pair in shifted)
                innerExpressions.Remove(pair.Key);
            foreach (var pair in shifted)
                innerExpressions[pair.Key - 1] = pair.Value;
        }

        /// <summary>
        /// Called after the '$' at index was removed and exp.Text inserted in its place. Later keys
        /// move by exp.Text.Length - 1, the net change in length, and exp's own keys are offset by
        /// index. For example, replacing the '$' at 3 with the text a$b, whose key is 1, moves an
        /// outer key 6 to 8 and stores the inner structure at 4. An empty exp gives a shift of
        /// minus one, the same as a plain delete.
        /// </summary>
        private void RearrangeAfterInsert(int index, TextExpression exp)
        {
            if (innerExpressions == null)
                return;

            var shifted = innerExpressions.Where(i => i.Key > index).ToArray();
            foreach (var pair in shifted)
                innerExpressions.Remove(pair.Key);
            foreach (var pair in shifted)
                innerExpressions[pair.Key + exp.Text.Length - 1] = pair.Value;

            if (exp.innerExpressions != null)
            {
                foreach (var pair in exp.innerExpressions.ToArray())
                {
                    innerExpressions[index + pair.Key] = pair.Value;
                    // The moved structures now belong to this field.
                    pair.Value.Parent = this;
                }
            }
        }

        /// <summary>
        /// Text is left as it is; callers remove the '$' themselves.
        /// </summary>
        private void RemoveExpression(int index)
        {
            if (innerExpressions != null && innerExpressions.ContainsKey(index))
                innerExpressions.Remove(index);
        }

        /// <summary>
        /// Dissolves the structure at index into this text. A function keeps its argument text. A
        /// binary node joins left and right, and the cursor lands at the seam. A matrix, vector,
        /// integral, nth derivative or solve, or an inverse or transpose of a matrix, is dropped
        /// with its contents, and later keys shift down. If index holds no structure, the whole
        /// text is cleared.
        /// </summary>
        private void ReplaceContent(int index)
        {
            IExpression expression = GetExpression(index);
            if (expression == null)
            {
                Text = string.Empty;
                return;
            }

            if (expression is UnaryExpression unary && unary.Argument is TextExpression argument)
            {
                // The '$' and its entry go, the argument text takes their place, and
                // RearrangeAfterInsert fixes the keys of both texts; an empty argument leaves just
                // the deletion.
                Text = Text.Remove(index, 1);
                RemoveExpression(index);
                if (!argument.IsEmpty())
                    Text = Text.Insert(index, argument.Text);
                RearrangeAfterInsert(index, argument);
                return;
            }

            if (expression is BinaryExpression binary)
            {
                // Both sides are fields here, as InsertBinary callers and the div, pow, log and
                // root branch of GetText create them.
                var left = (TextExpression)binary.Left;
                var right = (TextExpression)binary.Right;
                // Right keys are offset by the left length; for example, left ab and right c$ give
                // abc$ with the right key 1 moved to 3.
                var merged = new TextExpression(left.Text + right.Text);

                if (left.innerExpressions != null)
                {
                    foreach (var pair in left.innerExpressions)
                        merged.SetExpression(pair.Value, pair.Key);
                }
                if (right.innerExpressions != null)
                {
                    foreach (var pair in right.innerExpressions)
                        merged.SetExpression(pair.Value, pair.Key + left.Text.Length);
                }

                Text = Text.Remove(index, 1);
                RemoveExpression(index);
                Text = Text.Insert(index, merged.Text);
                RearrangeAfterInsert(index, merged);
                // If the '$' was at 2 in that example, the cursor lands at 4, between the two
                // joined texts.
                InputExtensions.SetCursorIndex(this, index + left.Text.Length);
                return;
            }

            if (InputExtensions.IsMatrix(expression) || InputExtensions.IsVector(expression) ||
                InputExtensions.IsIntegral(expression) || expression is NDerivative || expression is Solve ||
                InputExtensions.IsMatrix((expression as UnaryExpression)?.Argument))
            {
                Text = Text.Remove(index, 1);
                RemoveExpression(index);
                RearrangeAfterDelete(index);
                return;
            }

            // A multi-condition is dropped whole as well, with all its conditions.
            if (expression is MultiCondition)
            {
                Text = Text.Remove(index, 1);
                RemoveExpression(index);
                RearrangeAfterDelete(index);
            }
        }

        /// <summary>
        /// Backspace in this field. In this class only RemoveAndFocus passes true for parentRemove,
        /// which dissolves the structure under the cursor instead of editing. At the start of the
        /// field control moves to the previous field of the owning structure or to
        /// RemoveFromParent; elsewhere the char before the cursor is deleted or, if it is a
        /// structure, entered.
        /// </summary>
        public void Remove(bool parentRemove)
        {
            int index = InputExtensions.GetCursorIndex(this);
            if (index == 0)
            {
                if (parentRemove)
                {
                    ReplaceContent(index);
                    return;
                }

                // Backspace walks the cells backwards: to the cell on the left, then to the last
                // cell of the row above, and from the top-left cell out of the structure; in a 2
                // by 3 matrix, row 1 column 0 goes to row 0 column 2.
                if (InputExtensions.IsMatrix(Parent))
                {
                    int row = InputExtensions.GetRowIndex(this);
                    int column = InputExtensions.GetColumnIndex(this);
                    Matrix matrix = InputExtensions.AsMatrix(Parent);
                    if (column > 0)
                    {
                        InputExtensions.Focus(((Vector)matrix.Arguments[row]).Arguments[column - 1]);
                        return;
                    }
                    if (row > 0)
                    {
                        InputExtensions.Focus(((Vector)matrix.Arguments[row - 1]).Arguments[InputExtensions.GetColumnSize(matrix) - 1]);
                        return;
                    }
                    RemoveFromParent();
                    return;
                }

                // From the first item the structure itself is left.
                if (InputExtensions.IsVector(Parent))
                {
                    int row = InputExtensions.GetRowIndex(this);
                    Vector vector = InputExtensions.AsVector(Parent);
                    if (row > 0)
                    {
                        InputExtensions.Focus(vector[row - 1]);
                        return;
                    }
                    RemoveFromParent();
                    return;
                }

                // Backspace runs from argument 0 to 2, then 1, then 4, and from 4 leaves the
                // structure.
                if (InputExtensions.IsSum(Parent) || InputExtensions.IsProduct(Parent))
                {
                    DifferentParametersExpression parameters = InputExtensions.AsDifferentParameters(Parent);
                    if (this == parameters.Arguments[4])
                    {
                        RemoveFromParent();
                        return;
                    }
                    if (this == parameters.Arguments[1])
                    {
                        InputExtensions.Focus(parameters.Arguments[4]);
                        return;
                    }
                    if (this == parameters.Arguments[2])
                    {
                        InputExtensions.Focus(parameters.Arguments[1]);
                        return;
                    }
                    if (this == parameters.Arguments[0])
                    {
                        InputExtensions.Focus(parameters.Arguments[2]);
                        return;
                    }
                }
                else if (InputExtensions.IsIntegral(Parent))
                {
                    DefiniteIntegral integral = InputExtensions.AsDefiniteIntegral(Parent);
                    // Backspace runs from the variable to the body, the right field, the left
                    // field and then out. TextExpression does not override Equals, so these Equals
                    // calls compare references, as == does.
                    if (this == integral.Left)
                    {
                        RemoveFromParent();
                        return;
                    }
                    if (this == integral.Right)
                    {
                        InputExtensions.Focus(integral.Left);
                        return;
                    }
                    if (this == integral.Body)
                    {
                        InputExtensions.Focus(integral.Right);
                        return;
                    }
                    if (Equals(integral.Variable))
                    {
                        InputExtensions.Focus(integral.Body);
                        return;
                    }
                }
                else if (InputExtensions.IsDerivative(Parent))
                {
                    // From the expression focus moves to the variable; from the variable the
                    // structure dissolves.
                    Derivative derivative = InputExtensions.AsDerivative(Parent);
                    if (Equals(derivative.Variable))
                    {
                        RemoveFromParent();
                        return;
                    }
                    if (this == derivative.Expression)
                    {
                        InputExtensions.Focus(derivative.Variable);
                        return;
                    }
                }
                else if (Parent is NDerivative nDerivative)
                {
                    // The number field dissolves the structure; the expression field moves focus
                    // to the variable.
                    if (Equals(nDerivative.Number))
                    {
                        RemoveFromParent();
                        return;
                    }
                    if (this == nDerivative.Expression)
                    {
                        InputExtensions.Focus(nDerivative.Variable);
                        return;
                    }
                }
                else if (InputExtensions.IsRoot(Parent))
                {
                    // Right is the first field of a root, so it dissolves; from any other field
                    // focus goes back to it.
                    BinaryExpression root = InputExtensions.AsBinary(Parent);
                    if (this == root.Right)
                    {
                        RemoveFromParent();
                        return;
                    }
                    InputExtensions.Focus(root.Right);
                }
                else if (Parent is Solve solve)
                {
                    // The argument field dissolves; from any other field focus goes back to it.
                    if (this == solve.Argument)
                    {
                        RemoveFromParent();
                        return;
                    }
                    InputExtensions.Focus(solve.Argument);
                }
                else if (Parent is Condition condition)
                {
                    // Logic goes back to the expression of the same condition, an expression goes
                    // to the previous condition, and the expression of the first condition leaves
                    // the structure.
                    if (this == condition.ConditionLogic)
                    {
                        InputExtensions.Focus(condition.Expression);
                        return;
                    }

                    var multiCondition = condition.Parent as MultiCondition;
                    int position = -1;
                    for (int i = 0; i < multiCondition.Arguments.Length; i++)
                    {
                        if (multiCondition.Arguments[i] == condition)
                        {
                            position = i;
                            break;
                        }
                    }

                    if (position > 0)
                    {
                        InputExtensions.Focus(multiCondition.Arguments[position - 1]);
                        return;
                    }
                    RemoveFromParent();
                }
                else
                {
                    // Every other parent, and a field with none, is handled by RemoveFromParent.
                    RemoveFromParent();
                }
            }
            else
            {
                if (parentRemove)
                {
                    ReplaceContent(index);
                    return;
                }

                // From here on the char before the cursor is examined.
                index--;
                IExpression expression = GetExpression(index);
                // A plain char is deleted, and the keys after it move down one.
                if (expression == null)
                {
                    Text = Text.Remove(index, 1);
                    InputExtensions.DecrementIndex(this);
                    RearrangeAfterDelete(index);
                    return;
                }

                // A structure is not deleted: focus enters one of its fields, chosen below per
                // type, and afterwards the owner's cursor moves back onto its '$'.
                if (expression is UnaryExpression unary)
                {
                    InputExtensions.Focus(unary.Argument);
                }
                else if (expression is BinaryExpression && !(expression is Root))
                {
                    InputExtensions.Focus(((BinaryExpression)expression).Right);
                }
                else if (expression is Root)
                {
                    InputExtensions.Focus(((BinaryExpression)expression).Left);
                }
                else if (expression is Sum sum)
                {
                    InputExtensions.Focus(sum.Body);
                }
                else if (expression is Product product)
                {
                    InputExtensions.Focus(product.Body);
                }
                else if (expression is Matrix)
                {
                    Matrix matrix = InputExtensions.AsMatrix(expression);
                    InputExtensions.Focus(((Vector)matrix.Arguments[InputExtensions.GetRowSize(matrix) - 1]).Arguments[InputExtensions.GetColumnSize(matrix) - 1]);
                }
                else if (expression is Vector)
                {
                    Vector vector = InputExtensions.AsVector(expression);
                    InputExtensions.Focus(vector.Arguments[InputExtensions.GetRowSize(vector) - 1]);
                }
                else if (expression is DefiniteIntegral)
                {
                    DefiniteIntegral integral = InputExtensions.AsDefiniteIntegral(expression);
                    InputExtensions.Focus(integral.Variable);
                }
                else if (expression is Solve solve)
                {
                    InputExtensions.Focus(solve.Variable);
                }
                else if (expression is MultiCondition multiCondition)
                {
                    // The logic field of the last condition, argument 1, is where editing resumes.
                    var lastCondition = (Condition)multiCondition.Arguments[multiCondition.Arguments.Length - 1];
                    if (lastCondition != null)
                    {
                        IExpression logic = lastCondition.Arguments[1];
                        if (logic != null)
                            InputExtensions.Focus(logic);
                    }
                }
                else
                {
                    // Other structures take focus themselves.
                    InputExtensions.Focus(expression);
                }

                // Moving the cursor back onto the '$' keeps the owner pointing at this structure
                // while its field is edited.
                InputExtensions.DecrementIndex(this);
            }
        }

        /// <summary>
        /// A '$' leaves the cursor on itself, so callers can register the structure with
        /// SetExpression at GetCursorIndex; any other char moves the cursor past it.
        /// </summary>
        public void Insert(char c)
        {
            int index = InputExtensions.GetCursorIndex(this);
            Text = Text.Insert(index, c.ToString());
            if (c != '$')
                InputExtensions.IncrementIndex(this);

            if (innerExpressions != null)
            {
                // Keys at or after the cursor move up one, including a '$' that was under the
                // cursor, since the new char pushes it right; keys 3 and 5 with the cursor at 3
                // become 4 and 6.
                var shifted = innerExpressions.Where(i => i.Key >= index).ToArray();
                foreach (var pair in shifted)
                    innerExpressions.Remove(pair.Key);
                foreach (var pair in shifted)
                    innerExpressions[pair.Key + 1] = pair.Value;
            }
        }

        /// <summary>
        /// Order matters: Insert places the '$', SetExpression registers the node at that same
        /// index, and only then does focus move into the argument.
        /// </summary>
        internal void InsertUnary(UnaryExpression unary)
        {
            unary.Parent = this;
            Insert('$');
            SetExpression(unary, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(unary.Argument);
        }

        internal void InsertBinary(BinaryExpression binary)
        {
            binary.Parent = this;
            Insert('$');
            SetExpression(binary, InputExtensions.GetCursorIndex(this));
            // A root starts on its right side, the side Remove and RemoveFromParent treat as its
            // first field.
            if (binary is Root)
            {
                InputExtensions.Focus(binary.Right);
                return;
            }
            InputExtensions.Focus(binary.Left);
        }

        public void InsertAbs() { InsertUnary(new Abs(new TextExpression())); }

        public void InsertExp() { InsertUnary(new Exp(new TextExpression())); }

        public void InsertLn() { InsertUnary(new Ln(new TextExpression())); }

        public void InsertLg() { InsertUnary(new Lg(new TextExpression())); }

        public void InsertSin() { InsertUnary(new Sin(new TextExpression())); }

        public void InsertSinh() { InsertUnary(new Sinh(new TextExpression())); }

        public void InsertCos() { InsertUnary(new Cos(new TextExpression())); }

        public void InsertCosh() { InsertUnary(new Cosh(new TextExpression())); }

        public void InsertTan() { InsertUnary(new Tan(new TextExpression())); }

        public void InsertTanh() { InsertUnary(new Tanh(new TextExpression())); }

        public void InsertSqrt() { InsertUnary(new Sqrt(new TextExpression())); }

        public void InsertASin() { InsertUnary(new Arcsin(new TextExpression())); }

        public void InsertASinh() { InsertUnary(new Arsinh(new TextExpression())); }

        public void InsertACos() { InsertUnary(new Arccos(new TextExpression())); }

        public void InsertACosh() { InsertUnary(new Arcosh(new TextExpression())); }

        public void InsertATan() { InsertUnary(new Arctan(new TextExpression())); }

        public void InsertATanh() { InsertUnary(new Artanh(new TextExpression())); }

        public void InsertCot() { InsertUnary(new Cot(new TextExpression())); }

        public void InsertCoth() { InsertUnary(new Coth(new TextExpression())); }

        public void InsertSec() { InsertUnary(new Sec(new TextExpression())); }

        public void InsertSech() { InsertUnary(new Sech(new TextExpression())); }

        public void InsertASec() { InsertUnary(new Arcsec(new TextExpression())); }

        public void InsertASech() { InsertUnary(new Arsech(new TextExpression())); }

        /// <summary>
        /// Builds an integral with empty body and limit fields, links every part to it, and starts
        /// at the left field, the same field backspace leaves the structure from.
        /// </summary>
        public void InsertIntegral(Variable variable)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            var body = new TextExpression();
            var left = new TextExpression();
            var right = new TextExpression();
            var integral = new DefiniteIntegral(body, variable, left, right);
            integral.Parent = this;
            body.Parent = integral;
            left.Parent = integral;
            right.Parent = integral;
            variable.Parent = integral;

            Insert('$');
            SetExpression(integral, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(left);
        }

        /// <summary>
        /// Each row is a Condition whose argument 0 is the expression field and argument 1 the
        /// logic field; editing starts in the first row's expression.
        /// </summary>
        public void InsertMultiCondition(int rows = 2)
        {
            var conditions = new List<Condition>();
            for (int i = 0; i < rows; i++)
            {
                var expression = new TextExpression();
                var logic = new TextExpression();
                var condition = new Condition(new IExpression[] { expression, logic }, 2);
                expression.Parent = condition;
                logic.Parent = condition;
                conditions.Add(condition);
            }

            var multiCondition = new MultiCondition(conditions.ToArray(), conditions.Count);
            foreach (var condition in conditions)
                condition.Parent = multiCondition;
            multiCondition.Parent = this;

            Insert('$');
            SetExpression(multiCondition, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(((Condition)multiCondition.Arguments[0]).Arguments[0]);
        }

        /// <summary>
        /// The variable's own cursor is set to 1 before focus enters the body.
        /// </summary>
        public void InsertDerivative(Variable variable)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            var body = new TextExpression();
            var derivative = new Derivative(body, variable);
            derivative.Parent = this;
            variable.Parent = derivative;
            body.Parent = derivative;

            Insert('$');
            SetExpression(derivative, InputExtensions.GetCursorIndex(this));
            InputExtensions.SetCursorIndex(variable, 1);
            InputExtensions.Focus(body);
        }

        /// <summary>
        /// Same as InsertDerivative, except that the order number is stored as given and its cursor
        /// is also set to 1.
        /// </summary>
        public void InsertNDerivative(Variable variable, IExpression number)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));
            if (number == null)
                throw new ArgumentNullException(nameof(number));

            var body = new TextExpression();
            var derivative = new NDerivative(body, number, variable);
            derivative.Parent = this;
            number.Parent = derivative;
            variable.Parent = derivative;
            body.Parent = derivative;

            Insert('$');
            SetExpression(derivative, InputExtensions.GetCursorIndex(this));
            InputExtensions.SetCursorIndex(variable, 1);
            InputExtensions.SetCursorIndex(number, 1);
            InputExtensions.Focus(body);
        }

        /// <summary>
        /// The step is fixed at 1 and is not an editable field; editing starts at the from field.
        /// </summary>
        public void InsertSum(Variable variable)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            var body = new TextExpression();
            var from = new TextExpression();
            var to = new TextExpression();
            var step = new Number(1d);
            var sum = new Sum(body, from, to, step, variable);
            sum.Parent = this;
            variable.Parent = sum;
            body.Parent = sum;
            from.Parent = sum;
            to.Parent = sum;
            step.Parent = sum;

            Insert('$');
            SetExpression(sum, InputExtensions.GetCursorIndex(this));
            InputExtensions.SetCursorIndex(variable, 1);
            InputExtensions.Focus(from);
        }

        /// <summary>
        /// Mirrors InsertSum with a Product node.
        /// </summary>
        public void InsertProduct(Variable variable)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            var body = new TextExpression();
            var from = new TextExpression();
            var to = new TextExpression();
            var step = new Number(1d);
            var product = new Product(body, from, to, step, variable);
            product.Parent = this;
            variable.Parent = product;
            body.Parent = product;
            from.Parent = product;
            to.Parent = product;
            step.Parent = product;

            Insert('$');
            SetExpression(product, InputExtensions.GetCursorIndex(this));
            InputExtensions.SetCursorIndex(variable, 1);
            InputExtensions.Focus(from);
        }

        public void InsertACot() { InsertUnary(new Arccot(new TextExpression())); }

        public void InsertACoth() { InsertUnary(new Arcoth(new TextExpression())); }

        public void InsertACsc() { InsertUnary(new Arccsc(new TextExpression())); }

        public void InsertASch() { InsertUnary(new Arcsch(new TextExpression())); }

        public void InsertCsc() { InsertUnary(new Csc(new TextExpression())); }

        public void InsertCsch() { InsertUnary(new Csch(new TextExpression())); }

        public void InsertPow()
        {
            InsertBinary(new Pow(new TextExpression(), new TextExpression()));
        }

        /// <summary>
        /// Null strings give empty fields.
        /// </summary>
        public void InsertPow(string @base, string exponent)
        {
            InsertBinary(new Pow(new TextExpression(@base), new TextExpression(exponent)));
        }

        /// <summary>
        /// Matrix takes rows first, so the arguments are passed in the other order. The cast
        /// expects each row argument to be a Vector, and each cell is an empty field whose Parent
        /// is the matrix rather than its row.
        /// </summary>
        private static Matrix CreateEmptyMatrix(int columns, int rows)
        {
            var matrix = new Matrix(rows, columns);
            for (int column = 0; column < columns; column++)
            {
                for (int row = 0; row < rows; row++)
                    ((Vector)matrix.Arguments[row]).Arguments[column] = new TextExpression { Parent = matrix };
            }
            return matrix;
        }

        /// <summary>
        /// Editing starts in the top-left cell.
        /// </summary>
        public void InsertMatrix(int columns, int rows)
        {
            Matrix matrix = CreateEmptyMatrix(columns, rows);
            matrix.Parent = this;

            Insert('$');
            SetExpression(matrix, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(matrix[0][0]);
        }

        public void InsertVector(int size)
        {
            var vector = new Vector(size);
            for (int i = 0; i < size; i++)
                vector[i] = new TextExpression { Parent = vector };
            vector.Parent = this;

            Insert('$');
            SetExpression(vector, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(vector[0]);
        }

        private string ParseBase()
        {
            string result = string.Empty;
            int depth = 0;
            bool inBrackets = false;

            for (int i = InputExtensions.GetCursorIndex(this) - 1; i >= 0; i--)
            {
                char ch = Text[i];

                if (ch == '$' && !inBrackets)
                {
                    result += "$";
                    break;
                }

                if (ch == '\u2261')
                    break;

                if (ch == ')')
                {
                    inBrackets = true;
                    result += ch;
                    depth++;
                }

                if (ch == '(')
                {
                    if (!inBrackets)
                        break;
                    result += ch;
                    depth--;
                }

                // The matching '(' brings depth back to 0 and has already been added, so the group
                // is complete.
                if (inBrackets && depth == 0)
                    break;

                if (inBrackets && ch == '$')
                    result += ch;

                if (InputHelper.IsNumber(ch) || InputHelper.IsComma(ch) || InputHelper.IsFact(ch))
                    result += ch;

                if (InputHelper.IsOperator(ch))
                {
                    if (depth == 0)
                        break;
                    result += ch;
                }

                if (InputHelper.IsVariable(ch) || InputHelper.IsConst(ch))
                {
                    if (depth > 0)
                    {
                        result += ch;
                    }
                    else if (result == string.Empty)
                    {
                        result += ch;
                        break;
                    }
                }
            }

            // For example, assuming InputHelper treats digits as numbers and + as an operator,
            // text 3+12 with the cursor at the end collects 2 and then 1 until the operator stops
            // the scan, and reversing gives 12.
            if (result.Length > 1)
                result = new string(result.Reverse().ToArray());

            return result;
        }

        /// <summary>
        /// Turns the text before the cursor into the base of a new power whose exponent field holds
        /// exponent.
        /// </summary>
        public void InsertExponent(string exponent)
        {
            if (exponent == null)
                throw new ArgumentNullException(nameof(exponent));

            string baseText = ParseBase();
            // With nothing usable before the cursor, the power gets an empty base.
            if (IsEmpty() || InputExtensions.IsFirstIndex(this) || string.IsNullOrEmpty(baseText) || baseText.EndsWith("("))
            {
                InsertPow(null, exponent);
                return;
            }

            // A single structure before the cursor becomes the base: it moves into a new field as
            // that field's only '$', and the Pow takes over its key, so Text itself does not
            // change.
            if (baseText == "$")
            {
                int index = InputExtensions.GetCursorIndex(this) - 1;
                IExpression inner = innerExpressions[index];
                var powBase = new TextExpression();
                inner.Parent = powBase;
                powBase.Insert('$');
                powBase.SetExpression(inner, 0);
                InputExtensions.SetCursorIndex(powBase, 1);

                var powExponent = new TextExpression(exponent);
                var pow = new Pow(powBase, powExponent);
                pow.Parent = this;
                innerExpressions[index] = pow;

                // With an exponent given, the owner's cursor stays after the power and focus
                // returns to the owner; with none, the cursor steps back onto the '$' and focus
                // enters the exponent.
                InputExtensions.SetCursorIndex(powExponent, exponent.Length);
                if (exponent.Length == 0)
                    InputExtensions.DecrementIndex(this);

                if (exponent.Length > 0)
                {
                    InputExtensions.Focus(this);
                    return;
                }
                InputExtensions.Focus(powExponent);
                return;
            }

            // The base text is cut from this field, and the cursor moves back to where the base
            // started.
            string originalText = Text;
            int startIndex = InputExtensions.GetCursorIndex(this) - baseText.Length;
            Text = Text.Remove(startIndex, baseText.Length);
            InputExtensions.SetCursorIndex(this, InputExtensions.GetCursorIndex(this) - baseText.Length);

            // Structures inside the base move to the new field at their offset from startIndex.
            var baseExpression = new TextExpression(baseText);
            for (int i = startIndex; i < startIndex + baseText.Length; i++)
            {
                if (originalText[i] == '$')
                {
                    IExpression inner = InnerExpressions[i];
                    baseExpression.SetExpression(inner, i - startIndex);
                    inner.Parent = baseExpression;
                }
            }

            // They are then dropped from this field's map, looked up by reference, since the base
            // field now owns them.
            foreach (var pair in baseExpression.InnerExpressions)
            {
                int key = InnerExpressions.Where(e => e.Value == pair.Value).Select(e => e.Key).FirstOrDefault();
                InnerExpressions.Remove(key);
            }

            var exponentExpression = new TextExpression(exponent);
            InputExtensions.SetCursorIndex(baseExpression, baseText.Length);
            InputExtensions.SetCursorIndex(exponentExpression, exponent.Length);
            // InsertBinary puts the new '$' at startIndex and shifts later keys up one. For
            // example, x+12-$ with the cursor after 12 has base 12 at startIndex 2 and a key at 5;
            // cutting gives x+-$, the insert gives x+$-$ with the old key at 6, and the loop below
            // moves it to 4.
            InsertBinary(new Pow(baseExpression, exponentExpression));

            // Keys past the removed base move down by its length, lowest first, so that a moved key
            // never overwrites one not yet moved. The new '$' sits at startIndex.
            var keysToShift = InnerExpressions.Where(i => i.Key > startIndex + baseText.Length - 1).Select(k => k.Key).OrderBy(k => k).ToArray();
            foreach (int key in keysToShift)
            {
                IExpression moved = InnerExpressions[key];
                InnerExpressions.Remove(key);
                InnerExpressions[key - baseText.Length] = moved;
            }

            // The cursor steps past the new '$' when the exponent is filled in; otherwise it stays
            // on the '$' while the exponent field is edited.
            if (exponent.Length > 0)
            {
                InputExtensions.IncrementIndex(this);
                InputExtensions.Focus(this);
                return;
            }
            InputExtensions.Focus(exponentExpression);
        }

        public void InsertRoot()
        {
            InsertBinary(new Root(new TextExpression(), new TextExpression()));
        }

        public void InsertDiv()
        {
            // Both sides start as empty fields, and focus enters the left one.
            InsertBinary(new Div(new TextExpression(), new TextExpression()));
        }

        public void InsertLog()
        {
            InsertBinary(new Log(new TextExpression(), new TextExpression()));
        }

        public void InsertDeterminant()
        {
            InsertUnary(new Determinant(new TextExpression()));
        }

        public void InsertInverse()
        {
            InsertUnary(new Inverse(new TextExpression()));
        }

        /// <summary>
        /// The matrix sits directly in the Inverse node, not in a field; RemoveFromParent's
        /// Parent.Parent.Parent path covers this nesting.
        /// </summary>
        public void InsertInverse(int columns, int rows)
        {
            Matrix matrix = CreateEmptyMatrix(columns, rows);
            var inverse = new Inverse(matrix);
            matrix.Parent = inverse;
            inverse.Parent = this;

            Insert('$');
            SetExpression(inverse, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(matrix[0][0]);
        }

        /// <summary>
        /// Same nesting as InsertInverse, with a Transpose node around the matrix.
        /// </summary>
        public void InsertTranspose(int columns, int rows)
        {
            Matrix matrix = CreateEmptyMatrix(columns, rows);
            var transpose = new Transpose(matrix);
            matrix.Parent = transpose;
            transpose.Parent = this;

            Insert('$');
            SetExpression(transpose, InputExtensions.GetCursorIndex(this));
            InputExtensions.Focus(matrix[0][0]);
        }

        public void InsertTranspose()
        {
            InsertUnary(new Transpose(new TextExpression()));
        }

        public void InsertFloor()
        {
            InsertUnary(new Floor(new TextExpression()));
        }

        public void InsertCeil()
        {
            InsertUnary(new Ceil(new TextExpression()));
        }

        public void InsertRound()
        {
            InsertUnary(new RoundUnary(new TextExpression()));
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Text);
        }

        /// <summary>
        /// A field is only edited, not evaluated, so evaluation, differentiation, cloning and
        /// formatted output all throw.
        /// </summary>
        public object Execute()
        {
            throw new NotSupportedException();
        }

        public object Execute(ExpressionParameters parameters)
        {
            throw new NotSupportedException();
        }

        public IExpression Differentiate()
        {
            throw new NotSupportedException();
        }

        public IExpression Differentiate(Variable variable)
        {
            throw new NotSupportedException();
        }

        public IExpression Clone()
        {
            throw new NotSupportedException();
        }

        public string ToString(IFormatter formatter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// For TResult string this is just the text; other types must be convertible from a string,
        /// or Convert.ChangeType throws.
        /// </summary>
        public TResult Analyze<TResult>(IAnalyzer<TResult> analyzer)
        {
            return (TResult)Convert.ChangeType(ToString(), typeof(TResult));
        }

        public override string ToString()
        {
            string result = string.Empty;
            int index = 0;
            foreach (char ch in Text)
            {
                if (ch == '$')
                {
                    // A '$' with no registered structure adds nothing.
                    IExpression expression = GetExpression(index);
                    if (expression != null)
                        result += expression.ToString();
                }
                else
                {
                    result += ch.ToString();
                }
                index++;
            }

            // A nested field longer than one char is bracketed so it keeps its grouping inside the
            // parent's text: a field with a Parent holding x+1 gives (x+1), while x stays x.
            if (Parent != null && result.Length > 1)
                result = "(" + result + ")";

            return result;
        }

        /// <summary>
        /// True once any '$' has a structure registered at its index; a '$' with no entry does not
        /// count.
        /// </summary>
        public bool ContainsExpression()
        {
            int index = 0;
            foreach (char ch in Text)
            {
                if (ch == '$' && GetExpression(index) != null)
                    return true;
                index++;
            }
            return false;
        }
    }
}
