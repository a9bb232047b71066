/*
 * Turns a hit position into a continuous stereo sine tone. Start opens a NAudio WaveOut that pulls
 * samples from a SineWaveOscillator. SetFrequence shifts the point by the last evaluated shot's
 * offset and hands it to CalcFrequence, which maps Y to pitch, X to left/right balance and the
 * value from Calc.getSchusswert to loudness. The results pass through the locked Frequence,
 * LeftVolume and RightVolume setters, which copy changed values onto the oscillator that Read uses
 * for every buffer. WaveProvider32 is a base for float-sample providers that turns byte reads into
 * float reads.
 */
using System;
using System.Linq;
using ShotAnalyzer.Utilities;
using System.Threading;
using System.Drawing;
using NAudio.Wave;
using System.Media;

namespace ShotAnalyzer.BLL
{
    /// <summary>
    /// Erzeugt Töne
    /// </summary>
    public class SoundProvider : IDisposable
    {
        #region Fields

        private SoundPlayer mPlayer;
        private object mLockObj = new object();
        private float mLeftVolume;
        private float mLastLeftVolume;
        private float mRightVolume;
        private float mLastRightVolume;
        private short mAmplitude;
        private short mLastAmplitude;
        private float mFrequence;
        private float mLastFequence;

        private int mMaxVolumn = 32767;
        private int mHalfVolume = 16383;

        #endregion

        #region Properties

        /// <summary>
        /// Frequenz auf Basis von Hz
        /// </summary>
        public float Frequence
        {
            get
            {
                lock (mLockObj)
                {
                    return this.mFrequence;
                }

            }
            set
            {
                lock (mLockObj)
                {
                    this.mFrequence = value;
                    // The oscillator is written only when it exists and the value differs from the
                    // last one set, and frequency is rounded to whole hertz, so 440.6 becomes 441.
                    // Before Start the value is only stored.
                    if (this.mLastFequence != this.mFrequence && this.waveProvider != null)
                    {
                        this.waveProvider.Frequency = (float)Math.Round(this.mFrequence, 0);
                    }
                    this.mLastFequence = this.mFrequence;
                }

            }
        }
        /// <summary>
        /// Akustisches linkes Signal der Scheibe
        /// </summary>
        public float LeftVolume
        {
            get
            {
                lock (mLockObj)
                {
                    return this.mLeftVolume;
                }
            }
            set
            {
                lock (mLockObj)
                {
                    this.mLeftVolume = value;
                    if (this.mLastLeftVolume != this.mLeftVolume && this.waveProvider != null)
                    {
                        this.waveProvider.LeftVolume = this.mLeftVolume;
                    }
                    this.mLastLeftVolume = this.mLeftVolume;
                }
            }
        }
        /// <summary>
        /// Akustisches rechtes Signal der Scheibe
        /// </summary>
        public float RightVolume
        {
            get
            {
                lock (mLockObj)
                {
                    return this.mRightVolume;
                }
            }
            set
            {
                lock (mLockObj)
                {
                    this.mRightVolume = value;
                    if (this.mLastRightVolume != this.mRightVolume && this.waveProvider != null)
                    {
                        this.waveProvider.RightVolume = this.mRightVolume;
                    }
                    this.mLastRightVolume = this.mRightVolume;
                }
            }
        }

        /// <summary>
        /// Amplitude für die Lautstärke
        /// </summary>
        public short Amplitude
        {
            get
            {
                lock (mLockObj)
                {
                    return this.mAmplitude;
                }
            }
            set
            {
                lock (mLockObj)
                {
                    this.mAmplitude = value;
                    if (this.mLastAmplitude != this.mAmplitude && this.waveProvider != null)
                    {
                        this.waveProvider.Amplitude = this.mAmplitude;
                    }
                    this.mLastAmplitude = this.mAmplitude;
                }
            }

        }

