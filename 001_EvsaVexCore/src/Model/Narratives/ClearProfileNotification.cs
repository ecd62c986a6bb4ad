/*
 * A narrative with no data that signals clearing the profile notification.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class ClearProfileNotification : Narrative
    {
        public ClearProfileNotification()
        {
        }
    }
}
