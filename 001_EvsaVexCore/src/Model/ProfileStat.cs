/*
 * A player stat whose current value, current maximum, maximum and level-up data live in the
 * variable store. Current uses the bare key, while the other values use suffixed keys. The
 * constructor overwrites any stored current, current max and max values, and every getter re-reads
 * the store.
 */
namespace EvsaVex.Core.Model
{
    public class ProfileStat : GameVariableBased
    {
        public ProfileStat(string id, GameVariableStore vars, double current, double currentMax, double max) : base(id, vars)
        {
            Current = current;
            CurrentMax = currentMax;
            Max = max;
        }

        public double Current { get => Vars.GetAsDouble(Key(null)); set => Vars.Set(Key(null), value); }
        public double CurrentMax { get => Vars.GetAsDouble(Key("currentmax")); set => Vars.Set(Key("currentmax"), value); }
        public double Max { get => Vars.GetAsDouble(Key("max")); set => Vars.Set(Key("max"), value); }

        public bool AllowLevelUp { get => Vars.GetAsBool(Key("allowlevelup")); set => Vars.Set(Key("allowlevelup"), value); }
        public int LevelUp { get => Vars.GetAsInt(Key("levelup")); set => Vars.Set(Key("levelup"), value); }

        /// <summary>
        /// Adds delta to Current, clamped at 0 and, unless allowed, at CurrentMax. Returns the change
        /// actually applied, for example Current 8, CurrentMax 10, delta 5 gives 10 and returns 2.
        /// </summary>
        public double ApplyDelta(double delta, bool allowMoreThanMax = false)
        {
            double previous = Current;
            Current += delta;
            // Dropping below zero clamps to 0 whatever allowMoreThanMax says, so Current 3 with
            // delta -5 ends at 0 and returns -3.
            if (Current < 0)
            {
                Current = 0;
                return -previous;
            }
            // The clamp uses CurrentMax, and Max plays no part here.
            if (!allowMoreThanMax && Current > CurrentMax)
            {
                Current = CurrentMax;
                return CurrentMax - previous;
            }
            return delta;
        }
    }
}
