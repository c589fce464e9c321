using System;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Graph3D.ViewModels
{
    /// <summary>
    /// The bounds of the x, y and z ranges that the grids' captions and the graphs read.
    /// </summary>
    public class RangeViewModel : ViewModelBase
    {
        #region Fields

        private const double DefaultMin = -10;
        private const double DefaultMax = 10;

        private double minX = DefaultMin, maxX = DefaultMax;
        private double minY = DefaultMin, maxY = DefaultMax;
        private double minZ = DefaultMin, maxZ = DefaultMax;

        #endregion

        #region Constructors

        public RangeViewModel()
        {
            this.Default = new RelayCommand(() =>
            {
                this.Set(ref this.minX, DefaultMin, false, nameof(this.MinX));
                this.Set(ref this.maxX, DefaultMax, false, nameof(this.MaxX));
                this.Set(ref this.minY, DefaultMin, false, nameof(this.MinY));
                this.Set(ref this.maxY, DefaultMax, false, nameof(this.MaxY));
                this.Set(ref this.minZ, DefaultMin, false, nameof(this.MinZ));
                this.Set(ref this.maxZ, DefaultMax, false, nameof(this.MaxZ));
                this.Apply();
            });
        }

        #endregion

        #region Properties

        public double MinX
        {
            get { return this.minX; }
            set { this.Take(ref this.minX, value, value, this.maxX); }
        }

        public double MaxX
        {
            get { return this.maxX; }
            set { this.Take(ref this.maxX, value, this.minX, value); }
        }

        public double MinY
        {
            get { return this.minY; }
            set { this.Take(ref this.minY, value, value, this.maxY); }
        }

        public double MaxY
        {
            get { return this.maxY; }
            set { this.Take(ref this.maxY, value, this.minY, value); }
        }

        public double MinZ
        {
            get { return this.minZ; }
            set { this.Take(ref this.minZ, value, value, this.maxZ); }
        }

        public double MaxZ
        {
            get { return this.maxZ; }
            set { this.Take(ref this.maxZ, value, this.minZ, value); }
        }

        public RelayCommand Default { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes a bound when the range it makes has its lower bound below its upper one (else its
        /// step would be zero or negative); a refused value keeps the old one, and PropertyChanged
        /// still goes out so that a view shows the old value back.
        /// </summary>
        private void Take(ref double field, double value, double from, double to, [CallerMemberName] string propertyName = null)
        {
            if (from >= to)
            {
                this.RaisePropertyChanged(propertyName);
                ViewModelLocator.Feedback?.Warning();
                return;
            }

            if (this.Set(ref field, value, false, propertyName))
            {
                this.Apply();
            }
        }

        /// <summary>
        /// Hands the three ranges to the game, each keeping its count of steps, and plots again.
        /// </summary>
        private void Apply()
        {
            var game = Graph3DGame.Current;
            double fromX = this.minX, toX = this.maxX, fromY = this.minY, toY = this.maxY, fromZ = this.minZ, toZ = this.maxZ;
            game.Invoke(() =>
            {
                game.RangeX = Resize(game.RangeX, fromX, toX);
                game.RangeY = Resize(game.RangeY, fromY, toY);
                game.RangeZ = Resize(game.RangeZ, fromZ, toZ);
                game.Plot();
            });
        }

        private static Range Resize(Range range, double from, double to)
        {
            return new Range(from, to, (int)Math.Round((range.To - range.From) / range.Step));
        }

        #endregion
    }
}
