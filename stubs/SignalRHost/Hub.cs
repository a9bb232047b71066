// Replaces the Owin/SignalR server host for 014: the hub classes (Hub, its Context and Clients,
// GlobalHost.ConnectionManager.GetHubContext<T>()) and the connections they push to. A client
// method called on Clients.Caller / Clients.All is queued as {H,M,A} for the connections'
// long polls (HubServer.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public class HubConfiguration
    {
        /// <summary>Answers requests from other origins (browser clients) with CORS headers.</summary>
        public bool EnableCrossDomain { get; set; }
    }

    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public HubConnectionContext Clients { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }

        public virtual Task OnDisconnected()
        {
            return Task.FromResult(0);
        }
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }

    public class HubConnectionContext
    {
        internal HubConnectionContext(string hubName, string callerId)
        {
            ConnectionManager connections = GlobalHost.ConnectionManager;
            All = new ClientProxy(hubName, () => connections.Of(hubName));
            if (callerId != null)
            {
                Caller = new ClientProxy(hubName, () => connections.Of(hubName).Where(c => c.Id == callerId));
            }
        }

        /// <summary>Every connection of this hub.</summary>
        public dynamic All { get; private set; }

        /// <summary>The connection whose call runs (null outside a hub call).</summary>
        public dynamic Caller { get; private set; }
    }

    public interface IHubContext
    {
        HubConnectionContext Clients { get; }
    }

    public static class GlobalHost
    {
        private static readonly ConnectionManager sConnectionManager = new ConnectionManager();

        public static ConnectionManager ConnectionManager
        {
            get { return sConnectionManager; }
        }
    }

    public class ConnectionManager
    {
        /// <summary>A connection that has not polled for this long is dropped (OnDisconnected).</summary>
        internal static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);

        private readonly ConcurrentDictionary<string, ClientConnection> mConnections = new ConcurrentDictionary<string, ClientConnection>();
        private readonly Timer mSweep;

        internal ConnectionManager()
        {
            mSweep = new Timer(_ => Sweep(), null, 5000, 5000);
        }

        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(new HubConnectionContext(typeof(T).Name, null));
        }

        internal IEnumerable<ClientConnection> Of(string hubName)
        {
            return mConnections.Values.Where(c => c.Hubs.Any(h => h.Name == hubName));
        }

        internal ClientConnection Find(string id)
        {
            ClientConnection connection;
            if (id == null || !mConnections.TryGetValue(id, out connection))
            {
                throw new InvalidOperationException("Unknown connection token.");
            }
            return connection;
        }

        internal async Task Add(ClientConnection connection)
        {
            mConnections[connection.Id] = connection;
            foreach (Type hub in connection.Hubs)
            {
                await Activate(hub, connection).OnConnected();
            }
        }

        internal async Task Remove(string id)
        {
            ClientConnection connection;
            if (id != null && mConnections.TryRemove(id, out connection))
            {
                connection.Close();
                foreach (Type hub in connection.Hubs)
                {
                    await Activate(hub, connection).OnDisconnected();
                }
            }
        }

        internal static Hub Activate(Type hubType, ClientConnection connection)
        {
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(connection.Id);
            hub.Clients = new HubConnectionContext(hubType.Name, connection.Id);
            return hub;
        }

        private void Sweep()
        {
            foreach (ClientConnection connection in mConnections.Values.Where(c => c.IsGone).ToList())
            {
                Remove(connection.Id).ContinueWith(t => Console.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private class HubContext : IHubContext
        {
            public HubContext(HubConnectionContext clients)
            {
                Clients = clients;
            }

            public HubConnectionContext Clients { get; private set; }
        }
    }

    /// <summary>One client connection: its hubs and the messages queued for its polls, numbered;
    /// a poll carrying messageId N acknowledges the messages up to N.</summary>
    internal class ClientConnection
    {
        private readonly List<KeyValuePair<long, string>> mPending = new List<KeyValuePair<long, string>>();
        private long mLastId;
        private TaskCompletionSource<bool> mArrived;
        private int mPolls;
        private DateTime mLastSeen = DateTime.UtcNow;

        public ClientConnection(string id, IList<Type> hubs)
        {
            Id = id;
            Hubs = hubs;
        }

        public string Id { get; private set; }

        public IList<Type> Hubs { get; private set; }

        public bool IsGone
        {
            get { lock (mPending) return mPolls == 0 && DateTime.UtcNow - mLastSeen > ConnectionManager.DisconnectTimeout; }
        }

        public void Enqueue(string message)
        {
            lock (mPending)
            {
                mPending.Add(new KeyValuePair<long, string>(++mLastId, message));
                mArrived?.TrySetResult(true);
            }
        }

        public void Close()
        {
            lock (mPending) mArrived?.TrySetResult(false);
        }

        /// <summary>Waits up to the timeout for messages after messageId and answers {"C":last id,"M":[...]}.</summary>
        public async Task<string> Poll(long acknowledged, TimeSpan timeout, bool initialize)
        {
            Task<bool> arrived = null;
            lock (mPending)
            {
                mPolls++;
                mPending.RemoveAll(m => m.Key <= acknowledged);
                if (mPending.Count == 0 && timeout > TimeSpan.Zero)
                {
                    // a newer poll of the same connection ends the older one
                    mArrived?.TrySetResult(false);
                    mArrived = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    arrived = mArrived.Task;
                }
            }
            if (arrived != null)
            {
                await Task.WhenAny(arrived, Task.Delay(timeout));
            }
            lock (mPending)
            {
                mPolls--;
                mLastSeen = DateTime.UtcNow;
                return "{\"C\":\"" + mLastId + "\"" + (initialize ? ",\"S\":1" : "") + ",\"M\":[" + string.Join(",", mPending.Select(m => m.Value)) + "]}";
            }
        }
    }

    /// <summary>Clients.All / Clients.Caller: any method called on it is queued as a client call.</summary>
    internal class ClientProxy : DynamicObject
    {
        private readonly string mHubName;
        private readonly Func<IEnumerable<ClientConnection>> mTargets;

        public ClientProxy(string hubName, Func<IEnumerable<ClientConnection>> targets)
        {
            mHubName = hubName;
            mTargets = targets;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var message = new JObject
            {
                ["H"] = mHubName,
                ["M"] = binder.Name,
                ["A"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a, HubServer.Json)))
            };
            string text = message.ToString(Formatting.None);
            foreach (ClientConnection connection in mTargets())
            {
                connection.Enqueue(text);
            }
            result = Task.FromResult(0);
            return true;
        }
    }
}
