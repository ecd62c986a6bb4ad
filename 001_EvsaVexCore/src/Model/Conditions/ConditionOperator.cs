/*
 * Names comparison operators; None, numbered zero, is the default value.
 */
namespace EvsaVex.Core.Model.Conditions
{
    public enum ConditionOperator
    {
        None,
        Equal,
        LessThan,
        GreaterThan,
        NotEqual,
        LessThanOrEqual,
        GreaterThanOrEqual,
    }
}
