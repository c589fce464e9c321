/*
 * Runs the game loop that edits a formula and plots it. The constructor sets defaults and flags a
 * replot whenever any TextExpression changes. Initialize builds the shared caption glyph, both
 * grids and the first plot. Each Update first runs the actions queued through Invoke, then reads
 * keys and the mouse, then replots if the text changed. Draw renders either the 2D grid with its
 * f(x) graph or the 3D box with its surface, then the caption band and the formula. The static
 * Current points to the most recently constructed game.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Graph3D.Graphs;
using Graph3D.Graphs.Abstracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Extensions;

namespace Graph3D
{
    /// <summary>
    /// The game: the formula editor drawn above the graph of its formula, f(x) over the 2D grid or
    /// f(x,y) inside the 3D box. Other threads (the overlay, the view models) hand their changes in
    /// through Invoke; they run in the next Update.
    /// </summary>
    public class Graph3DGame : Game
    {
        #region Fields

        /// <summary>
        /// Each of these 15 characters maps to the same placeholder glyph in Models.
        /// </summary>
        private const string GLYPHS = "XYZ0123456789-.";

        private readonly GraphicsDeviceManager graphics;
        /// <summary>
        /// Pending actions from Invoke, each paired with the completion source that Update settles
        /// after running it.
        /// </summary>
        private readonly ConcurrentQueue<(Action Action, TaskCompletionSource<bool> Done)> requests = new ConcurrentQueue<(Action, TaskCompletionSource<bool>)>();
        private readonly Parser parser = new Parser();

        private SpriteBatch spriteBatch;
        private Grid2D grid2D;
        private Grid3D grid3D;
        private TextExpression root;
        /// <summary>
        /// The field is volatile, so a write from the TextChanged handler is seen by the next
        /// Update, which checks it and calls Plot, and Plot clears it.
        /// </summary>
        private volatile bool textChanged;
        /// <summary>
        /// The states from the previous Update. A key press or a drag is measured as the change
        /// from these.
        /// </summary>
        private KeyboardState lastKeyboard;
        private MouseState lastMouse;

        #endregion

        public Graph3DGame()
        {
            // Current is set first, so everything reached from here on can already find the game.
            Current = this;
            // A 480 by 800 portrait buffer. Initialize widens it to 1280 by 800 when IsPhone is
            // false.
            this.graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 480, PreferredBackBufferHeight = 800 };
            this.Content.RootDirectory = "Content";
            this.IsMouseVisible = true;

            // IsPhone must be changed before Initialize to affect the buffer size. Draw also reads
            // it for the caption band's height and scale.
            this.IsPhone = true;
            this.CurrentRotationX = 0.6f;
            this.CurrentRotationY = -50f;
            this.CaptionAlpha = 1f;
            // For f(x), Plot takes only From and To from these ranges and supplies its own third
            // values.
            this.RangeX = new Range(-10, 10, 50);
            this.RangeY = new Range(-10, 10, 50);
            this.RangeZ = new Range(-10, 10, 50);
            this.Models = new Dictionary<char, Model>();
            this.Mode = FunctionType.FuncFXY;
            this.Measurement = AngleMeasurement.Radian;
            this.LineColor = Color.Red;
            this.LowColor = Color.Blue;
            this.HighColor = Color.Red;
            this.root = new TextExpression();
            // The event is static on TextExpression, so a change to any expression, not only root,
            // flags a replot.
            TextExpression.TextChanged += (s, e) => this.textChanged = true;
        }

        #region Properties

        public static Graph3DGame Current { get; private set; }

        public float CurrentRotationX { get; set; }

        public float CurrentRotationY { get; set; }

        public float CaptionAlpha { get; set; }

        public Range RangeX { get; set; }

        public Range RangeY { get; set; }

        public Range RangeZ { get; set; }

        public Dictionary<char, Model> Models { get; private set; }

        public bool IsPhone { get; set; }

        public FunctionType Mode { get; set; }

        public AngleMeasurement Measurement { get; set; }

        /// <summary>
        /// Gets or sets the formula being edited; a new one takes the focus.
        /// </summary>
        public TextExpression Root
        {
            get { return this.root; }
            set
            {
                this.root = value;
                // The new formula takes the focus at once, so keys and inserted structures go into
                // it.
                this.root.Focus();
            }
        }

        public BaseGraph Graph { get; private set; }

        public Color LineColor { get; set; }

        public Color LowColor { get; set; }

        public Color HighColor { get; set; }

        public bool IsValid { get; private set; }

        #endregion

        public event EventHandler Initialized;

        #region Methods

        /// <summary>
        /// Runs the action on the game thread in the next Update; the task completes after it ran.
        /// </summary>
        public Task Invoke(Action action)
        {
            // RunContinuationsAsynchronously keeps code that awaits this task from running inline
            // inside Update when SetResult is called.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.requests.Enqueue((action, done));
            return done.Task;
        }

        protected override void Initialize()
        {
            // A phone keeps the 480 by 800 buffer set in the constructor.
            if (!this.IsPhone)
            {
                this.graphics.PreferredBackBufferWidth = 1280;
                this.graphics.PreferredBackBufferHeight = 800;
                this.graphics.ApplyChanges();
            }

            base.Initialize();

            // One glyph model is built and shared by all 15 characters.
            var glyph = CreateGlyph();
            foreach (var c in GLYPHS)
                this.Models[c] = glyph;
            this.grid2D = new Grid2D(this);
            this.grid2D.Initialize();
            this.grid3D = new Grid3D(this);
            this.grid3D.Initialize();

            this.Window.TextInput += this.OnTextInput;
            this.root.Focus();
            // The first plot runs only after both grids exist. Initialized fires last, so its
            // handlers see a game that is ready.
            this.Plot();
            this.Initialized?.Invoke(this, EventArgs.Empty);
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
            Fonts.LoadContent(this.Content);
            Textures.LoadContent(this.Content);
        }

        /// <summary>
        /// The placeholder glyph that every caption character draws: a flat square of about one
        /// glyph advance.
        /// </summary>
        private Model CreateGlyph()
        {
            // The four corners of a 90 by 120 rectangle in the z = 0 plane, all facing +Z.
            var vertices = new VertexBuffer(this.GraphicsDevice, typeof(VertexPositionNormalTexture), 4, BufferUsage.WriteOnly);
            vertices.SetData(new[]
            {
                new VertexPositionNormalTexture(new Vector3(0, 0, 0), Vector3.UnitZ, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(90, 0, 0), Vector3.UnitZ, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(0, 120, 0), Vector3.UnitZ, Vector2.Zero),
                new VertexPositionNormalTexture(new Vector3(90, 120, 0), Vector3.UnitZ, Vector2.Zero)
            });
            var indices = new IndexBuffer(this.GraphicsDevice, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
            // Two triangles, 0-1-2 and 1-3-2, cover the rectangle.
            indices.SetData(new short[] { 0, 1, 2, 1, 3, 2 });

            var part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 4, PrimitiveCount = 2 };
            var mesh = new ModelMesh(this.GraphicsDevice, new List<ModelMeshPart> { part });
            part.Effect = new BasicEffect(this.GraphicsDevice);
            var bone = new ModelBone();
            bone.AddMesh(mesh);
            mesh.ParentBone = bone;
            return new Model(this.GraphicsDevice, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
        }

        /// <summary>
        /// Validates the formula and, when it is valid, plots it in the current mode; an invalid
        /// formula keeps the last graph.
        /// </summary>
        public void Plot()
        {
            // The flag is cleared before the work, so a text change that arrives during this plot
            // causes another pass next Update.
            this.textChanged = false;
            if (this.root.IsEmpty())
            {
                // An empty formula is not an error: it shows no graph.
                this.root.SetValidState(true);
                this.IsValid = true;
                this.DisposeGraph();
                return;
            }

            // An invalid formula leaves Graph as it was. IsValid false also keeps the overlay's
            // Results button from doing anything.
            this.IsValid = this.root.Validate();
            if (!this.IsValid)
                return;

            IExpression exp = this.parser.Parse(this.root.ToString());
            // The old graph is disposed only after parsing, so a parse that throws leaves the old
            // graph in place.
            this.DisposeGraph();

            if (this.Mode == FunctionType.FuncFX)
            {
                var graph = new Cart2DGraph(this, exp, this.Measurement) { Color = this.LineColor };
                // x takes RangeX's bounds with 2000 as its third value, and y takes RangeY's
                // bounds with 100.
                graph.Ranges["x"] = new Range(this.RangeX.From, this.RangeX.To, 2000);
                graph.Ranges["y"] = new Range(this.RangeY.From, this.RangeY.To, 100);
                graph.Initialize();
                graph.CreateAsync();
                this.Graph = graph;
            }
            else
            {
                // The surface takes the two colours at construction. No ranges are set on it here.
                var graph = new Cart3DGraph(this, exp, this.Measurement, this.LowColor, this.HighColor);
                graph.Initialize();
                this.Graph = graph;
            }
        }

        /// <summary>
        /// Afterwards Graph is always null, whichever kind it was, so Draw skips drawing it until
        /// the next successful plot.
        /// </summary>
        private void DisposeGraph()
        {
            // Cart3DGraph frees its buffers in a Dispose of its own.
            if (this.Graph is Cart3DGraph graph3D)
                graph3D.Dispose();
            else
                this.Graph?.Dispose();
            this.Graph = null;
        }

        protected override void Update(GameTime gameTime)
        {
            // Every queued request runs before input is read, in the order it was queued. A
            // throwing action faults only its own task, and the loop goes on with the rest.
            while (this.requests.TryDequeue(out var request))
            {
                try
                {
                    request.Action();
                    request.Done.SetResult(true);
                }
                catch (Exception e)
                {
                    request.Done.SetException(e);
                }
            }

            // Keys and the mouse are read only while the window is active. The last states are
            // therefore not refreshed while it is inactive.
            if (this.IsActive)
            {
                this.ReadKeyboard();
                this.ReadMouse();
            }

            // The replot follows input, so text typed this frame is plotted this frame.
            if (this.textChanged)
                this.Plot();

            this.root.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Left, Right and Back move the cursor and delete on the focused text.
        /// </summary>
        private void ReadKeyboard()
        {
            var keyboard = Keyboard.GetState();
            foreach (var key in keyboard.GetPressedKeys())
            {
                // Only keys that went down since the last Update act, so holding a key does not
                // repeat it.
                if (this.lastKeyboard.IsKeyDown(key))
                    continue;

                if (key == Keys.Left)
                    InputExtensions.CursorLeft();
                else if (key == Keys.Right)
                    InputExtensions.CursorRight();
                else if (key == Keys.Back)
                    (InputExtensions.GetFocusedExpression() as TextExpression)?.Remove(false);
            }
            this.lastKeyboard = keyboard;
        }

        /// <summary>
        /// A typed character goes into the focused text: digits through their keys, '^' as a power
        /// of the term before the cursor, letters and operators (shifted where the keyboard shifts
        /// them) as they are.
        /// </summary>
        private void OnTextInput(object sender, TextInputEventArgs e)
        {
            var text = InputExtensions.GetFocusedExpression() as TextExpression;
            // Control characters such as backspace are skipped here, because ReadKeyboard handles
            // Back itself.
            if (text == null || char.IsControl(e.Character))
                return;

            // A digit key builds its character from the key's number: a key whose number is 7
            // inserts '7'.
            if (InputHelper.IsDigit(e.Key) && char.IsDigit(e.Character))
                text.Insert((char)('0' + InputHelper.GetNumber(e.Key).Value));
            else if (e.Character == '^')
                text.InsertExponent(string.Empty);
            else
                text.Insert(e.Character);
        }

        /// <summary>
        /// A drag turns the 3D view: sideways the yaw, up and down the pitch.
        /// </summary>
        private void ReadMouse()
        {
            var mouse = Mouse.GetState();
            if (mouse.LeftButton == ButtonState.Pressed && this.lastMouse.LeftButton == ButtonState.Pressed)
            {
                // Sideways motion turns the yaw 0.01 radian per pixel. Vertical motion moves the
                // pitch value one unit per pixel, clamped to -150..150. Draw divides that value by
                // 100, giving at most 1.5 radians either way.
                this.CurrentRotationX += (mouse.X - this.lastMouse.X) * 0.01f;
                this.CurrentRotationY = MathHelper.Clamp(this.CurrentRotationY + (mouse.Y - this.lastMouse.Y), -150f, 150f);
            }
            this.lastMouse = mouse;
        }

        protected override void Draw(GameTime gameTime)
        {
            var viewport = this.GraphicsDevice.Viewport;
            var world = Matrix.Identity;

            if (this.Mode == FunctionType.FuncFX)
            {
                this.GraphicsDevice.Clear(Color.White);
                var view = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
                // The orthographic view is 12 units wide and 12 / aspect tall. On a 480 by 800
                // viewport the aspect is 0.6, so it shows 20 units vertically.
                var projection = Matrix.CreateOrthographic(12f, 12f / viewport.AspectRatio, 0.1f, 100f);
                this.grid2D.Draw(gameTime, world, view, projection);
                this.Graph?.Draw(gameTime, world, view, projection, 1f);
            }
            else
            {
                this.GraphicsDevice.Clear(new Color(20, 20, 28));
                // The pitch in radians is CurrentRotationY / 100, so the default -50 gives -0.5.
                // The yaw is CurrentRotationX, 0.6 by default.
                var orbit = Matrix.CreateRotationX(this.CurrentRotationY / 100) * Matrix.CreateRotationY(this.CurrentRotationX);
                // The camera orbits at 45 units from the origin, always looking at it.
                var view = Matrix.CreateLookAt(Vector3.Transform(new Vector3(0, 0, 45), orbit), Vector3.Zero, Vector3.Up);
                var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, viewport.AspectRatio, 0.1f, 200f);
                this.grid3D.Draw(gameTime, world, view, projection);
                this.Graph?.Draw(gameTime, world, view, projection, 1f);
            }

            this.spriteBatch.Begin();
            // The caption band is 70 pixels tall on a phone and 110 otherwise, black at 60%
            // opacity, drawn over the graph.
            this.spriteBatch.Draw(Textures.Background, new Rectangle(0, 0, viewport.Width, this.IsPhone ? 70 : 110), Color.Black * 0.6f);
            this.spriteBatch.End();
            // The formula is drawn after the batch has ended, at 0.6 scale on a phone and full
            // size otherwise.
            this.root.Draw(this.spriteBatch, new Vector2(10, 10), Matrix.CreateScale(this.IsPhone ? 0.6f : 1f));

            base.Draw(gameTime);
        }

        #endregion
    }
}
