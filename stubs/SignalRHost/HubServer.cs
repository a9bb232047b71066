// Replaces the Owin/SignalR server host for 014: answers the SignalR 2 requests of
// Microsoft.AspNet.SignalR.Client under /signalr over HttpListener. negotiate offers no
// WebSockets; serverSentEvents is refused, so the client falls back to longPolling:
// connect, start, poll/reconnect (queued client calls), send (hub calls {H,M,A,I} answered
// {I,R} or {I,E}) and abort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    internal class HubServer
    {
        internal const string PropertyKey = "signalr.HubServer";
        internal static readonly JsonSerializer Json = JsonSerializer.CreateDefault();
        private const string BasePath = "/signalr/";
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(20);

        private readonly HubConfiguration mConfiguration;
        private readonly Dictionary<string, Type> mHubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public HubServer(HubConfiguration configuration)
        {
            mConfiguration = configuration ?? new HubConfiguration();
            // A hub derives from Hub, so only the assemblies that reference this one are looked
            // into (Mono cannot even test the types of others, such as those with WPF-typed fields).
            string host = typeof(Hub).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == host)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types.Where(t => t.IsPublic && !t.IsAbstract && typeof(Hub).IsAssignableFrom(t)))
                {
                    mHubs[type.Name] = type;
                }
            }
        }

        public async void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                Respond(context);
            }
        }

        private async void Respond(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                body = await Answer(context.Request);
                if (body == null)
                {
                    status = 404;
                    body = "";
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = e.Message;
            }
            try
            {
                string origin = context.Request.Headers["Origin"];
                if (mConfiguration.EnableCrossDomain && origin != null)
                {
                    context.Response.AddHeader("Access-Control-Allow-Origin", origin);
                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client has gone or the listener was closed
            }
        }

        private async Task<string> Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith(BasePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string action = path.Substring(BasePath.Length).TrimEnd('/').ToLowerInvariant();
            var query = request.QueryString;
            ConnectionManager connections = GlobalHost.ConnectionManager;

            if (action == "negotiate")
            {
                string id = Guid.NewGuid().ToString();
                return new JObject
                {
                    ["Url"] = BasePath.TrimEnd('/'),
                    ["ConnectionToken"] = id,
                    ["ConnectionId"] = id,
                    ["KeepAliveTimeout"] = null,
                    ["DisconnectTimeout"] = ConnectionManager.DisconnectTimeout.TotalSeconds,
                    ["ConnectionTimeout"] = PollTimeout.TotalSeconds,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5",
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0
                }.ToString(Formatting.None);
            }
            if (action == "ping")
            {
                return "{\"Response\":\"pong\"}";
            }
            if (query["transport"] != "longPolling")
            {
                return null; // webSockets and serverSentEvents are not served
            }

            string token = query["connectionToken"];
            long acknowledged;
            long.TryParse(query["messageId"], out acknowledged);
            switch (action)
            {
                case "connect":
                    var connection = new ClientConnection(token, HubsOf(query["connectionData"]));
                    await connections.Add(connection);
                    return await connection.Poll(acknowledged, TimeSpan.Zero, true);
                case "start":
                    connections.Find(token);
                    return "{\"Response\":\"started\"}";
                case "poll":
                case "reconnect":
                    return await connections.Find(token).Poll(acknowledged, PollTimeout, false);
                case "send":
                    return await Invoke(connections.Find(token), JObject.Parse(FormValue(request, "data")));
                case "abort":
                    await connections.Remove(token);
                    return "";
            }
            return null;
        }

        private IList<Type> HubsOf(string connectionData)
        {
            if (string.IsNullOrEmpty(connectionData))
            {
                return mHubs.Values.ToList();
            }
            var hubs = new List<Type>();
            foreach (JObject hub in JArray.Parse(connectionData))
            {
                string name = (string)(hub["Name"] ?? hub["name"]);
                Type type;
                if (!mHubs.TryGetValue(name, out type))
                {
                    throw new InvalidOperationException(string.Format("'{0}' Hub could not be resolved.", name));
                }
                hubs.Add(type);
            }
            return hubs;
        }

        private static string FormValue(HttpListenerRequest request, string name)
        {
            string form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                form = reader.ReadToEnd();
            }
            foreach (string pair in form.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && WebUtility.UrlDecode(pair.Substring(0, equals)) == name)
                {
                    return WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }
            throw new InvalidOperationException("No " + name + " in the request.");
        }

        /// <summary>Calls the hub method named by M (any case, taking A's count of arguments) on a new hub.</summary>
        private async Task<string> Invoke(ClientConnection connection, JObject invocation)
        {
            var answer = new JObject { ["I"] = invocation["I"] };
            try
            {
                string hubName = (string)invocation["H"];
                string methodName = (string)invocation["M"];
                JArray args = invocation["A"] as JArray ?? new JArray();
                Type hubType = connection.Hubs.FirstOrDefault(h => string.Equals(h.Name, hubName, StringComparison.OrdinalIgnoreCase));
                if (hubType == null)
                {
                    throw new InvalidOperationException(string.Format("'{0}' Hub could not be resolved.", hubName));
                }
                MethodInfo method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                    !m.IsSpecialName
                    && m.GetBaseDefinition().DeclaringType != typeof(Hub)
                    && m.GetBaseDefinition().DeclaringType != typeof(object)
                    && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase)
                    && args.Count <= m.GetParameters().Length
                    && args.Count >= m.GetParameters().Count(p => !p.IsOptional));
                if (method == null)
                {
                    throw new InvalidOperationException(string.Format("'{0}' method could not be resolved.", methodName));
                }
                object[] values = method.GetParameters()
                    .Select((p, i) => i < args.Count ? args[i].ToObject(p.ParameterType, Json) : p.DefaultValue)
                    .ToArray();
                object result;
                try
                {
                    result = method.Invoke(ConnectionManager.Activate(hubType, connection), values);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                var task = result as Task;
                if (task != null)
                {
                    await task;
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                }
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                {
                    answer["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, Json);
                }
            }
            catch (Exception e)
            {
                answer["E"] = e.Message;
            }
            return answer.ToString(Formatting.None);
        }
    }
}
