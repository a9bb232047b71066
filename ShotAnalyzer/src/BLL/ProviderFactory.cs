/*
 * Holds one shared instance of every provider the application uses, built on first access to
 * Instance. If Settings.Container is set at that moment, each provider is resolved from the
 * Autofac container. Otherwise each provider is constructed by hand in dependency order, and
 * earlier instances are passed into later constructors. LoggerProvider and ConfigurationProvider
 * are passed into nearly every hand-built provider. AudioProvider is the exception: it is created
 * lazily on its own first read. Dispose releases four of the providers.
 */
using System;
using Autofac;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.BLL.TargetSystem;
using IrosaCommunicationProvider = GALVATRA.ShotAnalyzer.BLL.TargetSystem.IrosaCommunicationProvider;
using ElridexProvider = GALVATRA.ShotAnalyzer.BLL.Provider.ElridexProvider;
using ElridexWifiLogProvider = GALVATRA.ShotAnalyzer.BLL.Elridex.ElridexWifiLogProvider;

namespace ShotAnalyzer.BLL
{
   public class ProviderFactory : IDisposable
   {
      #region private member
      /// <summary>
      /// Stays null until the first read of Instance. After that it holds the only instance this
      /// class creates.
      /// </summary>
      static ProviderFactory mInstance;
      /// <summary>
      /// Backing field for AudioProvider. It stays null until the getter first runs.
      /// </summary>
      private AudioProvider audioProvider;
      #endregion

      #region Properties
      /// <summary>
      /// The first read runs the private constructor and therefore InitProvider, so
      /// Settings.Container must be assigned before this point for the container path to be used.
      /// Changing the container afterwards has no effect on the existing instance. If construction
      /// throws, mInstance stays null and the next read tries again.
      /// </summary>
      public static ProviderFactory Instance => mInstance ?? (mInstance = new ProviderFactory());

      /// <summary>
      /// Every provider property has a public setter. Replacing one later changes only what this
      /// property returns: providers built in InitProvider already received the earlier instance
      /// through their constructors.
      /// </summary>
      public DisziplinProvider DisziplinProvider { get; set; }

      public SmallestCircleProvider SmallestCircleProvider { get; set; }

      public SnifferProvider SnifferProvider { get; set; }

      public SaveShotProvider SaveShotProvider { get; set; }

      public CalcProvider CalcProvider { get; set; }

      public FileProvider FileProvider { get; set; }

      public TrefferBildProvider TrefferBildProvider { get; set; }

      public ConfigurationProvider ConfigurationProvider { get; set; }

      public AnlagenProvider AnlagenProvider { get; set; }

      public ElridexProvider ElridexProvider { get; set; }

      public ShooterProvider ShooterProvider { get; set; }

      public ShotSourceProvider ShotSourceProvider { get; set; }

      public PrintProvider PrintProvider { get; set; }

      public TargetProvider TargetProvider { get; set; }

      public NetworkSettingProvider NetworkSettingProvider { get; set; }

      public PyramidGameProvider PyramidGameProvider { get; set; }

      public TennisGameProvider TennisGameProvider { get; set; }

      public FallDownGameProvider FallDownGameProvider { get; set; }

      public TenthsGameProvider TenthsGameProvider { get; set; }

      public LanguageProvider LanguageProvider { get; set; }

      public BuliGameProvider BuliGameProvider { get; set; }

      public UpdateProvider UpdateProvider { get; set; }

      public DiaryProvider DiaryProvider { get; set; }

      public LoggerProvider LoggerProvider { get; set; }

      public SoundProvider SoundProvider { get; set; }

      public PreviewProvider PreviewProvider { get; set; }

      public SensorProvider SensorProvider { get; set; }

      public ReachTargetGameProvider ReachTargetGameProvider { get; set; }

      public FinalGameProvider FinalGameProvider { get; set; }

      /// <summary>
      /// Not filled by InitProvider on either path and has no setter. The first get creates the
      /// instance with its parameterless constructor and caches it in audioProvider; later gets
      /// return that same object.
      /// </summary>
      public AudioProvider AudioProvider
      {
         get
         {
            if (audioProvider != null)
               return audioProvider;

            audioProvider = new AudioProvider();
            return audioProvider;
         }
      }

      public BravorioClubProvider BravorioClubProvider { get; set; }

      public BravorioApiProvider BravorioApiProvider { get; set; }

      public BravorioProvider BravorioProvider { get; set; }

      public FennozoEsaProvider FennozoEsaProvider { get; set; }

      public DisagProvider DisagProvider { get; set; }

