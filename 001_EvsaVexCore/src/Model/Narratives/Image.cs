/*
 * An image narrative with a file name, a horizontal alignment and a width percentage.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class Image : Narrative
    {
        public string Filename { get; set; }

        public AlignmentPosition HorizontalAlignment { get; set; }

        public float WidthPercentage { get; set; }
    }
}
