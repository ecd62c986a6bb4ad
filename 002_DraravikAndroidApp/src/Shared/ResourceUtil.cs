using Android.App;

namespace Draravik.AndroidApp.Shared
{
    public static class ResourceUtil
    {
        /// <summary>
        /// The URI of a raw resource, e.g. android.resource://com.example/2131099648. The numeric
        /// id keeps it valid when the path is lowercased.
        /// </summary>
        public static string ResourcePath(int resId)
        {
            return $"android.resource://{Application.Context.PackageName}/{resId}";
        }
    }
}
