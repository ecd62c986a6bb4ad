/*
 * User playback and display preferences. Speed, from 1 (slowest) to 4 (fastest), picks values from
 * the timing tables or from the formulas below.
 */
namespace EvsaVex.Core.Model
{
    public class UserSettings
    {
        public int Speed { get; set; } = 3;
        public int TextSize { get; set; } = 3;
        public bool Sound { get; set; } = true;
        public bool Music { get; set; } = true;
        public bool NonStopFlow { get; set; } = false;
        public bool ShowHints { get; set; }

        public bool SeenAccessibilityIntro { get; set; }

        public string Language { get; set; } = "";

        public bool ImmersiveMode { get; set; } = false;

        /// <summary>
        /// The tables are indexed by Speed - 1, so any Speed outside 1 to 4 throws. For example,
        /// Speed 3 gives a pause per word of 46, a default pause of 550 and a letter delay of 10.
        /// </summary>
        private readonly int[] _pausePerWord = new[] {120, 66, 46, 29};
        private readonly int[] _textDefaultPause = new[] { 800, 700, 550, 500 };
        private readonly int[] _textLetterDelay = new[] { 21, 16, 10, 1 };

        public double GetChoiceFadeInTime()
        {
            // Speeds 3 and 4 halve the fade time compared with 1 and 2.
            if (Speed >= 3) return 0.30f;
            return 0.6f;
        }

        public int GetChoiceFadeInTimeMs()
        {
            if (Speed >= 3) return 300;
            return 600;
        }

        public double GetChoiceSelectionAnimationTime()
        {
            if (Speed >= 3) return 0.2f;
            return 0.3f;
        }

        public int GetTextLetterDelay()
        {
            return _textLetterDelay[Speed - 1];
        }

        public int GetTextDefaultPause()
        {
            return _textDefaultPause[Speed - 1];
        }

        public int GetTextNewlineDelay()
        {
            switch (Speed)
            {
                case 4:
                    return 0;
                default:
                    // Speed 1 gives 52, 2 gives 43 and 3 gives 34, while Speed 4 gives no delay.
                    return ((4 - Speed) * 9) + 25;
            }
        }
        public int GetTextDotDelay()
        {
            switch (Speed)
            {
                case 4:
                    return 0;
                default:
                    // Speed 1 gives 38, 2 gives 31 and 3 gives 24, while Speed 4 gives no delay.
                    return ((4 - Speed) * 7) + 17;
            }
        }

        public int GetTextPausePerWord()
        {
            return _pausePerWord[Speed - 1];
        }
    }
}
