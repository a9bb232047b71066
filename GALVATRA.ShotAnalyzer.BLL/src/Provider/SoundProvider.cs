/*
 * Turns a shot position into a continuous stereo sine tone whose pitch follows the vertical
 * coordinate and whose loudness and left/right balance follow the horizontal coordinate and the
 * computed shot value. Start builds an NAudio WaveOut playing a SineWaveOscillator. After that,
 * SetFrequence may shift the point by the last recorded shot's offset and then calls
 * CalcFrequence. CalcFrequence feeds its results through the locked Frequence, LeftVolume and
 * RightVolume setters into the oscillator, which fills interleaved 16-bit stereo buffers whenever
 * NAudio asks for them. Stop halts playback and raises the ClosePlayer flag.
 */
using GALVATRA.ShotAnalyzer.BE;
using NAudio.Wave;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
    public class SoundProvider : BaseProvider, IDisposable
    {
        #region Fields

        System.Media.SoundPlayer mPlayer;
        /// <summary>
        /// Serialises reads and writes of the public audio properties together with their mLast
        /// companions.
        /// </summary>
        private object mLockObj = new object();
        private float mLeftVolume;
        /// <summary>
        /// Each mLast field holds the value from the previous set, so a setter forwards to the
        /// oscillator only when the value has changed.
        /// </summary>
        private float mLastLeftVolume;
        private float mRightVolume;
        private float mLastRightVolume;
        private short mAmplitude;
        private short mLastAmplitude;
        private int mMaxVolumn = 32767;
        private int mHalfVolume = 16383;
        private float mFrequence;
        private float mLastFequence;

        private WaveOut waveOut;
        private SineWaveOscillator waveProvider;

        #endregion

        #region CTOR
        /// <summary>
        /// Keeps the target, calculation and shot-source providers for SetFrequence and
        /// CalcFrequence; the base class gets logging and configuration, and its
        /// ConfigurationProvider supplies FrequenceStep and IsAutomaticCorrection.
        /// </summary>
        public SoundProvider(LoggerProvider loggerProvider, ConfigurationProvider configurationProvider, TargetProvider targetProvider, CalcProvider calcProvider, ShotSourceProvider shotSourceProvider)
            :base(loggerProvider, configurationProvider)
        {
            TargetProvider = targetProvider;
            CalcProvider = calcProvider;
            ShotSourceProvider = shotSourceProvider;
        }
        #endregion

        #region Properties

        #region Private

        private ShotSourceProvider ShotSourceProvider { get; set; }
        private CalcProvider CalcProvider { get; set; }
        private TargetProvider TargetProvider { get; set; }

        #endregion

        #region Public

        /// <summary>
        /// The oscillator receives this value rounded to whole hertz with Math.Round's
        /// round-to-even rule, so 227.5 becomes 228. Values set before Start are stored but not
        /// forwarded. Because the last value is updated anyway, setting that same value again after
        /// Start does not reach the oscillator either.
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

                    if (this.mLastFequence != mFrequence)
                    {
                        if (waveProvider != null)
                        {
                            waveProvider.Frequency = (float)Math.Round(this.mFrequence, 0);
                        }
                    }
                    this.mLastFequence = mFrequence;
                }
            }
        }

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

                    if (this.mLastLeftVolume != mLeftVolume)
                    {
                        if (waveProvider != null)
                        {
                            waveProvider.LeftVolume = mLeftVolume;
                        }
                    }
                    this.mLastLeftVolume = mLeftVolume;
                }
            }
        }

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
                    if (this.mLastRightVolume != mRightVolume)
                    {
                        if (waveProvider != null)
                        {
                            waveProvider.RightVolume = mRightVolume;
                        }
                    }
                    this.mLastRightVolume = mRightVolume;
                }
            }
        }

        /// <summary>
        /// Peak sample value before volume scaling; Start sets the oscillator to 8192 directly
        /// rather than through this property.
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
                    if (this.mLastAmplitude != mAmplitude)
                    {                        
                        if (waveProvider != null)
                        {
                            waveProvider.Amplitude = mAmplitude;
                        }
                    }
                    this.mLastAmplitude = mAmplitude;
                }
            }
        }

        /// <summary>
        /// Start clears it and Stop sets it; StartPlayer's sweep loop checks it after each step.
        /// </summary>
        private bool ClosePlayer { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Takes an object so it fits a thread-start delegate, and returns at once if the argument
        /// is not a SoundProvider. It needs Start to have run, since it writes to the argument's
        /// waveProvider and waveOut.
        /// </summary>
        private void StartPlayer(object param)
        {
            SoundProvider provider = param as SoundProvider;
            if (provider == null)
            {
                return;
            }

            // Steps val from 0.1 to 22.7 in 0.1 steps, one step per 100 ms, so about 23 s in all.
            // Frequency rises from (0.1 + 22.75) * 50 = 1142.5 Hz to 2272.5 Hz, and the left/right
            // volumes move from 0.499/0.501 to 0.273/0.727.
            for (double val = 0.1; val < 22.75; val += 0.1)
            {
                val = Math.Round(val, 1); // weil durch float wert die dezimal stellen stark abweichen                                 
                provider.waveProvider.Frequency = (float)((val + 22.75) * 50);
                provider.waveProvider.LeftVolume = (float)(0.5 - val * 0.01);
                provider.waveProvider.RightVolume = (float)(0.5 + val * 0.01);
                Thread.Sleep(100);

                if (provider.ClosePlayer)
                {
                    break;
                }
            }
            // Reached both when the sweep finishes and when ClosePlayer cuts it short.
            provider.waveOut.Stop();
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            ClosePlayer = false;

            // Each call creates a new device and oscillator and replaces any earlier ones held in
            // the fields.
            waveOut = new WaveOut();
            // 44100 samples per second on two channels; with frequency and both volumes at 0,
            // nothing is audible until CalcFrequence sets them.
            waveProvider = new SineWaveOscillator(44100);
            waveProvider.Frequency = 0;
            waveProvider.Amplitude = 8192;
            waveProvider.LeftVolume = 0;
            waveProvider.RightVolume = 0;

            waveOut.Init(waveProvider);
            waveOut.Play();
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            // Safe to call before Start; the flag is set either way, so a running sweep ends at
            // its next check.
            if (this.waveOut != null)
            {
                this.waveOut.Stop();
            }
            ClosePlayer = true;
        }

        /// <summary>
        /// Calculate Frequence
        /// </summary>
        /// <param name="point"></param>
        public void CalcFrequence(PointF point)
        {
            // Each of the three inputs is mapped by CalcValue as (input - reference) * slope; for
            // pitch, Y is shifted by +22.75 and scaled by the configured FrequenceStep.
            double channel = point.Y;
            double referenzValue = -22.75;
            double steigung = ConfigurationProvider.ActualConfig.FrequenceStep;
            double channelLR = point.X;
            double referenzValueLR = 0;
            // This slope is 1/22.75, so X = 22.75 maps to +1 and X = -22.75 to -1; larger |X| is
            // clamped below.
            double steigungLR = 0.04395604395604396; // 1 / = 22.75 * 2

            double schusswert = CalcProvider.getSchusswert(point, TargetProvider.ActualTargetType, TargetProvider.ActualKaliber);
            double schusswertReferenzValue = 10.9; // Wert bei einem Kreisring von 10.9 mm
            // This slope is 1/10.9, so a shot value of 10.9 gives 0 and a value of 0 gives -1.
            // Only the magnitude is used, so the tone is silent at 10.9 and gets louder further
            // from it.
            double schusswertSteigung = 0.09174311926605504;

            double vCalcFreq = CalcValue(channel, referenzValue, steigung);
            double vCalcLR = CalcValue(channelLR, referenzValueLR, steigungLR);
            double schusswertFreq = CalcValue(schusswert, schusswertReferenzValue, schusswertSteigung);
            
            if (vCalcLR > 1)
            {
                vCalcLR = 1;
            }
            else if (vCalcLR < -1)
            {
                vCalcLR = -1;
            }

            if (schusswertFreq > 1)
            {
                schusswertFreq = 1;
            }
            else if (schusswertFreq < -1)
            {
                schusswertFreq = -1;
            }
           
            // Splits the clamped balance into two gains in [0,1] that add up to 1. For example, X
            // = 11.375 gives 0.5, so left 0.25 and right 0.75. A shot value of 5.45 gives a factor
            // of |-0.5| = 0.5, which makes them 0.125 and 0.375.
            float leftVolume = (float)(0.5 - vCalcLR * 0.5);
            float rightVolume = (float)(0.5 + vCalcLR * 0.5);
            
            LeftVolume = (float)(leftVolume * Math.Abs(schusswertFreq));
            RightVolume = (float)(rightVolume * Math.Abs(schusswertFreq));

            var calcFreq = (float)vCalcFreq;
            // Pitch is not clamped. With a FrequenceStep of 80, Y = 0 gives 22.75 * 80 = 1820, and
            // 1820 / 8 = 227.5, which the setter forwards as 228 Hz; Y = -22.75 gives 0 Hz.
            Frequence = calcFreq /8;   
        }

        /// <summary>
        /// Calc
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="referenzValue"></param>
        /// <param name="steigung"></param>
        /// <returns></returns>
        public double CalcValue(double channel, double referenzValue, double steigung)
        {
            // Returns 0 when channel equals referenzValue, and the sign shows which side of the
            // reference the input lies on.
            return ((channel - referenzValue) * steigung);
        }

        /// <summary>
        /// SetFrequence
        /// </summary>
        /// <param name="point"></param>
        public void SetFrequence(PointF point)
        {
            if (ShotSourceProvider.Shots != null)
            {
                // Picks the last entry of Shots that holds at least one shot whose Result is not
                // -1.
                var lastShot = ShotSourceProvider.Shots.LastOrDefault(n => n.Value.LastOrDefault(m => m.Result != -1) != null);
                // When nothing matches, LastOrDefault returns a default pair whose Value is null.
                if (lastShot.Value != null)
                {
                    var shot = lastShot.Value.LastOrDefault(n => n.Result != -1);
                    if (shot != null && shot.AnlagenShot != null && ConfigurationProvider.ActualConfig.IsAutomaticCorrection)
                    {
                        // Moves the point by the offset between the shot's AnlagenShot and its own
                        // coordinates; PointF is a struct, so only this local copy changes.
                        point.X += (float)(shot.AnlagenShot.X - shot.X);
                        point.Y += (float)(shot.AnlagenShot.Y - shot.Y);
                    }
                }
            }

            // Runs whether or not a correction was applied, including when Shots is null.
            CalcFrequence(point);
        }

        public void Dispose()
        {

        }
    }
    /// <summary>
    /// Stereo 16-bit sine source that NAudio pulls samples from. Its properties are read on every
    /// sample, so a change shows up in the samples written after it.
    /// </summary>
    class SineWaveOscillator : WaveProvider16
    {
        /// <summary>
        /// Kept between Read calls so that consecutive buffers join without a jump in phase.
        /// </summary>
        double phaseAngle = 0;

        public SineWaveOscillator(int sampleRate) : base(sampleRate, 2)
        {
        }

        public double Frequency { get; set; }
        public short Amplitude { get; set; }

        public float LeftVolume { get; set; }

        public float RightVolume { get; set; }

        public override int Read(short[] buffer, int offset, int sampleCount)
        {
            // Samples are interleaved, with even slots for left and odd slots for right, one frame
            // per pass. Each sample is volume * Amplitude * sin(phase), so a volume of 0.5 with
            // Amplitude 8192 peaks at 4096.
            for (int n = 0; n < sampleCount - 1; n += 2)
            {
                buffer[offset + n] = (short)(LeftVolume * Amplitude * Math.Sin(phaseAngle));
                buffer[offset + 1 + n] = (short)(RightVolume * Amplitude * Math.Sin(phaseAngle));

                // Advances by 2π·f/rate per frame, which is about 0.1425 rad for 1000 Hz at 44100,
                // and wraps past 2π to keep the angle small.
                phaseAngle += 2 * Math.PI * Frequency / WaveFormat.SampleRate;
                if (phaseAngle > 2 * Math.PI)
                    phaseAngle -= 2 * Math.PI;
            }
            return sampleCount;
        }
    }
}
