using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using Xunit;

namespace GALVATRA.ShotAnalyzer.BLL.Tests
{
    public class BootstrapTests
    {
        // The container the programs (012's App, the converter 010) build through Bootstrap.Configure:
        // each type it registers resolves with the providers it takes. Under Mono a type with a WPF
        // field cannot load (no PresentationCore): AudioProvider (its MediaPlayer).
        [Fact]
        public void ContainerResolvesEveryRegisteredType()
        {
            var builder = new ContainerBuilder();
            Bootstrap.Configure(builder);
            var failed = new SortedDictionary<string, string>();
            using (IContainer container = builder.Build())
            {
                foreach (Type type in container.ComponentRegistry.Registrations.SelectMany(n => n.Services).OfType<TypedService>()
                    .Select(n => n.ServiceType).Where(n => n.Assembly == typeof(Bootstrap).Assembly).Distinct())
                {
                    try
                    {
                        Assert.IsType(type, container.Resolve(type));
                    }
                    catch (Exception e)
                    {
                        while (e.InnerException != null)
                            e = e.InnerException;
                        failed[type.Name] = e.Message;
                    }
                }
            }

            if (Type.GetType("Mono.Runtime") == null)
                Assert.Empty(failed);
            else
            {
                Assert.Equal(new[] { "AudioProvider" }, failed.Keys);
                Assert.All(failed.Values, n => Assert.Contains("PresentationCore", n));
            }
        }
    }
}
