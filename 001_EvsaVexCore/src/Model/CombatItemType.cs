/*
 * Numbering starts at 1, so the default value 0 is none of these.
 */
namespace EvsaVex.Core.Model
{
    public enum CombatItemType { None = 1, Passive, Single, Double }
}
