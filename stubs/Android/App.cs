// Stand-in for the Android platform (Android.App, Android.Content, Android.Content.Res,
// Android.Content.PM): only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        protected Application(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public static Context Context => Device.Application;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private View _contentView;

        public Window Window { get; } = new Window();

        public Application Application => Device.Application;

        internal View ContentView => _contentView;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        internal void Create() => OnCreate(null);

        internal void Start() => OnStart();

        internal void Resume() => OnResume();

        internal void Pause() => OnPause();

        public virtual void OnBackPressed()
        {
            Device.Finish(this);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void SetTheme(int resId)
        {
            // No theme is applied to the activity, unlike Android, which sets the style for views
            // created afterwards.
            Device.Resources.Name("style", resId);
        }

        public void SetContentView(int layoutResId)
        {
            _contentView = new LayoutInflater(this).Inflate(layoutResId, null);
        }

        public T FindViewById<T>(int id) where T : View => _contentView?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Enqueue(action, 0);
        }

        public void StartActivity(Intent intent) => Device.StartActivity(this, intent);

        /// <summary>
        /// The options bundle is ignored; Android uses it, for example for scene transitions.
        /// </summary>
        public void StartActivity(Intent intent, Bundle options) => Device.StartActivity(this, intent);

        /// <summary>
        /// Does nothing, while Android replaces the transition animation with these resources.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }
    }

    public class ActivityOptions
    {
        public static ActivityOptions MakeSceneTransitionAnimation(Activity activity) => new ActivityOptions();

        public Bundle ToBundle() => new Bundle();
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Registers nothing, unlike Android, which creates the channel or updates its name and
        /// description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal int RequestCode { get; private set; }
        internal Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The flags are neither kept nor applied, unlike Android, where they decide how an
            // existing match is updated and whether the intent can be changed.
            return new PendingIntent { RequestCode = requestCode, Intent = intent };
        }

        /// <summary>
        /// As on a device, two pending intents are the same when their request code, target and
        /// data are.
        /// </summary>
        internal bool SameAs(PendingIntent other)
        {
            // The action is not compared, unlike a device, whose intent matching also compares
            // actions and categories.
            return RequestCode == other.RequestCode && Intent.Type == other.Intent.Type && Intent.Data?.ToString() == other.Intent.Data?.ToString();
        }
    }

    public enum AlarmType
    {
        Rtc = 1
    }

    /// <summary>
    /// Records the alarms the app sets and cancels; the host lists them.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal List<(DateTime at, PendingIntent operation)> Alarms { get; } = new List<(DateTime, PendingIntent)>();

        /// <summary>
        /// The alarm type is ignored; an earlier alarm with the same pending intent is replaced, as
        /// on a device.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Alarms)
            {
                Alarms.RemoveAll(a => a.operation.SameAs(operation));
                Alarms.Add((DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).UtcDateTime, operation));
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Alarms)
                Alarms.RemoveAll(a => a.operation.SameAs(operation));
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        public Context ApplicationContext => Device.Application;

        public Resources Resources => Device.Resources;

        public AssetManager Assets => Device.Assets;

        public PackageManager PackageManager => Device.PackageManager;

        public string PackageName => Device.PackageManager.PackageName;

        public Java.Lang.Object GetSystemService(string name)
        {
            return Device.GetSystemService(this, name);
        }

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public int GetColor(int id) => Resources.GetColor(id);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }

        public string Action { get; }
        public Type Type { get; }
        public Android.Net.Uri Data { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Reads the package name and version name from the app's AndroidManifest.xml.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager(string manifestPath)
        {
            var manifest = System.Xml.Linq.XDocument.Load(manifestPath).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(Device.AndroidNs + "versionName");
        }

        internal string PackageName { get; }

        private string VersionName { get; }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown name throws InvalidOperationException here, while Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != PackageName)
                throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = VersionName };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public int ScreenWidthDp { get; internal set; }
        public int ScreenHeightDp { get; internal set; }
    }

    /// <summary>
    /// Lists and opens the files of the app's Assets folder.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        internal AssetManager(string root)
        {
            _root = root;
        }

        public string[] List(string path)
        {
            var folder = Path.Combine(_root, path);
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(_root, fileName));
        }
    }
}
