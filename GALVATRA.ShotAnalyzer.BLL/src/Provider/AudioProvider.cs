/*
 * Loads MP3 clips at construction from an Audio folder next to the executing assembly and plays
 * them on request. Spoken commands are looked up by command and language and played through one
 * shared MediaPlayer. Shots, applause, bad shots, clapping, crowd noise, place announcements and
 * target announcements instead get preloaded AudioPlayer instances, sorted by file-name prefix.
 * Each command playback arms a one-second DispatcherTimer that raises OnStopped when the clip has
 * run out, or at once when no clip matches. Crowd noise is lowered while a new-final command plays
 * and raised again on MediaEnded, and a place announcement chains into its target announcement
 * through PlaybackEnded.
 */
#region NameSpaces
using GALVATRA.ShotAnalyzer.BE.Enums;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;
using N = NAudio.Wave;
using GALVATRA.ShotAnalyzer.BLL.Audio;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Runtime.InteropServices;
using GALVATRA.ShotAnalyzer.BE;

#endregion

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class AudioProvider
    {
        #region Events

        /// <summary>
        /// Raised with this as sender and null arguments, either by PositionTimer_Tick or directly
        /// by PlayCommand and PlayCommandForNewFinal when they find no clip to play.
        /// </summary>
        public event BE.Events.MediaStopped OnStopped;

        #endregion

        #region Consts

        /// <summary>
        /// One Random is shared by the applause and bad-shot pickers.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Recreated for each watched command and set back to null once its stop has been reported.
        /// </summary>
        private DispatcherTimer positionTimer;
        /// <summary>
        /// Command clips and applause-finish clips share this player, so opening a new file
        /// replaces whatever it was playing.
        /// </summary>
        private MediaPlayer mediaPlayer = new MediaPlayer();
        /// <summary>
        /// Spoken-command clips from the Audio folder, used by PlayCommand; the next list holds
        /// those from Audio\NewFinalCommands.
        /// </summary>
        private List<AudioFile> audioFiles = new List<AudioFile>();
        private List<AudioFile> audioNewFinalFiles = new List<AudioFile>();
        private List<AudioFile> applauseFiles = new List<AudioFile>();
        private List<AudioFile> applauseFinishFiles = new List<AudioFile>();
        private List<AudioFile> badShotFiles = new List<AudioFile>();
        private List<AudioFile> shotFiles = new List<AudioFile>();
        private List<AudioFile> clapHandsFiles = new List<AudioFile>();
        private List<AudioFile> publikumFiles = new List<AudioFile>();

        /// <summary>
        /// Each player is added in the same constructor step as its file, so index i in a file list
        /// and in its player list refer to the same clip; applause-finish files get no player and
        /// go through mediaPlayer instead.
        /// </summary>
        private List<BLL.Audio.AudioPlayer> shotPlayer = new List<BLL.Audio.AudioPlayer>();
        private List<BLL.Audio.AudioPlayer> badShotPlayer = new List<BLL.Audio.AudioPlayer>();
        private List<BLL.Audio.AudioPlayer> applausePlayer = new List<BLL.Audio.AudioPlayer>();
        private List<BLL.Audio.AudioPlayer> clapHandsPlayers = new List<BLL.Audio.AudioPlayer>();
        private List<BLL.Audio.AudioPlayer> publikumPlayers = new List<BLL.Audio.AudioPlayer>();

        /// <summary>
        /// Keyed by the number after "ThePlaceGoesTo-"; playTarget is keyed by the exact text after
        /// "Target-".
        /// </summary>
        private Dictionary<int, BLL.Audio.AudioPlayer> playGoesTo = new Dictionary<int, BLL.Audio.AudioPlayer>();
        private Dictionary<string, BLL.Audio.AudioPlayer> playTarget = new Dictionary<string, BLL.Audio.AudioPlayer>();


        /// <summary>
        /// MinValue makes the elapsed time huge, so the first call to each throttled method always
        /// passes its check.
        /// </summary>
        private DateTime lastBadShotPlayerStarted = DateTime.MinValue;
        private DateTime lastApplaucePlayerStarted = DateTime.MinValue;
        private DateTime lastApplauceFinishPlayerStarted = DateTime.MinValue;
        #endregion

        #region Constructors

        public AudioProvider()
        {
            // Attached before the folder checks, so the crowd-unmute handler exists even when the
            // constructor returns early with nothing loaded.
            this.mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;

            //load audio-files
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Resolved from the assembly location, not from the current working directory.
            var audioPath = Path.Combine(path, "Audio");
            // Returning here also skips the NewFinalCommands subfolder; the provider stays usable
            // with all lists empty.
            if (!Directory.Exists(audioPath))
                return;

            var files = Directory.GetFiles(audioPath, "*.mp3");
            if (!files.Any())
                return;

            foreach (var file in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(file);
                // Underscore form, e.g. "ThrowMePill_de" splits into two parts: command
                // ThrowMePill, language "de"; names with any other part count fall through to the
                // dash form.
                var nameSplitted = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                if (nameSplitted.Any() && nameSplitted.Length == 2)
                {
                    FinalCommands command = 0;
                    // Enum.TryParse is case-sensitive here. A name that has two underscore parts
                    // but no matching command is skipped, because the continue runs either way and
                    // the dash form is never tried.
                    if (Enum.TryParse(nameSplitted[0], out command))
                    {
                        var audioFile = new AudioFile()
                        {
                            File = file,
                            Language = nameSplitted[1],
                            Command = command,
                        };
                        this.audioFiles.Add(audioFile);
                    }
                    continue;
                }

                // Dash form "Prefix-Suffix", e.g. "Shot-3" gives prefix Shot; only the place and
                // target cases use the suffix, and an unknown prefix adds nothing.
                nameSplitted = fileName.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                if (!nameSplitted.Any() || nameSplitted.Length != 2)
                    continue;

                var audio = new AudioFile() { File = file };
                switch (nameSplitted[0])
                {
                    case "Applause":
                        this.applauseFiles.Add(audio);
                        this.applausePlayer.Add(new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        break;
                    case "ApplauseFinish":
                        this.applauseFinishFiles.Add(audio);
                        break;
                    case "BadShot":
                        this.badShotFiles.Add(audio);
                        this.badShotPlayer.Add(new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        break;
                    case "ClapHands":
                        this.clapHandsFiles.Add(audio);
                        this.clapHandsPlayers.Add(new BLL.Audio.AudioPlayer(audio.File, true, audio));
                        break;
                    case "Shot":
                        this.shotFiles.Add(audio);
                        this.shotPlayer.Add(new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        break;
                    case "ThePlaceGoesTo":
                        int place = 0;
                        // "ThePlaceGoesTo-2" gives place 2; a non-numeric suffix skips the file.
                        if (!int.TryParse(nameSplitted[1], out place))
                            break;
                        // Each place number may appear in only one file name, because
                        // Dictionary.Add throws on a repeated key and the constructor does not
                        // catch it; the same holds for target names below.
                        playGoesTo.Add(place, new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        // Lets the end of a place announcement trigger the target stored in
                        // NextCommand.
                        playGoesTo[place].PlaybackEnded += ThePlaceGoesTo_PlaybackEnded;
                        break;
                    case "Target":
                        playTarget.Add(nameSplitted[1], new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        break;
                    case "Publikum":
                        this.publikumFiles.Add(audio);
                        this.publikumPlayers.Add(new BLL.Audio.AudioPlayer(audio.File, false, audio));
                        break;
                }
            }

            //NewFinals
            audioPath = Path.Combine(path, "Audio\\NewFinalCommands");
            if (Directory.Exists(audioPath))
            {
                files = Directory.GetFiles(audioPath, "*.mp3");
                if (files.Any())
                {
                    foreach (var file in files)
                    {
                        var fileName = Path.GetFileNameWithoutExtension(file);
                        var nameSplitted = fileName.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        if (nameSplitted.Any() && nameSplitted.Length == 2)
                        {
                            FinalCommands command = 0;
                            if (Enum.TryParse(nameSplitted[0], out command))
                            {
                                var audioFile = new AudioFile()
                                {
                                    File = file,
                                    Language = nameSplitted[1],
                                    Command = command,
                                };
                                this.audioNewFinalFiles.Add(audioFile);
                            }
                            continue;
                        }
                    }
                }
            }
        }

        private void ThePlaceGoesTo_PlaybackEnded(object sender, EventArgs e)
        {
            if(!(sender is BLL.Audio.AudioPlayer playerPlaceGoesTo))
                return;

            if(string.IsNullOrEmpty(playerPlaceGoesTo.NextCommand))
                return;

            // NextCommand was set by PlayPlayGoesTo; e.g. PlayPlayGoesTo(1, "X") plays the place-1
            // clip and, when it ends, PlayTarget("X").
            this.PlayTarget(playerPlaceGoesTo.NextCommand);

            //reset so the target is announced only once
            playerPlaceGoesTo.NextCommand = string.Empty;
        }

        #endregion

        #region Timer

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            // Nothing has been opened yet, so keep waiting for the next tick.
            if (this.mediaPlayer.Source == null)
                return;

            // Waits while the duration is known and the position has not reached it; when the
            // position equals the duration, or the duration is not yet known, the code falls
            // through to report the stop.
            if(this.mediaPlayer.NaturalDuration.HasTimeSpan)
            {
                if(this.mediaPlayer.Position != this.mediaPlayer.NaturalDuration.TimeSpan)
                    return;
            }

            // Clearing the field marks that no command is being watched any more.
            positionTimer.Stop();
            positionTimer = null;

            if (this.OnStopped != null)
                this.OnStopped(this, null);
        }

        #endregion

        #region Methods


        #region Media Player

        /// <summary>
        /// The previous timer is stopped before it is replaced, so only one tick handler watches
        /// the shared player. The caller receives OnStopped in both cases: later from the tick when
        /// a clip plays, or synchronously below when none is found.
        /// </summary>
        public void PlayCommand(FinalCommands command, string language)
        {
            //timer for play audio, rest works with eval
            if (positionTimer != null)
                positionTimer.Stop();
            positionTimer = new DispatcherTimer();
            positionTimer.Interval = TimeSpan.FromSeconds(1.0);
            positionTimer.Tick += PositionTimer_Tick;
            positionTimer.Start();

            // Takes the first clip whose language string and command match exactly, searching only
            // the main Audio folder.
            var audio = this.audioFiles.FirstOrDefault(n => n.Language == language && n.Command == command);
            if (audio != null && File.Exists(audio.File))
            {
                this.mediaPlayer.Open(new Uri(audio.File));
                this.mediaPlayer.Play();
                return;
            }

            // Reached when no clip matches or its file has been removed since startup.
            positionTimer.Stop();
            positionTimer = null;
            if (this.OnStopped != null)
                this.OnStopped(this, null);
        }

        /// <summary>
        /// Works like PlayCommand but reads NewFinalCommands clips, folds variant commands onto
        /// shared recordings, and lowers the crowd noise while the clip plays.
        /// </summary>
        public void PlayCommandForNewFinal(FinalCommands command, string language)
        {
            //timer for play audio, rest works with eval
            if (positionTimer != null)
                positionTimer.Stop();
            positionTimer = new DispatcherTimer();
            positionTimer.Interval = TimeSpan.FromSeconds(1.0);
            positionTimer.Tick += PositionTimer_Tick;
            positionTimer.Start();

            //remove duplicates in audios
            switch (command)
            {
                case FinalCommands.ThrowMePill1:
                case FinalCommands.ThrowMePill2:
                case FinalCommands.ThrowMePill3:
                case FinalCommands.ThrowMePill4:
                case FinalCommands.ThrowMePill5:
                case FinalCommands.ThrowMePill9:
                case FinalCommands.ThrowMePillRepeat:
                case FinalCommands.ThrowMePillAgain:
                    command = FinalCommands.ThrowMePill;
                    break;
                case FinalCommands.StartingPositionTargetForceUp:
                case FinalCommands.StartingPositionTargetForceDown:
                case FinalCommands.StartingPositionTargetForceLeft:
                case FinalCommands.StartingPositionTargetForceRight:
                case FinalCommands.StartingPositionTargetForceUpOk:
                case FinalCommands.StartingPositionTargetForceDownOk:
                    command = FinalCommands.StartingPositionTargetForce;
                    break;
                case FinalCommands.LevelNotOk:
                    command = FinalCommands.PleaseLevelGun;
                    break;
                case FinalCommands.LevelOk:
                case FinalCommands.LevelOkStillLeft:
                case FinalCommands.LevelOkStillRight:
                    command = FinalCommands.PleaseLevelGunOkLevel;
                    break;
                case FinalCommands.ShootingDistance20:
                case FinalCommands.ShootingDistance30:
                    command = FinalCommands.ShootingDistanceCheckShooting;
                    break;
            }

            var audio = this.audioNewFinalFiles.FirstOrDefault(n => n.Language == language && n.Command == command);
            if (audio != null && File.Exists(audio.File))
            {
                this.mediaPlayer.Open(new Uri(audio.File));

                // The crowd volume drops to 0.2 here and returns to 0.8 in MediaPlayer_MediaEnded.
                this.MutePublikum();

                this.mediaPlayer.Play();
                return;
            }

            positionTimer.Stop();
            positionTimer = null;
            if (this.OnStopped != null)
                this.OnStopped(this, null);
        }

        /// <summary>
        /// Fires for every clip on the shared player, applause finish included; UnmutePublikum does
        /// nothing while no crowd is playing.
        /// </summary>
        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            this.UnmutePublikum();
        }

        /// <summary>
        /// Arms no timer and never raises OnStopped. Variant commands are not folded, so the exact
        /// command needs its own file, and a missing clip returns silently.
        /// </summary>
        public void PlayCommandWithoutStopEvent(FinalCommands command, string language)
        {
            var audio = this.audioNewFinalFiles.FirstOrDefault(n => n.Language == language && n.Command == command);
            if (audio == null || !File.Exists(audio.File))
                return;

            this.mediaPlayer.Open(new Uri(audio.File));


            this.MutePublikum();


            this.mediaPlayer.Play();
        }

        #endregion

        #region AudioPlayer

        /// <summary>
        /// The number is 1-based: PlayShot(1) uses shotFiles[0]. The index follows the order
        /// Directory.GetFiles returned, not the number in the file name. A number above the count
        /// returns early, and 0 or a negative number throws on indexing, which the catch discards.
        /// </summary>
        public void PlayShot(int number)
        {
            try
            {
                if (!this.shotFiles.Any() || number > this.shotFiles.Count)
                    return;

                var audio = this.shotFiles[number - 1];
                if (audio == null || !File.Exists(audio.File))
                    return;

                this.shotPlayer[number - 1].Play();
            }
            catch (Exception e) { }
        }

        public void PlayApplause()
        {
            try
            {
                // Calls within 3 seconds of the last one are ignored. The timestamp is set before
                // the file checks, so even an attempt that plays nothing blocks the next 3
                // seconds.
                if(DateTime.Now.Subtract(lastApplaucePlayerStarted).TotalSeconds < 3)
                    return;
                lastApplaucePlayerStarted = DateTime.Now;

                var player = rand.Next(0, this.applauseFiles.Count - 1);
                var audio = this.applauseFiles[player];
                if (audio == null || !File.Exists(audio.File))
                    return;

                if(this.applausePlayer.Count == 1)
                {
                    this.applausePlayer[0].Play();
                    return;
                }

                // Random.Next excludes its upper bound, so with 3 players this yields 0, 1 or 2.
                var applause = rand.Next(0, this.applausePlayer.Count);
                this.applausePlayer[applause].Play();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Plays through the shared mediaPlayer without a timer, so it interrupts a command clip,
        /// and its end fires MediaEnded, which restores the crowd volume.
        /// </summary>
        public void PlayApplauseFinish()
        {
            try
            {
                if (DateTime.Now.Subtract(lastApplauceFinishPlayerStarted).TotalSeconds < 3)
                    return;
                lastApplauceFinishPlayerStarted = DateTime.Now;

                // With no finish files, Next(0, 0) returns 0 and the indexing throws, which the
                // catch discards.
                var player = rand.Next(0, this.applauseFinishFiles.Count);
                var audio = this.applauseFinishFiles[player];
                if (audio == null || !File.Exists(audio.File))
                    return;

                this.mediaPlayer.Open(new Uri(audio.File));
                this.mediaPlayer.Play();
            }
            catch (Exception e) { }
        }

        public void PlayBadShot()
        {
            try
            {
                // Uses a 2-second throttle with the same stamp-first order as PlayApplause.
                if (DateTime.Now.Subtract(lastBadShotPlayerStarted).TotalSeconds < 2)
                    return;
                lastBadShotPlayerStarted = DateTime.Now;

                var player = rand.Next(0, this.badShotFiles.Count - 1);
                var audio = this.badShotFiles[player];
                if (audio == null || !File.Exists(audio.File))
                    return;

                this.badShotPlayer[0].Play();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Only the first clap clip is used; with empty lists the indexer throws and the catch
        /// discards it.
        /// </summary>
        public void PlayClapHands()
        {
            try
            {
                var audio = this.clapHandsFiles[0];
                if (audio == null || !File.Exists(audio.File))
                    return;

                this.clapHandsPlayers[0].Play();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// An unknown place makes the indexer throw KeyNotFoundException, which the catch discards.
        /// The target is stored before Play so ThePlaceGoesTo_PlaybackEnded can read it when the
        /// clip ends.
        /// </summary>
        public void PlayPlayGoesTo(int place, string target)
        {
            try 
            {
                if (!File.Exists(this.playGoesTo[place].AudioFile.File))
                    return;

                if (string.IsNullOrEmpty(target))
                    return;

                this.playGoesTo[place].NextCommand = target;
                this.playGoesTo[place].Play();
            }
            catch(Exception e) { }
        }

        /// <summary>
        /// The key must equal the text after "Target-" exactly; an unknown key throws and the catch
        /// discards it.
        /// </summary>
        public void PlayTarget(string target)
        {
            try
            {
                if (!File.Exists(this.playTarget[target].AudioFile.File))
                    return;

                if (string.IsNullOrEmpty(target))
                    return;

                this.playTarget[target].Play();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Loops the first crowd player at 0.8, the same level UnmutePublikum restores; change both
        /// values together.
        /// </summary>
        public void StartPublikum()
        {
            try
            {
                var audio = this.publikumFiles.FirstOrDefault();
                if (audio == null || !File.Exists(audio.File))
                    return;

                var player = this.publikumPlayers.FirstOrDefault();
                if (player == null)
                    return;

                player.IsLooped = true;
                player.Volume = 0.8;
                player.Play();
            }
            catch (Exception e) { }
        }


        /// <summary>
        /// Acts only while the crowd plays, so calling it before StartPublikum has no effect, and
        /// StartPublikum would reset the volume to 0.8 anyway.
        /// </summary>
        public void MutePublikum()
        {
            var player = this.publikumPlayers.FirstOrDefault();
            if (player == null || !player.IsPlaying)
                return;

            player.Volume = 0.2;
        }

        public void UnmutePublikum()
        {
            var player = this.publikumPlayers.FirstOrDefault();
            if (player == null || !player.IsPlaying)
                return;

            player.Volume = 0.8;
        }

        /// <summary>
        /// Looping is cleared along with stopping; StartPublikum sets it again.
        /// </summary>
        public void StopPublikum()
        {
            try
            {
                var player = this.publikumPlayers.FirstOrDefault();
                if (player == null)
                    return;

                player.IsLooped = false;
                player.Stop();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Same pattern as StartPublikum for the first clap player: looped at 0.8.
        /// </summary>
        public void StartClapHands()
        {
            try
            {
                var audio = this.clapHandsFiles.FirstOrDefault();
                if (audio == null || !File.Exists(audio.File))
                    return;

                var player = this.clapHandsPlayers.FirstOrDefault();
                if (player == null)
                    return;

                player.IsLooped = true;
                player.Volume = 0.8;
                player.Play();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Lowers clapping to 0.2, and only while it plays.
        /// </summary>
        public void MuteClapHands()
        {
            var player = this.clapHandsPlayers.FirstOrDefault();
            if (player == null || !player.IsPlaying)
                return;

            player.Volume = 0.2;
        }

        /// <summary>
        /// Clears looping and stops the first clap player; StartClapHands sets looping again.
        /// </summary>
        public void StopClapHands()
        {
            try
            {
                var player = this.clapHandsPlayers.FirstOrDefault();
                if (player == null)
                    return;

                player.IsLooped = false;
                player.Stop();
            }
            catch (Exception e) { }
        }

        #endregion

        /// <summary>
        /// Lists languages from NewFinalCommands clips only, without duplicates; the list is empty
        /// when that folder was not read.
        /// </summary>
        public List<string> GetLanguages()
        {
            return this.audioNewFinalFiles.Select(n => n.Language).Distinct().ToList();
        }

        #endregion
    }
}
