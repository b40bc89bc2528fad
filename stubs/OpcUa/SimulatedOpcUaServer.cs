// Stand-in for an OPC UA server (a vibration module, a CPU or a Simotion controller): an
// in-process address space per endpoint URL (node id text -> value) that tests fill and that
// the OpcUaClient stand-in reads, writes and browses. See README (stubs/).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaHelper
{
    public class SimulatedOpcUaServer
    {
        private static readonly ConcurrentDictionary<string, SimulatedOpcUaServer> servers = new ConcurrentDictionary<string, SimulatedOpcUaServer>();
        private readonly ConcurrentDictionary<string, object> nodes = new ConcurrentDictionary<string, object>();

        public string Url { get; private set; }

        /// <summary>Raised after a client wrote a node (node id, value): a test playing the device answers here.</summary>
        public event Action<string, object> Written;

        /// <summary>Starts (or returns) the server answering at the endpoint URL.</summary>
        public static SimulatedOpcUaServer Start(string url)
        {
            return servers.GetOrAdd(url, u => new SimulatedOpcUaServer { Url = u });
        }

        /// <summary>Stops the server at the URL: clients connected to it lose it.</summary>
        public static void Stop(string url)
        {
            servers.TryRemove(url, out _);
        }

        internal static SimulatedOpcUaServer Find(string url)
        {
            return url != null && servers.TryGetValue(url, out SimulatedOpcUaServer server) ? server : null;
        }

        internal bool Running
        {
            get { return Find(Url) == this; }
        }

        /// <summary>Creates the node or sets its value.</summary>
        public void Set(string nodeId, object value)
        {
            nodes[nodeId] = value;
        }

        /// <summary>The node's value, null when the node does not exist.</summary>
        public object Get(string nodeId)
        {
            return nodes.TryGetValue(nodeId, out object value) ? value : null;
        }

        internal bool TryWrite(string nodeId, object value)
        {
            if (!nodes.ContainsKey(nodeId))
            {
                return false;
            }
            nodes[nodeId] = value;
            Written?.Invoke(nodeId, value);
            return true;
        }

        /// <summary>
        /// Children of a node: node ids that continue the parent's text, cut after the next '/'
        /// (a folder) or whole (a variable), each once.
        /// </summary>
        internal List<string> Children(string parent)
        {
            List<string> children = new List<string>();
            foreach (string id in nodes.Keys.Where(k => k.StartsWith(parent) && k.Length > parent.Length).OrderBy(k => k))
            {
                int slash = id.IndexOf('/', parent.Length);
                string child = slash < 0 ? id : id.Substring(0, slash + 1);
                if (!children.Contains(child))
                {
                    children.Add(child);
                }
            }
            return children;
        }
    }
}
