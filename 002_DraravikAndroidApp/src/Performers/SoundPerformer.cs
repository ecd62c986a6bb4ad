using System;
using Android.App;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Plays a sound on its track, or on the music or effects track when it names none. A replay
    /// starts the background music again but not a one-off effect.
    /// </summary>
    public class SoundPerformer : INarrativeRenderer
    {
        private readonly Sound _sound;

        public event EventHandler<string> Finished;

        public SoundPerformer(Sound sound)
        {
            _sound = sound;
        }

        public void Run(bool isReplay)
        {
            var audio = ((Global)Application.Context).Audio;
            if (_sound.IsBackgroundMusic)
                audio.PlayBackgroundMusic(_sound.SoundFilePath, _sound.Volume, _sound.Tag ?? "music", _sound.Loop, _sound.Replace);
            else if (!isReplay)
                audio.PlaySound(_sound.SoundFilePath, _sound.Volume, _sound.Tag ?? "sfx", _sound.Loop, _sound.Replace);

            Finished?.Invoke(this, _sound.Id);
        }
    }
}
