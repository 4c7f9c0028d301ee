// Stand-in for the host application's notification center and request center. Not the real host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CalroVex.Utils;

namespace TANotificationCenter
{
    public interface INotification
    {
        string name { get; }
    }

    public class Notification : INotification
    {
        public string name { get; set; }
        public Dictionary<string, string> info { get; set; }
        public object infoEx { get; set; }
    }

    public static class NotifyMsg
    {
        public static void addFacility(Dictionary<string, string> info, string facility, string typeName)
        {
            info["Facility"] = facility;
            info["Type"] = typeName;
        }

        /// <summary>Records the method <paramref name="depth"/> frames above the caller.</summary>
        public static void addStackFrameInfo(Dictionary<string, string> info, int depth)
        {
            var frame = new StackTrace().GetFrame(depth);
            var method = frame?.GetMethod();
            if (method != null)
                info["Source"] = method.DeclaringType?.Name + "." + method.Name;
        }
    }

    /// <summary>Observers by name, called on the posting thread.</summary>
    public class NotificationCenter
    {
        public static readonly NotificationCenter Manager = new NotificationCenter();

        class Observer { public int Session; public string Name; public Action<INotification> Handler; }

        readonly List<Observer> observers = new List<Observer>();
        readonly Dictionary<string, int> postCounts = new Dictionary<string, int>();

        public void addObserver(int sessionId, string name, Action<INotification> handler)
        {
            lock (observers) observers.Add(new Observer { Session = sessionId, Name = name, Handler = handler });
        }

        public void removeObservers(int sessionId)
        {
            lock (observers) observers.RemoveAll(o => o.Session == sessionId);
        }

        /// <summary>Posts to the observers of the name; a session id other than -1 reaches that session's only.</summary>
        public void post(string name, INotification note, int sessionId = -1)
        {
            Observer[] targets;
            lock (observers)
            {
                targets = observers.Where(o => o.Name == name && (sessionId == -1 || o.Session == sessionId)).ToArray();
                postCounts[name] = postCounts.TryGetValue(name, out int n) ? n + 1 : 1;
                Monitor.PulseAll(observers);
            }
            var msg = (note as Notification)?.info;
            HostLog.Write("notification " + name + (msg != null ? " " + string.Join(", ", msg.Select(kv => kv.Key + "=" + kv.Value)) : ""));
            foreach (var o in targets)
                o.Handler(note);
        }

        /// <summary>Blocks until the next post of that name.</summary>
        public void waitFor(string name)
        {
            lock (observers)
            {
                int start = postCounts.TryGetValue(name, out int n) ? n : 0;
                while ((postCounts.TryGetValue(name, out n) ? n : 0) == start)
                    Monitor.Wait(observers);
            }
        }
    }
}

namespace RequestCenter
{
    public interface IRequest
    {
        string Facility { get; }
        string Command { get; }
        Dictionary<string, string> Info { get; }
        Dictionary<string, object> InfoEx { get; }
    }

    public class Request : IRequest
    {
        public string Facility { get; set; }
        public string Command { get; set; }
        public Dictionary<string, string> Info { get; set; }
        public Dictionary<string, object> InfoEx { get; set; }
    }

    /// <summary>Requests are kept in memory and written to the host log.</summary>
    public class RequestCenter
    {
        public static readonly RequestCenter Manager = new RequestCenter();

        public readonly List<IRequest> Handled = new List<IRequest>();

        public void HandleRequest(IRequest request)
        {
            lock (Handled) Handled.Add(request);
            var parts = new List<string>();
            if (request.Info != null) parts.AddRange(request.Info.Select(kv => kv.Key + "=" + kv.Value));
            if (request.InfoEx != null) parts.AddRange(request.InfoEx.Select(kv => kv.Key + "=" + kv.Value));
            HostLog.Write("request " + request.Facility + "/" + request.Command + " " + string.Join(", ", parts));
        }
    }
}
