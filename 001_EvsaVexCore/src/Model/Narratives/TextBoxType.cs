namespace EvsaVex.Core.Model.Narratives
{
    /// <summary>
    /// Twenty-three text box kinds, explicitly numbered 0–22; None is the default.
    /// </summary>
    public enum TextBoxType
    {
        None = 0,
        You = 1,
        Narrative = 2,
        Them = 3,
        YouSay = 4,
        TheySay = 5,
        /// <summary>
        /// These share names with ChoiceBoxType but are numbered 6–8, not 0–2, so a numeric cast
        /// between the two enums does not keep the name.
        /// </summary>
        Choice = 6,
        ChoiceForward = 7,
        ChoiceBack = 8,
        MainMenu = 9,
        Button = 10,
        CenteredButton = 11,
        MainMenuDisabled = 12,
        WideButton = 13,
        SmallButton = 14,
        TinyButton = 15,
        IconButton = 16,
        Mirth = 17,
        Asura = 18,
        Sweetheart = 19,
        Yokai = 20,
        Dim = 21,
        AccessibilityBubble = 22,
    }
}
