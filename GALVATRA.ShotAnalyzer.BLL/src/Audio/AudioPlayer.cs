using System;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using NAudio.Wave;

namespace GALVATRA.ShotAnalyzer.BLL.Audio
{
    /// <summary>
    /// Spielt eine Effekt-Audiodatei über NAudio ab, unabhängig vom MediaPlayer der Kommandos, damit
    /// sich mehrere Effekte überlagern können.
    /// </summary>
    public class AudioPlayer : IDisposable
    {
        /// <summary>
        /// Die Datei ist zu Ende gespielt oder wurde gestoppt (nicht bei einer Schleife).
        /// </summary>
        public event EventHandler PlaybackEnded;

        private readonly AudioFileReader reader;
        private readonly WaveOutEvent output = new WaveOutEvent();

        public AudioPlayer(string file, bool isLooped, AudioFile audioFile)
        {
            AudioFile = audioFile;
            IsLooped = isLooped;
            reader = new AudioFileReader(file);
            output.Init(reader);
            output.PlaybackStopped += Output_PlaybackStopped;
        }

        public AudioFile AudioFile { get; private set; }

        /// <summary>
        /// Beginnt nach dem Ende wieder von vorn.
        /// </summary>
        public bool IsLooped { get; set; }

        /// <summary>
        /// Was nach dieser Datei angesagt werden soll; der Empfänger von PlaybackEnded liest es.
        /// </summary>
        public string NextCommand { get; set; }

        public bool IsPlaying
        {
            get { return output.PlaybackState == PlaybackState.Playing; }
        }

        /// <summary>
        /// 0 bis 1.
        /// </summary>
        public double Volume
        {
            get { return reader.Volume; }
            set { reader.Volume = (float)value; }
        }

        /// <summary>
        /// Spielt von vorn, auch wenn die Datei gerade läuft.
        /// </summary>
        public void Play()
        {
            reader.Position = 0;
            output.Play();
        }

        public void Stop()
        {
            output.Stop();
        }

        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (IsLooped)
            {
                Play();
                return;
            }

            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            output.Dispose();
            reader.Dispose();
        }
    }
}
