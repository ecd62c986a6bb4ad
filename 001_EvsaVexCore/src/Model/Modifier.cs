/*
 * Describes a modifier by its id, its target and owner, an expression text and a scope.
 */
namespace EvsaVex.Core.Model
{
    /// <summary>
    /// Plain data holder.
    /// </summary>
    public class Modifier
    {
        public string Id { get; set; }
        public string TargetId { get; set; }
        public string TargetOwner { get; set; }
        public string Expression { get; set; }
        public ModifierScope Scope { get; set; }
    }
}
