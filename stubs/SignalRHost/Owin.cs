// Replaces the Owin/SignalR server host for 014: the Owin app builder, MapHubs and
// Microsoft.Owin.Hosting's WebApplication.Start, which here serve the mapped hubs over
// System.Net.HttpListener (see HubServer.cs).
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.AspNet.SignalR;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class OwinExtensions
    {
        /// <summary>Serves every hub class of the loaded assemblies under /signalr.</summary>
        public static IAppBuilder MapHubs(this IAppBuilder builder, HubConfiguration configuration)
        {
            builder.Properties[HubServer.PropertyKey] = new HubServer(configuration);
            return builder;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApplication
    {
        /// <summary>Runs TStartup.Configuration(IAppBuilder) and listens on the url (e.g. http://127.0.0.1:8081)
        /// until the returned object is disposed.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            try
            {
                typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            ((HubServer)app.Properties[HubServer.PropertyKey]).Serve(listener);
            return new Host(listener);
        }

        private class AppBuilder : IAppBuilder
        {
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        }

        private class Host : IDisposable
        {
            private readonly HttpListener mListener;

            public Host(HttpListener listener)
            {
                mListener = listener;
            }

            public void Dispose()
            {
                mListener.Close();
            }
        }
    }
}
