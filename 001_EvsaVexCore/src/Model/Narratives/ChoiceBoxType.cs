/*
 * Three choice box kinds numbered 0–2, unlike TextBoxType's same-named 6–8.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum ChoiceBoxType
    {
        Choice = 0,
        ChoiceForward = 1,
        ChoiceBack = 2,
    }
}
