using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Autofac;
using GALVATRA.ShotAnalyzer.BLL.Provider;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class UpdateProviderTests
    {
        // CheckUpdate compares update.txt with the file version of the program, the entry assembly, which
        // xunit's AppDomain lacks: the check runs in an AppDomain that first ran an empty program of the
        // version ShotAnalyzer.exe has, 1.0.0.0.
        [Fact]
        public void CheckUpdateReportsOnlyAHigherFourPartVersion()
        {
            string dir = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
            var domain = AppDomain.CreateDomain("ShotAnalyzer", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(WriteProgram(dir, "1.0.0.0"));
                Assert.Equal(true, Check(domain, "1.0.0.1"));
                Assert.Equal(false, Check(domain, "1.0.0.0"));
                // not four parts: no update, though its first part is higher
                Assert.Equal(false, Check(domain, "2.0.0.0.0"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        private static object Check(AppDomain domain, string updateTxt)
        {
            domain.SetData("update.txt", updateTxt);
            domain.DoCallBack(CheckUpdate);
            return domain.GetData("HasNewVersion");
        }

        // As MainWindow's Window_Loaded: HasNewVersion is attached, then CheckUpdate() downloads update.txt
        // from the setting UpdateAddress (App.config: this listener).
        private static void CheckUpdate()
        {
            var domain = AppDomain.CurrentDomain;
            var builder = new ContainerBuilder();
            Bootstrap.Configure(builder);
            using (var container = builder.Build())
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(ConfigurationManager.AppSettings["UpdateAddress"]);
                listener.Start();
                var results = new BlockingCollection<bool>();
                var update = container.Resolve<UpdateProvider>();
                update.HasNewVersion += (s, e) => results.Add(e);
                update.CheckUpdate();
                var request = listener.GetContextAsync();
                if (request.Wait(10000))
                {
                    byte[] body = Encoding.ASCII.GetBytes(domain.GetData("update.txt") + "\n");
                    if (request.Result.Request.Url.AbsolutePath == "/download/update.txt")
                        request.Result.Response.OutputStream.Write(body, 0, body.Length);
                    request.Result.Response.Close();
                }
                domain.SetData("HasNewVersion", results.TryTake(out bool result, 10000) ? (object)result : null);
            }
        }

        private static string WriteProgram(string dir, string fileVersion)
        {
            Directory.CreateDirectory(dir);
            var program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ShotAnalyzer"), AssemblyBuilderAccess.Save, dir);
            program.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
            var type = program.DefineDynamicModule("ShotAnalyzer", "ShotAnalyzer.exe").DefineType("Program");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            program.SetEntryPoint(main);
            program.Save("ShotAnalyzer.exe");
            return Path.Combine(dir, "ShotAnalyzer.exe");
        }
    }
}
