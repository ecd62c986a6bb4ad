/*
 * A Choice describing one action on an item: its item, verb, optional subject, matching criteria
 * and an Order used to rank competing actions.
 */
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model.Choices
{
    public class ItemActionChoice : Choice
    {
        public string ItemRef { get; set; }
        public string Verb { get; set; }
        public string SubjectRef { get; set; }
        public ItemCriteria ItemCriteria { get; set; }
        public ItemCriteria SubjectCriteria { get; set; }
        public int Order { get; set; }
    }
}
