/*
 * Pairs an item action with the item it applies to and an optional subject item.
 * CreateChoiceStructure turns a flat set of these pairs into a three-level menu: one node per
 * item, one per verb under it, and either an executable verb node or one node per subject. Each
 * executable node is given variables naming the item and subject before its own actions run.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;

namespace EvsaVex.Core.Model.Choices
{
    public class ItemActionMatch
    {
        public ItemActionChoice Action { get; set; }
        public Item Item { get; set; }
        public Item Subject { get; set; }
        
        public static List<Choice> CreateChoiceStructure(IEnumerable<ItemActionMatch> matches)
        {
            var choiceList = new List<Choice>();

            var byItem = matches.GroupBy(m => m.Item);

            foreach (var item in byItem)
            {
                string itemCaption;

                // A count of 1 or less uses the article and name, for example "a" + "lamp" gives
                // "A lamp". A larger count uses the number and plural, for example "3 Coins" style
                // captions built from Count and Plural.
                if (item.Key.Count <= 1)
                {
                    itemCaption = $"{item.Key.Article} {item.Key.Name}".UpperStart();
                }
                else
                {
                    itemCaption = $"{item.Key.Count} {item.Key.Plural}".UpperStart();
                }

                var choiceItem = new Choice
                {
                    Text = itemCaption
                };

                // Verbs are grouped by exact string equality, so verbs differing only in case
                // become separate nodes.
                var byVerb = item.GroupBy(i => i.Action.Verb);
                foreach (var verb in byVerb)
                {
                    var choiceVerb = new Choice
                    {
                        Text = verb.Key.UpperStart()
                    };

                    var bySubject = verb.GroupBy(v => v.Subject);
                    foreach (var subject in bySubject)
                    {
                        // Among matches with the same item, verb and subject, the lowest Order
                        // wins. Ties go to the earliest match, since OrderBy keeps input order.
                        var itemAction = subject.OrderBy(s => s.Action.Order).First();

                        // With no subject, the verb node itself becomes the executable choice,
                        // taking the action's actions, id and condition. A verb can have this and
                        // subject children at once.
                        if (subject.Key == null && string.IsNullOrEmpty(itemAction.Action.SubjectRef))
                        {
                            AddSetVars(choiceVerb, itemAction);
                            choiceVerb.Actions.AddRange(itemAction.Action.Actions);
                            choiceVerb.ChoiceSelectedText = itemAction.Action.Text.ReplaceItemActionTokens(itemAction).UpperStart();
                            choiceVerb.Id = itemAction.Action.Id;
                            // The condition text is copied into this node's own expression object
                            // rather than sharing the action's condition.
                            choiceVerb.Condition.Expression.Expression = itemAction.Action.Condition.Expression.Expression;
                        }
                        else
                        {
                            var choiceSubject = new Choice
                            {
                                Text = (subject.Key?.Definite ?? itemAction.Action.SubjectRef).ReplaceItemActionTokens(itemAction).UpperStart(),
                                ChoiceSelectedText = itemAction.Action.Text.ReplaceItemActionTokens(itemAction).UpperStart(),
                                Id = itemAction.Action.Id
                            };
                            
                            AddSetVars(choiceSubject, itemAction);
                            choiceSubject.Actions.AddRange(itemAction.Action.Actions);
                            choiceSubject.Condition.Expression.Expression = itemAction.Action.Condition.Expression.Expression;

                            choiceVerb.SubChoices.Add(choiceSubject);
                        }
                    }

                    choiceItem.SubChoices.Add(choiceVerb);
                }

                choiceList.Add(choiceItem);
            }

            return choiceList;
        }

        /// <summary>
        /// Each Insert(0) goes in front of the previous one. The final order is itemid,
        /// itemdefinite, subjectid, subjectdefinite, all ahead of any existing actions. For
        /// example, an item with id "lamp" sets itemid to the literal 'lamp'.
        /// </summary>
        private static void AddSetVars(Choice choice, ItemActionMatch iam)
        {
            // Values are quoted as string literals for the expression evaluator, with an
            // apostrophe doubled; a null subject gives the empty literal ''.
            choice.Actions.Insert(0, new SetVariable { Id = iam.Action.Id + "_setvar_subjectdefinite", Key = "subjectdefinite", Value = ("'" + iam.Subject?.Definite?.Replace("'", "''") + "'")});
            choice.Actions.Insert(0, new SetVariable { Id = iam.Action.Id + "_setvar_subjectid", Key = "subjectid", Value = ("'" + iam.Subject?.Id + "'") });
            choice.Actions.Insert(0, new SetVariable { Id = iam.Action.Id + "_setvar_itemdefinite", Key = "itemdefinite", Value = ("'" + iam.Item?.Definite?.Replace("'", "''") + "'") });
            choice.Actions.Insert(0, new SetVariable { Id = iam.Action.Id + "_setvar_itemid", Key = "itemid", Value = ("'" + iam.Item?.Id + "'") });

        }
    }
}
