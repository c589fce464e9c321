namespace Graph3D.Interfaces
{
    /// <summary>
    /// Tells the user how an action went (a sound or a vibration on a device). The view models
    /// resolve it from SimpleIoc where the platform has registered one.
    /// </summary>
    public interface IFeedbackService
    {
        void Error();

        void SelectionChanged();

        void Success();

        void Warning();
    }
}
