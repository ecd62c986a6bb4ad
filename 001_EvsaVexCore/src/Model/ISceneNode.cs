/*
 * A scene element with an id, a Condition, and child actions given by GetChildActions.
 */
using System.Collections.Generic;
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model
{
    public interface ISceneNode
    {
        string Id { get; set; }
        ExpressionCondition Condition { get; set; }

        List<FableAction> GetChildActions();
    }
}
