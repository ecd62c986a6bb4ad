namespace EvsaVex.Core.Model.Actions
{
    /// <summary>
    /// Default numbering from 0, so Iterate and Repeat are the zero values.
    /// </summary>
    public enum RoundRobinType { Iterate, Random, TrueRandom }
    public enum RoundRobinRepeat { Repeat, Last }
}
