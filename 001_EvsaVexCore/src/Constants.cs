/*
 * Shared names and defaults: reserved location ids, the player id, a flag prefix and a pause
 * value, held as reassignable static fields.
 */
namespace EvsaVex.Core
{
    public static class Constants
    {
        public static string InventoryLocation = "__inventory";
        public static string WornLocation = "__worn";
        public static string NoLocation = "__void";
        public static int DefaultTextBoxPause = 0;

        public static string PlayerCharacterId = "player";

        public static string FirstTimeFlagPrefix = "__visited-";
    }
}
