/*
 * OWIN startup used by Program: it maps the SignalR hubs with cross-domain requests enabled, so
 * browser pages from other origins can connect.
 */
using System;
using Microsoft.AspNet.SignalR;
using Owin;

namespace Bravorio.Communication.BravorioApi.Server
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            app.MapHubs(new HubConfiguration { EnableCrossDomain = true });
        }
    }
}
