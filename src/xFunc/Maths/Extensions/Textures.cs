using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace xFunc.Maths.Extensions
{
    /// <summary>
    /// Represents the textures used for drawing.
    /// </summary>
    public static class Textures
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the textures are loaded.
        /// </summary>
        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets the background texture.
        /// </summary>
        public static Texture2D Background { get; private set; }
        /// <summary>
        /// Gets the bracket texture.
        /// </summary>
        public static Texture2D Bracket { get; private set; }
        /// <summary>
        /// Gets the root part texture.
        /// </summary>
        public static Texture2D RootPart { get; private set; }
        /// <summary>
        /// Gets the sqrt texture.
        /// </summary>
        public static Texture2D Sqrt { get; private set; }
        /// <summary>
        /// Gets the root texture.
        /// </summary>
        public static Texture2D Root { get; private set; }
        /// <summary>
        /// Gets the division texture.
        /// </summary>
        public static Texture2D Div { get; private set; }
        /// <summary>
        /// Gets the sigma texture.
        /// </summary>
        public static Texture2D Sigma { get; private set; }
        /// <summary>
        /// Gets the PI texture.
        /// </summary>
        public static Texture2D PI { get; private set; }
        /// <summary>
        /// Gets the power texture.
        /// </summary>
        public static Texture2D Power { get; private set; }
        /// <summary>
        /// Gets the square texture.
        /// </summary>
        public static Texture2D Square { get; private set; }
        /// <summary>
        /// Gets the little PI texture.
        /// </summary>
        public static Texture2D LittlePI { get; private set; }
        /// <summary>
        /// Gets the trigonometry functions texture.
        /// </summary>
        public static Texture2D Trig { get; private set; }
        /// <summary>
        /// Gets the integral texture.
        /// </summary>
		public static Texture2D Integral { get; private set; }
        /// <summary>
        /// Gets the delta texture.
        /// </summary>
        public static Texture2D Delta { get; private set; }
        /// <summary>
        /// Gets the F texture.
        /// </summary>
		public static Texture2D F { get; private set; }
        /// <summary>
        /// Gets the derivative texture.
        /// </summary>
        public static Texture2D Derivative { get; private set; }
        /// <summary>
        /// Gets the log texture.
        /// </summary>
        public static Texture2D Log { get; private set; }
        /// <summary>
        /// Gets the ln texture.
        /// </summary>
        public static Texture2D Ln { get; private set; }
        /// <summary>
        /// Gets the x texture.
        /// </summary>
        public static Texture2D X { get; private set; }
        /// <summary>
        /// Gets the y texture.
        /// </summary>
        public static Texture2D Y { get; private set; }
        /// <summary>
        /// Gets the u texture.
        /// </summary>
        public static Texture2D U { get; private set; }
        /// <summary>
        /// Gets the v texture.
        /// </summary>
        public static Texture2D V { get; private set; }
        /// <summary>
        /// Gets the t texture.
        /// </summary>
        public static Texture2D T { get; private set; }
        /// <summary>
        /// Gets the play texture.
        /// </summary>
        public static Texture2D Play { get; private set; }
        /// <summary>
        /// Gets the pause texture.
        /// </summary>
        public static Texture2D Pause { get; private set; }
        /// <summary>
        /// Gets the rotate texture.
        /// </summary>
        public static Texture2D Rotate { get; private set; }
        /// <summary>
        /// Gets the polar texture.
        /// </summary>
        public static Texture2D Polar { get; private set; }
        /// <summary>
        /// Gets the search texture.
        /// </summary>
        public static Texture2D Search { get; private set; }
        /// <summary>
        /// Gets the photo texture.
        /// </summary>
        public static Texture2D Photo { get; private set; }
        /// <summary>
        /// Gets the save texture.
        /// </summary>
        public static Texture2D Save { get; private set; }
        /// <summary>
        /// Gets the calculator texture.
        /// </summary>
        public static Texture2D Calculator { get; private set; }
        /// <summary>
        /// Gets the settings texture.
        /// </summary>
        public static Texture2D Settings { get; private set; }
        /// <summary>
        /// Gets the info texture.
        /// </summary>
        public static Texture2D Info { get; private set; }
        /// <summary>
        /// Gets the menu texture.
        /// </summary>
        public static Texture2D Menu { get; private set; }

        /// <summary>
        /// Gets the curly bracket upper left texture.
        /// </summary>
        public static Texture2D CurlyBracketUpperLeft { get; private set; }
        /// <summary>
        /// Gets the curly bracket lower left texture.
        /// </summary>
        public static Texture2D CurlyBracketLowerLeft { get; private set; }
        /// <summary>
        /// Gets the curly bracket line left texture.
        /// </summary>
        public static Texture2D CurlyBracketLineLeft { get; private set; }
        /// <summary>
        /// Gets the curly bracket mid left texture.
        /// </summary>
        public static Texture2D CurlyBracketMidLeft { get; private set; }

        /// <summary>
        /// Gets the ring.
        /// </summary>
        public static Texture2D Ring { get; private set; }

        #endregion

        #region Load & Dispose

        /// <summary>
        /// Loads textures.
        /// </summary>
        /// <param name="content">Content manager responsible for loading.</param>
        public static void LoadContent(ContentManager content)
        {
            // Only these sixteen textures are loaded; the other properties stay null unless
            // assigned elsewhere, which is why Dispose uses ?. for them.
            Background = content.Load<Texture2D>("bg_button");
            Bracket = content.Load<Texture2D>("bracket");
            RootPart = content.Load<Texture2D>("rootpart");

            // The asset names are case-sensitive content paths and do not always match the
            // property name, for example PI comes from "PI-Product".
            Root = content.Load<Texture2D>("Root");
            Sqrt = content.Load<Texture2D>("Sqrt");
            Div = content.Load<Texture2D>("Div");
            Sigma = content.Load<Texture2D>("Sigma");
            PI = content.Load<Texture2D>("PI-Product");
            Integral = content.Load<Texture2D>("Integral");
            Delta = content.Load<Texture2D>("Delta");
            F = content.Load<Texture2D>("F");

            CurlyBracketUpperLeft = content.Load<Texture2D>("CurlyBracketUpperLeft");
            CurlyBracketLowerLeft = content.Load<Texture2D>("CurlyBracketLowerLeft");
            CurlyBracketLineLeft = content.Load<Texture2D>("CurlyBracketLineLeft");
            CurlyBracketMidLeft = content.Load<Texture2D>("CurlyBracketMidLeft");

            Ring = content.Load<Texture2D>("Ring");

            // IsLoaded becomes true only after every Load call above succeeds; if one throws, the
            // textures already assigned stay set while the flag stays false.
            IsLoaded = true;
        }

        /// <summary>
        /// Disposes textures.
        /// </summary>
        public static void Dispose()
        {
            // The textures loaded in LoadContent are disposed without a null check, so calling
            // Dispose before LoadContent throws NullReferenceException on the first line.
            CurlyBracketUpperLeft.Dispose();
            CurlyBracketLowerLeft.Dispose();
            CurlyBracketLineLeft.Dispose();
            CurlyBracketMidLeft.Dispose();
            Ring.Dispose();

            // These calls run in sequence, so an exception partway through leaves the later
            // textures undisposed and IsLoaded still true.
            Background.Dispose();
            Bracket.Dispose();
            RootPart.Dispose();
            Sqrt.Dispose();
            Root.Dispose();
            Div.Dispose();
            Sigma.Dispose();
            PI.Dispose();
            // The ?. calls cover textures that LoadContent never assigns, so they may still be
            // null here.
            Square?.Dispose();
            Power?.Dispose();
            LittlePI?.Dispose();
            Trig?.Dispose();
            Integral.Dispose();
            Delta.Dispose();
            F.Dispose();
            Derivative?.Dispose();
            Log?.Dispose();
            Ln?.Dispose();
            X?.Dispose();
            Y?.Dispose();
            U?.Dispose();
            V?.Dispose();
            T?.Dispose();
            Play?.Dispose();
            Pause?.Dispose();
            Rotate?.Dispose();
            Search?.Dispose();
            Photo?.Dispose();
            Save?.Dispose();
            Calculator?.Dispose();
            Settings?.Dispose();
            Info?.Dispose();
            Menu?.Dispose();

            // Textures whose Dispose already ran are still referenced by the properties, so this
            // flag is the only sign that they must not be drawn.
            IsLoaded = false;
        }

        #endregion
    }
}