        /// <summary>
        /// Set by Stop and polled by StartPlayer's loop to end the sweep; Start clears it.
        /// </summary>
        private Boolean ClosePlayer { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Startet den Player und spielt einmal eine Tonsequenz ab
        /// </summary>
        private void StartPlayer(Object param)
        {
            // The thread parameter must be a SoundProvider; anything else ends the method without
            // playing.
            SoundProvider provider = param as SoundProvider;
            if (provider == null)
                return;

            // Sweeps 227 steps of 0.1 with 100 ms each, roughly 23 seconds. The pitch rises from
            // (0.1 + 22.75) * 50 = 1142.5 Hz to 2272.5 Hz at 22.7, while the left/right balance
            // moves from 0.499/0.501 to 0.273/0.727.
            for (double i = 0.1; i < 22.75; i += 0.1)
            {
                // Rounding to one decimal keeps the repeated 0.1 additions from drifting off the
                // 0.1 grid, so the step count and pitch values stay as traced above.
                i = Math.Round(i, 1);


                provider.waveProvider.Frequency = (float)((i - (-22.75)) * 50);

                provider.waveProvider.LeftVolume = (float)(0.5 - (i * 0.01));
                provider.waveProvider.RightVolume = (float)(0.5 + (i * 0.01));
                Thread.Sleep(100);
                if (provider.ClosePlayer)
                    break;
            }
            // Stops output whether the sweep finished or ClosePlayer ended it early.
            provider.waveOut.Stop();
        }

        WaveOut waveOut;
        SineWaveOscillator waveProvider;
        public void Start()
        {
            this.ClosePlayer = false;
            waveOut = new NAudio.Wave.WaveOut();
            // 44100 Hz, two channels, 16-bit samples. Amplitude 8192 is a quarter of 16-bit full
            // scale, and both volumes start at 0, so output stays silent until volumes are set.
            waveProvider = new SineWaveOscillator(44100);
            waveProvider.Frequency = 0;
            waveProvider.Amplitude = 8192;
            waveProvider.LeftVolume = 0;
            waveProvider.RightVolume = 0;
            // Init must precede Play; from Play on, NAudio calls the oscillator's Read repeatedly
            // to fill its buffers.
            waveOut.Init(waveProvider);
            waveOut.Play();
            Thread playerThread = new Thread(this.StartPlayer);
        }

        public void Stop()
        {
            // waveOut is null until Start has run; setting ClosePlayer also ends a running sweep
            // in StartPlayer.
            if (waveOut != null)
                waveOut.Stop();
            this.ClosePlayer = true;
        }

        /// <summary>
        /// Die X, Y Koordinate wird in einen Ton umgerechnet
        /// Die X-Koordinate wirkt sich auf die Lautstärke aus.
        /// Die Y-Koordinate wirkt sich auf die Töne aus.
        /// </summary>
        /// <param name="point"></param>
        public void CalcFrequence(PointF point)
        {
            // Pitch: f = (Y + 22.75) * FrequenceStep from the configuration; with a step of 50, Y
            // = 0 gives 1137.5 Hz and Y = -22.75 gives 0 Hz.
            double channel6 = point.Y;
            double referenzY = -22.75d;
            double stepY = ProviderFactory.Instance.ConfigurationProvider.ActualConfig.FrequenceStep;
            double channel2 = point.X;
            double referenzX = 0;
            // Balance: v1 = X / 22.75, so X = 11.375 gives 0.5, and anything beyond ±22.75 is
            // clamped to ±1 below.
            double stepX = 1d / 22.75d;

            var schusswert = ShotAnalyzer.Utilities.Calc.getSchusswert(point, ProviderFactory.Instance.TargetProvider.ActualTargetType, ProviderFactory.Instance.TargetProvider.ActualKaliber);
            double channel3 = schusswert;
            double referenzZ = 10.9d;
            // Loudness: v2 = (value - 10.9) / 10.9, so 10.9 gives 0 (silent), 5.45 gives -0.5 and
            // 0 gives -1. The sign is dropped below, so a lower value sounds louder.
            double stepZ = 1d / 10.9d;

            double f = CalcValue(channel6, referenzY, stepY);
            double v1 = CalcValue(channel2, referenzX, stepX);
            double v2 = CalcValue(channel3, referenzZ, stepZ);

            if (v1 > 1d)
                v1 = 1d;
            else if (v1 < -1d)
                v1 = -1d;

            if (v2 > 1)
                v2 = 1;
            else if (v2 < -1)
                v2 = -1;

            // Splits the clamped balance so the two shares sum to 1: v1 = 0.5 gives 0.25 left and
            // 0.75 right, and v1 = -1 puts everything on the left.
            float vBal1 = (float)(0.5d - (v1 * 0.5d));
            float vBal2 = (float)(0.5d + (v1 * 0.5d));

            // Each channel is its balance share times |v2|, so the two volumes together equal
            // |v2|, between 0 and 1.
            this.LeftVolume = (float)(vBal1 * Math.Abs(v2));
            this.RightVolume = (float)(vBal2 * Math.Abs(v2));
            this.Frequence = (float)f;
        }

        /// <summary>
        /// Shifts the input by the reference and scales it by the slope; it does no clamping, which
        /// CalcFrequence adds for the volumes.
        /// </summary>
        public double CalcValue(double channel, double referenzValue, double steigung)
        {
            double f = (channel - referenzValue) * steigung;
            return f;
        }

        public void SetFrequence(PointF point)
        {
            if (ProviderFactory.Instance.ShotSourceProvider.Shots != null)
            {
                // Finds the last Shots entry whose list holds an item with Result other than -1.
                // With no such entry, LastOrDefault yields a default pair whose Value is null,
                // which the next check catches.
                var treffer = ProviderFactory.Instance.ShotSourceProvider.Shots.LastOrDefault(n => n.Value.LastOrDefault(m => m.Result != -1) != null);
                if (treffer.Value != null)
                {
                    var item = treffer.Value.LastOrDefault(n => n.Result != -1);
                    if (item != null && item.AnlagenShot != null)
                    {
                        // Adds the difference between AnlagenShot and the item's own coordinates;
                        // for example AnlagenShot.X 2.0 and X 1.5 shift the point by +0.5. Without
                        // an AnlagenShot the point is used unchanged.
                        point.X += (float)(item.AnlagenShot.X - item.X);
                        point.Y += (float)(item.AnlagenShot.Y - item.Y);
                    }
                }
            }
            CalcFrequence(point);
        }

        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// Base for providers that produce 32-bit IEEE float samples: subclasses implement
    /// Read(float[]), and the byte Read that NAudio calls converts counts and offsets between bytes
    /// and floats.
    /// </summary>
    public abstract class WaveProvider32 : IWaveProvider
    {
        private WaveFormat waveFormat;

        /// <summary>
        /// Reads from this WaveProvider
        /// </summary>
        /// <param name="buffer">Buffer to be filled with sample data</param>
        /// <param name="offset">Offset to write to within buffer, usually 0</param>
        /// <param name="sampleCount">Number of samples required</param>
        /// <returns>Number of samples read</returns>
        public abstract int Read(float[] buffer, int offset, int sampleCount);

        /// <summary>
        /// Constructs a new WaveProvider32
        /// </summary>
        public WaveProvider32() :
            this(44100, 1)
        {
        }

        /// <summary>
        /// Constructs a new WaveProvider32 with the specified sample rate and channel count
        /// </summary>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="channels">Number of channels</param>
        public WaveProvider32(int sampleRate, int channels)
        {
            SetWaveFormat(sampleRate, channels);
        }


        /// <summary>
        /// Sets the WaveFormat of this WaveProvider.
        /// </summary>
        public void SetWaveFormat(int sampleRate, int channels)
        {
            // The 4-byte sample size that Read(byte[]) divides by depends on this being an IEEE
            // float format.
            this.waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
        }

        /// <summary>
        /// Reads from this WaveProvider (should always return all requested bytes)
        /// </summary>
        /// <param name="buffer">Buffer to read into</param>
        /// <param name="offset">Offset within buffer to write to</param>
        /// <param name="count">Bytes to read</param>
        /// <returns>Number of bytes written to the buffer.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            // WaveBuffer views the same bytes as floats, so samples written to FloatBuffer land in
            // the caller's buffer. A request of 4000 bytes at offset 0 asks for 1000 samples and
            // returns 4000 if all are written.
            var waveBuffer = new WaveBuffer(buffer);
            int samplesRequired = count / 4;
            int samplesRead = Read(waveBuffer.FloatBuffer, offset / 4, samplesRequired);
            return samplesRead * 4;
        }

        /// <summary>
        /// The WaveFormat of this WaveProvider
        /// </summary>
        /// <value>The wave format.</value>
        public WaveFormat WaveFormat
        {
            get { return this.waveFormat; }
        }
    }

