/*
 * Lays out and paints an editable tree of math expressions with MonoGame's SpriteBatch, and tracks
 * the caret blink and per-expression validity flags. Measure branches on the runtime type of an
 * expression to a per-type measurer, which sizes the children recursively. Draw branches the same
 * way, and each drawer places its children using those sizes, so a drawer and its measurer have to
 * agree on every pixel offset. Each drawer opens and closes its own batch around its own
 * primitives and draws children outside that batch, so later calls paint over earlier ones.
 * GetScale shrinks exponents, limits, indices and cells by taking the minimum scale along the
 * parent chain. The blink state, the last caret position, the validity flags and the cached
 * minimum text size are static and shared by all expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.ComplexNumbers;
using xFunc.Maths.Expressions.LogicalAndBitwise;
using xFunc.Maths.Expressions.Matrices;
using xFunc.Maths.Expressions.Programming;
using xFunc.Maths.Expressions.Statistical;
using xFunc.Maths.Extensions;
using Condition = xFunc.Maths.Expressions.Condition;
using Matrix = Microsoft.Xna.Framework.Matrix;
using MatrixExpression = xFunc.Maths.Expressions.Matrices.Matrix;

namespace xFunc.Maths
{
    /// <summary>
    /// The public members are Update, IsCursorVisible, IsValid, SetValidState, Contains, Draw,
    /// Measure, GetCenterY and IsSingleExpression. MINUS_OPERATOR and MeasureMatrixCell are
    /// internal, and every other member is private to this layout code.
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// Every Begin call in this class passes this state. Turning the scissor test on lets the
        /// ScissorRectangle set on the graphics device clip the expression. CullMode.None keeps
        /// sprites visible even if the transform mirrors them and reverses their winding.
        /// </summary>
        static RasterizerState ScissorEnabled = new RasterizerState {ScissorTestEnable = true, CullMode = CullMode.None};

        #region Cursor Extensions

        /// <summary>
        /// Both DrawCharacter and MeasureCharacter swap ASCII '-' for this glyph. DrawSub,
        /// DrawUnaryMinus and MeasureBinary draw or measure it directly, so a glyph change here
        /// reaches drawing and measuring together.
        /// </summary>
        internal const char MINUS_OPERATOR = '−';

        /// <summary>
        /// This is the last caret position sent to InputExtensions.SetCursorPos. Draw compares the
        /// new position against it, so that call happens only when the caret moves, not on every
        /// frame.
        /// </summary>
        static int lastCursorPosX = 0;
        static int lastCursorPosY = 0;

        /// <summary>
        /// This blue marks a focused matrix or vector cell. It also tints the structure (brackets,
        /// bars, symbols) of any expression whose child has focus.
        /// </summary>
        static readonly Color FOCUS_COLOR = new Color(0, 122, 255, 255);
        static readonly Color CURSOR_COLOR = Color.White;
        static readonly Color VARIABLE_COLOR = Color.OrangeRed;
        static readonly Color CONSTANT_COLOR = Color.White;
        /// <summary>
        /// Multiplying a Color by a float scales all four channels, alpha included. So this colour
        /// and the two FOCUSED colours below are translucent premultiplied tints rather than solid
        /// colours.
        /// </summary>
        static readonly Color INVALID_COLOR = Color.DarkRed * 0.8f;
        static readonly Color FOCUSED_BORDER_COLOR = Color.White * 0.25f;
        static readonly Color FOCUSED_FILL_COLOR = Color.White * 0.07f;

        /// <summary>
        /// Validity flags are keyed by expression, using the expression's own Equals and
        /// GetHashCode. An expression never passed to SetValidState counts as valid.
        /// </summary>
        static Dictionary<IExpression, bool> validExpressions = new Dictionary<IExpression, bool>();

        /// <summary>
        /// One blink clock and one visibility flag serve the whole class. Every expression reports
        /// the same caret phase.
        /// </summary>
        static TimeSpan lastTime;
        static bool visible = false;

        /// <summary>
        /// Flips the shared visibility flag once at least 300 ms of game time have passed since the
        /// last flip, which gives a 600 ms blink cycle. The exp argument is never read. Draw only
        /// reads the flag, so Update has to be called each frame for the caret to blink at all.
        /// </summary>
        public static void Update(this IExpression exp, GameTime gameTime)
        {
            // lastTime is reset to the current time rather than advanced by 300 ms. A long frame
            // therefore delays the next toggle instead of causing catch-up flips.
            if (gameTime.TotalGameTime - lastTime >= TimeSpan.FromMilliseconds(300))
            {
                lastTime = gameTime.TotalGameTime;
                visible = !visible;
            }
        }

        /// <summary>
        /// Returns the shared blink phase whatever exp is. Draw uses it to decide whether the 2-px
        /// caret bar is painted this frame.
        /// </summary>
        public static bool IsCursorVisible(this IExpression exp)
        {
            return visible;
        }

        /// <summary>
        /// Returns true when exp has no entry in the dictionary; otherwise it returns the stored
        /// flag. Draw outlines expressions that return false with INVALID_COLOR.
        /// </summary>
        public static bool IsValid(this IExpression exp)
        {
            return !validExpressions.ContainsKey(exp) || validExpressions[exp];
        }

        /// <summary>
        /// The indexer assignment adds a new entry or overwrites the earlier flag for the same key.
        /// Calling this twice with the same expression keeps only the last value.
        /// </summary>
        public static void SetValidState(this IExpression exp, bool valid)
        {
            validExpressions[exp] = valid;
        }

        /// <summary>
        /// Depth-first search that is true when exp, or any node reachable through binary
        /// Left/Right, unary Argument or DifferentParameters Arguments, is a T. Null returns false,
        /// so null children simply end that branch. Nodes that match none of those three shapes are
        /// not searched inside.
        /// </summary>
        public static bool Contains<T>(this IExpression exp) where T : IExpression
        {
            if (exp == null)
                return false;

            bool result = false;

            // The `is T` test also matches subclasses. For example, Contains<BinaryExpression> is
            // true for a tree holding any Add or Div.
            if (exp is T)
            {
                result = true;
            }
            else if (exp.IsBinary())
            {
                // Left is searched first and || short-circuits. Right is visited only when nothing
                // under Left is a T.
                BinaryExpression binary = exp.AsBinary();
                result = binary.Left.Contains<T>() || binary.Right.Contains<T>();
            }
            else if (exp.IsUnary())
            {
                UnaryExpression unary = exp.AsUnary();
                result = unary.Argument.Contains<T>();
            }
            else if (exp.HasDifferentParameters())
            {
                // The loop stops at the first argument that contains a T. Arguments after it are
                // never visited.
                DifferentParametersExpression parameters = exp.AsDifferentParameters();
                foreach (var arg in parameters.Arguments)
                    if (arg.Contains<T>())
                    {
                        result = true;
                        break;
                    }
            }

            return result;
        }

        #endregion

        #region Draw Extensions

        /// <summary>
        /// Paints exp with its top-left corner at position, in the space set by transform, in
        /// layers. First come the template-slot border and the invalid border, then the fill,
        /// border and caret for a focused node, then the expression's own content through the type
        /// branch below. A null expression draws nothing. Each layer is a separate batch, so its
        /// order of calls is the stacking order.
        /// </summary>
        public static void Draw(this IExpression exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            if (exp != null)
            {
                // A faint border marks an expression sitting in a template slot: a sum or product
                // part, a division operand, an exponent, an integral, a log, a derivative body, or
                // a condition part. The border is drawn whether or not the expression has focus.
                if (exp.IsChildOfSum() ||
                    exp.IsChildOfProduct() ||
                    exp.IsChildOf<Div>() ||
                    exp.IsExponent() ||
                    exp.IsChildOfIntegral() ||
                    exp.IsChildOfLog() ||
                    exp.IsBodyOfDerivative() ||
                    exp.Parent is Condition)
                {
                    DrawBorder(exp, batch, position, FOCUSED_BORDER_COLOR, transform);
                }

                // The invalid outline uses the same 2-px DrawBorder rectangle as the slot border.
                // Drawn second, it paints over the faint one.
                if (!exp.IsValid())
                {
                    DrawBorder(exp, batch, position, INVALID_COLOR, transform);
                }

                if (exp.IsFocused())
                {
                    // The highlight fill and border appear only when the focused node's parent is
                    // one of these container kinds. A focused node anywhere else shows just the
                    // caret.
                    if (exp.Parent is Sum ||
                        exp.Parent is Product ||
                        exp.Parent is Pow ||
                        exp.Parent is Log ||
                        exp.Parent is Div ||
                        exp.Parent is DefiniteIntegral ||
                        exp.Parent is MatrixExpression ||
                        exp.Parent is Vector ||
                        exp.Parent is Condition)
                    {
                        FillRect(exp, batch, position, FOCUSED_FILL_COLOR, transform);
                        DrawBorder(exp, batch, position, FOCUSED_BORDER_COLOR, transform);
                    }

                    // The caret is sized and placed from this measured box. The box has to match
                    // what the content drawer below will paint.
                    Vector2 size = Measure(exp);
                    int cursorHeight = Math.Min(45, (int)size.Y - 2);
                    if (exp.Parent == null && exp.IsText() && ((TextExpression) exp).Text == string.Empty)
                        cursorHeight = 60;

                    // This batch holds only the caret bar. It is ended before any content is
                    // drawn, because SpriteBatch cannot Begin again until End has been called.
                    batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);

                    // For Number and TextExpression, the caret sits after the first GetCursorIndex
                    // characters, measured by MeasureNumber(index) or MeasureText(index). An index
                    // of 0 or below leaves it at the left edge. Other kinds sit at the left edge
                    // unless IsLastIndex is true, which moves the caret to the right edge.
                    float cursorOffsetX = 0;
                    if(exp is Number)
                    {
                        int index = exp.GetCursorIndex();
                        if(index > 0)
                            cursorOffsetX = ((Number)exp).MeasureNumber(index).X;
                    }
                    else if(exp is TextExpression)
                    {
                        int index = exp.GetCursorIndex();
                        if (index > 0)
                            cursorOffsetX = ((TextExpression)exp).MeasureText(index).X;
                    }
                    else if(exp.IsLastIndex())
                    cursorOffsetX = size.X;

                    // cursorY is the vertical centre minus the full caret height and is used only
                    // for SetCursorPos. The painted bar is centred instead. With position.Y 100,
                    // size.Y 50 and height 45, the bar's top is int(102.5) = 102, while cursorY is
                    // 80.
                    int cursorX = (int)(position.X + cursorOffsetX);
                    int cursorY = (int)(position.Y + size.Y / 2) - cursorHeight;

                    // Only the bar is skipped in the hidden blink phase. The position check and
                    // SetCursorPos below still run every frame.
                    if (exp.IsCursorVisible())
                        batch.Draw(Textures.Background, new Rectangle(cursorX, (int)(position.Y + size.Y / 2f - cursorHeight / 2f), 2, cursorHeight), CURSOR_COLOR);

                    // Comparing with the cached pair means SetCursorPos runs only on frames where
                    // the caret moves.
                    if (cursorX != lastCursorPosX || cursorY != lastCursorPosY)
                    {
                        lastCursorPosX = cursorX;
                        lastCursorPosY = cursorY;
                        InputExtensions.SetCursorPos(cursorX, cursorY);
                    }

                    batch.End();
                }

                // The first matching branch wins. Transpose and Inverse are tested before the
                // general UnaryExpression branch, and Sqrt, UnaryMinus, Abs and the rounding
                // functions are split out inside DrawUnary. A type matching none of these branches
                // gets only its borders and caret. This order mirrors the one in Measure.
                if (exp is TextExpression)
                    ((TextExpression)exp).DrawText(batch, position, transform);
                else if (exp is Number)
                    ((Number)exp).DrawNumber(batch, position, transform);
                else if (exp is Variable)
                    ((Variable)exp).DrawVariable(batch, position, transform);
                else if (exp is Transpose)
                    ((Transpose)exp).DrawTranspose(batch, position, transform);
                else if (exp is Inverse)
                    ((Inverse)exp).DrawInverse(batch, position, transform);
                else if (exp is UnaryExpression)
                    ((UnaryExpression)exp).DrawUnary(batch, position, transform);
                else if (exp is BinaryExpression)
                    ((BinaryExpression)exp).DrawBinary(batch, position, transform);
                else if (exp is MatrixExpression)
                    ((MatrixExpression)exp).DrawMatrix(batch, position, transform);
                else if (exp is Vector)
                    ((Vector)exp).DrawVector(batch, position, transform);
                else if (exp is Sum)
                    ((Sum)exp).DrawSum(batch, position, transform);
                else if (exp is Product)
                    ((Product)exp).DrawProduct(batch, position, transform);
                else if (exp is DefiniteIntegral)
                    ((DefiniteIntegral)exp).DrawIntegral(batch, position, transform);
                else if (exp is Derivative)
                    ((Derivative)exp).DrawDerivative(batch, position, transform);
                else if (exp is NDerivative)
                    ((NDerivative)exp).DrawNDerivative(batch, position, transform);
                else if (exp is MultiCondition)
                    ((MultiCondition)exp).DrawMultiCondition(batch, position, transform);
                else if (exp is Condition)
                    ((Condition)exp).DrawCondition(batch, position, transform);
                else if (exp is Solve)
                    ((Solve)exp).DrawSolve(batch, position, transform);
            }
        }

        /// <summary>
        /// Lays out "expression , if condition" on one line, with each part centred vertically on
        /// the overall height. The comma sits at the expression's right edge, "if" 32 px further
        /// on, and the condition at expression width + 96. MeasureCondition adds 91 to the summed
        /// widths, so these offsets and that constant must change together.
        /// </summary>
        static void DrawCondition(this Condition exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 size = exp.Measure();
            Vector2 expressionSize = exp.Expression.Measure();
            Vector2 conditionSize = exp.ConditionLogic.Measure();
            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            exp.Expression.Draw(batch, position + new Vector2(0, size.Y / 2f - expressionSize.Y / 2f), transform);
            // The comma and "if" are centred using the height of the glyph 'f' plus 4 px, not
            // their own heights. That keeps both on a shared baseline.
            DrawString(",", batch, position + new Vector2(expressionSize.X, size.Y / 2f - MeasureCharacter('f').Y/2f + 4), 1, 1, transform, color);
            DrawString("if", batch, position + new Vector2(expressionSize.X + 32, size.Y / 2f - MeasureCharacter('f').Y/2f + 4), 1, 1, transform, color);
            exp.ConditionLogic.Draw(batch, position + new Vector2(expressionSize.X + 96, size.Y / 2f - conditionSize.Y / 2f), transform);
        }

        /// <summary>
        /// Draws a left curly bracket across the full height, with the conditions in a column
        /// starting 45 px in. With several conditions, each gets 5 px above and below, stacked from
        /// the top, which mirrors MeasureMultiCondition's sum. With conditions 40 and 60 tall the
        /// stack is 120, inside a box of at least 150. A single condition is centred in the box
        /// instead.
        /// </summary>
        static void DrawMultiCondition(this MultiCondition exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 size = exp.Measure();
            bool isChildFocused = false;

            // The foreach casts each argument to Condition and skips nulls. One focused child
            // turns the whole bracket blue.
            foreach (Condition arg in exp.Arguments)
                if (arg != null && arg.IsChildFocused())
                {
                    isChildFocused = true;
                    break;
                }

            Color color = isChildFocused ? FOCUS_COLOR : Color.White;

            DrawCurlyBracketLeft(batch, position + new Vector2(2, 0), size.Y, color, transform);


            Vector2 p = Vector2.Zero;
            p.X += 45;

            if (exp.Arguments.Length > 1)
            {
                int delta = 5;
                foreach (var arg in exp.Arguments)
                {
                    p.Y += delta;
                    var argSize = arg.Measure();
                    arg.Draw(batch, position + p, transform);
                    p.Y += argSize.Y;
                    p.Y += delta;
                }
            }
            else
            {
                var argSize = exp.Arguments[0].Measure();
                exp.Arguments[0].Draw(batch, position + new Vector2(45, size.Y / 2f - argSize.Y / 2f), transform);
            }
        }

        /// <summary>
        /// Builds a curly bracket of any height from five pieces: an upper cap, a stretched line
        /// from y+30 down toward the middle piece, the middle piece at height/2 − 31.5, a second
        /// line from height/2 + 31.5 to height − 30, and a lower cap at height − 31. For height
        /// 150, the upper line is ceil(|30 − 43.5|) + 1 = 15 long. The lower line starts at 106
        /// after flooring and is ceil(13.5) = 14 long.
        /// </summary>
        static void DrawCurlyBracketLeft(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.CurlyBracketUpperLeft, position, color);
            // MathHelper.Distance is an absolute difference. The line lengths stay positive even
            // when the height is too small for the caps and the middle piece to fit apart.
            int upperLineHeight = (int)Math.Ceiling(MathHelper.Distance(30, (height / 2f) - 31.5f)) + 1;
            batch.Draw(Textures.CurlyBracketLineLeft, new Rectangle((int)Math.Ceiling(position.X), (int)Math.Floor(position.Y + 30), 40, upperLineHeight), color);
            int lowerLineHeight = (int)Math.Ceiling(MathHelper.Distance((height / 2f) + 31.5f, height - 30));
            batch.Draw(Textures.CurlyBracketLineLeft, new Rectangle((int)Math.Ceiling(position.X), (int)Math.Floor(position.Y + height / 2f + 31.5f), 40, lowerLineHeight), color);
            batch.Draw(Textures.CurlyBracketMidLeft, position + new Vector2(0, height / 2f - 31.5f), color);
            batch.Draw(Textures.CurlyBracketLowerLeft, position + new Vector2(0, height - 31), color);
            batch.End();
        }

        /// <summary>
        /// Walks Text one character at a time and advances addX by the same widths that MeasureText
        /// sums. That is what lets caret offsets from MeasureText(index) fall between the drawn
        /// glyphs. Each '$' passes its own character position to GetExpression to fetch the
        /// embedded child.
        /// </summary>
        static void DrawText(this TextExpression exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            // Empty Background
            if (exp.IsEmpty() && exp.Parent != null && !exp.Parent.IsMatrix() && !exp.Parent.IsVector())
                exp.DrawBackground(batch, position, Color.White * 0.03f, transform);

            // Text
            float addX = 0;
            int index = 0;
            Vector2 size = exp.Measure();
            float scale = exp.GetScale();
            // Plain characters are drawn at 0.9 alpha when this text has focus and 0.8 otherwise.
            // Characters for which IsOperator is true always get full alpha (see the DrawCharacter
            // call).
            float normalAlpha = 0.9f;

            if (!exp.IsFocused())
                normalAlpha = 0.8f;
            
            foreach (var c in exp.Text)
            {
                // Embedded expression
                if (c == '$')
                {
                    IExpression exp2 = exp.GetExpression(index);
                    Vector2 size2 = exp2.Measure();
                    // The child is placed so that its GetCenterY line sits on the text's vertical
                    // midpoint. For example, in 60-px text an embedded fraction with a 40-px
                    // numerator has centre 42, so its top goes to y + 30 − 42, which is 12 px
                    // above the text's top.
                    exp2.Draw(batch, new Vector2(position.X + addX, position.Y + (size.Y / 2f) - exp2.GetCenterY()), transform);
                    addX += size2.X;
                }
                // Brackets
                else if (c == '(')
                {
                    // Brackets are stretched to the full text height, so they grow with the
                    // tallest embedded child. Each one advances by BRACKET_WIDTH at every scale.
                    DrawOpenBracket(batch, position + new Vector2(addX, 0), size.Y, Color.White, transform);
                    addX += MeasureBracket().X;
                }
                else if (c == ')')
                {
                    DrawCloseBracket(batch, position + new Vector2(addX, 0), size.Y, Color.White, transform);
                    addX += MeasureBracket().X;
                }
                // Character
                else
                {
                    // MeasureCharacter already applies the operator and comparison shrink to the
                    // width. Multiplying by scale adds the slot scale, and the glyph is then
                    // centred vertically on the text height.
                    Vector2 charSize = MeasureCharacter(c) * scale;
                    float y = (size.Y / 2) - charSize.Y / 2;

                    DrawCharacter(c,
                        batch,
                        new Vector2(position.X + addX, position.Y + y),
                        c.IsOperator() ? 1 : normalAlpha,
                        scale,
                        transform);
                    addX += charSize.X;
                }
                index++;
            }
        }

        /// <summary>
        /// Passes the expression to the drawer for Add, Sub, Mul, Div, Pow, Root or Log. The first
        /// type that matches wins.
        /// </summary>
        static void DrawBinary(this BinaryExpression exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            if (exp is Add)
                ((Add)exp).DrawAdd(batch, position, transform);
            else if (exp is Sub)
                ((Sub)exp).DrawSub(batch, position, transform);
            else if (exp is Mul)
                ((Mul)exp).DrawMul(batch, position, transform);
            else if (exp is Div)
                ((Div)exp).DrawDiv(batch, position, transform);
            else if (exp is Pow)
                ((Pow)exp).DrawPow(batch, position, transform);
            else if (exp is Root)
                ((Root)exp).DrawRoot(batch, position, transform);
            else if (exp is Log)
                ((Log)exp).DrawLog(batch, position, transform);
        }

        /// <summary>
        /// Both operands are centred vertically on the taller one's height. For example, with a
        /// 40-px left and a 60-px right, the left starts 10 px down. The "+" is drawn at 0.8 scale
        /// at the left operand's right edge, the right operand follows after 0.8 of the glyph's
        /// width, and the glyph's Y is rounded up to a whole pixel.
        /// </summary>
        static void DrawAdd(this Add exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            Vector2 charSize = xFunc.Maths.Extensions.Fonts.ModernMath.MeasureString("+") * 0.8f;

            float height = Math.Max(leftSize.Y, rightSize.Y);

            exp.Left.Draw(batch, new Vector2(position.X, position.Y + height / 2 - leftSize.Y / 2), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "+", new Vector2(position.X + leftSize.X, (int)Math.Ceiling(position.Y + (height / 2) - (charSize.Y / 2))), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.End();

            exp.Right.Draw(batch, new Vector2(position.X + leftSize.X + charSize.X, position.Y + height / 2 - rightSize.Y / 2), transform);
        }

        /// <summary>
        /// Same layout as DrawAdd, except the minus glyph is drawn and advanced at full font size
        /// rather than 0.8.
        /// </summary>
        static void DrawSub(this Sub exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            Vector2 charSize = xFunc.Maths.Extensions.Fonts.ModernMath.MeasureString(MINUS_OPERATOR.ToString());

            float height = Math.Max(leftSize.Y, rightSize.Y);

            exp.Left.Draw(batch, new Vector2(position.X, position.Y + (height / 2) - leftSize.Y / 2), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, MINUS_OPERATOR.ToString(), new Vector2(position.X + leftSize.X, (int)Math.Ceiling(position.Y + (height / 2) - (charSize.Y / 2))), Color.White);
            batch.End();

            exp.Right.Draw(batch, new Vector2(position.X + leftSize.X + charSize.X, position.Y + (height / 2) - rightSize.Y / 2), transform);
        }

        /// <summary>
        /// Same layout as DrawAdd, using the letter "x" as the times sign. It is drawn at 0.8
        /// scale, but the right operand starts after 0.75 of the glyph's full-size width.
        /// </summary>
        static void DrawMul(this Mul exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            Vector2 charSize = xFunc.Maths.Extensions.Fonts.ModernMath.MeasureString("x") * 0.75f;

            float height = Math.Max(leftSize.Y, rightSize.Y);

            exp.Left.Draw(batch, new Vector2(position.X, position.Y + (height / 2) - leftSize.Y / 2), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "x", new Vector2(position.X + leftSize.X, (int)Math.Ceiling(position.Y + height / 2 - charSize.Y / 2)), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.End();

            exp.Right.Draw(batch, new Vector2(position.X + leftSize.X + charSize.X, position.Y + (height / 2) - rightSize.Y / 2), transform);
        }

        /// <summary>
        /// Centres the numerator over the wider operand, draws a 2-px bar as wide as that operand
        /// plus 6, then the centred denominator 3 px below the bar. With a 40-px numerator and a
        /// 100-px denominator, the numerator starts at x + 33, the bar is 106 wide, and the bar
        /// sits at the numerator's height. MeasureDiv reports the same 106 width.
        /// </summary>
        static void DrawDiv(this Div exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            float width = Math.Max(leftSize.X, rightSize.X);

            exp.Left.Draw(batch, new Vector2(position.X + width / 2 - leftSize.X / 2 + 3, position.Y), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)(position.Y + leftSize.Y), (int)Math.Ceiling(width + 6), 2), Color.White);
            batch.End();

            exp.Right.Draw(batch, new Vector2((position.X + width / 2) - (rightSize.X / 2) + 3, position.Y + leftSize.Y + 3), transform);
        }

        /// <summary>
        /// The base is drawn lower by exponent height − overlap, so the exponent's bottom overlaps
        /// the base's top by overlap pixels. For example, a 50-px exponent over a plain base puts
        /// the base's top at y + 12. MeasurePow and GetCenterY repeat this formula, so all three
        /// must change together.
        /// </summary>
        static void DrawPow(this Pow exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            // The overlap is 22 when the base text embeds another expression and 38 otherwise. The
            // code requires Left to be readable through AsText.
            bool hasEmbeddedExpression = exp.Left.AsText().ContainsExpression();

            int overlap = hasEmbeddedExpression ? 22 : 38;

            exp.Left.Draw(batch, new Vector2(position.X, (position.Y + rightSize.Y) - overlap), transform);
            exp.Right.Draw(batch, new Vector2(position.X + leftSize.X, position.Y), transform);
        }

        /// <summary>
        /// The matrix is drawn 10 px down, with a half-size "T" drawn level with position.Y and 8
        /// px past the matrix's right edge. MeasureTranspose adds the matching 10 px of height and
        /// 35 px of width.
        /// </summary>
        static void DrawTranspose(this Transpose exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 argSize = exp.Argument.Measure();

            exp.Argument.Draw(batch, new Vector2(position.X, position.Y + 10), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.ModernMath, "T", position + new Vector2(argSize.X + 8, 0), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// Same layout as DrawTranspose, with "-1" as the superscript. MeasureInverse reserves 40
        /// px on the right because that label is wider.
        /// </summary>
        static void DrawInverse(this Inverse exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 argSize = exp.Argument.Measure();

            exp.Argument.Draw(batch, new Vector2(position.X, position.Y + 10), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.ModernMath, "-1", position + new Vector2(argSize.X + 8, 0), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// Right is the index, drawn small at the top left and scaled 0.6 by GetScale. Left is the
        /// radicand. Either the radicand or the index is pushed down, so that the index's bottom
        /// always ends 20 px below the radicand's top.
        /// </summary>
        static void DrawRoot(this Root exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 rightSize = exp.Right.Measure();
            Vector2 leftSize = exp.Left.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White * 0.7f;

            float radicandOffsetY = 0;
            float indexOffsetY = 0;

            // Starting Y-value for the right argument. Necessary to calculate, because the default starting Y-value is accurate.
            // For example, square root of the number 2 (2) is higher than the root (2y).
            // y = 55 (because the value from the image which represents the root is 55px)
            if (rightSize.Y + 20 > leftSize.Y)
                radicandOffsetY = rightSize.Y - leftSize.Y + 20;
            else
                indexOffsetY = leftSize.Y - 20 - rightSize.Y;
            /*
                +--------------------+
                | +------------------+
                |                    |
                |    +-----------+   |++----+
                |    |           |   |  +---+
                +    +           |       +
                     |          |       +
                     |          |    ++-+
                     |          |    +
                     |          |
                     +----------+
             */

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            // Four primitives, all shifted down by radicandOffsetY. First, a 2-px line one
            // index-width long, 19 px above the radicand's bottom. Second, a vertical stroke at x
            // + 8 + index width as tall as the radicand. Third, a top bar from the same x spanning
            // the radicand width + 10. Fourth, a 15×25 stretch of the 50×55 top-left source region
            // of RootPart where they join.
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 1), (int)(position.Y + leftSize.Y - 19 + radicandOffsetY), (int)rightSize.X + 1, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 8 + rightSize.X), (int)(position.Y + radicandOffsetY), 2, (int)leftSize.Y), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 8 + rightSize.X), (int)(position.Y + radicandOffsetY), (int)leftSize.X + 10, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.RootPart, new Rectangle((int)(position.X + 1 + rightSize.X), (int)(position.Y + leftSize.Y - 20 + radicandOffsetY), 15, 25), new Rectangle(0, 0, 50, 55), color);
            batch.End();

            // The index starts 2 px in. The radicand starts 13 px past the index width and 4 px
            // under the top bar, which MeasureRoot's +19 width and +8 height leave room for.
            exp.Right.Draw(batch, new Vector2(position.X + 2, position.Y + indexOffsetY), transform);

            exp.Left.Draw(batch, new Vector2(position.X + 13 + rightSize.X, position.Y + 4 + radicandOffsetY), transform);
        }

        /// <summary>
        /// Draws a rotated tick at the argument's lower left, a vertical stroke at x + 13, a top
        /// bar, and RootPart at x + 5. The argument goes at (18, 4). MeasureSqrt's +25 width and +4
        /// height hold this layout.
        /// </summary>
        static void DrawSqrt(this Sqrt exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 argSize = exp.Argument.Measure();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White * 0.7f;

            // MathHelper.ToRadians(-40) turns the short 6×2 rectangle about its top-left corner.
            // That makes the slanted stroke leading into the sign.
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)(position.Y + argSize.Y - BRACKET_WIDTH), 6, 2), null, color, MathHelper.ToRadians(-40), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 13), (int)position.Y, 2, (int)argSize.Y), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 13), (int)position.Y, (int)argSize.X + 10, 2), null, color, MathHelper.ToRadians(0), Vector2.Zero, SpriteEffects.None, 0);
            batch.Draw(Textures.RootPart, new Rectangle((int)(position.X + 5), (int)(position.Y + argSize.Y - 21), 15, 25), new Rectangle(0, 0, 50, 55), color);
            batch.End();

            exp.Argument.Draw(batch, new Vector2(position.X + 18, position.Y + 4), transform);
        }

        /// <summary>
        /// "log" is centred on the full height. The base (Left, scaled 0.6 by GetScale) is
        /// bottom-aligned 1 px above the box bottom and placed 4 px after the word. The argument
        /// (Right) starts at the top, 7 px past the word and the base. MeasureLog sets the height
        /// to max(60, right + left − 20), so the base and argument overlap by 20 px once that
        /// exceeds 60.
        /// </summary>
        static void DrawLog(this Log exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 size = exp.Measure();

            Vector2 charSize = Fonts.ModernMath.MeasureString("log");
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.ModernMath, "log", new Vector2(position.X + 0, position.Y + exp.Measure().Y / 2f - charSize.Y / 2f + 1), color);
            batch.End();

            exp.Left.Draw(batch, new Vector2(position.X + charSize.X + 4, position.Y + size.Y - leftSize.Y - 1), transform);
            exp.Right.Draw(batch, new Vector2(position.X + charSize.X + leftSize.X + 7, position.Y + 1), transform);
        }

        /// <summary>
        /// The left X is floored to a whole pixel. A 3-px stem at x + 5 runs from y + 10 for height
        /// − 21 pixels, with 12×12 regions of Textures.Bracket at the top (from y − 1) and bottom
        /// (from height − 12). Everything spans x + 4 to x + 16, which fits inside BRACKET_WIDTH.
        /// </summary>
        static void DrawOpenBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X) + 4 + 1, (int)position.Y + 10, 3, (int)height - 21), new Rectangle(0, 55, 10, 10), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X) + 4, (int)position.Y - 1, 12, 12), new Rectangle(0, 0, 20, 20), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X) + 4, (int)(position.Y + height - 12), 12, 12), new Rectangle(0, 78, 20, 20), color);
            batch.End();
        }

        /// <summary>
        /// A 3-px vertical bar with 12×3 bars at the top and bottom edges. It fills height exactly,
        /// so DrawMatrix and DrawVector pass the full measured height.
        /// </summary>
        static void DrawOpenSquareBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X), (int)position.Y + 2, 3, (int)height - 3), new Rectangle(0, 55, 10, 10), color);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X), (int)position.Y, 12, 3), color);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X), (int)(position.Y + height - 3), 12, 3), color);
            batch.End();
        }

        /// <summary>
        /// Mirror of DrawOpenBracket: the stem is at x + 9 and the caps come from the right side of
        /// the texture. This batch samples with LinearClamp, while the opening bracket uses
        /// AnisotropicClamp.
        /// </summary>
        static void DrawCloseBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X) + 9, (int)position.Y + 11, 3, (int)height - 22), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X), (int)position.Y - 1, 12, 12), new Rectangle(46, 0, 20, 20), color);
            batch.Draw(Textures.Bracket, new Rectangle((int)Math.Floor(position.X), (int)(position.Y + height - 12), 12, 12), new Rectangle(46, 78, 20, 20), color);
            batch.End();
        }

        static void DrawCloseSquareBracket(SpriteBatch batch, Vector2 position, float height, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X + 9), (int)position.Y + 3, 3, (int)height - 3), new Rectangle(0, 55, 10, 10), color);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X), (int)position.Y, 12, 3), color);
            batch.Draw(Textures.Background, new Rectangle((int)Math.Floor(position.X), (int)(position.Y + height - 3), 12, 3), color);
            batch.End();
        }

        /// <summary>
        /// Sqrt, UnaryMinus, Abs, Floor, Ceil and RoundUnary have their own drawers and return
        /// early. Other unary functions are drawn as name(argument): the open bracket goes at name
        /// width + 3, then the argument, then the close bracket, with both brackets as tall as the
        /// argument. The total, name + arg + 35, fits inside MeasureUnary's name + 37 + arg.
        /// </summary>
        static void DrawUnary(this UnaryExpression exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            if (exp is Sqrt)
            {
                ((Sqrt)exp).DrawSqrt(batch, position, transform);
                return;
            }
            if(exp is UnaryMinus)
            {
                ((UnaryMinus)exp).DrawUnaryMinus(batch, position, transform);
                return;
            }
            if(exp is Abs)
            {
                ((Abs)exp).DrawAbs(batch, position, transform);
                return;
            }
            if (exp is Floor)
            {
                ((Floor)exp).DrawFloor(batch, position, transform);
                return;
            }
            if (exp is Ceil)
            {
                ((Ceil)exp).DrawCeil(batch, position, transform);
                return;
            }
            if (exp is RoundUnary)
            {
                ((RoundUnary)exp).DrawRound(batch, position, transform);
                return;
            }

            float scale = exp.GetScale();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            string funcName = exp.GetFunctionName();

            if (funcName == "phase") funcName = "arg";

            Vector2 bracketSize = MeasureBracket();
            Vector2 funcNameSize = Fonts.ModernMath.MeasureString(funcName) * scale;
            Vector2 argSize = exp.Argument.Measure();

            // function (
            DrawOpenBracket(batch, position + new Vector2(funcNameSize.X + 3, 0), argSize.Y, color, transform);

            // function ( x
            exp.Argument.Draw(batch, new Vector2(position.X + funcNameSize.X + bracketSize.X + 3, position.Y + 1), transform);

            // function ( x )
            DrawCloseBracket(batch, new Vector2(position.X + funcNameSize.X + argSize.X + bracketSize.X + 3, position.Y), argSize.Y, color, transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            // The function name is drawn last, in its own batch, centred on the argument's height
            // plus 2 px. It is scaled like the slot it sits in.
            batch.DrawString(Fonts.ModernMath, funcName, new Vector2(position.X, position.Y + argSize.Y / 2f - funcNameSize.Y / 2f + 2), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// Lays out "solve(argument, variable)". The brackets span MeasureSolve's full height,
        /// while the argument and variable are each centred on it. The comma sits 2 px past the
        /// argument and the variable 5 px past the comma. MeasureSolve's +37 for the name and +6
        /// cover these gaps.
        /// </summary>
        static void DrawSolve(this Solve exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            float scale = exp.GetScale();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            Vector2 size = exp.MeasureSolve();
            Vector2 bracketSize = MeasureBracket();
            Vector2 funcNameSize = Fonts.ModernMath.MeasureString("solve") * scale;
            Vector2 argSize = exp.Argument.Measure();
            Vector2 varSize = exp.Variable.Measure();

            // solve(
            DrawOpenBracket(batch, position + new Vector2(funcNameSize.X + 3, 0), size.Y, color, transform);

            // solve(x
            exp.Argument.Draw(batch, new Vector2(position.X + funcNameSize.X + bracketSize.X + 3, position.Y + 1 + size.Y / 2f - argSize.Y / 2f), transform);

            Vector2 commaSize = MeasureCharacter(',') * scale;
            DrawCharacter(',', batch, position + new Vector2(argSize.X + bracketSize.X + funcNameSize.X + 5, size.Y / 2f - commaSize.Y / 2f), 1, scale, transform);

            // solve(x,y
            exp.Variable.Draw(batch, position + new Vector2(funcNameSize.X + bracketSize.X + argSize.X + commaSize.X + 10, size.Y / 2f - varSize.Y / 2f), transform);

            // solve(x,y)
            DrawCloseBracket(batch, new Vector2(position.X + funcNameSize.X + commaSize.X + argSize.X + bracketSize.X + varSize.X + 10, position.Y), size.Y, color, transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(Fonts.ModernMath, "solve", new Vector2(position.X, position.Y + argSize.Y / 2f - funcNameSize.Y / 2f + 2), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// The minus glyph is drawn at 0.65 of the slot scale on the left, followed by bracketed
        /// argument. MeasureUnaryMinus counts two bracket widths plus the minus width minus 8,
        /// matching these offsets.
        /// </summary>
        static void DrawUnaryMinus(this UnaryMinus exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            float scale = exp.GetScale();

            Vector2 bracketSize = MeasureBracket() * scale;
            Vector2 charSize = Fonts.ModernMath.MeasureString(MINUS_OPERATOR.ToString()) * scale * 0.65f;

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            Vector2 argSize = exp.Argument.Measure();
            DrawOpenBracket(batch, new Vector2(position.X + charSize.X, position.Y), argSize.Y, color, transform);
            DrawCloseBracket(batch, new Vector2(position.X + charSize.X + bracketSize.X + argSize.X + 3, position.Y), argSize.Y, color, transform);
            DrawCharacter(MINUS_OPERATOR, batch, position + new Vector2(0, argSize.Y / 2f - charSize.Y / 2f - 2), 1, scale * 0.65f, transform);
            exp.Argument.Draw(batch, new Vector2(position.X + charSize.X + bracketSize.X + 4, position.Y), transform);
        }

        /// <summary>
        /// Draws two 2-px bars at x + 3 and x + arg + 11, with the argument at x + 8. With a 40-px
        /// argument the right bar covers 51–53, inside MeasureUnary's BRACKET_WIDTH + 40 = 56.
        /// </summary>
        static void DrawAbs(this Abs exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 brSize = new Vector2(7, 2);
            Vector2 argSize = exp.Argument.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + argSize.X + brSize.X + 4), (int)position.Y, 2, (int)argSize.Y), color);
            batch.End();

            exp.Argument.Draw(batch, new Vector2(position.X + brSize.X + 1, position.Y + 1), transform);
        }
        
        /// <summary>
        /// Same bars as DrawAbs, plus an 8-px foot at the bottom of each bar. The right foot starts
        /// at x + arg + 5 and reaches the right bar.
        /// </summary>
        static void DrawFloor(this Floor exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 brSize = new Vector2(7, 2);
            Vector2 argSize = exp.Argument.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + argSize.X + brSize.X + 4), (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)(position.Y + argSize.Y) - 1, 8, 2), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 3 + argSize.X + 2), (int)(position.Y + argSize.Y) - 1, 8, 2), color);
            batch.End();

            exp.Argument.Draw(batch, new Vector2(position.X + brSize.X + 1, position.Y + 1), transform);
        }

        /// <summary>
        /// Same bars as DrawAbs, with the 8-px feet placed at the top edge instead of the bottom.
        /// </summary>
        static void DrawCeil(this Ceil exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 brSize = new Vector2(7, 2);
            Vector2 argSize = exp.Argument.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + argSize.X + brSize.X + 4), (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)position.Y-1, 8, 2), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 3 + argSize.X + 2), (int)position.Y-1, 8, 2), color);
            batch.End();

            exp.Argument.Draw(batch, new Vector2(position.X + brSize.X + 1, position.Y + 1), transform);
        }

        /// <summary>
        /// Same bars as DrawAbs, with the left foot at the bottom and the right foot at the top.
        /// This combines the DrawFloor and DrawCeil shapes.
        /// </summary>
        static void DrawRound(this RoundUnary exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 brSize = new Vector2(7, 2);
            Vector2 argSize = exp.Argument.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + argSize.X + brSize.X + 4), (int)position.Y, 2, (int)argSize.Y), color);
            batch.Draw(Textures.Background, new Rectangle((int)position.X + 3, (int)(position.Y + argSize.Y) - 1, 8, 2), color);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X + 3 + argSize.X + 2), (int)position.Y, 8, 2), color);
            batch.End();

            exp.Argument.Draw(batch, new Vector2(position.X + brSize.X + 1, position.Y + 1), transform);
        }

        /// <summary>
        /// Stacks the upper limit at x 20, a 78×78 area for the pi image, then "variable = lower
        /// limit" below it. The body sits to the right of the widest column entry, less 5, centred
        /// on the overall height. The order of drawing keeps the image last, so it paints over the
        /// limits where they overlap.
        /// </summary>
        static void DrawProduct(this Product exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 fromSize = exp.From.Measure();
            Vector2 sigmaSize = new Vector2(78f, 78f);
            Vector2 toSize = exp.To.Measure();
            Vector2 bodySize = exp.Body.Measure();
            Vector2 varSize = exp.Variable.Measure();
            Vector2 size = exp.Measure();

            /***
            *   To avoid shifting of formula, we will calculate delta height (deltaY)
            ***/
            float columnHeight = fromSize.Y + sigmaSize.Y + toSize.Y;
            float bodyHeight = bodySize.Y;
            // When the body is taller than the column, the column is moved down by half the
            // difference so both share a centre. For example, with 30-px limits the column is 30 +
            // 78 + 30 = 138; a 200-px body moves the column down 31.
            float difference = bodyHeight - columnHeight;
            float deltaY = (difference > 0) ? difference : 0;

            float deltaHeight = deltaY/2;

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            // Draw PRODUCT
            exp.To.Draw(batch, position + new Vector2(20, 1 + deltaHeight), transform);
            exp.Variable.Draw(batch, position + new Vector2(4, toSize.Y + sigmaSize.Y + fromSize.Y / 2 - varSize.Y / 2 + deltaHeight), transform);
            exp.From.Draw(batch, position + new Vector2(varSize.X + 28, toSize.Y + sigmaSize.Y - 1 + deltaHeight), transform);
            exp.Body.Draw(batch, position + new Vector2(MathHelper.Max(20 + toSize.X + 5, MathHelper.Max(28 + varSize.X + fromSize.X + 5, sigmaSize.X)) - 5, size.Y / 2 - bodySize.Y / 2), transform);
            // The '=' is drawn at 0.35 scale, 6 px past the variable, and aligned to the lower
            // limit's vertical centre.
            DrawCharacter('=', batch, position + new Vector2(varSize.X + 6, toSize.Y + sigmaSize.Y + fromSize.Y / 2 - 18 + deltaHeight), 1, 0.35f, transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.PI, new Rectangle((int)position.X - 5, (int)(position.Y + toSize.Y + deltaHeight), (int)sigmaSize.X + 12, (int)sigmaSize.Y - 1), color);
            batch.End();
        }

        /// <summary>
        /// Same layout and delta centring as DrawProduct, with the sigma image in the middle. The
        /// body's x uses the local Max helper, which gives the same result as the nested
        /// MathHelper.Max calls in DrawProduct.
        /// </summary>
        static void DrawSum(this Sum exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 fromSize = exp.From.Measure();
            Vector2 sigmaSize = new Vector2(78f, 78f);
            Vector2 toSize = exp.To.Measure();
            Vector2 bodySize = exp.Body.Measure();
            Vector2 varSize = exp.Variable.Measure();
            Vector2 size = exp.Measure();

            /***
            *   To avoid shifting of formula, we will calculate delta height (deltaY)
            ***/
            float columnHeight = fromSize.Y + sigmaSize.Y + toSize.Y;
            float bodyHeight = bodySize.Y;
            float difference = bodyHeight - columnHeight;
            float deltaY = (difference > 0) ? difference : 0;

            float deltaHeight = deltaY / 2;

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            exp.To.Draw(batch, position + new Vector2(20, 1 + deltaHeight), transform);
            exp.Variable.Draw(batch, position + new Vector2(4, toSize.Y + sigmaSize.Y + fromSize.Y/2 - varSize.Y/2 + deltaHeight), transform);
            exp.From.Draw(batch, position + new Vector2(varSize.X + 28, toSize.Y + sigmaSize.Y - 1 + deltaHeight), transform);
            exp.Body.Draw(batch, position + new Vector2(Max(20 + toSize.X + 5, 28 + varSize.X + fromSize.X + 5, sigmaSize.X) - 5, size.Y / 2 - bodySize.Y / 2), transform);
            DrawCharacter('=', batch, position + new Vector2(varSize.X + 6, toSize.Y + sigmaSize.Y + fromSize.Y/2 - 18 + deltaHeight), 1, 0.35f, transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            // The sigma image is drawn at 58×58, 7 px in and 10 px below the upper limit, inside
            // the 78-px slot that MeasureSum reserves.
            batch.Draw(Textures.Sigma, new Rectangle((int)position.X + 7, (int)(position.Y + 9 + toSize.Y + 1 + deltaHeight), (int)sigmaSize.X - 20, (int)sigmaSize.Y - 20), color);
            batch.End();
        }

        /// <summary>
        /// The upper limit (Right) goes at (72, 0) and the body 4 px below it at x 67, followed by
        /// "∂variable". The lower limit (Left) goes under the body at x 38. A 1.6-scale "∫" is
        /// drawn relative to the body's middle. MeasureIntegral's body + 148 width covers the ∂ and
        /// the variable after the body.
        /// </summary>
        static void DrawIntegral(this DefiniteIntegral exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 rightSize = exp.Right.Measure();
            Vector2 bodySize = exp.Body.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            exp.Right.Draw(batch, new Vector2(position.X + 72f, position.Y), transform);
            exp.Variable.Draw(batch, new Vector2(position.X + bodySize.X + 110, position.Y + rightSize.Y + 4 + (bodySize.Y / 2) - 38), transform);
            exp.Left.Draw(batch, new Vector2(position.X + 38, position.Y + rightSize.Y + bodySize.Y + 8), transform);
            exp.Body.Draw(batch, new Vector2(position.X + 67f, (int)(position.Y + rightSize.Y + 4)), transform);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∂", new Vector2((int)(position.X + bodySize.X + 77), (int)(position.Y + rightSize.Y + 4 + (bodySize.Y / 2) - 27)), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∫", new Vector2((int)position.X, (int)(position.Y + rightSize.Y + 4 + (bodySize.Y / 2) - 65)), color, 0, Vector2.Zero, 1.6f, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// Draws "∂ / ∂variable", with the bar at mid-height and the F image over it, then the
        /// expression 70 px in, centred vertically. MeasureDerivative's +73 width and 110-px
        /// minimum height belong to this layout.
        /// </summary>
        static void DrawDerivative(this Derivative exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 size = exp.Measure();
            Vector2 expSize = exp.Expression.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∂", new Vector2(position.X + 1, position.Y + (size.Y / 2) - 52), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.Draw(Textures.Background, new Rectangle((int)(position.X), (int)(position.Y + size.Y / 2 - 1), 63, 3), color);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∂", new Vector2(position.X + 1, position.Y + (size.Y / 2) + 2), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.Draw(Textures.F, new Rectangle((int)(position.X - 4), (int)(position.Y + size.Y / 2 - 82), 107, 107), color);
            batch.End();

            // Draw DX
            exp.Variable.Draw(batch, new Vector2(position.X + 33, position.Y + (size.Y / 2) - 2), transform);

            // Draw function
            exp.Expression.Draw(batch, new Vector2(position.X + 70, position.Y + (size.Y / 2) - expSize.Y / 2), transform);
        }

        /// <summary>
        /// Like DrawDerivative, but with an optional order number drawn as a superscript at x 32.
        /// The bar, the F image and the expression are all shifted right by the number's width.
        /// Without a number, numSize is zero and the layout falls back to fixed offsets.
        /// </summary>
        static void DrawNDerivative(this NDerivative exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            Vector2 size = exp.Measure();
            Vector2 expSize = exp.Expression.Measure();
            Vector2 numSize = exp.Number != null ? exp.Number.Measure() : Vector2.Zero;
            Vector2 varSize = exp.Variable.Measure();

            Color color = exp.IsChildFocused() ? FOCUS_COLOR : Color.White;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            // Draw Partial Derivative Symbol
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∂", new Vector2(position.X + 1, position.Y + (size.Y / 2) - 52), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            // Draw fraction line
            batch.Draw(Textures.Background, new Rectangle((int)(position.X), (int)(position.Y + size.Y / 2 - 1), (int)(58 + numSize.X), 3), color);
            // Draw Partial Derivative Symbol (2)
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath, "∂", new Vector2(position.X + 1, position.Y + (size.Y / 2) + 2), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            batch.Draw(Textures.F, new Rectangle((int)(position.X + numSize.X - 10), (int)(position.Y + size.Y / 2 - 82), 107, 107), color);
            batch.End();

            // Draw number
            if (exp.Number != null) exp.Number.Draw(batch, new Vector2(position.X + 32, position.Y + (size.Y / 2) - 62), transform);

            // Draw DX
            exp.Variable.Draw(batch, new Vector2(position.X + 38, position.Y + (size.Y / 2) - 2), transform);

            // Draw function
            exp.Expression.Draw(batch, new Vector2(position.X + 61 + numSize.X, position.Y + (size.Y / 2) - expSize.Y / 2), transform);
        }

        /// <summary>
        /// The outer loop walks columns and the inner loop walks rows, reading GetCell(column,
        /// row). Columns start at x 10 and advance by width + 6; rows start at y 5 and advance by
        /// height + 4. These are the same steps MeasureMatrix adds. Each cell gets a 1-px outline,
        /// blue when focused, and the expression is centred vertically in its row.
        /// </summary>
        static void DrawMatrix(this MatrixExpression matrix, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            bool isFocused = matrix.IsChildFocused();

            Color color = isFocused ? FOCUS_COLOR : Color.White;

            Vector2 size = matrix.Measure();

            DrawOpenSquareBracket(batch, new Vector2(position.X + 3, position.Y), size.Y, color, transform);
            DrawCloseSquareBracket(batch, new Vector2(position.X + size.X - 13, position.Y), size.Y, color, transform);

            float x = 10;
            for (int i = 0; i < matrix.GetColumnSize(); i++)
            {
                float y = 5;
                float w = matrix.GetColumnWidth(i);

                for (int j = 0; j < matrix.GetRowSize(); j++)
                {
                    IExpression exp = matrix.GetCell(i, j);
                    Vector2 cell = new Vector2(w, matrix.GetRowHeight(j));
                    Vector2 cellSize = exp.Measure();

                    // Cell background
                    Color bkgColor = exp.IsFocused() ? FOCUS_COLOR * 0.8f : Color.White * 0.5f;
                    DrawBorder(batch, new Rectangle((int)(position.X + x), (int)(position.Y + y), (int)Math.Ceiling(cell.X + 3), (int)Math.Ceiling(cell.Y + 2)), 1, bkgColor, transform);

                    // Draw expression
                    exp.Draw(batch, position + new Vector2(x + 1, y + 2 + cell.Y / 2 - cellSize.Y / 2), transform);

                    y += matrix.GetRowHeight(j) + 4;
                }
                x += w + 6;
            }
        }

        /// <summary>
        /// A single column, using the same steps as DrawMatrix. Each row is exactly its own cell's
        /// height, so the expression is drawn top-aligned without centring.
        /// </summary>
        static void DrawVector(this Vector vector, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            bool isFocused = vector.IsChildFocused();

            Color color = isFocused ? FOCUS_COLOR : Color.White;

            Vector2 size = vector.Measure();

            DrawOpenSquareBracket(batch, new Vector2(position.X + 3, position.Y), size.Y, color, transform);
            DrawCloseSquareBracket(batch, new Vector2(position.X + size.X - 13, position.Y), size.Y, color, transform);

            int x = 10;
            float y = 5;
            float width = vector.GetColumnWidth();
            for(int i = 0; i < vector.Arguments.Length; i++)
            {
                Vector2 cell = new Vector2(width, vector.GetRowHeight(i));

                // Cell background
                Color bkgColor = vector.Arguments[i].IsFocused() ? FOCUS_COLOR * 0.8f : Color.White * 0.5f;
                DrawBorder(batch, new Rectangle((int)(position.X + x), (int)(position.Y + y), (int)Math.Ceiling(cell.X + 3), (int)Math.Ceiling(cell.Y + 2)), 1, bkgColor, transform);

                // Draw expression
                vector[i].Draw(batch, position + new Vector2(x + 1, y + 2), transform);

                y += cell.Y + 4;
            }
        }

        /// <summary>
        /// The name "e" is drawn YellowGreen and every other name in VARIABLE_COLOR. The name is
        /// drawn with MathFont at the slot scale, the same font MeasureVariable uses.
        /// </summary>
        static void DrawVariable(this Variable exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            float scale = exp.GetScale();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);

            batch.DrawString(MathFont, exp.Name, position, exp.Name == "e" ? Color.YellowGreen : VARIABLE_COLOR, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.End();
        }

        /// <summary>
        /// Colours variable characters orange and constants white, and swaps '*' for '×' and '-'
        /// for the minus glyph. It then shrinks comparison and logic glyphs to 0.7 and arithmetic
        /// operators to 0.65. These are the same width factors MeasureCharacter applies, so
        /// advances in DrawText match.
        /// </summary>
        static void DrawCharacter(char c, SpriteBatch batch, Vector2 position, float alpha, float scale, Matrix transform)
        {
            Color color = Color.White;

            if (c.IsVariable())
                color = VARIABLE_COLOR;
            else if (c.IsConst())
                color = CONSTANT_COLOR;

            bool isMult = c == '*';
            if (isMult)
                c = '×';

            bool isMinus = c == '-';
            if (isMinus)
                c = MINUS_OPERATOR;

            int yPos = 2;

            Vector2 nineSize = xFunc.Maths.Extensions.Fonts.ModernMath.MeasureString("9") * scale;
            Vector2 charSize = xFunc.Maths.Extensions.Fonts.ModernMath.MeasureString(c.ToString()) * scale;

            if (c == '∠' || c == '<' || c == '>' || c == '=' || c == '≡' ||
                c == '≤' || c == '≥' || c == '≠' || c == '&' || c == '|' ||
                c == '⊻' || c == '⊼' || c == '⊽' || c == '⊕' || c == '~')
            {
                scale *= 0.7f;
                charSize *= 0.7f;
            }

            // Arithmetic operators shrink to 0.65 and sit 2 px lower, except '×', which sits 4 px
            // lower like all other glyphs.
            if (c == '+' || isMult || c == '/' || c == '-' || isMinus)
            {
                charSize *= 0.65f;
                scale *= 0.65f;
            }
            else
            {
                yPos = 4;
            }

            if (isMult) yPos = 4;

            // '≡' is drawn with the '=' glyph, after the 0.7 scaling above has already been
            // applied for '≡'.
            if (c == '≡')
                c = '=';

            // Each glyph is centred on the height of "9" at the same scale, then moved down by
            // yPos. Digits, letters and operators therefore share a centre line.
            Vector2 pos = new Vector2(0, nineSize.Y / 2 - charSize.Y / 2);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath,
                c.ToString(),
                position + pos + new Vector2(0, yPos),
                color * alpha,
                0,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            batch.End();
        }

        /// <summary>
        /// Draws in white, passing alpha and scale through to the overload below.
        /// </summary>
        static void DrawString(string text, SpriteBatch batch, Vector2 position, float alpha, float scale, Matrix transform)
        {
            Color color = Color.White;
            DrawString(text, batch, position, alpha, scale, transform, color);
        }

        /// <summary>
        /// Draws text with ModernMath in a single batch. The colour is multiplied by alpha, which
        /// also lowers the alpha channel.
        /// </summary>
        static void DrawString(string text, SpriteBatch batch, Vector2 position, float alpha, float scale, Matrix transform, Color color)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath,
                text,
                position,
                color * alpha,
                0,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            batch.End();
        }

        /// <summary>
        /// Draws exp.ToString() at the slot scale. MeasureNumber measures the same string, so the
        /// caret offsets line up with the digits.
        /// </summary>
        static void DrawNumber(this Number exp, SpriteBatch batch, Vector2 position, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.DrawString(xFunc.Maths.Extensions.Fonts.ModernMath,
                exp.ToString(),
                position,
                Color.White,
                0,
                Vector2.Zero,
                exp.GetScale(),
                SpriteEffects.None,
                0);
            batch.End();
        }

        /// <summary>
        /// Fills rect with the Background texture tinted by color, in its own batch.
        /// </summary>
        static void FillRect(SpriteBatch batch, Rectangle rect, Color color, Matrix transform)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, rect, color);
            batch.End();
        }

        /// <summary>
        /// Outlines the measured box at position with a 2-px border.
        /// </summary>
        static void DrawBorder(this IExpression exp, SpriteBatch batch, Vector2 position, Color color, Matrix transform)
        {
            Vector2 size = exp.Measure();
            DrawBorder(batch, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), 2, color, transform);
        }

        /// <summary>
        /// Fills the measured box at position. Draw uses it for the focused-node highlight under
        /// the border.
        /// </summary>
        static void FillRect(this IExpression exp, SpriteBatch batch, Vector2 position, Color color, Matrix transform)
        {
            Vector2 size = exp.Measure();
            FillRect(batch, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), color, transform);
        }

        /// <summary>
        /// Draws four strips. The top and bottom strips are inset by borderSize so they do not
        /// overlap the full-height side strips at the corners. For a 100×40 rectangle with border
        /// 2, the top and bottom are 96×2 starting 2 px in, and the sides are 2×40. A border of 0
        /// or less draws nothing.
        /// </summary>
        static void DrawBorder(SpriteBatch batch, Rectangle rect, int borderSize, Color color, Matrix transform)
        {
            if (borderSize > 0)
            {
                int left = rect.Left;
                int top = rect.Top;

                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);

                // Each strip's colour is scaled again by its own alpha divided by 256. A tint that
                // is already translucent ends up fainter still.
                batch.Draw(Textures.Background, new Rectangle(left + borderSize, top, rect.Width - borderSize - borderSize, borderSize), color * (color.A / 256f));
                batch.Draw(Textures.Background, new Rectangle(left + borderSize, top + rect.Height - borderSize, rect.Width - borderSize - borderSize, borderSize), color * (color.A / 256f));
                batch.Draw(Textures.Background, new Rectangle(left, top, borderSize, rect.Height), color * (color.A / 256f));
                batch.Draw(Textures.Background, new Rectangle(left + rect.Width - borderSize, top, borderSize, rect.Height), color * (color.A / 256f));

                batch.End();
            }
        }

        /// <summary>
        /// Fills the measured box. DrawText uses it to give an empty text slot a faint backing
        /// outside matrices and vectors.
        /// </summary>
        static void DrawBackground(this IExpression exp, SpriteBatch batch, Vector2 position, Color color, Matrix transform)
        {
            Vector2 size = exp.Measure();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, ScissorEnabled, null, transform);
            batch.Draw(Textures.Background, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), color);
            batch.End();
        }

        #endregion

        #region Measure Extensions

        /// <summary>
        /// Picks a scale from the slot the expression sits in. Exponents use 0.6, or 0.5 when
        /// nested; root indices and log bases use 0.6; matrix and vector cells use 0.8; sum,
        /// product and integral limits use 0.5. A derivative's variable uses 0.9 and an order
        /// number 0.55. The first matching case wins, and anything else is 1.
        /// </summary>
        static float GetScale(this IExpression exp)
        {
            float scale = 1;

            if (exp.Parent is Pow && exp.IsRightNode())
            {
                int countPow = GetCountOfPows(exp);
                // For the right-hand operand of a Pow, GetCountOfPows decides the scale. Nested
                // exponents drop from 0.6 to 0.5.
                scale = countPow > 1 ? 0.5f : 0.6f;
            }
            else if (exp.Parent is Root && exp.IsRightNode())
            {
                scale = 0.6f;
            }
            else if (exp.Parent is MatrixExpression)
            {
                scale = 0.8f;
            }
            else if (exp.Parent is Vector)
            {
                scale = 0.8f;
            }
            else if (exp.Parent is Log && exp == ((Log) exp.Parent).Left)
            {
                scale = 0.6f;
            }
            else if (exp.Parent is Sum && ((Sum) exp.Parent).Body != exp)
            {
                scale = 0.5f;
            }
            else if (exp.Parent is Product && ((Product) exp.Parent).Body != exp)
            {
                scale = 0.5f;
            }
            else if (exp.Parent is Derivative && exp is Variable)
            {
                scale = 0.9f;
            }
            else if (exp.Parent is NDerivative && exp is Variable)
            {
                scale = 0.9f;
            }
            else if (exp.Parent is NDerivative && exp == ((NDerivative)exp.Parent).Number)
            {
                scale = 0.55f;
            }
            else if (exp.Parent is DefiniteIntegral && ((DefiniteIntegral)exp.Parent).Body != exp && ((DefiniteIntegral)exp.Parent).Variable != exp)
            {
                scale = 0.5f;
            }

            // The result is the minimum with the parent's scale, not a product, computed
            // recursively up to the root. A sum limit inside a matrix cell is min(0.5, 0.8) = 0.5.
            // An exponent of an exponent gets 0.5 rather than 0.36.
            return exp.Parent == null ? scale : Math.Min(scale, exp.Parent.GetScale());
        }

        /// <summary>
        /// Counts the steps up the parent chain where the node is the right operand of a Pow,
        /// including exp's own link. For x^(y^z), z counts 2, which GetScale turns into 0.5.
        /// </summary>
        static int GetCountOfPows(IExpression exp)
        {
            int countPow = 0;
            IExpression node = exp;
            while (node.Parent != null)
            {
                if (node.Parent is Pow && node.IsRightNode())
                    countPow++;
                node = node.Parent;
            }
            return countPow;
        }

        /// <summary>
        /// Sums the same per-character widths that DrawText advances by, and takes the tallest
        /// character as the height. Embedded '$' children use their own Measure. An empty or null
        /// Text measures as the height of "x" times the scale, so an empty slot still has room for
        /// the caret.
        /// </summary>
        static Vector2 MeasureText(this TextExpression exp)
        {
            float scale = exp.GetScale();

            // MinSize is filled in lazily from MathFont on the first call. This depends on the
            // font being loaded by then.
            if (MinSize == Vector2.Zero)
                MinSize = MathFont.MeasureString("x");

            Vector2 size = Vector2.Zero;

            if (!String.IsNullOrEmpty(exp.Text))
            {
                int charIndex = 0;
                foreach (var symbol in exp.Text)
                {
                    Vector2 charSize = new Vector2();

                    // Embedded expression
                    if (symbol == '$')
                    {
                        charSize = exp.GetExpression(charIndex).Measure();
                    }
                    // Bracket: DrawText advances its full width at every scale.
                    else if (symbol == '(' || symbol == ')')
                    {
                        Vector2 s = MeasureBracket();
                        charSize = new Vector2(s.X, s.Y * scale);
                    }
                    // Character
                    else
                    {
                        charSize = MeasureCharacter(symbol) * scale;
                    }

                    size.X += charSize.X;
                    size.Y = Math.Max(size.Y, charSize.Y);

                    charIndex++;
                }
            }
            else
            {
                size = MinSize * scale;
            }
            return size;
        }

        /// <summary>
        /// Cached size of "x" in MathFont. It stays zero until the first MeasureText call.
        /// </summary>
        static Vector2 MinSize = Vector2.Zero;

        /// <summary>
        /// Width is the fixed BRACKET_WIDTH of 16, which matches where DrawOpenBracket and
        /// DrawCloseBracket paint. Height is the font's height for "(".
        /// </summary>
        static Vector2 MeasureBracket()
        {
            Vector2 s = MathFont.MeasureString("(");

            return new Vector2(BRACKET_WIDTH, s.Y);
        }

        /// <summary>
        /// Applies the same glyph swaps and the same 0.65 or 0.7 factor as DrawCharacter. Only the
        /// width is scaled, and the height stays at full font size. '(' and ')' are forced to
        /// BRACKET_WIDTH before scaling.
        /// </summary>
        static Vector2 MeasureCharacter(char c)
        {
            bool isMult = c == '*';
            if (isMult)
                c = '×';

            bool isMinus = c == '-';
            if (isMinus)
                c = MINUS_OPERATOR;

            if (c == '≡')
                c = '=';

            Vector2 size = MathFont.MeasureString(c.ToString());

            if (c == '(' || c == ')')
                size.X = BRACKET_WIDTH;

            bool isOperator = c == '+' || isMult || c == '/' || isMinus || c == '-';

            float scale = isOperator ? 0.65f : 1;

            if (c == '∠' || c == '<' || c == '>' || c == '=' || c == '≡' ||
                c == '≤' || c == '≥' || c == '≠' || c == '&' || c == '|' ||
                c == '⊻' || c == '⊼' || c == '⊽' || c == '⊕' || c == '~')
            {
                scale = 0.7f;
            }

            size.X *= scale;

            return size;
        }

        /// <summary>
        /// An empty or null name is measured as "a". This keeps a blank variable slot wide enough
        /// to see and click.
        /// </summary>
        static Vector2 MeasureVariable(this Variable variable)
        {
            float scale = variable.GetScale();

            string text = variable.Name;

            if (String.IsNullOrEmpty(text))
                text = "a";

            return MathFont.MeasureString(text) * scale;
        }

        /// <summary>
        /// Measures exp.ToString(), the same string DrawNumber paints, at the slot scale.
        /// </summary>
        static Vector2 MeasureNumber(this Number number)
        {
            return MathFont.MeasureString(number.ToString()) * number.GetScale();
        }

        /// <summary>
        /// Width of the first index characters of the number's string, used to place the caret. An
        /// index larger than the string length makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        static Vector2 MeasureNumber(this Number number, int index)
        {
            return MathFont.MeasureString(number.ToString().Substring(0, index)) * number.GetScale();
        }

        /// <summary>
        /// Width of the first index characters, used to place the caret inside text. The height is
        /// the full text height. Brackets use the unscaled BRACKET_WIDTH only when the text is
        /// inside an exponent; otherwise they go through MeasureCharacter and are scaled like any
        /// other character.
        /// </summary>
        static Vector2 MeasureText(this TextExpression exp, int index)
        {
            bool isExponent = exp.IsChildOfExponent();

            float scale = exp.GetScale();

            Vector2 size = new Vector2(0, exp.Measure().Y);

            int charIndex = 0;
            foreach (var symbol in exp.Text)
            {
                if (charIndex >= index)
                    break;

                Vector2 charSize = new Vector2();

                // Embedded expression
                if (symbol == '$')
                {
                    charSize = exp.GetExpression(charIndex).Measure();
                }
                // Bracket
                else if ((isExponent && (symbol == '(' || symbol == ')')))
                {
                    Vector2 s = MeasureBracket();

                    charSize = new Vector2(s.X, s.Y * scale);
                }
                // Character
                else
                {
                    charSize = MeasureCharacter(symbol) * scale;
                }

                size.X += charSize.X;

                charIndex++;
            }

            return size;
        }

        /// <summary>
        /// Returns the largest argument. With no arguments it returns float.NegativeInfinity.
        /// </summary>
        static float Max(params float[] values)
        {
            float max = float.NegativeInfinity;
            foreach (var v in values) if (v > max) max = v;
            return max;
        }

        /// <summary>
        /// Width is the widest of the upper limit (20 + width + 5), the "variable = lower limit"
        /// row (28 + widths + 5) and the 78-px sigma slot, plus the body. Height is the larger of
        /// the column (limits + 78) and the body. DrawSum's deltaHeight centring assumes this
        /// height.
        /// </summary>
        static Vector2 MeasureSum(this Sum exp)
        {
            Vector2 fromSize = exp.From.Measure();
            Vector2 toSize = exp.To.Measure();
            Vector2 bodySize = exp.Body.Measure();
            Vector2 sigmaSize = new Vector2(78f, 78f);
            Vector2 varSize = exp.Variable.Measure();

            float minHeight = fromSize.Y + sigmaSize.Y + toSize.Y;

            float height = bodySize.Y;

            float width = Max(20 + toSize.X + 5, 28 + varSize.X + fromSize.X + 5, sigmaSize.X) + bodySize.X;

            return new Vector2(width, Max(minHeight, height));
        }

        /// <summary>
        /// Same formula as MeasureSum; DrawProduct uses the same 78-px slot for its image.
        /// </summary>
        static Vector2 MeasureProduct(this Product exp)
        {
            Vector2 fromSize = exp.From.Measure();
            Vector2 toSize = exp.To.Measure();
            Vector2 bodySize = exp.Body.Measure();
            Vector2 sigmaSize = new Vector2(78f, 78f);
            Vector2 varSize = exp.Variable.Measure();

            float minHeight = fromSize.Y + sigmaSize.Y + toSize.Y;

            float height = bodySize.Y;

            float width = Max(20 + toSize.X + 5, 28 + varSize.X + fromSize.X + 5, sigmaSize.X) + bodySize.X;

            return new Vector2(width, Max(minHeight, height));
        }

        /// <summary>
        /// Width covers the body plus 148 px for the ∫ and the ∂variable, or the limits at their
        /// offsets, whichever is widest. Height stacks the upper limit, the body and the lower
        /// limit with 8 px of gaps, matching DrawIntegral's +4 and +8 offsets.
        /// </summary>
        static Vector2 MeasureIntegral(this DefiniteIntegral exp)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();
            Vector2 bodySize = exp.Body.Measure();

            return new Vector2(Max(bodySize.X + 67 + 81, 43 + leftSize.X, 76 + rightSize.X), bodySize.Y + rightSize.Y + leftSize.Y + 8);
        }

        /// <summary>
        /// Adds 64 px plus the order number's width in front of the expression, with a 125-px
        /// minimum height so the stacked ∂ symbols and the F image fit.
        /// </summary>
        static Vector2 MeasureNDerivative(this NDerivative exp)
        {
            Vector2 expSize = exp.Expression.Measure();

            Vector2 numSize = exp.Number != null ? exp.Number.Measure() : Vector2.Zero;

            Vector2 size = expSize + new Vector2(64 + numSize.X, 0);
            size.Y = Math.Max(size.Y, 125);

            return size;
        }

        /// <summary>
        /// Adds 73 px in front of the expression, with a 110-px minimum height for the ∂ fraction
        /// and the F image.
        /// </summary>
        static Vector2 MeasureDerivative(this Derivative exp)
        {
            Vector2 expSize = exp.Expression.Measure();

            Vector2 size = expSize + new Vector2(73, 0);
            size.Y = Math.Max(size.Y, 110);

            return size;
        }

        /// <summary>
        /// Measure the size of the transpose. The matrix transpose adds 10 pixels above and 35 on the right.
        /// </summary>
        static Vector2 MeasureTranspose(this Transpose exp)
        {
            return exp.Argument.Measure() + new Vector2(35, 10);
        }

        /// <summary>
        /// Measure the size of the inverse matrix. The matrix inverse adds 10 pixels above and 40 on the right.
        /// </summary>
        static Vector2 MeasureInverse(this Inverse exp)
        {
            return exp.Argument.Measure() + new Vector2(40, 10);
        }

        /// <summary>
        /// Sqrt and UnaryMinus have their own measurers. Abs, Floor, Ceil and RoundUnary reserve
        /// BRACKET_WIDTH of frame around the argument. Other functions reserve name width + 37 for
        /// the name and two brackets. Transpose and Inverse never reach this method, because
        /// Measure tests them first.
        /// </summary>
        static Vector2 MeasureUnary(this UnaryExpression unary)
        {
            if (unary is Sqrt)
                return ((Sqrt)unary).MeasureSqrt();
            if (unary is UnaryMinus)
                return ((UnaryMinus)unary).MeasureUnaryMinus();

            float scale = unary.GetScale();

            Vector2 funcSize = MathFont.MeasureString(unary.GetFunctionName()) * scale;
            if (unary is Abs || unary is Floor || unary is Ceil || unary is RoundUnary)
                funcSize.X = BRACKET_WIDTH;
            else
                funcSize.X += 37;

            Vector2 argSize = unary.Argument.Measure();

            // The 2 extra pixels leave room for DrawUnary's 1-px downward shift of the argument.
            return new Vector2(funcSize.X + argSize.X, Math.Max(funcSize.Y, argSize.Y) + 2);
        }

        /// <summary>
        /// Name width + 37 covers "solve" and both brackets; the comma, the variable and 6 px of
        /// gaps follow. Height is the tallest part + 2.
        /// </summary>
        static Vector2 MeasureSolve(this Solve solve)
        {
            float scale = solve.GetScale();

            Vector2 funcSize = MathFont.MeasureString("solve") * scale;
            funcSize.X += 37;

            Vector2 argSize = solve.Argument.Measure();
            Vector2 commaSize = MeasureCharacter(',') * scale;
            Vector2 varSize = solve.Variable.Measure();

            return new Vector2(funcSize.X + argSize.X + commaSize.X + varSize.X + 6, Math.Max(Math.Max(funcSize.Y, argSize.Y), varSize.Y) + 2);
        }

        /// <summary>
        /// The widest cell in the given column, read through GetCell(column, row). A matrix with no
        /// rows gives 0.
        /// </summary>
        static float GetColumnWidth(this MatrixExpression matrix, int column)
        {
            float width = 0.0f;
            for (int i = 0; i < matrix.GetRowSize(); i++)
            {
                Vector2 size = matrix.GetCell(column, i).Measure();
                if (size.X > width)
                    width = size.X;
            }
            return width;
        }

        /// <summary>
        /// The widest entry of the vector. An empty vector gives 0.
        /// </summary>
        static float GetColumnWidth(this Vector vector)
        {
            float width = 0.0f;
            for (int i = 0; i < vector.Arguments.Length; i++)
            {
                width = MathHelper.Max(width, vector[i].Measure().X);
            }
            return width;
        }

        /// <summary>
        /// The tallest cell across all columns of the given row. A matrix with no columns gives 0.
        /// </summary>
        static float GetRowHeight(this MatrixExpression matrix, int row)
        {
            float height = 0.0f;
            for (int i = 0; i < matrix.GetColumnSize(); i++)
            {
                Vector2 size = matrix.GetCell(i, row).Measure();
                if (size.Y > height)
                    height = size.Y;
            }
            return height;
        }

        static float GetRowHeight(this Vector vector, int row)
        {
            return vector[row].Measure().Y;
        }

        /// <summary>
        /// The parameters are (row, column), the reverse of GetCell's (column, row). The result is
        /// the size of the cell's grid slot, not the size of the expression in it.
        /// </summary>
        internal static Vector2 MeasureMatrixCell(this MatrixExpression matrix, int row, int column)
        {
            return new Vector2(matrix.GetColumnWidth(column), matrix.GetRowHeight(row));
        }

        /// <summary>
        /// Starts from 15 px of width for the brackets and 9 px of height, then adds width + 6 per
        /// column and height + 4 per row. These are the steps DrawMatrix walks. For two 20-px
        /// columns and two 30-px rows the box is 67×77.
        /// </summary>
        static Vector2 MeasureMatrix(this MatrixExpression matrix)
        {
            Vector2 size = Vector2.Zero;
            size.X = 15;
            size.Y += 9;

            // Calculate the width
            for (int i = 0; i < matrix.GetColumnSize(); i++)
            {
                size.X += matrix.GetColumnWidth(i) + 6;
            }

            for (int i = 0; i < matrix.GetRowSize(); i++)
            {
                size.Y += matrix.GetRowHeight(i) + 4;
            }

            return size;
        }

        /// <summary>
        /// Same padding as MeasureMatrix, with one column whose width is the widest entry.
        /// </summary>
        static Vector2 MeasureVector(this Vector vector)
        {
            Vector2 size = Vector2.Zero;
            size.X = 15;
            size.Y += 9;

            for(int i = 0; i < vector.Arguments.Length; i++)
            {
                Vector2 cellSize = vector[i].Measure();
                size.Y += cellSize.Y + 4;
            }

            size.X += vector.GetColumnWidth() + 6;

            return size;
        }

        /// <summary>
        /// Two bracket widths (32) plus the minus width at slot scale, less 8 px where
        /// DrawUnaryMinus packs the pieces together, plus the argument. Height is just the
        /// argument's height.
        /// </summary>
        static Vector2 MeasureUnaryMinus(this UnaryMinus unary)
        {
            float scale = unary.GetScale();

            Vector2 bracketSize = MeasureBracket() * 2;
            Vector2 charSize = MeasureCharacter(MINUS_OPERATOR) * scale;
            Vector2 argSize = unary.Argument.Measure();

            bracketSize += charSize + new Vector2(-8, 0);

            return new Vector2(bracketSize.X + argSize.X, argSize.Y);
        }

        /// <summary>
        /// Adds 25 px of width for the radical sign and 4 px of height for the top bar above the
        /// argument.
        /// </summary>
        static Vector2 MeasureSqrt(this Sqrt exp)
        {
            Vector2 argSize = exp.Argument.Measure();

            return new Vector2(argSize.X + 25, argSize.Y + 4);
        }

        /// <summary>
        /// Div, Pow, Root and Log have their own measurers. The other listed operators are sized as
        /// left + operator glyph + right, at the taller operand's height. Any other binary type
        /// throws NotImplementedException, which propagates out of Measure and therefore out of
        /// Draw.
        /// </summary>
        static Vector2 MeasureBinary(this BinaryExpression binary)
        {
            if (binary is Div)
                return ((Div)binary).MeasureDiv();
            if (binary is Pow)
                return ((Pow)binary).MeasurePow();
            if (binary is Root)
                return ((Root)binary).MeasureRoot();
            if (binary is Log)
                return ((Log)binary).MeasureLog();

            string s = String.Empty;
            if (binary is Add)
                s = "+";
            else if (binary is Sub)
                s = MINUS_OPERATOR.ToString();
            else if (binary is Mul)
                s = "x";
            else if (binary is LessThan)
                s = "<";
            else if (binary is LessOrEqual)
                s = "≤";
            else if (binary is GreaterThan)
                s = ">";
            else if (binary is GreaterOrEqual)
                s = "≥";
            else if (binary is Equal)
                s = "=";
            else if (binary is NotEqual)
                s = "≠";
            else if (binary is XOr)
                s = "⊕";
            else if (binary is NAnd)
                s = "⊼";
            else if (binary is NOr)
                s = "⊽";
            else if (binary is xFunc.Maths.Expressions.LogicalAndBitwise.Or || binary is xFunc.Maths.Expressions.Programming.Or)
                s = "|";
            else if (binary is xFunc.Maths.Expressions.LogicalAndBitwise.And || binary is xFunc.Maths.Expressions.Programming.And)
                s = "&";
            else
                throw new NotImplementedException();

            Vector2 leftSize = binary.Left.Measure();
            Vector2 rightSize = binary.Right.Measure();

            // The operator glyph is measured at full font size, without the 0.65 or 0.7 shrink
            // used when drawing characters.
            Vector2 operationSize = MathFont.MeasureString(s);

            return new Vector2(leftSize.X + rightSize.X + operationSize.X, Math.Max(leftSize.Y, rightSize.Y));
        }

        /// <summary>
        /// Height is base height + exponent height − overlap, which is the stack DrawPow paints.
        /// When the Pow is embedded in text, the box is extended so the base's centre lands at
        /// mid-height. Example: base 60, exponent 50, overlap 38 gives height 72, base centre a =
        /// 42 and b = 6, so the result is 84 tall with its middle at 42.
        /// </summary>
        static Vector2 MeasurePow(this Pow exp)
        {
            Vector2 leftSize = exp.Left.Measure();
            Vector2 rightSize = exp.Right.Measure();

            bool hasEmbeddedExpression = exp.Left.AsText().ContainsExpression();

            int overlap = hasEmbeddedExpression ? 22 : 38;

            float width = leftSize.X + rightSize.X;
            float height = leftSize.Y + (rightSize.Y - overlap);

            bool isSingleExpression = exp.IsSingleExpression();

            if (isSingleExpression)
                return new Vector2(width, height);

            float a = rightSize.Y - overlap + (leftSize.Y / 2);
            float b = a - height / 2;

            return new Vector2(width, height + b * 2);
        }

        static Vector2 MeasureRoot(this Root exp)
        {
            Vector2 rightSize = exp.Right.Measure();
            Vector2 leftSize = exp.Left.Measure();

            float radicandOffsetY = 0;

            // Starting Y-value for the right argument. Necessary to calculate, because the default starting Y-value is accurate.
            // For example, square root of the number 2 (2) is higher than the root (2y).
            // y = 55 (because the value from the image which represents the root is 55px)
            if (rightSize.Y + 20 > leftSize.Y)
                radicandOffsetY = rightSize.Y - leftSize.Y + 20;

            // The width adds 19 px for the sign between the index and the radicand. The height
            // adds radicandOffsetY and 8 px of margin.
            return new Vector2(rightSize.X + leftSize.X + 19, leftSize.Y + radicandOffsetY + 8);
        }

        /// <summary>
        /// Height is at least 60, otherwise base + argument − 20, because DrawLog overlaps the two
        /// by 20 px. Width is "log" plus both operands and 7 px of gaps.
        /// </summary>
        static Vector2 MeasureLog(this Log exp)
        {
            Vector2 charSize = MathFont.MeasureString("log");
            Vector2 rightSize = exp.Right.Measure();
            Vector2 leftSize = exp.Left.Measure();

            return new Vector2(charSize.X + rightSize.X + leftSize.X + 7, Math.Max(60, rightSize.Y + leftSize.Y - 20));
        }

        /// <summary>
        /// Width is the wider operand + 6, matching DrawDiv's bar. Standing alone, the height is
        /// numerator + denominator + 3. Embedded in text, the height is twice the taller operand +
        /// 3, so the bar sits at mid-height; GetCenterY reports numerator height + 2 for that case.
        /// </summary>
        static Vector2 MeasureDiv(this Div div)
        {
            Vector2 leftSize = div.Left.Measure();
            Vector2 rightSize = div.Right.Measure();

            bool isEmbedded = !div.IsSingleExpression();

            if (isEmbedded)
                return new Vector2(Math.Max(leftSize.X, rightSize.X) + 6, Math.Max(leftSize.Y, rightSize.Y) * 2 + 3);

            return new Vector2(Math.Max(leftSize.X, rightSize.X) + 6, leftSize.Y + rightSize.Y + 3);
        }

        /// <summary>
        /// Each condition adds 5 px above and below its height, and the width is the widest
        /// condition + 55 for the curly bracket. The height is at least 150, and DrawMultiCondition
        /// centres a single condition in that space.
        /// </summary>
        static Vector2 MeasureMultiCondition(this MultiCondition multiCondition)
        {
            float width = 0;
            float height = 0;
            int delta = 5;

            foreach(var arg in multiCondition.Arguments)
            {
                Vector2 argSize = arg.Measure();
                height += delta + argSize.Y + delta;
                if (argSize.X > width) width = argSize.X;
            }

            return new Vector2(width + 55, Math.Max(150, height));
        }

        /// <summary>
        /// Width adds 91 px for the comma and "if" between the expression and the condition, as
        /// placed by DrawCondition. Height is the taller of the two.
        /// </summary>
        static Vector2 MeasureCondition(this Condition condition)
        {
            Vector2 expressionSize = condition.Expression.Measure();
            Vector2 conditionSize = condition.ConditionLogic.Measure();

            return new Vector2(expressionSize.X + conditionSize.X + 91, Math.Max(expressionSize.Y, conditionSize.Y));
        }
        #endregion

        /// <summary>
        /// Measures the size of the expression.
        /// </summary>
        public static Vector2 Measure(this IExpression exp)
        {
            Vector2 size = Vector2.Zero;

            // A null expression measures as zero. The type branch below follows the same order as
            // Draw, and each measurer recurses into the children, so one call re-measures the
            // whole subtree on every use.
            if (exp != null)
            {
                if (exp is TextExpression)
                    size = ((TextExpression)exp).MeasureText();
                else if (exp is Number)
                    size = ((Number)exp).MeasureNumber();
                else if (exp is Variable)
                    size = ((Variable)exp).MeasureVariable();
                else if (exp is Transpose)
                    size = ((Transpose)exp).MeasureTranspose();
                else if (exp is Inverse)
                    size = ((Inverse)exp).MeasureInverse();
                else if (exp is UnaryExpression)
                    size = ((UnaryExpression)exp).MeasureUnary();
                else if (exp is BinaryExpression)
                    size = ((BinaryExpression)exp).MeasureBinary();
                else if (exp is MatrixExpression)
                    size = ((MatrixExpression)exp).MeasureMatrix();
                else if (exp is Vector)
                    size = ((Vector)exp).MeasureVector();
                else if (exp is Sum)
                    size = ((Sum)exp).MeasureSum();
                else if (exp is Product)
                    size = ((Product)exp).MeasureProduct();
                else if (exp is DefiniteIntegral)
                    size = ((DefiniteIntegral)exp).MeasureIntegral();
                else if (exp is Derivative)
                    size = ((Derivative)exp).MeasureDerivative();
                else if (exp is NDerivative)
                    size = ((NDerivative)exp).MeasureNDerivative();

                // When size of the parent matrix or vector, measured size is changed (min value is 20), because the text expression has size.X = 7. The cursor is displayed weird, so change the lower bound.
                if(exp.IsBodyOfIntegral())
                    size.X = Math.Max(24, size.X);
                else if (exp.Parent is MatrixExpression || exp.Parent is Vector)
                    size.X = Math.Max(20, size.X);
                else if (exp.Parent is Div)
                    size.X = Math.Max(20, size.X);
                else if (exp is Condition)
                   size = ((Condition)exp).MeasureCondition();
                else if (exp is MultiCondition)
                    size = ((MultiCondition)exp).MeasureMultiCondition();
                else if (exp is Solve)
                    size = ((Solve)exp).MeasureSolve();
            }

            return size;
        }

        /// <summary>
        /// Matrix and complex functions get fixed names. Other types use their lowercased type name
        /// with "arc" prefixes shortened, so a type whose name lowercases to "arctan" shows as
        /// "atan". MeasureUnary measures the string this returns.
        /// </summary>
        static string GetFunctionName(this UnaryExpression unary)
        {
            if (unary is Determinant)
                return "det";
            if (unary is Inverse)
                return "inverse";
            if (unary is Transpose)
                return "transpose";
            if (unary is Phase)
                return "arg";

            Type type = unary.GetType();
            string s = type.Name.ToLower();
            s = s.Replace("arcsin", "asin");
            s = s.Replace("arccos", "acos");
            s = s.Replace("arccot", "acot");
            s = s.Replace("arctan", "atan");
            return s;
        }

        /// <summary>
        /// For a Div or Pow embedded in text, this returns the y of its visual centre line: the
        /// fraction bar, or the middle of the base, using the same overlap formula as MeasurePow.
        /// DrawText aligns that line with the text's midpoint. All other expressions report half
        /// their measured height.
        /// </summary>
        public static float GetCenterY(this IExpression exp)
        {
            if(!exp.IsSingleExpression())
            {
                if(exp is Div)
                    return ((Div)exp).Left.Measure().Y + 2;
                if(exp is Pow)
                {
                    Pow p = exp as Pow;
                    bool hasEmbeddedExpression = p.Left.AsText().ContainsExpression();
                    int overlap = hasEmbeddedExpression ? 22 : 38;
                    Vector2 leftSize = p.Left.Measure();
                    return p.Right.Measure().Y - overlap + leftSize.Y / 2;
                }
            }

            return exp.Measure().Y / 2;
        }

        /// <summary>
        /// True for a root expression, or for one whose parent is a text expression consisting only
        /// of "$" — the child is the whole text. MeasurePow, MeasureDiv and GetCenterY use it to
        /// decide whether to pad for centring inside surrounding text.
        /// </summary>
        public static bool IsSingleExpression(this IExpression exp)
        {
            if(exp?.Parent == null)
                return true;
            
            return exp.Parent is TextExpression && ((TextExpression) exp.Parent).Text == "$";
        }

        /// <summary>
        /// Horizontal space reserved for one round bracket. DrawOpenBracket and DrawCloseBracket
        /// paint within x to x + 16 of their position.
        /// </summary>
        private const float BRACKET_WIDTH = 16;
        private const char THETA = 'θ';
        private const char PHI = 'φ';
        private const char PI = 'π';

        /// <summary>
        /// A static readonly initializer reads Extensions.Fonts.ModernMath once, when the class is
        /// first used. The font has to be loaded before then, or this field keeps whatever value
        /// the font had at that moment.
        /// </summary>
        static readonly SpriteFont MathFont = Extensions.Fonts.ModernMath;

        /// <summary>
        /// Keeps the largest width and the largest height seen across the rectangles passed to
        /// AddRect. Size returns them as one vector, which can mix the width of one rectangle with
        /// the height of another.
        /// </summary>
        private class PathHelper
        {
            float maxX;
            float maxY;

            public Vector2 Size => new Vector2(maxX, maxY);

            public void AddRect(Rectangle rect)
            {
                if(rect.Size.X > maxX) maxX = rect.Size.X;
                if(rect.Size.Y > maxY) maxY = rect.Size.Y;
            }
        }
    }
}
