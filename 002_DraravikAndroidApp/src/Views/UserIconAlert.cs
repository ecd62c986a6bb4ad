namespace Draravik.AndroidApp.Views
{
    /// <summary>
    /// The colour of an alert on the profile icon.
    /// </summary>
    public enum UserIconAlert
    {
        Green,
        Red
    }
}
