// Stand-in for Microsoft.AspNet.SignalR.Core (Hub, GlobalHost.ConnectionManager, MapSignalR): the package is not served here
// with its dependencies. Hub contexts keep an in-process list of connected receivers; a call on Clients.All is delivered to
// each of them (the web host here has no WebSocket/long-polling transport, so only in-process receivers connect).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using Owin;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>Base class of a hub.</summary>
    public abstract class Hub : IDisposable
    {
        public IHubConnectionContext<dynamic> Clients { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    /// <summary>A hub method call sent to the clients.</summary>
    public class HubInvocation
    {
        public string Hub { get; set; }
        public string Method { get; set; }
        public object[] Args { get; set; }
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HubConnectionManager();
    }

    class HubConnectionManager : IConnectionManager
    {
        readonly ConcurrentDictionary<string, HubContext> _contexts = new ConcurrentDictionary<string, HubContext>();

        public IHubContext GetHubContext<T>() where T : Hub => _contexts.GetOrAdd(typeof(T).Name, n => new HubContext(n));
    }

    /// <summary>The connections of one hub.</summary>
    public class HubContext : IHubContext, IHubConnectionContext<object>
    {
        readonly List<Action<HubInvocation>> _receivers = new List<Action<HubInvocation>>();

        public string HubName { get; }

        public HubContext(string hubName)
        {
            HubName = hubName;
        }

        public IHubConnectionContext<dynamic> Clients => (IHubConnectionContext<dynamic>)(IHubConnectionContext<object>)this;

        public object All => new ClientProxy(this);

        /// <summary>Connects a receiver; it gets every call made on Clients.All.</summary>
        public IDisposable Connect(Action<HubInvocation> receiver)
        {
            lock (_receivers) _receivers.Add(receiver);
            return new Disconnect(() => { lock (_receivers) _receivers.Remove(receiver); });
        }

        internal void Send(string method, object[] args)
        {
            Action<HubInvocation>[] receivers;
            lock (_receivers) receivers = _receivers.ToArray();
            foreach (var r in receivers)
                r(new HubInvocation { Hub = HubName, Method = method, Args = args });
        }

        class Disconnect : IDisposable
        {
            readonly Action _a;
            public Disconnect(Action a) { _a = a; }
            public void Dispose() => _a();
        }
    }

    class ClientProxy : DynamicObject
    {
        readonly HubContext _context;

        public ClientProxy(HubContext context)
        {
            _context = context;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            _context.Send(binder.Name, args);
            result = null;
            return true;
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        /// <summary>Marks the hubs as mapped at /signalr; hub contexts are reached through GlobalHost.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            builder.Properties["signalr.path"] = "/signalr";
            return builder;
        }
    }
}
