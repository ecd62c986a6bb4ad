/*
 * Android audio manager: applies the stored sound and music switches on construction, and gives
 * every track a handler built on Android media players.
 */
using EvsaVex.Core.Model;

namespace Draravik.AndroidApp.Shared
{
    public class AudioManagerAndroid : FableAudioManager
    {
        public AudioManagerAndroid(UserSettingsAndroid settings)
        {
            ApplyUserSettings(settings.Sound, settings.Music);
        }

        protected override AudioTrackHandler CreatePlayHandler(bool isBackgroundMusic)
        {
            return new AudioTrackHandlerAndroid(isBackgroundMusic);
        }
    }
}
