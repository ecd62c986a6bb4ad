// Stand-in for the Android platform: the device itself (Android.Host, for the host program that
// starts the app) and the app's resources (Android.Content.Res.Resources), read from the app's
// Resources folder through the field names of its Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// The phone: its services, the activity stack, the popups showing, and a log.
    /// </summary>
    public static class Device
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly List<string> LogLines = new List<string>();
        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();

        public static Application Application { get; private set; }

        internal static Resources Resources { get; private set; }
        internal static AssetManager Assets { get; private set; }
        internal static PackageManager PackageManager { get; private set; }

        /// <summary>
        /// The language the phone is set to.
        /// </summary>
        public static string Language { get; set; } = "en";

        /// <summary>
        /// TalkBack's touch exploration; off unless the host turns it on.
        /// </summary>
        public static bool TouchExploration { get; set; }

        /// <summary>
        /// Online only when a content server address is set.
        /// </summary>
        public static bool Online => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DRARAVIK_CONTENT_URL"));

        /// <summary>
        /// How long a track plays before it completes.
        /// </summary>
        public static int TrackLengthMs { get; set; } = 180000;

        public static List<Activity> Activities { get; } = new List<Activity>();

        public static Activity CurrentActivity => Activities.LastOrDefault();

        public static List<PopupWindow> Popups { get; } = new List<PopupWindow>();

        public static void Log(string line)
        {
            lock (LogLines)
                LogLines.Add(line);
        }

        /// <summary>
        /// Every log line since the last call.
        /// </summary>
        public static string[] TakeLog()
        {
            lock (LogLines)
            {
                var lines = LogLines.ToArray();
                LogLines.Clear();
                return lines;
            }
        }

        /// <summary>
        /// The alarms the app has set: when, and the title and text in their intent's data.
        /// </summary>
        public static IEnumerable<string> Notifications
        {
            get
            {
                var alarms = (AlarmManager)Services.GetValueOrDefault(Context.AlarmService);
                if (alarms == null)
                    return new string[0];
                lock (alarms.Alarms)
                    return alarms.Alarms.Select(a => $"{a.at:yyyy-MM-dd HH:mm} " + string.Join(": ", new System.Uri(a.operation.Intent.Data.ToString()).Segments.Skip(1).Select(s => System.Uri.UnescapeDataString(s.TrimEnd('/'))))).ToArray();
            }
        }

        /// <summary>
        /// Does Android's part in starting the app: the UI thread, the application object through
        /// its (IntPtr, JniHandleOwnership) constructor and OnCreate, then the MainLauncher activity.
        /// </summary>
        public static void Start(Assembly app)
        {
            Activities.Clear();
            Popups.Clear();
            Services.Clear();
            var folder = Path.GetDirectoryName(app.Location);
            Resources = new Resources(app, Path.Combine(folder, "Resources"));
            Assets = new AssetManager(Path.Combine(folder, "Assets"));
            PackageManager = new PackageManager(Path.Combine(folder, "AndroidManifest.xml"));
            Looper.MainLooper.Prepare();

            var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            Application.OnCreate();
            Launch(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        }

        /// <summary>
        /// Runs the UI loop until the screen settles.
        /// </summary>
        public static void RunUntilIdle(int quietMs = 400, int maxMs = 30000) => Looper.MainLooper.RunUntilIdle(quietMs, maxMs);

        /// <summary>
        /// Runs the UI loop for the given time, as a person waiting would.
        /// </summary>
        public static void Wait(int ms)
        {
            var end = Looper.Now + ms;
            while (Looper.Now < end)
                Looper.MainLooper.RunUntilIdle((int)Math.Min(50, end - Looper.Now), (int)Math.Max(1, end - Looper.Now));
        }

        /// <summary>
        /// The root view an activity shows.
        /// </summary>
        public static Views.View Root(Activity activity) => activity.ContentView;

        /// <summary>
        /// The name of a view's id, or null when it has none from the app.
        /// </summary>
        public static string IdName(Views.View view)
        {
            if (view.Id == -1)
                return null;
            try
            {
                return Resources.Name("id", view.Id);
            }
            catch (Resources.NotFoundException)
            {
                return null;
            }
        }

        public static bool IsTappable(Views.View view) => view.HasClickHandler || view is CompoundButton;

        /// <summary>
        /// The children on show: a view pager shows only its current page.
        /// </summary>
        public static IEnumerable<Views.View> ShownChildren(Views.View view)
        {
            if (!(view is Views.ViewGroup group))
                return new Views.View[0];
            var children = group.Children.ToArray();
            if (view is AndroidX.ViewPager.Widget.ViewPager pager)
                return children.Where(pager.IsShowing);

            // A view placed sideways shows only while the scrolling around it brings it on screen.
            var left = 0f;
            for (var v = view; v != null; v = v.Parent as Views.View)
                left += v.X - v.ScrollX;
            return children.Where(c => left + c.X < Resources.DisplayMetrics.WidthPixels && left + c.X + Math.Max(1, c.Width) > 0);
        }

        /// <summary>
        /// The back key: a focusable popup closes first, else the activity handles it.
        /// </summary>
        public static void Back()
        {
            var popup = Popups.LastOrDefault(p => p.Focusable);
            if (popup != null)
                popup.Dismiss();
            else
                CurrentActivity?.OnBackPressed();
        }

        /// <summary>
        /// The home key: the app goes to the background.
        /// </summary>
        public static void Home() => CurrentActivity?.Pause();

        /// <summary>
        /// The app comes back from the background.
        /// </summary>
        public static void Return()
        {
            CurrentActivity?.Start();
            CurrentActivity?.Resume();
        }

        /// <summary>
        /// A tap on a view: false when the view refuses it.
        /// </summary>
        public static bool Tap(Views.View view) => view.PerformClick();

        internal static void StartActivity(Activity from, Intent intent)
        {
            if (intent.Type == null)
            {
                Log($"intent: {intent.Action} {intent.Data}");
                return;
            }

            from?.Pause();
            Launch(intent.Type);
        }

        private static void Launch(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            Activities.Add(activity);
            activity.Create();
            activity.Start();
            activity.Resume();
        }

        internal static void Finish(Activity activity)
        {
            var wasCurrent = activity == CurrentActivity;
            if (wasCurrent)
                activity.Pause();
            Activities.Remove(activity);
            if (wasCurrent && CurrentActivity != null)
            {
                CurrentActivity.Start();
                CurrentActivity.Resume();
            }
        }

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            lock (Services)
            {
                if (name == Context.LayoutInflaterService)
                    return new Views.LayoutInflater(context);
                if (!Services.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case Context.AccessibilityService:
                            service = new Views.Accessibility.AccessibilityManager();
                            break;
                        case Context.ConnectivityService:
                            service = new Net.ConnectivityManager();
                            break;
                        case Context.NotificationService:
                            service = new NotificationManager();
                            break;
                        case Context.AlarmService:
                            service = new AlarmManager();
                            break;
                        default:
                            return null;
                    }

                    Services[name] = service;
                }

                return service;
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: names come from the fields of its Resource class, values from
    /// Resources/values/*.xml, files from Resources/&lt;kind&gt;/. A missing one fails as it
    /// would on a device.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> ClassNames = new Dictionary<string, string>
        {
            { "dimen", "Dimension" }, { "color", "Color" }, { "drawable", "Drawable" }, { "layout", "Layout" },
            { "font", "Font" }, { "raw", "Raw" }, { "style", "Style" }, { "id", "Id" }, { "string", "String" }
        };

        private readonly Type _resource;
        private readonly string _folder;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal Resources(Assembly app, string folder)
        {
            _resource = app.GetTypes().Single(t => t.Name == "Resource" && t.DeclaringType == null);
            _folder = folder;
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                    _values[kind + "/" + (string)e.Attribute("name")] = e.Value.Trim();
                }
            }
        }

        public static Resources System => Android.Host.Device.Resources;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration => new Configuration
        {
            ScreenWidthDp = (int)(DisplayMetrics.WidthPixels / DisplayMetrics.Density),
            ScreenHeightDp = (int)(DisplayMetrics.HeightPixels / DisplayMetrics.Density)
        };

        public float GetDimension(int id) => ToPixels(Value("dimen", id));

        public float GetFloat(int id) => float.Parse(Value("dimen", id), CultureInfo.InvariantCulture);

        public int GetColor(int id) => (int)uint.Parse("ff" + Value("color", id).TrimStart('#').PadLeft(6, '0').Substring(0, 6), NumberStyles.HexNumber);

        public Drawable GetDrawable(int id)
        {
            File("drawable", id);
            return new Drawable();
        }

        internal float ToPixels(string value)
        {
            var number = float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), CultureInfo.InvariantCulture);
            return value.EndsWith("dp") || value.EndsWith("dip") || value.EndsWith("sp") ? number * DisplayMetrics.Density : number;
        }

        /// <summary>
        /// The name of a resource id of the given kind, e.g. ("layout", id) gives "about".
        /// </summary>
        internal string Name(string kind, int id)
        {
            var field = Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id);
            if (field == null)
                throw new NotFoundException($"Resource ID #0x{id:x} ({kind})");
            return field.Name;
        }

        internal int Identifier(string kind, string name)
        {
            var field = Fields(kind).FirstOrDefault(f => f.Name == name);
            if (field == null)
                throw new NotFoundException($"No {kind} resource named '{name}'");
            return (int)field.GetValue(null);
        }

        /// <summary>
        /// The file behind a resource id, e.g. Resources/drawable/close.xml.
        /// </summary>
        internal string File(string kind, int id)
        {
            var name = Name(kind, id);
            var folder = Path.Combine(_folder, kind);
            var path = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
            if (path == null)
                throw new NotFoundException($"Resource ID #0x{id:x}: no file {kind}/{name}");
            return path;
        }

        private string Value(string kind, int id)
        {
            var name = Name(kind, id);
            if (!_values.TryGetValue(kind + "/" + name, out var value))
                throw new NotFoundException($"Resource ID #0x{id:x}: no {kind} value '{name}'");
            return value;
        }

        private IEnumerable<FieldInfo> Fields(string kind)
        {
            var nested = _resource.GetNestedType(ClassNames[kind]);
            return nested == null ? new FieldInfo[0] : nested.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        public class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
