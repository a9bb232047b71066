/*
 * Command-line entry point that converts one source recording into an output file. Main builds the
 * Autofac container first, and Convert relies on it being stored in the static Container field.
 * Convert parses the /f: and /o: switches, checks them, runs ElridexConverter, then passes the
 * traces, the shooter and the target type held by TargetProvider to SaveShotProvider. Exit codes:
 * -1 for no arguments, -33 for a missing or nonexistent source, -34 for a missing output name, and
 * 0 after saving.
 */
namespace GALVATRA.ShotAnalyzer.ElridexConverter
{
    using Autofac;
    using BLL;
    using BLL.Provider;
    using System;
    using System.IO;
    using System.Linq;

    class Program
    {
        /// <summary>
        /// Null until RegisterAutofacComponents assigns it, so every Resolve call in Convert
        /// depends on Main registering first.
        /// </summary>
        private static IContainer Container;

        static void Main(string[] args)
        {
            RegisterAutofacComponents();
            Convert(args);
        }

        /// <summary>
        /// ElridexConverter is registered as a single instance, so the target provider it writes to
        /// can later be resolved in Convert.
        /// </summary>
        static void RegisterAutofacComponents()
        {
            ContainerBuilder builder = new ContainerBuilder();
            Bootstrap.Configure(builder);

            builder.RegisterType<ElridexConverter>().SingleInstance();


            Container = builder.Build();
        }

        private static void Convert(string[] args)
        {
            if (args == null || !args.Any())
            {
                Console.WriteLine("Missing parameters!\n\n Params:\n\n/f => source filename e.g. /f:Shooter.elridex\n/o => output filename e.g. /o:Converted.dsp");
                Environment.ExitCode = -1;
                return;
            }

            string sourceFilename = string.Empty;
            string outputFilename = string.Empty;

            foreach (string p in args)
            {
                // Only the first colon is treated as the separator, and the value is taken from
                // character 3 onward, so it can itself contain colons. For /f:C:\a.elridex that
                // gives C:\a.elridex. When a switch is repeated, the last one given wins.
                string[] param = p.Split(new string[] { ":" }, StringSplitOptions.None);

                // An argument with no colon is skipped, and a switch other than /f or /o matches
                // no case and is ignored.
                if (param.Length >= 2)
                {
                    string s = param[0];

                    if (s != null)
                    {
                        switch (s)
                        {
                            case "/f":
                                sourceFilename = p.Substring(3, p.Length - 3);
                                break;

                            case "/o":
                                outputFilename = p.Substring(3, p.Length - 3);
                                break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(sourceFilename) || !File.Exists(sourceFilename))
            {
                Console.WriteLine("Source file is missing!\n\n Params:\n\n/f => source filename e.g. /f:Shooter.elridex\n/o => output filename e.g. /o:Converted.dsp");
                Environment.ExitCode = -33;
                return;
            }

            if (string.IsNullOrEmpty(outputFilename))
            {
                Console.WriteLine("Ouput file is missing!\n\n Params:\n\n/f => source filename e.g. /f:Shooter.elridex\n/o => output filename e.g. /o:Converted.dsp");
                Environment.ExitCode = -34;
                return;
            }

            var s2Convert = Container.Resolve<ElridexConverter>();
            // The return code is not checked here. Convert loads the plug-in again and returns an
            // empty dictionary on failure, so Save still runs, just with no shots.
            s2Convert.LoadElridexReference();
            var shooter = new BE.Shooter();

            var result = s2Convert.Convert(sourceFilename, ref shooter);

            // Convert wrote the target type into the TargetProvider it was constructed with. This
            // reads that value only if the container hands back the same instance here.
            var targetProvider = Container.Resolve<TargetProvider>();

            var saveProvider = Container.Resolve<SaveShotProvider>();
            saveProvider.NoElridex = false;
            saveProvider.TargetTyp = targetProvider.ActualTargetType;

            // Any existing output file is removed before Save writes the new one.
            if (File.Exists(outputFilename))
            {
                File.Delete(outputFilename);
            }

            saveProvider.Save(outputFilename, result, shooter, false, null, null, null);

            // Exit code 0 is set only after Save has returned.
            Environment.ExitCode = 0;
            Console.WriteLine("Succesful.");
        }
    }
}
