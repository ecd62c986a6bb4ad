/*
 * The base of every displayed scene element. Each instance gets a random 32-character hex id and
 * an empty condition, and it has no child actions.
 */
using System;
using System.Collections.Generic;
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model.Narratives
{
    public abstract class Narrative : ISceneNode
    {
        public Narrative()
        {
            Condition = new ExpressionCondition(string.Empty);
            Id = Guid.NewGuid().ToString("N");
        }

        public string Id { get; set; }
        public ExpressionCondition Condition { get; set; }

        public List<FableAction> GetChildActions()
        {
            return new List<FableAction>();
        }
    }
}
