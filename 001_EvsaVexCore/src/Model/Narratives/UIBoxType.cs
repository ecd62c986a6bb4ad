namespace EvsaVex.Core.Model.Narratives
{
    /// <summary>
    /// Names match TextBoxType members, but numbering starts at zero, not nine.
    /// </summary>
    public enum UIBoxType
    {
        MainMenu = 0,
        Button = 1,
        CenteredButton = 2,
        MainMenuDisabled = 3,
    }
}
