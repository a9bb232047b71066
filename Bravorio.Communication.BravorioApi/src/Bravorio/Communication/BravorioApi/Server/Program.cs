/*
 * Starts the SignalR host: it reads the listen URL from settings, swaps a localhost host name for
 * this machine's IP address, starts the OWIN app with Startup, and runs until Enter is pressed.
 */
using System;
using Microsoft.Owin.Hosting;
using Bravorio.Communication.BravorioApi.Contracts;
using Bravorio.Communication.BravorioApi.Server.Properties;

namespace Bravorio.Communication.BravorioApi.Server
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                //Initialize the API-Server
                var server = IxvoVio.GetInstance();

                string url = Settings.Default.IxvoVioUrl;
                if (url.ToLower().Contains("localhost"))
                {
                    url = url.ToLower().Replace("localhost", NetworkHelper.GetIpAddress(System.Net.Dns.GetHostName()).ToString());
                }
                using (WebApplication.Start<Startup>(url))
                {
                    Console.WriteLine("Server running on {0} ({1})", url, System.Net.Dns.GetHostName());
                    Console.ReadLine();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Console.ReadLine();
            }
        }
    }
}
