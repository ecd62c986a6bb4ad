/*
 * Lists every stored save game as a full-width button and reports the chosen one through the Ok
 * event. The list is built once in the constructor from Global.Storage.GetSaveGameList. An empty
 * list leaves only the title and the close button.
 */
namespace Draravik.AndroidApp.Views
{
    using System;
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using Draravik.AndroidApp.Shared;
    using EvsaVex.Core.Model.Narratives;
    using AndroidX.AppCompat.Widget;
    using EvsaVex.Core.Mobile;

    public class LoadCheckpointPopup : PopupBase
    {
        /// <summary>
        /// Carries the selected save's Key as Item1 and its Name as Item2. Nothing happens on a
        /// click if no handler is subscribed.
        /// </summary>
        public event EventHandler<Tuple<string, string>> Ok;

        public LoadCheckpointPopup(Context context, View parentView)
            : base(context, parentView, Resource.Layout.LoadGameCheckpoint)
        {
            var title = ContentView.FindViewById<AppCompatTextView>(Resource.Id.loadCheckpointTitle);
            title.Text = Lang.LoadCheckpoint;
            title.ContentDescription = Lang.LoadCheckpoint;
            var closeButton = ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton);
            closeButton.ContentDescription = Lang.Close;

            var columnLayout = ContentView.FindViewById<LinearLayout>(Resource.Id.columnLayout);
            foreach (var saveGame in Global.Storage.GetSaveGameList())
            {
                // Column layout with text list
                var button = new ChoiceButton(context, TextBoxType.Button, saveGame.Name, -1);
                // Each button fills the column width, is separated from the next by
                // Constants.ChoiceButtonSpacing, and is raised by 5 dp.
                var layout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layout.BottomMargin = Constants.ChoiceButtonSpacing;
                button.LayoutParameters = layout;
                button.Elevation = ScreenUtil.DpToPx(5);
                // Each lambda captures its own saveGame, because a foreach variable is fresh on
                // each iteration. The popup is dismissed before Ok fires. Calling Dismiss directly
                // bypasses the base close-button path, so Closing does not run.
                button.Click += (s, e) =>
                {
                    Dismiss();
                    Ok?.Invoke(this, new Tuple<string, string>(saveGame.Key, saveGame.Name));
                };
                columnLayout.AddView(button);
            }
        }
    }
}
