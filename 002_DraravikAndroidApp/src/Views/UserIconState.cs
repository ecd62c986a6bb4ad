namespace Draravik.AndroidApp.Views
{
    /// <summary>
    /// The look of the profile icon: plain, or lit green or red by an alert.
    /// </summary>
    public enum UserIconState
    {
        Normal,
        Green,
        Red
    }
}
