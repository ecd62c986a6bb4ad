using System;
using Android.App;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Stops a track, or every track when the tag is empty; a replay stops without a fade.
    /// </summary>
    public class StopSoundPerformer : INarrativeRenderer
    {
        private readonly StopSound _stopSound;

        public event EventHandler<string> Finished;

        public StopSoundPerformer(StopSound stopSound)
        {
            _stopSound = stopSound;
        }

        public void Run(bool isReplay)
        {
            ((Global)Application.Context).Audio.Stop(_stopSound.Tag, isReplay ? 0 : _stopSound.FadeTime);
            Finished?.Invoke(this, _stopSound.Id);
        }
    }
}