      public MeytonProvider MeytonProvider { get; set; }

      public AnlagenWorker AnlagenWorker { get; set; }

      public ElridexComProvider ElridexComProvider { get; set; }

      public PipeProvider PipeProvider { get; set; }

      public IrosaCommunicationProvider IrosaCommunicationProvider { get; set; }

      public WebCamProvider WebCamProvider { get; set; }

      public ElridexExpertConfigurationProvider ElridexExpertConfigurationProvider { get; set; }

      public ElridexSnifferProvider ElridexSnifferProvider { get; set; }
      public ElridexUsbSnifferProvider ElridexUsbSnifferProvider { get; set; }
      public ElridexTap01SnifferProvider ElridexTap01SnifferProvider { get; set; }
      public ElridexW2Processor ElridexW2Processor { get; set; }

      public ElridexWifiLogProvider ElridexWifiLogProvider { get; set; }

      public InBandProvider InBandProvider { get; set; }

      public MegaLinkProvider MegaLinkProvider { get; set; }

      public SetaProvider SetaProvider { get; set; }
      #endregion


      #region Private Methods
      /// <summary>
      /// Fills every settable provider property, by one of two mutually exclusive paths. The choice
      /// depends only on whether Settings.Container is null when the factory is constructed.
      /// </summary>
      private void InitProvider()
      {
         if (Settings.Container != null)
         {  // Init by DI
            // Each type must be registered in the container; Autofac's Resolve throws for an
            // unregistered type. Whether two properties share an instance with each other's
            // dependencies depends on how each type was registered.
            DisziplinProvider = Settings.Container.Resolve<DisziplinProvider>();
            SmallestCircleProvider = Settings.Container.Resolve<SmallestCircleProvider>();
            SnifferProvider = Settings.Container.Resolve<SnifferProvider>();
            CalcProvider = Settings.Container.Resolve<CalcProvider>();
            FileProvider = Settings.Container.Resolve<FileProvider>();
            TrefferBildProvider = Settings.Container.Resolve<TrefferBildProvider>();
            ConfigurationProvider = Settings.Container.Resolve<ConfigurationProvider>();
            AnlagenProvider = Settings.Container.Resolve<AnlagenProvider>();
            ElridexProvider = Settings.Container.Resolve<ElridexProvider>();
            ShooterProvider = Settings.Container.Resolve<ShooterProvider>();
            ShotSourceProvider = Settings.Container.Resolve<ShotSourceProvider>();
            TargetProvider = Settings.Container.Resolve<TargetProvider>();
            PrintProvider = Settings.Container.Resolve<PrintProvider>();
            NetworkSettingProvider = Settings.Container.Resolve<NetworkSettingProvider>();
            PyramidGameProvider = Settings.Container.Resolve<PyramidGameProvider>();
            FallDownGameProvider = Settings.Container.Resolve<FallDownGameProvider>();
            TennisGameProvider = Settings.Container.Resolve<TennisGameProvider>();
            TenthsGameProvider = Settings.Container.Resolve<TenthsGameProvider>();
            LanguageProvider = Settings.Container.Resolve<LanguageProvider>();
            BuliGameProvider = Settings.Container.Resolve<BuliGameProvider>();
            UpdateProvider = Settings.Container.Resolve<UpdateProvider>();
            DiaryProvider = Settings.Container.Resolve<DiaryProvider>();
            LoggerProvider = Settings.Container.Resolve<LoggerProvider>();
            SoundProvider = Settings.Container.Resolve<SoundProvider>();
            PreviewProvider = Settings.Container.Resolve<PreviewProvider>();
            SensorProvider = Settings.Container.Resolve<SensorProvider>();
            ReachTargetGameProvider = Settings.Container.Resolve<ReachTargetGameProvider>();
            FinalGameProvider = Settings.Container.Resolve<FinalGameProvider>();
            FennozoEsaProvider = Settings.Container.Resolve<FennozoEsaProvider>();
            BravorioProvider = Settings.Container.Resolve<BravorioProvider>();
            BravorioApiProvider = Settings.Container.Resolve<BravorioApiProvider>();
            BravorioClubProvider = Settings.Container.Resolve<BravorioClubProvider>();
            SaveShotProvider = Settings.Container.Resolve<SaveShotProvider>();
            DisagProvider = Settings.Container.Resolve<DisagProvider>();
            AnlagenWorker = Settings.Container.Resolve<AnlagenWorker>();
            MeytonProvider = Settings.Container.Resolve<MeytonProvider>();
            ElridexComProvider = Settings.Container.Resolve<ElridexComProvider>();
            PipeProvider = Settings.Container.Resolve<PipeProvider>();
            IrosaCommunicationProvider = Settings.Container.Resolve<IrosaCommunicationProvider>();
            WebCamProvider = Settings.Container.Resolve<WebCamProvider>();
            ElridexExpertConfigurationProvider = Settings.Container.Resolve<ElridexExpertConfigurationProvider>();
            ElridexSnifferProvider = Settings.Container.Resolve<ElridexSnifferProvider>();
            ElridexUsbSnifferProvider = Settings.Container.Resolve<ElridexUsbSnifferProvider>();
            ElridexTap01SnifferProvider = Settings.Container.Resolve<ElridexTap01SnifferProvider>();
            ElridexW2Processor = Settings.Container.Resolve<ElridexW2Processor>();
            ElridexWifiLogProvider = Settings.Container.Resolve<ElridexWifiLogProvider>();
            InBandProvider = Settings.Container.Resolve<InBandProvider>();
            MegaLinkProvider = Settings.Container.Resolve<MegaLinkProvider>();
            SetaProvider = Settings.Container.Resolve<SetaProvider>();
            // Leaves before the hand-built path, so nothing below runs when a container exists.
            return;
         }

         // Init the old way without DI
         LoggerProvider = new LoggerProvider();
         // LoggerProvider, created just above, and ConfigurationProvider come first because almost
         // every constructor below takes both as its first two arguments.
         ConfigurationProvider = new ConfigurationProvider();
         // Built early because CalcProvider, MeytonProvider, SmallestCircleProvider,
         // ShotSourceProvider and several others take it.
         TargetProvider = new TargetProvider();
         // Must exist before ElridexComProvider, which takes it.
         PipeProvider = new PipeProvider();
         ElridexExpertConfigurationProvider = new ElridexExpertConfigurationProvider();
         ElridexW2Processor = new ElridexW2Processor();
         ElridexWifiLogProvider = new ElridexWifiLogProvider();
         // IrosaCommunicationProvider and WebCamProvider are needed later: AnlagenWorker takes the
         // first and ShotSourceProvider takes the second.
         IrosaCommunicationProvider = new IrosaCommunicationProvider(LoggerProvider, ConfigurationProvider);
         WebCamProvider = new WebCamProvider(LoggerProvider, ConfigurationProvider);

         ElridexComProvider = new ElridexComProvider(LoggerProvider, ConfigurationProvider, PipeProvider);
         LanguageProvider = new LanguageProvider(LoggerProvider, ConfigurationProvider);
         SnifferProvider = new SnifferProvider(LoggerProvider, ConfigurationProvider);
         ElridexProvider = new ElridexProvider(LoggerProvider, ConfigurationProvider);
         ShooterProvider = new ShooterProvider(LoggerProvider, ConfigurationProvider);
         SensorProvider = new SensorProvider(LoggerProvider, ConfigurationProvider);
         DiaryProvider = new DiaryProvider(LoggerProvider, ConfigurationProvider);
         ReachTargetGameProvider = new ReachTargetGameProvider(LoggerProvider, ConfigurationProvider);
         FinalGameProvider = new FinalGameProvider(LoggerProvider, ConfigurationProvider);
         FallDownGameProvider = new FallDownGameProvider(LoggerProvider, ConfigurationProvider);
         TenthsGameProvider = new TenthsGameProvider(LoggerProvider, ConfigurationProvider);
         BuliGameProvider = new BuliGameProvider(LoggerProvider, ConfigurationProvider);
         PyramidGameProvider = new PyramidGameProvider(LoggerProvider, ConfigurationProvider);
         NetworkSettingProvider = new NetworkSettingProvider(LoggerProvider, ConfigurationProvider);
         UpdateProvider = new UpdateProvider(LoggerProvider, ConfigurationProvider);
         PreviewProvider = new PreviewProvider(LoggerProvider, ConfigurationProvider);
         // Depends on TargetProvider. It must precede the Bravorio, FennozoEsa, Disag and Meyton
         // providers and every later provider that takes CalcProvider.
         CalcProvider = new CalcProvider(LoggerProvider, ConfigurationProvider, TargetProvider);
         BravorioProvider = new BravorioProvider(LoggerProvider, ConfigurationProvider, CalcProvider);
         BravorioApiProvider = new BravorioApiProvider(LoggerProvider, ConfigurationProvider, TargetProvider, CalcProvider);
         BravorioClubProvider = new BravorioClubProvider(LoggerProvider, ConfigurationProvider);
         FennozoEsaProvider = new FennozoEsaProvider(LoggerProvider, ConfigurationProvider, CalcProvider);
         DisagProvider = new DisagProvider(LoggerProvider, ConfigurationProvider, CalcProvider);
         // Takes SnifferProvider and CalcProvider, both already assigned above.
         MeytonProvider = new MeytonProvider(LoggerProvider, ConfigurationProvider, SnifferProvider, CalcProvider, TargetProvider);
         DisziplinProvider = new DisziplinProvider(LoggerProvider, ConfigurationProvider, LanguageProvider);
         SmallestCircleProvider = new SmallestCircleProvider(LoggerProvider, ConfigurationProvider, TargetProvider);
         // Needs SensorProvider, CalcProvider, WebCamProvider, TargetProvider and ShooterProvider
         // from above. It must exist before SaveShotProvider, SoundProvider, TennisGameProvider,
         // FileProvider and PrintProvider, which all take it.
         ShotSourceProvider = new ShotSourceProvider(LoggerProvider, ConfigurationProvider, SensorProvider, CalcProvider, WebCamProvider, TargetProvider, ShooterProvider);
         TrefferBildProvider = new TrefferBildProvider(LoggerProvider, ConfigurationProvider, CalcProvider, SmallestCircleProvider);
         // Must be built before FileProvider, which receives it.
         SaveShotProvider = new SaveShotProvider(LoggerProvider, ConfigurationProvider, TargetProvider, DiaryProvider, ShotSourceProvider, CalcProvider);
         SoundProvider = new SoundProvider(LoggerProvider, ConfigurationProvider, TargetProvider, CalcProvider, ShotSourceProvider);
         TennisGameProvider = new TennisGameProvider(LoggerProvider, ConfigurationProvider, ShotSourceProvider, TargetProvider, CalcProvider);
         FileProvider = new FileProvider(LoggerProvider, ConfigurationProvider, SaveShotProvider, ShotSourceProvider, DiaryProvider, CalcProvider, TargetProvider, LanguageProvider, ShooterProvider);
         // Relies on TrefferBildProvider, SmallestCircleProvider and DisziplinProvider already
         // being assigned, so it comes after all three.
         PrintProvider = new PrintProvider(LoggerProvider, ConfigurationProvider, LanguageProvider, ShotSourceProvider, TargetProvider, DiaryProvider, CalcProvider, TrefferBildProvider, SmallestCircleProvider, DisziplinProvider);
         // Collects the game, club, target-system and calculation providers into one worker. It
         // must exist before AnlagenProvider, the only provider here that takes it.
         AnlagenWorker = new AnlagenWorker(LoggerProvider, ConfigurationProvider, BuliGameProvider, TennisGameProvider, FinalGameProvider, DisagProvider, BravorioProvider, BravorioApiProvider, BravorioClubProvider, FennozoEsaProvider, PreviewProvider, MeytonProvider, IrosaCommunicationProvider, CalcProvider, TargetProvider,InBandProvider,MegaLinkProvider,SetaProvider);
         AnlagenProvider = new AnlagenProvider(LoggerProvider, ConfigurationProvider, AnlagenWorker);

         // These three sniffer providers take only logger and configuration, and no constructor
         // above receives them, so their place at the end does not affect the other providers.
         ElridexSnifferProvider = new ElridexSnifferProvider(LoggerProvider, ConfigurationProvider);
         ElridexUsbSnifferProvider = new ElridexUsbSnifferProvider(LoggerProvider, ConfigurationProvider);
         ElridexTap01SnifferProvider = new ElridexTap01SnifferProvider(LoggerProvider, ConfigurationProvider);
      }
      #endregion

      #region Constructor
      /// <summary>
      /// Private, so the only way to obtain a factory is Instance. All providers except
      /// AudioProvider are in place when the constructor returns.
      /// </summary>
      private ProviderFactory()
      {
         InitProvider();
      }
      #endregion

      #region IDisposable
      /// <summary>
      /// Runs the managed cleanup in Dispose(true), then tells the garbage collector that no
      /// finalization is needed for this object.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// With disposing false nothing is released. Only the four providers below are disposed; all
      /// other providers, including AudioProvider, are left as they are.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Each of these four properties must be non-null here. A null one, for example after
            // being set to null through its public setter, raises NullReferenceException and skips
            // the disposals after it.
            PrintProvider.Dispose();
            AnlagenProvider.Dispose();
            ElridexProvider.Dispose();
            SoundProvider.Dispose();
         }
      }
      #endregion
   }
}
