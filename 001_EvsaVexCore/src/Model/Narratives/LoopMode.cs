/*
 * Three loop modes; None is zero, so default(LoopMode) is None.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum LoopMode
    {
        None = 0,
        Fluent = 1,
        Cycle = 2,
    }
}
