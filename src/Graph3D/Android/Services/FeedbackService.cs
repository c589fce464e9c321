/*
 * Implements IFeedbackService with empty methods, so error, success, warning and selection-change
 * feedback requested through it does nothing; MainActivity registers it at startup.
 */
using Graph3D.Interfaces;
using Java.Lang;

namespace Graph3D.Android.Services
{
    class FeedbackService : IFeedbackService
    {
        #region Public Constructors

        public FeedbackService()
        {
        }

        #endregion Public Constructors

        #region Public Methods

        public void Error()
        {
        }

        public void SelectionChanged()
        {
        }

        public void Success()
        {
        }

        public void Warning()
        {
        }

        #endregion Public Methods
    }
}
