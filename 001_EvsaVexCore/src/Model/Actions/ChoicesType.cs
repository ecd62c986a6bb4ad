/*
 * Two kinds of choices: Player and Npc.
 */
namespace EvsaVex.Core.Model.Actions
{
    public enum ChoicesType { Player, Npc }
}
