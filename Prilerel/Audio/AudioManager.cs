/*
 * Plays and stops XACT sound cues and background music through one static audio engine, wave banks
 * and sound bank. LoadAudioContent loads these, and it must run before any other call. Sounds that
 * may need stopping later are cached in _cues, one per cue name. Fire-and-forget sounds play
 * straight from the sound bank, and one-shot positional sounds sit in a locked list until they
 * end. Music is one cached cue whose name is kept in _lastMusic, so starting new music stops the
 * old. Update must run every frame: it pumps the engine, starts or stops music when the music
 * state or MusicEnabled changes, and disposes finished one-shot cues.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Prilerel.GameObjects;

namespace Prilerel.Audio
{
    public class AudioManager
    {
        public static bool SoundEnabled { get; set; }
        public static bool MusicEnabled { get; set; }

        /// <summary>
        /// Cached cues keyed by cue name. StopSound and a replacing PlayCue dispose the old entry
        /// before it is dropped or overwritten, so each name holds at most one live cue.
        /// </summary>
        private static readonly Dictionary<string, Cue> _cues = new Dictionary<string, Cue>();

        private static AudioEngine _audioEngine;
        private static WaveBank _waveBank;
        private static WaveBank _musicBank;
        private static SoundBank _soundBank;

        private static int _mainThreadID = -1;

        /// <summary>
        /// Listener for positional sounds; while it is null, PlaySound with an avatar falls back to
        /// plain uncached playback.
        /// </summary>
        private static WorldAvatar _currentPlayer;

        private static object _singleInstanceCueLock = new object();
        /// <summary>
        /// One-shot positional cues from PlaySoundOnceAtPosition, read and written only under
        /// _singleInstanceCueLock; Update disposes each one after it stops playing.
        /// </summary>
        private static List<Cue> _singleInstanceCues = new List<Cue>();

        public static MusicState _musicState = MusicState.NOT_READY;
        /// <summary>
        /// MusicEnabled as it stood at the end of the previous Update; a mismatch with the current
        /// flag triggers a music start or stop.
        /// </summary>
        private static bool _playMusic = false;

        /// <summary>
        /// Field initializers run in textual order, so this starts as NOT_READY, the value
        /// _musicState already holds.
        /// </summary>
        private static MusicState _lastMusicState = _musicState;

        private static string _lastMusic;

        public enum MusicState
        {
            NOT_READY, TITLE, MAIN,
            // Names the menus and the game screen set the music by.
            Menu = TITLE, Begin = MAIN
        }

        public static void LoadAudioContent(string filename)
        {
            // An empty name leaves every engine and bank unset, so later calls that use them have
            // nothing to work with.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            _mainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            SoundEnabled = MusicEnabled = true;
            _audioEngine = new AudioEngine(string.Format("Content/Audio/{0}.xgs", filename));

            _waveBank = new WaveBank(_audioEngine, "Content/Audio/Wave Bank.xwb");
            // The offset 0 and packet size 4 select the streaming WaveBank constructor, so music
            // is read as it plays rather than loaded whole.
            _musicBank = new WaveBank(_audioEngine, "Content/Audio/Music Bank.xwb", 0, 4);
            _soundBank = new SoundBank(_audioEngine, "Content/Audio/Sound Bank.xsb");
            _audioEngine.Update();
        }

        public static void SetOwner(WorldAvatar player)
        {
            _currentPlayer = player;
        }

        public static void StopSounds(bool music)
        {
            // Keys are copied first because StopSound removes entries from _cues, which would
            // break enumeration over the live key collection.
            List<string> keys = new List<string>(_cues.Keys);
            foreach (string key in keys)
            {
                // The current music cue survives unless music is true.
                if (key != _lastMusic || music)
                {
                    StopSound(key);
                }
            }
        }

        public static void StopSound(string type)
        {
            StopSound(type, AudioStopOptions.Immediate);
        }

        public static void StopSound(string type, AudioStopOptions stopOption)
        {
            Cue cue;
            // A null or uncached name is a no-op, so stopping music that never started does
            // nothing.
            if (type == null || !_cues.TryGetValue(type, out cue))
            {
                return;
            }
            StopQueue(cue, stopOption);
            _cues.Remove(type);
        }

        private static void StopQueue(Cue cue, AudioStopOptions stopOption)
        {
            // Stop errors are logged and swallowed so the cue is still disposed after the try.
            try
            {
                if (cue.IsPlaying)
                {
                    cue.Stop(stopOption);
                }
            }
            catch (System.Exception e)
            {
                Logger.Log(e);
            }
            cue.Dispose();
        }

        public static void PlaySound(string type)
        {
            PlaySound(type, false);
        }

        public static void PlaySound(string type, bool cacheCue)
        {
            if (!SoundEnabled)
            {
                return;
            }
            PlayCue(type, cacheCue, false);
        }

        public static void PlaySound(string soundType, WorldAvatar emittingAvatar, bool replace)
        {
            // With no owning player, or when the owner makes the sound, it plays uncached and
            // without 3D placement.
            if (_currentPlayer == null || _currentPlayer == emittingAvatar)
            {
                PlaySound(soundType);
                return;
            }
            if (!SoundEnabled)
            {
                return;
            }
            // The emitter is moved to the avatar before Apply3D so the cue is placed where the
            // avatar is now.
            emittingAvatar.AudioEmmitter.Position = emittingAvatar.Position;

            // Cached under the sound name alone, so the same sound from two avatars shares one
            // slot; replace decides whether a playing one restarts.
            PlayCue(soundType, true, replace, emittingAvatar.AudioEmmitter, _currentPlayer.AudioListener);
        }

        public static void PlaySoundOnceAtPosition(string soundType, Vector3 emitPosition)
        {
            if (!SoundEnabled)
            {
                return;
            }

            // A fresh emitter per call, and the cue goes only into _singleInstanceCues, so it
            // cannot be stopped by name; Update disposes it after it ends.
            AudioEmitter emitter = new AudioEmitter();
            emitter.Position = emitPosition;
            Cue cue = _soundBank.GetCue(soundType);
            cue.Apply3D(_currentPlayer.AudioListener, emitter);
            cue.Play();
            lock (_singleInstanceCueLock)
            {
                _singleInstanceCues.Add(cue);
            }
        }

        public static Cue GetSoundCue(string soundType)
        {
            // Returns null when sounds are off; otherwise the cue is tracked nowhere here, so the
            // caller plays, stops and disposes it.
            if (!SoundEnabled)
            {
                return null;
            }
            Cue cue = _soundBank.GetCue(soundType);
            return cue;
        }

        public static void PlayMusic(string soundType)
        {
            // The previous music stops even when music is disabled, so calling this with music off
            // leaves silence.
            StopSound(_lastMusic);
            if (MusicEnabled)
            {
                PlayCue(soundType, true, false);
                // _lastMusic changes only when music actually starts.
                _lastMusic = soundType;
            }
        }

        private static void PlayCue(string type, bool cache, bool replace)
        {
            PlayCue(type, cache, replace, null, null);
        }

        private static void PlayCue(string type, bool cache, bool replace, AudioEmitter emitter, AudioListener listener)
        {
            // The name "NONE" lets callers ask for silence without a real cue.
            if (type == null || type == "NONE")
            {
                return;
            }
            if (!cache)
            {
                // No handle is kept for uncached cues, so they cannot be stopped by name later.
                _soundBank.PlayCue(type);
                return;
            }
            Cue cue;
            if (_cues.TryGetValue(type, out cue))
            {
                // A playing cue keeps playing unless replace is set; a stopped one is swapped for
                // a fresh cue from the bank.
                if (cue.IsPlaying && !replace)
                {
                    return;
                }
                StopQueue(cue, AudioStopOptions.Immediate);
            }

            cue = _soundBank.GetCue(type);
            _cues[type] = cue;
            // 3D settings are applied before Play, as XACT requires for positional cues.
            if (listener != null && emitter != null)
            {
                cue.Apply3D(listener, emitter);
            }
            cue.Play();
        }

        public static void PlayMusic()
        {
            // NOT_READY plays nothing.
            switch (_musicState)
            {
                case MusicState.TITLE:
                    PlayTitleMusic();
                    return;

                case MusicState.MAIN:
                    PlayMainPlayList();
                    return;
            }
        }

        public static void PlayTitleMusic()
        {
            PlayMusic("TitleMusic");
        }

        public static void PlayMainPlayList()
        {
            // Restarts the playlist only if other music is current or its cue was stopped and
            // removed, so repeated calls leave a running playlist alone.
            if (_lastMusic != "MusicPlayList" || !_cues.ContainsKey("MusicPlayList"))
            {
                PlayMusic("MusicPlayList");
            }
        }

        public static void SetMusicState(MusicState state)
        {
            _musicState = state;
        }

        public static void Update(GameTime gameTime)
        {
            _audioEngine.Update();
            // A changed state sets _playMusic opposite to MusicEnabled so the check below fires
            // this frame. Example: TITLE becomes MAIN with music on, _playMusic becomes false,
            // differs from true, and PlayMusic starts the playlist.
            if (_lastMusicState != _musicState)
            {
                _playMusic = !MusicEnabled;
            }
            _lastMusicState = _musicState;
            if (_musicState != MusicState.NOT_READY)
            {
                if ((_playMusic != MusicEnabled))
                {
                    if (!MusicEnabled)
                    {
                        // Turning music off stops every cached cue, music included, not only the
                        // music.
                        StopSounds(true);
                    }
                    else
                    {
                        PlayMusic();
                    }
                }
            }
            // Recorded so a later toggle of MusicEnabled is seen as a change.
            _playMusic = MusicEnabled;
            lock (_singleInstanceCueLock)
            {
                for (int i = 0; i < _singleInstanceCues.Count; i++)
                {
                    if (!_singleInstanceCues[i].IsPlaying)
                    {
                        _singleInstanceCues[i].Dispose();
                        // Stepping i back after RemoveAt keeps the element that slid into slot i
                        // from being skipped.
                        _singleInstanceCues.RemoveAt(i--);
                    }
                }
            }
        }
    }
}
