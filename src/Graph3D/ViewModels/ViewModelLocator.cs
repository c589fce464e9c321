using GalaSoft.MvvmLight.Ioc;
using Graph3D.Interfaces;

namespace Graph3D.ViewModels
{
    /// <summary>
    /// Holds the view models that the settings and open pages share.
    /// </summary>
    public class ViewModelLocator
    {
        #region Constructors

        public ViewModelLocator()
        {
            this.Open = new OpenViewModel();
            this.Colors = new ColorsViewModel();
            this.Range = new RangeViewModel();
        }

        #endregion

        #region Properties

        public static ViewModelLocator SharedLocator { get; } = new ViewModelLocator();

        /// <summary>
        /// The feedback service the platform registered, or null where none is (in tests).
        /// </summary>
        internal static IFeedbackService Feedback
        {
            get
            {
                return SimpleIoc.Default.IsRegistered<IFeedbackService>() ? SimpleIoc.Default.GetInstance<IFeedbackService>() : null;
            }
        }

        public OpenViewModel Open { get; private set; }

        public ColorsViewModel Colors { get; private set; }

        public RangeViewModel Range { get; private set; }

        #endregion
    }
}
