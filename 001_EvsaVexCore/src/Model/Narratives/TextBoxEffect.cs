/*
 * Text effects; default(TextBoxEffect) is None, and Typewriter is numbered one.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum TextBoxEffect
    {
        None = 0,
        Typewriter = 1,
    }
}
