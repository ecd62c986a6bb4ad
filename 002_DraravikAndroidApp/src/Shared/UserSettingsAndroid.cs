/*
 * Wraps one core UserSettings object and forwards every property and delay getter to it. Nothing
 * is stored here, so a change made through this wrapper is a change to that shared object.
 */
using EvsaVex.Core.Model;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// The app's view of the user settings; InnerSettings is what gets saved.
    /// </summary>
    public class UserSettingsAndroid
    {
        /// <summary>
        /// The inner object is not checked; a null one makes the first property or delay call
        /// throw.
        /// </summary>
        public UserSettingsAndroid(UserSettings inner)
        {
            InnerSettings = inner;
        }

        public UserSettings InnerSettings { get; }

        public string Language { get => InnerSettings.Language; set => InnerSettings.Language = value; }

        public bool ImmersiveMode { get => InnerSettings.ImmersiveMode; set => InnerSettings.ImmersiveMode = value; }

        public int TextSize { get => InnerSettings.TextSize; set => InnerSettings.TextSize = value; }

        public int Speed { get => InnerSettings.Speed; set => InnerSettings.Speed = value; }

        public bool Sound { get => InnerSettings.Sound; set => InnerSettings.Sound = value; }

        public bool Music { get => InnerSettings.Music; set => InnerSettings.Music = value; }

        public bool ShowHints { get => InnerSettings.ShowHints; set => InnerSettings.ShowHints = value; }

        /// <summary>
        /// All four delay getters only pass through; the delays are worked out by UserSettings.
        /// </summary>
        public int GetTextLetterDelay() => InnerSettings.GetTextLetterDelay();

        public int GetTextNewlineDelay() => InnerSettings.GetTextNewlineDelay();

        public int GetTextDotDelay() => InnerSettings.GetTextDotDelay();

        public int GetChoiceFadeInTimeMs() => InnerSettings.GetChoiceFadeInTimeMs();
    }
}
