/*
 * Exposes the IIxvoVio operations to SignalR clients by forwarding each call, after a console log
 * line, to the object returned by IxvoVio.GetInstance(). The connection's lifetime drives client
 * bookkeeping: it is registered with no name on connect, gets its name through Login, and is
 * removed on disconnect. SignalR creates a new hub instance for each call, so the hub itself keeps
 * no client state.
 */
using System;
using Microsoft.AspNet.SignalR;
using Bravorio.Communication.BravorioApi.Contracts;

namespace Bravorio.Communication.BravorioApi.Server.Hubs
{
    public class BravorioApiHub : Hub, IIxvoVio
    {
        /// <summary>
        /// Fetched again in every constructor run; because hub instances are short-lived, anything
        /// that must outlive one call has to be held by this object rather than by hub fields.
        /// </summary>
        private IxvoVio mIxvoVio;

        public BravorioApiHub()
        {
            mIxvoVio = IxvoVio.GetInstance();
        }
        #region IIxvoVio Members

        /// <summary>
        /// Expected after OnConnected has registered this connection with a null name;
        /// AddOrUpdateClient, keyed by the same ConnectionId, then attaches the name, and its
        /// result goes back only to the calling connection through the dynamic loginResponse client
        /// method.
        /// </summary>
        public void Login(string uniqueClientName)
        {
            Console.WriteLine("Login with ClientName: {0}", uniqueClientName);
            var result = mIxvoVio.AddOrUpdateClient(Context.ConnectionId, uniqueClientName);
            this.Clients.Caller.loginResponse(result);
        }

        public override System.Threading.Tasks.Task OnConnected()
        {
            // A null name stands for a connection that has not logged in yet; Login fills it in
            // later under the same ConnectionId.
            mIxvoVio.AddOrUpdateClient(this.Context.ConnectionId, null);
            return base.OnConnected();
        }

        public override System.Threading.Tasks.Task OnDisconnected()
        {
            // Uses the same ConnectionId key as OnConnected and Login, so the entry removed is the
            // one added for this connection.
            mIxvoVio.RemoveClient(Context.ConnectionId);
            return base.OnDisconnected();
        }

        public void SendBarcode(BravorioDevice device, string barcode)
        {
            Console.WriteLine("SendBarcode: {0}", barcode);
            mIxvoVio.SendBarcode(device, barcode);
        }

        public void SendDemoOnOff(BravorioDevice device, bool on = true)
        {
            Console.WriteLine("Demo {0}", on);
            mIxvoVio.SendDemoOnOff(device, on);
        }

        public void RequestDemoShot(BravorioDevice device)
        {
            Console.WriteLine("Requesting Demo Shot on Device: {0}", device);
            mIxvoVio.RequestDemoShot(device);
        }

        public void RequestIdle(BravorioDevice device)
        {
            Console.WriteLine("Requesting IdleMessage on Device: {0}", device);
            mIxvoVio.RequestIdle(device);
        }

        public void RecoveryFrom(BravorioDevice device, int sequenceNumber = 0)
        {
            Console.WriteLine("Requesting Recovery on Device: {0} From SeqNr: {1}", device,
                              sequenceNumber);
            mIxvoVio.RecoveryFrom(device, sequenceNumber);
        }

        public void ClearLog(BravorioDevice device)
        {
            Console.WriteLine("ClearingLogFromDevices");
            mIxvoVio.ClearLog(device);
        }

        public void SendShooterName(BravorioDevice device, string shooterName)
        {
            Console.WriteLine("Sending Shooter Name: {0} to: {1}", shooterName, device);
            mIxvoVio.SendShooterName(device, shooterName);
        }

        public void SendProgramName(BravorioDevice device, string practiceName)
        {
            Console.WriteLine("Sending Practice Name: {0} to: {1}", practiceName, device);
            mIxvoVio.SendProgramName(device, practiceName);
        }

        public void SendGenericCommand(BravorioDevice device, byte[] command)
        {
            Console.WriteLine("Sending Generic RCI {0}", command);
            mIxvoVio.SendGenericCommand(device, command);
        }

        public void ConfigureLonInterface(BravorioApiConstants.LonInterfaceConfiguration lonConfiguration)
        {
            Console.WriteLine("Configuring LonInterface: {0}", lonConfiguration);
            mIxvoVio.ConfigureLonInterface(lonConfiguration);
        }

        public void RequestConnectedDevices()
        {
            Console.WriteLine("Requesting connected Devices");
            mIxvoVio.RequestConnectedDevices();
        }
        #endregion
    }
}
