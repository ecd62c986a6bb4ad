/*
 * Key and display name of one entry in the stored save list.
 */
namespace EvsaVex.Core.Mobile
{
    public class SaveGameReference
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }
}
