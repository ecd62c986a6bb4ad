/*
 * Scopes a modifier can have: turn, next turn, round, combat, scene or game.
 */
namespace EvsaVex.Core.Model
{
    public enum ModifierScope { Turn, NextTurn, Round, Combat, Scene, Game }
}
