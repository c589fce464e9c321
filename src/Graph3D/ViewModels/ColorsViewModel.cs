/*
 * Keeps three palette indices, for the f(x) line and the low and high ends of the f(x,y) surface.
 * After any change it hands the matching colours to the game and plots again. Default puts all
 * three back before a single Apply.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Xna.Framework;

namespace Graph3D.ViewModels
{
    /// <summary>
    /// The colour of the f(x) line and the low and high colours of the f(x,y) surface, each an
    /// index into a small named palette.
    /// </summary>
    public class ColorsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Names[i] is the caption of Palette[i], so the two arrays must keep the same order; Apply
        /// looks each index up in Palette.
        /// </summary>
        private static readonly string[] Names = { "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple", "Magenta", "White", "Gray" };
        private static readonly Color[] Palette = { Color.Red, Color.Orange, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.Purple, Color.Magenta, Color.White, Color.Gray };

        private const int DefaultLine = 0;
        /// <summary>
        /// Low defaults to Blue (index 5), and line and high default to Red (index 0).
        /// </summary>
        private const int DefaultLow = 5;
        private const int DefaultHigh = 0;

        private int lineColorIndex = DefaultLine;
        private int lowColorIndex = DefaultLow;
        private int highColorIndex = DefaultHigh;

        #endregion

        #region Constructors

        public ColorsViewModel()
        {
            this.Default = new RelayCommand(() =>
            {
                // Setting with broadcast false still raises PropertyChanged for the named property
                // but skips the setters, so Apply runs once after all three, not up to three
                // times.
                this.Set(ref this.lineColorIndex, DefaultLine, false, nameof(this.LineColorIndex));
                this.Set(ref this.lowColorIndex, DefaultLow, false, nameof(this.LowColorIndex));
                this.Set(ref this.highColorIndex, DefaultHigh, false, nameof(this.HighColorIndex));
                this.Apply();
            });
        }

        #endregion

        #region Properties

        public string[] ColorNames
        {
            get { return Names; }
        }

        public int LineColorIndex
        {
            get { return this.lineColorIndex; }
            set
            {
                // Set returns false when the index is unchanged, so picking the same colour again
                // neither notifies nor replots.
                if (this.Set(ref this.lineColorIndex, value))
                {
                    this.Apply();
                }
            }
        }

        public int LowColorIndex
        {
            get { return this.lowColorIndex; }
            set
            {
                if (this.Set(ref this.lowColorIndex, value))
                {
                    this.Apply();
                }
            }
        }

        public int HighColorIndex
        {
            get { return this.highColorIndex; }
            set
            {
                if (this.Set(ref this.highColorIndex, value))
                {
                    this.Apply();
                }
            }
        }

        public RelayCommand Default { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Hands the three colours to the game and plots again there.
        /// </summary>
        private void Apply()
        {
            var game = Graph3DGame.Current;
            // The colours are read here, on the caller's side, so the queued action uses this
            // change's values even if an index changes again before the game runs it.
            Color line = Palette[this.lineColorIndex], low = Palette[this.lowColorIndex], high = Palette[this.highColorIndex];
            game.Invoke(() =>
            {
                game.LineColor = line;
                game.LowColor = low;
                game.HighColor = high;
                game.Plot();
            });
        }

        #endregion
    }
}
