/*
 * Plays one audio channel on Android MediaPlayer instances, with queueing, replacing, cross-fading
 * and gapless looping. Play uses the replace mode to decide whether to start now, add to
 * _playQueue, or stop the active players. Start builds and starts a player, and when a player
 * ends, Player_Completion or the stop path calls HandleNextInQueue to start the next queued item.
 * A cycling track keeps going because a prepared _nextPlayer is chained with SetNextMediaPlayer
 * and the completion handler swaps it in. Fades run on the thread pool in 100 ms steps, and the
 * end of a fade-out is posted back to the main looper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Narratives;

namespace Draravik.AndroidApp.Shared
{
    public class AudioTrackHandlerAndroid : AudioTrackHandler
    {
        /// <summary>
        /// Players that were started and not yet released; stop, pause and mute act on these.
        /// </summary>
        private List<MediaPlayerExt> _players;
        /// <summary>
        /// Prepared but unstarted player chained behind the current looping player; it stays out of
        /// _players until MediaPlayer switches to it on completion.
        /// </summary>
        private MediaPlayerExt _nextPlayer;

        /// <summary>
        /// Supplies the data folder that relative filenames are resolved against.
        /// </summary>
        private DeviceHelperAndroid _helper;

        /// <summary>
        /// Tracks waiting for the active ones to end; Queue and Fade modes add to it, and Stop and
        /// the other replace modes clear it.
        /// </summary>
        private Queue<AudioItem> _playQueue;

        public AudioTrackHandlerAndroid(bool isBackgroundMusic) : base(isBackgroundMusic)
        {
            _players = new List<MediaPlayerExt>();
            _helper = new DeviceHelperAndroid();

            _playQueue = new Queue<AudioItem>();
        }

        // Start a play up based on replace mode
        public override void Play(string filename, LoopMode loop = LoopMode.None, float volume = 1, ReplaceMode replace = ReplaceMode.Replace, int? fadeTime = null)
        {
            // Remove any done players
            foreach (var player in _players.ToArray())
            {
                // Iterates over a copy so entries can be removed. A released player is dropped
                // without IsPlaying being read, and any player not currently playing is also
                // removed and released.
                if (player.Released || !player.IsPlaying == true)
                {
                    _players.Remove(player);
                    player.Release();
                }
            }

            // With nothing active or waiting, every replace mode becomes a plain start, with a
            // fade-in only when fadeTime was given.
            if (_playQueue.Count == 0 && _players.Count == 0)
            {
                // No one playing or queued, just start
                Start(filename, loop, volume, fadeTime.GetValueOrDefault());
                return;
            }

            // Queue mode never interrupts: the item waits until an active player completes and
            // pops the queue.
            if (replace == ReplaceMode.Queue)
            {
                // Queue
                _playQueue.Enqueue(new AudioItem { Filename = filename, Volume = volume, LoopMode = loop, ReplaceMode = replace, FadeTime = fadeTime.GetValueOrDefault() });

                if (_players.Count == 0)
                {
                    // Players stopped playing without complete callback, manually start next in line
                    HandleNextInQueue();
                }
                return;
            }

            // Clear queue
            _playQueue.Clear();

            // Do replace if needed
            if (replace == ReplaceMode.Replace)
            {
                // Stops at once and passes false so the stopped players do not pop the queue; the
                // new track starts without a fade unless fadeTime was given.
                Stop(0, false);
                Start(filename, loop, volume, fadeTime.GetValueOrDefault());
            }
            else if (replace == ReplaceMode.CrossFade)
            {
                // Old and new tracks overlap, and both fades default to 1000 ms: with a null
                // fadeTime the old player fades out while the new one fades in over the same
                // second.
                Stop(fadeTime ?? 1000, false);
                Start(filename, loop, volume, fadeTime ?? 1000);
            }
            else if (replace == ReplaceMode.Fade)
            {
                // Queue next track
                _playQueue.Enqueue(new AudioItem { Filename = filename, Volume = volume, LoopMode = loop, ReplaceMode = replace, FadeTime = fadeTime.GetValueOrDefault() });

                // The queue was just cleared, so the new track is its only item. The active
                // players fade out with queue popping on, so the first to finish starts the new
                // track and the rest find the queue empty.
                if (_players.Count == 0)
                {
                    // Players stopped playing without complete callback, manually start next in line
                    HandleNextInQueue();
                }
                else
                {
                    // Stop active players
                    StopInternal(fadeTime ?? 1000, true); // Pop queue
                }
            }
        }

        public override void Mute()
        {
            _players.ForEach(x =>
            {
                if (!x.Released)
                {
                    x.Mute();
                }
            });
            // The chained next player takes over at the loop's end, so it is muted too.
            _nextPlayer?.Mute();
        }

        public override void UnMute()
        {
            _players.ForEach(x =>
            {
                if (!x.Released)
                {
                    x.Unmute();
                }
            });
            _nextPlayer?.Unmute();
        }

        /// <summary>
        /// Pause and Resume skip released players and players flagged ShouldFinish.
        /// </summary>
        public override void Pause()
        {
            _players.ForEach(x =>
            {
                if (!x.ShouldFinish && !x.Released)
                {
                    x.Pause();
                }
            });
        }

        public override void Resume()
        {
            _players.ForEach(x =>
            {
                if (!x.ShouldFinish && !x.Released)
                {
                    x.Start();
                }
            });
        }

        /// <summary>
        /// The queue is cleared first, so popping it on completion starts only items queued later,
        /// such as one added by a Play during the fade-out.
        /// </summary>
        public override void Stop(int fadeTime = 0, bool popQueueOnComplete = true)
        {
            // Clear all queued items
            _playQueue.Clear();

            StopInternal(fadeTime, popQueueOnComplete);
        }

        /// <summary>
        /// Shared stop path; Fade mode in Play calls it directly so the item it just queued
        /// survives.
        /// </summary>
        private void StopInternal(int fadeTime = 0, bool popQueueOnComplete = true)
        {
            // The chained next player of a loop is not in the list; it is released here.
            _nextPlayer?.Release();
            _nextPlayer = null;

            foreach (var player in _players.ToArray())
            {
                if (!player.Released)
                {
                    // Cancelling the token ends any fade still running on this player, such as a
                    // fade-in from Start.
                    player.TokenSource.Cancel();
                    // With ShouldLoop cleared, Player_Completion chains no next player, and the
                    // checks below depend only on PopQueueOnComplete.
                    player.ShouldLoop = false;
                    player.PopQueueOnComplete = popQueueOnComplete;

                    if (fadeTime == 0)
                    {
                        // Without a fade, the next queued item starts before this player is
                        // released; Start adds it to _players, and this loop does not reach it
                        // because it iterates a copy.
                        player.Stop();

                        if (!player.ShouldLoop && player.PopQueueOnComplete)
                        {
                            HandleNextInQueue();
                        }

                        player.Release();
                    }
                    else
                    {
                        // A fresh token replaces the cancelled one so the fade-out itself can run;
                        // a later stop cancels it and cuts the fade short.
                        player.TokenSource = new CancellationTokenSource();
                        // The end of the fade is posted to the UI thread, where the list and the
                        // queue are used.
                        Task.Run(async () =>
                        {
                            // Fades from the player's current volume down to silence. If the token
                            // is cancelled during a wait, Fade returns and this callback never
                            // runs.
                            await Fade(player, player.Volume, 0, fadeTime, player.TokenSource.Token, () => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                            {
                                player.TokenSource.Cancel();
                                player.Stop();

                                if (!player.ShouldLoop && player.PopQueueOnComplete)
                                {
                                    HandleNextInQueue();
                                }

                                player.Release();
                            }));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Creates, configures and starts one player and adds it to _players; stopping anything
        /// already playing is left to the caller.
        /// </summary>
        private void Start(string filename, LoopMode loop, float volume, int fadeTime)
        {
            var player = CreateNewPlayer(filename, loop == LoopMode.Cycle);

            if (loop == LoopMode.Cycle)
            {
                // A next player is chained before the start so the first loop end already has a
                // successor.
                _nextPlayer = CreateNewPlayer(player.Filename, true);
                player.SetNextMediaPlayer(_nextPlayer);
            }

            // The volume argument is a loudness, and the player receives the matching amplitude.
            var amplitude = LoudnessToAmplitude(volume);

            // See if there should be a fade in
            if (fadeTime > 0)
            {
                // A fade-in starts silent and rises to the target volume in the background;
                // stopping the player cancels it.
                player.SetVolume(0, 0);
                Task.Run(async () =>
                {
                    await Fade(player, 0, volume, fadeTime, player.TokenSource.Token);
                });
            }
            else
            {
                player.SetVolume(amplitude, amplitude);
            }

            player.Start();
            _players.Add(player);

            // The earlier next player is replaced, now with the right volume; the first one was
            // never started and is released.
            if (loop == LoopMode.Cycle)
            {
                _nextPlayer.Release();
                _nextPlayer = CreateNewPlayer(filename, true);
                _nextPlayer.SetVolume(amplitude, amplitude);
                player.SetNextMediaPlayer(_nextPlayer);
            }
        }

        /// <summary>
        /// Every player gets game usage attributes, is prepared synchronously before it is returned
        /// so it can be started at once, and reports completion to Player_Completion.
        /// </summary>
        private MediaPlayerExt CreateNewPlayer(string filename, bool shouldLoop)
        {
            var player = new MediaPlayerExt();
            player.SetAudioAttributes(new AudioAttributes.Builder().SetUsage(AudioUsageKind.Game).SetContentType(AudioContentType.Unknown).Build());

            player.Filename = filename;
            player.ShouldLoop = shouldLoop;

            // android.resource URIs are opened through the application context; any other name is
            // taken as a file in the data folder.
            if (filename.StartsWith("android.resource://", StringComparison.InvariantCultureIgnoreCase))
            {
                player.SetDataSource(Application.Context, global::Android.Net.Uri.Parse(filename));
            }
            else
            {
                player.SetDataSource(Path.Combine(_helper.DataFolderPath, filename));
            }

            player.Prepare();

            player.Completion += Player_Completion;

            return player;
        }

        /// <summary>
        /// Starts at most one queued item; with an empty queue nothing plays.
        /// </summary>
        private void HandleNextInQueue()
        {
            if (_playQueue.Count == 0)
            {
                return;
            }

            var item = _playQueue.Dequeue();

            Start(item.Filename, item.LoopMode, item.Volume, item.FadeTime);
        }

        private void Player_Completion(object sender, EventArgs e)
        {
            var player = (MediaPlayerExt)sender;

            // A looping player has already handed over to the chained _nextPlayer, which becomes
            // active here. A fresh successor is chained to it and copies its mute state.
            if (player.ShouldLoop)
            {
                // Create new next handler
                _players.Add(_nextPlayer);
                var newNext = CreateNewPlayer(player.Filename, true);
                if (_nextPlayer.Muted)
                {
                    newNext.Mute();
                }
                _nextPlayer.SetNextMediaPlayer(newNext);
                _nextPlayer = newNext;
            }

            _players.Remove(player);
            player.Release();

            // Only a non-looping player flagged PopQueueOnComplete starts the next queued item.
            if (!player.ShouldLoop && player.PopQueueOnComplete)
            {
                HandleNextInQueue();
            }
        }

        /// <summary>
        /// Moves the volume from one loudness to another in 100 ms steps, converting each step to
        /// an amplitude. Example: from 0 to 1 over 1000 ms adds 0.1 per step, about ten steps.
        /// </summary>
        private async Task Fade(MediaPlayerExt player, float from, float to, int duration, CancellationToken _token, Action completion = null)
        {
            var current = from;

            // Rounding to three decimals lets the stepped float value match the target. Each pass
            // applies the current value and then advances it, so the first pass re-applies the
            // start volume.
            while (Math.Round(current, 3) != Math.Round(to, 3) && !_token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(100, _token);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during a wait ends the fade without the final volume and
                    // without the completion callback.
                    return;
                }

                var amplitude = LoudnessToAmplitude(current);

                if (!player.Released)
                {
                    player.SetVolume(amplitude, amplitude);
                }

                current += (to - from) / (duration / 100f);

                // Make adjustment in case it overshot the target
                if (to > from && current > to ||
                    to < from && current < to)
                {
                    current = to;
                }
            }

            // The loop ends on reaching the target before applying it, so it is applied here.
            if (!_token.IsCancellationRequested && !player.Released)
            {
                player.SetVolume(LoudnessToAmplitude(to), LoudnessToAmplitude(to));
            }

            // The callback still runs when the cancellation was seen at the loop check rather than
            // inside the delay.
            completion?.Invoke();
        }

        private float LoudnessToAmplitude(float loudness)
        {
            // Maps a 0–1 loudness onto a log scale: 1 gives 1, 0.1 gives 0.5, and 0.01 and below,
            // zero included, give 0.
            return (float)Math.Max(0, Math.Log10(loudness * 100) / Math.Log10(100));
        }
    }
}
