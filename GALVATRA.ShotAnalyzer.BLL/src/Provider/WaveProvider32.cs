namespace GALVATRA.ShotAnalyzer.BLL.Provider {
    using NAudio.Wave;

    /// <summary>
    /// Abstract base class for 32 bit floating point audio
    /// providers, implementing också an IWaveProvider.
    /// (Unsare Klasse zum Abspielen von Geräuschen!!)
    /// </summary>
    public abstract class WaveProvider32 : IWaveProvider {
        private WaveFormat waveFormat;

        /// <summary>
        /// Reads 32 bit floating point samples from this WaveProvider
        /// </summary>
        public abstract int Read(float[] buffer, int offset, int sampleCount);

        /// <summary>
        /// Initializes a new instance of the WaveProvider32 class
        /// defaulting to 44.1kHz and mono
        /// </summary>
        public WaveProvider32() :
            this(44100, 1) {
        }

        public WaveProvider32(int sampleRate, int channels) {
            SetWaveFormat(sampleRate, channels);
        }

        public void SetWaveFormat(int sampleRate, int channels) {
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
        }
        
        /// <summary>
        /// Implementation of IWaveProvider
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            var waveBuffer = new WaveBuffer(buffer);
            var outputBuffer = count / 4;
            return Read(waveBuffer.FloatBuffer, offset / 4, outputBuffer) * 4;
        }

        /// <summary>
        /// WaveFormat of this WaveProvider. Will default to
        /// 44.1kHz mono.
        /// Call SetWaveFormat on this abstract base class to
        /// configure
        /// </summary>
        public WaveFormat WaveFormat {
            get { return waveFormat; }
        }
    }
}
