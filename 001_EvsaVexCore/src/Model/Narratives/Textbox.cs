using System;
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model.Narratives
{
    public class Textbox : SimpleText
    {
        // The URL of the image
        public string ImageUrl { get; set; }

        // The processed URL of the image
        public string ProcessedImageUrl { get; set; }

        // Image alignment
        public AlignmentPosition ImageHorizontalAlignment { get; set; }

        // Width percentage
        public float ImageWidthPercentage { get; set; }

        /// <summary>
        /// Defaults apply to any textbox built without these set, such as the inventory drop, wear
        /// and unwear messages.
        /// </summary>
        public TextBoxType Type { get; set; } = TextBoxType.Narrative;

        public TextBoxEffect Effect { get; set; } = TextBoxEffect.Typewriter;

        // Optional property that defines whether to wait after this narrative is done
        public int Pause { get; set; }

        // Optional property that defines whether to include showing a bar "while waiting".
        public bool AppendPauseBarSpace { get; set; }

        // Another optional property that defines whether the user can tap to continue. Defaults to true.
        public bool AllowTapToContinue { get; set; } = true;
        /// <summary>
        /// Copies display settings and the raw image URL; ProcessedText, ProcessedImageUrl,
        /// Condition and Id are not copied, so a clone starts unprocessed.
        /// </summary>
        public Textbox Clone()
        {
            return new Textbox
            {
                Text = Text,
                Type = Type,
                Effect = Effect,
                AllowTapToContinue = AllowTapToContinue,
                Pause = Pause,
                AppendPauseBarSpace = AppendPauseBarSpace,

                ImageUrl = ImageUrl, 
                ImageHorizontalAlignment = ImageHorizontalAlignment,  
                ImageWidthPercentage = ImageWidthPercentage,
            };
        }
    }
}
