using System.Threading;
using Android.Media;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// A media player that knows its file, whether it loops, whether it is on its way out, its
    /// volume and whether it has been released.
    /// </summary>
    public class MediaPlayerExt : MediaPlayer
    {
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public string Filename { get; set; }

        public bool ShouldLoop { get; set; }

        public bool PopQueueOnComplete { get; set; } = true;

        public bool Released { get; private set; }

        /// <summary>
        /// True once a stop has begun: the stop replaces the token source of the player's fade.
        /// </summary>
        public bool ShouldFinish { get; private set; }

        public float Volume { get; private set; }

        public bool Muted { get; private set; }

        public CancellationTokenSource TokenSource
        {
            get => _tokenSource;
            set
            {
                ShouldFinish = true;
                _tokenSource = value;
            }
        }

        public override void Release()
        {
            Released = true;
            base.Release();
        }

        public override void SetVolume(float leftVolume, float rightVolume)
        {
            Volume = leftVolume;
            if (!Muted)
                base.SetVolume(leftVolume, rightVolume);
        }

        public void Mute()
        {
            Muted = true;
            base.SetVolume(0, 0);
        }

        public void Unmute()
        {
            Muted = false;
            base.SetVolume(Volume, Volume);
        }
    }
}
