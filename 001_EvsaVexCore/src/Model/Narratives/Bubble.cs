/*
 * A text bubble narrative with a type and optional profile-icon text, which affects the profile
 * icon by default.
 */
using System;

namespace EvsaVex.Core.Model.Narratives
{
    public class Bubble : Narrative
    {
        public string Text { get; set; }

        public BubbleType Type { get; set; }
        public string ProfileIconText { get; set; }
        public bool AffectProfileIcon { get; set; } = true;
    }
}
