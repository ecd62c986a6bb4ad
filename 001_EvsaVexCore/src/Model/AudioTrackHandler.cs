/*
 * Abstract playback control for one audio track. FableAudioManager creates one per track name
 * through CreatePlayHandler. It uses IsBackgroundMusic to decide which handlers its music-only or
 * effects-only calls reach.
 */
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Model
{
    public abstract class AudioTrackHandler
    {
        public AudioTrackHandler(bool isBackgroundMusic = false)
        {
            this.IsBackgroundMusic = isBackgroundMusic;
        }

        public bool IsBackgroundMusic { get; set; }

        public abstract void Play(string filename, LoopMode loop = LoopMode.None, float volume = 1, ReplaceMode replace = ReplaceMode.Replace, int? fadeTime = null);
        public abstract void Stop(int fadeTime = 0, bool popQueueOnComplete = true);
        public abstract void Pause();
        public abstract void Resume();
        public abstract void Mute();
        public abstract void UnMute();
    }
}
