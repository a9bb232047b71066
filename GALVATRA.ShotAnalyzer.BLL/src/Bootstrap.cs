/*
 * Registers the business-layer providers, the Elridex helpers and the target-system providers with
 * an Autofac ContainerBuilder, each as a single shared instance. The caller passes in its builder,
 * calls Configure, and then builds the container; only after that can these types be resolved.
 * Because each type is registered as itself, Autofac fills their constructor parameters from these
 * same registrations when an instance is first resolved.
 */
using Autofac;
using GALVATRA.ShotAnalyzer.BLL.Provider;

namespace GALVATRA.ShotAnalyzer.BLL
{
    public static class Bootstrap
    {
        /// <summary>
        /// Adds registrations only and neither builds nor resolves anything, so for distinct types
        /// the order of the calls below does not set construction order; Autofac works that out
        /// from constructor dependencies at resolve time.
        /// </summary>
        public static void Configure(ContainerBuilder containerBuilder)
        {
            // SingleInstance gives one object per container, created on first resolve, so any
            // state a provider keeps is seen by every consumer; a per-dependency lifetime would
            // instead hand each consumer its own copy.
            containerBuilder.RegisterType<AudioProvider>().SingleInstance();
            containerBuilder.RegisterType<BuliGameProvider>().SingleInstance();
            containerBuilder.RegisterType<CalcProvider>().SingleInstance();
            containerBuilder.RegisterType<ConfigurationProvider>().SingleInstance();
            containerBuilder.RegisterType<DiaryProvider>().SingleInstance();
            containerBuilder.RegisterType<DisciplineProvider>().SingleInstance();
            containerBuilder.RegisterType<DisziplinProvider>().SingleInstance();
            containerBuilder.RegisterType<FallDownGameProvider>().SingleInstance();
            containerBuilder.RegisterType<FileProvider>().SingleInstance();
            containerBuilder.RegisterType<FinalGameProvider>().SingleInstance();
            containerBuilder.RegisterType<LanguageProvider>().SingleInstance();
            containerBuilder.RegisterType<LoggerProvider>().SingleInstance();
            containerBuilder.RegisterType<NetworkSettingProvider>().SingleInstance();
            containerBuilder.RegisterType<PreviewProvider>().SingleInstance();
            containerBuilder.RegisterType<PrintProvider>().SingleInstance();
            containerBuilder.RegisterType<PyramidGameProvider>().SingleInstance();
            containerBuilder.RegisterType<ReachTargetGameProvider>().SingleInstance();
            containerBuilder.RegisterType<SaveShotProvider>().SingleInstance();
            containerBuilder.RegisterType<ElridexProvider>().SingleInstance();
            containerBuilder.RegisterType<SensorProvider>().SingleInstance();
            containerBuilder.RegisterType<ShotSourceProvider>().SingleInstance();
            containerBuilder.RegisterType<ShooterProvider>().SingleInstance();
            containerBuilder.RegisterType<SmallestCircleProvider>().SingleInstance();
            containerBuilder.RegisterType<SnifferProvider>().SingleInstance();
            containerBuilder.RegisterType<Elridex.ElridexSnifferProvider>().SingleInstance();
            containerBuilder.RegisterType<SoundProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetProvider>().SingleInstance();
            containerBuilder.RegisterType<TennisGameProvider>().SingleInstance();
            containerBuilder.RegisterType<TenthsGameProvider>().SingleInstance();
            containerBuilder.RegisterType<TrefferBildProvider>().SingleInstance();
            containerBuilder.RegisterType<UpdateProvider>().SingleInstance();
            containerBuilder.RegisterType<ElridexComProvider>().SingleInstance();
            containerBuilder.RegisterType<PipeProvider>().SingleInstance();
            containerBuilder.RegisterType<WebCamProvider>().SingleInstance();
            containerBuilder.RegisterType<ElridexExpertConfigurationProvider>().SingleInstance();

            // These types sit in the Elridex namespace and need the Elridex prefix to resolve, since
            // only the Provider namespace is imported.
            containerBuilder.RegisterType<Elridex.ElridexSnifferProvider>().SingleInstance();
            containerBuilder.RegisterType<Elridex.ElridexUsbSnifferProvider>().SingleInstance();
            containerBuilder.RegisterType<Elridex.ElridexTap01SnifferProvider>().SingleInstance();
            containerBuilder.RegisterType<Elridex.ElridexW2Processor>().SingleInstance();
            containerBuilder.RegisterType<Elridex.ElridexWifiLogProvider>().SingleInstance();

            //TargetSystems: 
            containerBuilder.RegisterType<TargetSystem.AnlagenProvider>().SingleInstance();
            // No As<> call is made anywhere here, so each type is exposed only under its concrete
            // class; a consumer that asks for an interface these classes implement gets no match
            // from these registrations.
            containerBuilder.RegisterType<TargetSystem.AnlagenWorker>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.DisagProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.FennozoEsaProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.MeytonProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.BravorioProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.BravorioApiProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.BravorioClubProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.IrosaCommunicationProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.InBandProvider>().SingleInstance();
            containerBuilder.RegisterType<TargetSystem.MegaLinkProvider>().SingleInstance();
            // This is the last registration; any further target-system class needs its own line in
            // this method, or Autofac cannot resolve it or any type whose constructor depends on
            // it.
            containerBuilder.RegisterType<TargetSystem.SetaProvider>().SingleInstance();

        }
    }
}
