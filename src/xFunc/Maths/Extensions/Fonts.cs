using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace xFunc.Maths.Extensions
{
    /// <summary>
    /// Represents the fonts used for drawing.
    /// </summary>
    public static class Fonts
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the fonts are loaded.
        /// </summary>
        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the fonts are disposed.
        /// </summary>
        public static bool IsDisposed { get; private set; }

        /// <summary>
        /// Gets the ModernMath font.
        /// </summary>
        public static SpriteFont ModernMath { get; private set; }
        /// <summary>
        /// Gets the Math font.
        /// </summary>
		public static SpriteFont Math { get; private set; }
        /// <summary>
        /// Gets the Symbol font.
        /// </summary>
		public static SpriteFont Symbol { get; private set; }
        /// <summary>
        /// Gets the Large font.
        /// </summary>
        public static SpriteFont Large { get; private set; }

        #endregion

        #region Load & Dispose

        /// <summary>
        /// Loads fonts.
        /// </summary>
        /// <param name="content">Content manager responsible for loading.</param>
        public static void LoadContent(ContentManager content)
        {
            // Large is never assigned here, so it stays null after loading; callers that draw with
            // it need their own check.
            ModernMath = content.Load<SpriteFont>("ModernMath");
            Math = content.Load<SpriteFont>("Math");
            Symbol = content.Load<SpriteFont>("MathSymbol");

            // IsLoaded is set only after all three Load calls return, so an exception from a
            // missing asset leaves it false.
            IsLoaded = true;
            IsDisposed = false;
        }

        /// <summary>
        /// Disposes fonts.
        /// </summary>
        public static void Dispose()
        {
            // This only sets the flag and releases nothing, and IsLoaded stays true, so callers
            // must check IsDisposed as well.
            IsDisposed = true;
        }

        #endregion
    }
}
