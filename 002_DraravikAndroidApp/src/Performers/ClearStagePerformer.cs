using System;
using Android.App;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Clears the story and the background, and the audio when asked. The story starts low on the
    /// screen again, as it does when the game opens.
    /// </summary>
    public class ClearStagePerformer : INarrativeRenderer
    {
        private readonly ClearStage _clearStage;
        private readonly SequentialScrollView _scroll;
        private readonly BackgroundView _background;

        public event EventHandler<string> Finished;

        public ClearStagePerformer(ClearStage clearStage, SequentialScrollView scroll, BackgroundView background)
        {
            _clearStage = clearStage;
            _scroll = scroll;
            _background = background;
        }

        public void Run(bool isReplay)
        {
            if (_clearStage.StopAudio)
                ((Global)Application.Context).Audio.Stop();

            _background.ClearImage();
            _scroll.Clear(isReplay, () =>
            {
                _scroll.AddSpace((int)Math.Round(ScreenUtil.HeightPixels * 0.7f), isReplay);
                Finished?.Invoke(this, _clearStage.Id);
            });
        }
    }
}
