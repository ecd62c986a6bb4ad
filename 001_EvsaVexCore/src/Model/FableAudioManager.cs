/*
 * Routes music and sound-effect playback to per-track handlers that a platform subclass creates.
 * The first Play on a track name creates its handler. Stop, Pause, Resume, Mute and UnMute act on
 * one named track or, with a null name, on every handler. The music and effects switches gate new
 * playback. ApplyUserSettings turns a change in those switches into mute or unmute calls limited
 * to the matching handler kind.
 */
using System.Collections.Generic;
using System.Linq;

using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Model
{
    public abstract class FableAudioManager
    {
        /// <summary>
        /// Handlers are never removed. The background flag is fixed when a handler is created, so a
        /// later call of the other kind on the same track name reuses the first handler.
        /// </summary>
        private readonly Dictionary<string, AudioTrackHandler> _trackHandlers;

        public bool BackgroundMusicOn { get; set; } = true;
        public bool EffectsOn { get; set; } = true;

        public FableAudioManager()
        {
            _trackHandlers = new Dictionary<string, AudioTrackHandler>();
        }

        public void ApplyUserSettings(UserSettings settings)
        {
            this.ApplyUserSettings(settings.Sound, settings.Music);
        }

        public void ApplyUserSettings(bool sfx, bool music)
        {
            // Only changes act on handlers. For example, music going from on to off mutes
            // background handlers only, while passing the current values again changes nothing.
            bool orgMusic = this.BackgroundMusicOn;
            bool orgSound = this.EffectsOn;

            this.EffectsOn = sfx;
            this.BackgroundMusicOn = music;

            if (orgMusic && !music)
                this.Mute(null, true);
            else if (!orgMusic && music)
                this.UnMute(null, true);

            if (orgSound && !sfx)
                this.Mute(null, false, true);
            else if (!orgSound && sfx)
                this.UnMute(null, false, true);
        }

        protected abstract AudioTrackHandler CreatePlayHandler(bool isBackgroundMusic);

        public void PlayBackgroundMusic(string filename, float volume, string track, LoopMode loop = LoopMode.Cycle, ReplaceMode replace = ReplaceMode.Replace)
        {
            // With music off the request is dropped, not deferred: turning music on later only
            // unmutes existing handlers and does not start this file.
            if (!this.BackgroundMusicOn)
                return;

            Play(filename, track, true, loop, volume, replace);
        }

        public void PlaySound(string filename, float volume, string track, LoopMode loop = LoopMode.Cycle, ReplaceMode replace = ReplaceMode.Replace)
        {
            if (!this.EffectsOn)
                return;

            Play(filename, track, false, loop, volume, replace);
        }

        private void Play(string filename, string track, bool isBackground, LoopMode loop = LoopMode.None, float volume = 1, ReplaceMode replace = ReplaceMode.Replace, int? fadeTime = null)
        {
            if (!_trackHandlers.ContainsKey(track))
                _trackHandlers.Add(track, CreatePlayHandler(isBackground));

            // The filename is lowercased before playback. The public callers never pass a fade
            // time, so it arrives as null.
            _trackHandlers[track].Play(filename.ToLowerInvariant(), loop, volume, replace, fadeTime);
        }

        public void Stop(string track = null, int fadeTime = 0, bool onlyBackground = false, bool onlySfx = false)
        {
            // Keys are copied to an array before looping. An unknown track name matches nothing,
            // so the call does nothing.
            foreach (string key in _trackHandlers.Keys.Where(k => track == null || track == k).ToArray())
            {
                bool isBackground = _trackHandlers[key].IsBackgroundMusic;

                // With neither flag set, every handler stops. With onlyBackground, only music
                // handlers stop, and with onlySfx, only effect handlers. With both set, every
                // handler matches one of the clauses.
                if ((onlyBackground && isBackground) || (onlySfx && !isBackground) || (!onlySfx && !onlyBackground))
                    _trackHandlers[key].Stop(fadeTime);
            }
        }

        public void Pause(string track = null)
        {
            foreach (string key in _trackHandlers.Keys.Where(k => track == null || track == k).ToArray())
            {
                _trackHandlers[key].Pause();
            }
        }

        public void Resume(string track = null)
        {
            foreach (string key in _trackHandlers.Keys.Where(k => track == null || track == k).ToArray())
            {
                _trackHandlers[key].Resume();
            }
        }

        public void Mute(string track = null, bool onlyMusic = false, bool onlySfx = false)
        {
            foreach (string key in _trackHandlers.Keys.Where(k => track == null || track == k).ToArray())
            {
                bool isBackground = _trackHandlers[key].IsBackgroundMusic;

                // Same filter as Stop: onlyMusic selects background handlers, onlySfx selects
                // effects, and neither selects all.
                if ((onlyMusic && isBackground) || (onlySfx && !isBackground) || (!onlySfx && !onlyMusic))
                    _trackHandlers[key].Mute();
            }
        }

        public void UnMute(string track = null, bool onlyMusic = false, bool onlySfx = false)
        {
            foreach (string key in _trackHandlers.Keys.Where(k => track == null || track == k).ToArray())
            {
                bool isBackground = _trackHandlers[key].IsBackgroundMusic;

                // Mirrors Mute's filter exactly, so a Mute and UnMute pair with the same arguments
                // reaches the same handlers.
                if ((onlyMusic && isBackground) || (onlySfx && !isBackground) || (!onlySfx && !onlyMusic))
                    _trackHandlers[key].UnMute();
            }
        }
    }
}
