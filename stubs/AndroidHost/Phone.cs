// Stand-in for Android's part in running the app: the device's folders, the start, and the
// commands a person gives it (screen, tap, back, switch, seek, wait, notifications).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public class Phone
    {
        public Phone(string dataFolder)
        {
            // The app keeps its content in LocalApplicationData and its saves in MyDocuments;
            // .NET gives an empty path for either when its folder is missing.
            Directory.CreateDirectory(Path.Combine(dataFolder, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        }

        public void Start(Assembly app)
        {
            Device.Start(app);
            Device.RunUntilIdle();
        }

        /// <summary>
        /// Carries out one command and returns what the person sees afterwards.
        /// </summary>
        public string Command(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string result;
            switch (words[0])
            {
                case "screen":
                    return Screen();
                case "tap":
                    result = Tap(rest);
                    break;
                case "back":
                    Device.Back();
                    result = null;
                    break;
                case "home":
                    Device.Home();
                    result = null;
                    break;
                case "resume":
                    Device.Return();
                    result = null;
                    break;
                case "switch":
                    result = Switch(rest);
                    break;
                case "seek":
                    result = Seek(rest);
                    break;
                case "wait":
                    result = int.TryParse(rest, out var ms) ? null : "usage: wait <ms>";
                    if (result == null)
                        Device.Wait(ms);
                    break;
                case "notifications":
                    return string.Join(Environment.NewLine, Device.Notifications.DefaultIfEmpty("no notifications scheduled"));
                default:
                    return "commands: screen, tap <id|text>, back, home, resume, switch <id> on|off, seek <id> <n>, wait <ms>, notifications, quit";
            }

            Device.RunUntilIdle();
            return (result == null ? "" : result + Environment.NewLine) + Screen();
        }

        public string Screen()
        {
            var sb = new StringBuilder();
            foreach (var line in Device.TakeLog())
                sb.AppendLine("> " + line);
            var activity = Device.CurrentActivity;
            if (activity == null)
                return sb.Append("(the app has closed)").ToString();
            var immersive = activity.Window.DecorView.SystemUiVisibility != StatusBarVisibility.Visible ? " (immersive)" : "";
            sb.AppendLine("== " + activity.GetType().Name + immersive + " ==");
            Print(sb, Device.Root(activity), 0);
            foreach (var popup in Device.Popups.ToArray())
            {
                sb.AppendLine("== popup " + popup.GetType().Name + " ==");
                Print(sb, popup.ContentView, 0);
            }

            return sb.ToString().TrimEnd();
        }

        private static void Print(StringBuilder sb, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            var id = Device.IdName(view);
            var text = view is TextView tv && tv.Text.Length > 0 ? tv.Text : null;
            if (id != null || text != null || Device.IsTappable(view) || view.ContentDescription != null)
            {
                sb.Append(new string(' ', depth * 2)).Append(view.GetType().Name);
                if (id != null)
                    sb.Append(" #").Append(id);
                if (text != null)
                    sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                else if (view.ContentDescription != null)
                    sb.Append(" [").Append(view.ContentDescription).Append(']');
                if (view is CompoundButton compound)
                    sb.Append(compound.Checked ? " (on)" : " (off)");
                if (view is ProgressBar bar)
                    sb.Append($" ({bar.Progress}/{bar.Max})");
                if (!view.Enabled)
                    sb.Append(" (disabled)");
                if (view.Alpha == 0)
                    sb.Append(" (transparent)");
                sb.AppendLine();
                depth++;
            }

            foreach (var child in Device.ShownChildren(view))
                Print(sb, child, depth);
        }

        private string Tap(string target)
        {
            var view = Find(target);
            if (view == null)
                return "nothing to tap called '" + target + "'";
            view = Handler(view);
            if (view == null)
                return "'" + target + "' does not react to a tap";
            return Device.Tap(view) ? null : "'" + target + "' refused the tap";
        }

        private string Switch(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !(Find(parts[0]) is CompoundButton button))
                return "usage: switch <id> on|off";
            button.Checked = parts[1] == "on";
            return null;
        }

        private string Seek(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !(Find(parts[0]) is SeekBar bar) || !int.TryParse(parts[1], out var value))
                return "usage: seek <id> <n>";
            bar.Progress = value;
            return null;
        }

        /// <summary>
        /// A view on screen by id name, text or description; popups on top come first.
        /// </summary>
        private static View Find(string target)
        {
            var roots = Device.Popups.ToArray().Reverse().Select(p => p.ContentView).ToList();
            if (Device.CurrentActivity != null)
                roots.Add(Device.Root(Device.CurrentActivity));
            foreach (var root in roots)
            {
                // The newest view that reacts to a tap wins: an old echo of a choice may carry the
                // same text as the choice on offer now.
                var matches = Shown(root).Where(v => Device.IdName(v) == target
                    || (v is TextView tv && string.Equals(tv.Text.Trim(), target, StringComparison.OrdinalIgnoreCase))
                    || string.Equals(v.ContentDescription, target, StringComparison.OrdinalIgnoreCase)).ToList();
                var match = matches.LastOrDefault(v => Handler(v) != null) ?? matches.LastOrDefault();
                if (match != null)
                    return match;
            }

            return null;
        }

        /// <summary>
        /// As a touch does, a tap goes to the first view on the way up that handles it.
        /// </summary>
        private static View Handler(View view)
        {
            while (view != null && !Device.IsTappable(view))
                view = view.Parent as View;
            return view;
        }

        private static IEnumerable<View> Shown(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            foreach (var child in Device.ShownChildren(view))
            foreach (var v in Shown(child))
                yield return v;
        }
    }
}
