/*
 * A profile notification narrative holding text and a bubble type.
 */
using System;

namespace EvsaVex.Core.Model.Narratives
{
    public class ProfileNotification : Narrative
    {
        public string Text { get; set; }

        public BubbleType Type { get; set; }
    }
}
