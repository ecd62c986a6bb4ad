/*
 * Names item-possession tests; None, the first member, numbers zero and is the default.
 */
namespace EvsaVex.Core.Model.Choices
{
    public enum ItemCriteria
    {
        None,
        Carried,
        Worn,
        CarriedOrWorn,
        NotCarried,
        NotWorn,
        NotCarriedOrWorn,
    }
}
