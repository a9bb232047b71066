/*
 * Keeps a single factory for the process, which creates one instance of each provider and hands
 * each out through a read-only property. Every caller that goes through Instance therefore shares
 * the same provider objects and their state. The first read of Instance builds the factory, and
 * its constructor creates every provider at once, so no property returns null after that. Dispose
 * releases only the print, Anlagen, Elridex and sound providers, and the factory can still be
 * reached through Instance afterwards.
 */
using System;

namespace ShotAnalyzer.BLL
{
    public class ProviderFactory : IDisposable
    {
        #region singelton

        /// <summary>
        /// Set only by the Instance getter; Dispose doesn't clear it, so Instance keeps returning
        /// the same factory afterwards.
        /// </summary>
        private static ProviderFactory mInstance;
        /// <summary>
        /// Each provider field is filled once in InitProvider and never reassigned in this class.
        /// </summary>
        private FileProvider mFileProvider;
        private TrefferBildProvider mTrefferBild;
        private ConfigurationProvider mConfigurationProvider;
        private AnlagenProvider mAnlagenProvider;
        private ElridexProvider mElridexProvider;
        private ShooterProvider mShooterPrivider;
        private ShotSourceProvider mShotSourceProvider;
        private PrintProvider mPrintProvider;
        private TargetProvider _mTargetProvider;
        private NetworkSettingProvider mNetworkSettingProvider;
        private PyramidGameProvider mPyramidGameProvider;
        private TennisGameProvider mTennisGameProvider;
        private FallDownGameProvider mFallDownGameProvider;
        private TenthsGameProvider mTenthsGameProvider;
        private LanguageProvider mLanguageProvider;
        private BuliGameProvider mBuliGameProvider;
        private UpdateProvider mUpdateProvider;
        private DiaryProvider mDiaryProvider;
        private UploadPointProvider mUploadPointProvider;
        private LoggerProvider mLoggerProvider;
        private SoundProvider mSoundProvider;
        private RoslynProvider mRoslynProvider;
        private OnlineFeedBackProvider mOnlineFeedBackProvider;
        private WirelessFTProvider mWirelessFtProvider;
        private TelnetProvider mTelnetProvider;
        private PreviewProvider mPreviewProvider;
        private ElridexMXProvider mElridexMXProvider;

        /// <summary>
        /// Private, so Instance is the only way to get a factory; all providers exist once this
        /// returns.
        /// </summary>
        private ProviderFactory()
        {
            InitProvider();
        }

        public static ProviderFactory Instance
        {
            get
            {
                // If a provider constructor throws, the exception leaves this getter with
                // mInstance still null, so the next read tries to build the factory again.
                if (mInstance == null)
                {
                    mInstance = new ProviderFactory();
                }

                return mInstance;
            }
        }

        private void InitProvider()
        {
            // Providers are created one after another in this order, each with no arguments, so
            // none receives another provider from the factory.
            mLoggerProvider = new LoggerProvider();
            mFileProvider = new FileProvider();
            mTrefferBild = new TrefferBildProvider();
            mConfigurationProvider = new ConfigurationProvider();
            mAnlagenProvider = new AnlagenProvider();
            // Created with ElridexUsings null, so LoadElridexUsing or a direct assignment must
            // happen before its Register or CleanOldEntries is called.
            mElridexProvider = new ElridexProvider();
            mShooterPrivider = new ShooterProvider();
            mShotSourceProvider = new ShotSourceProvider();
            mPrintProvider = new PrintProvider();
            _mTargetProvider = new TargetProvider();
            mNetworkSettingProvider = new NetworkSettingProvider();
            mPyramidGameProvider = new PyramidGameProvider();
            mTennisGameProvider = new TennisGameProvider();
            mFallDownGameProvider = new FallDownGameProvider();
            mTenthsGameProvider = new TenthsGameProvider();
            mLanguageProvider = new LanguageProvider();
            mBuliGameProvider = new BuliGameProvider();
            mUpdateProvider = new UpdateProvider();
            mDiaryProvider = new DiaryProvider();
            mUploadPointProvider = new UploadPointProvider();
            mSoundProvider = new SoundProvider();
            mRoslynProvider = new RoslynProvider();
            mOnlineFeedBackProvider = new OnlineFeedBackProvider();
            mWirelessFtProvider = new WirelessFTProvider();
            mTelnetProvider = new TelnetProvider();
            mPreviewProvider = new PreviewProvider();
            // Created last; once this returns, the constructor is done and Instance can hand out
            // the factory.
            mElridexMXProvider = new ElridexMXProvider();
        }