    /// <summary>
    /// Stereo 16-bit sine generator whose frequency, amplitude and per-channel volume are read on
    /// every Read call, so changes take effect with the next buffer.
    /// </summary>
    class SineWaveOscillator : NAudio.Wave.WaveProvider16
    {
        public SineWaveOscillator(int sampleRate)
            : base(sampleRate, 2)
        {
        }

        public double Frequency { get; set; }
        public short Amplitude { get; set; }
        public float LeftVolume { get; set; }
        public float RightVolume { get; set; }
        /// <summary>
        /// Carried between Read calls so consecutive buffers join without a jump in the waveform.
        /// </summary>
        double phaseAngle = 0;

        public override int Read(short[] buffer, int offset, int sampleCount)
        {
            // sampleCount counts shorts and each pass writes one interleaved left/right pair, so n
            // advances by 2.
            for (int n = 0; n < sampleCount - 1; n += 2)
            {
                // Sample = volume * Amplitude * sin(phase); with volume at most 1 and Amplitude
                // 8192 the peak stays well inside the short range.
                buffer[offset + n] = (short)(this.LeftVolume * this.Amplitude * Math.Sin(this.phaseAngle));
                buffer[offset + 1 + n] = (short)(this.RightVolume * this.Amplitude * Math.Sin(this.phaseAngle));
                // Advances the phase once per stereo frame by 2πf / sampleRate: at 441 Hz and
                // 44100 Hz that is about 0.0628 rad, 100 frames per cycle. Subtracting 2π keeps
                // the angle small so sin stays precise over long playback.
                this.phaseAngle += (2 * Math.PI * this.Frequency) / this.WaveFormat.SampleRate;
                if (this.phaseAngle > 2 * Math.PI)
                    this.phaseAngle -= 2 * Math.PI;

            }
            // Always reports the full count, so the stream never ends and WaveOut plays until
            // stopped.
            return sampleCount;
        }
    }
}