        #endregion

        #region properties

        /// <summary>
        /// Each property below returns the field filled by InitProvider and has no setter, so
        /// callers can't replace a provider.
        /// </summary>
        public FileProvider FileProvider
        {
            get
            {
                return mFileProvider;
            }
        }

        public TrefferBildProvider TrefferBildProvider
        {
            get
            {
                return mTrefferBild;
            }
        }

        public ConfigurationProvider ConfigurationProvider
        {
            get
            {
                return mConfigurationProvider;
            }
        }

        public AnlagenProvider AnlagenProvider
        {
            get
            {
                return mAnlagenProvider;
            }
        }

        /// <summary>
        /// Returns the single ElridexProvider, whose Elridex instance the factory's Dispose
        /// releases.
        /// </summary>
        public ElridexProvider ElridexProvider
        {
            get
            {
                return mElridexProvider;
            }
        }

        /// <summary>
        /// Returns the field mShooterPrivider, which InitProvider fills.
        /// </summary>
        public ShooterProvider ShooterProvider
        {
            get
            {
                return mShooterPrivider;
            }
        }

        public ShotSourceProvider ShotSourceProvider
        {
            get
            {
                return mShotSourceProvider;
            }
        }

        public PrintProvider PrintProvider
        {
            get
            {
                return mPrintProvider;
            }
        }

        public TargetProvider TargetProvider
        {
            get
            {
                return _mTargetProvider;
            }
        }
        public NetworkSettingProvider NetworkSettingProvider
        {
            get
            {
                return mNetworkSettingProvider;
            }
        }

        public PyramidGameProvider PyramidGameProvider
        {
            get
            {
                return mPyramidGameProvider;
            }
        }

        public TennisGameProvider TennisGameProvider
        {
            get
            {
                return mTennisGameProvider;
            }
        }

        public FallDownGameProvider FallDownGameProvider
        {
            get
            {
                return mFallDownGameProvider;
            }
        }

        public TenthsGameProvider TenthsGameProvider
        {
            get
            {
                return mTenthsGameProvider;
            }
        }

        public LanguageProvider LanguageProvider
        {
            get
            {
                return mLanguageProvider;
            }
        }

        public BuliGameProvider BuliGameProvider
        {
            get
            {
                return mBuliGameProvider;
            }
        }

        public UpdateProvider UpdateProvider
        {
            get
            {
                return mUpdateProvider;
            }
        }

        public DiaryProvider DiaryProvider
        {
            get
            {
                return mDiaryProvider;
            }
        }

        public UploadPointProvider UploadPointProvider
        {
            get
            {
                return mUploadPointProvider;
            }
        }

        /// <summary>
        /// The logger is the first provider created in InitProvider.
        /// </summary>
        public LoggerProvider LoggerProvider
        {
            get
            {
                return mLoggerProvider;
            }
        }

        public SoundProvider SoundProvider
        {
            get
            {
                return mSoundProvider;
            }
        }

        public RoslynProvider RoslynProvider
        {
            get
            {
                return mRoslynProvider;
            }
        }

        public OnlineFeedBackProvider OnlineFeedBackProvider
        {
            get
            {
                return mOnlineFeedBackProvider;
            }
        }

        public WirelessFTProvider WirelessFTProvider
        {
            get
            {
                return mWirelessFtProvider;
            }
        }

        public TelnetProvider TelnetProvider
        {
            get
            {
                return mTelnetProvider;
            }
        }

        public PreviewProvider PreviewProvider
        {
            get
            {
                return mPreviewProvider;
            }
        }

        public ElridexMXProvider ElridexMXProvider
        {
            get
            {
                return mElridexMXProvider;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Calls the overload with true, which releases the four disposable providers listed there.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is false nothing is released; the providers are reached only on the path
        /// from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only these four providers are disposed, in this order: print, Anlagen, Elridex,
                // sound; the other providers are left as they are.
                mPrintProvider.Dispose();
                mAnlagenProvider.Dispose();
                // For ElridexProvider this disposes its Elridex instance when one exists.
                mElridexProvider.Dispose();
                mSoundProvider.Dispose();
            }
        }
        #endregion
    }
}
