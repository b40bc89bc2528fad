// Stand-in for OpcUaHelper's OpcUaClient: the OPC UA client library is not served here. It talks
// to the SimulatedOpcUaServer at the endpoint URL; called members only. See README (stubs/).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Opc.Ua;

namespace OpcUaHelper
{
    public class OpcUaClient
    {
        private SimulatedOpcUaServer server;

        public bool Connected { get; private set; }

        /// <summary>Connects to the endpoint; the task fails when no server answers there.</summary>
        public Task ConnectServer(string serverUrl)
        {
            SimulatedOpcUaServer found = SimulatedOpcUaServer.Find(serverUrl);
            if (found == null)
            {
                Connected = false;
                return Task.FromException(new InvalidOperationException("No OPC UA server answers at " + serverUrl));
            }
            server = found;
            Connected = true;
            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            server = null;
            Connected = false;
        }

        /// <summary>One value per node, in order; an unknown node gives a value of null.</summary>
        public List<DataValue> ReadNodes(NodeId[] nodeIds)
        {
            SimulatedOpcUaServer s = Session();
            List<DataValue> values = new List<DataValue>();
            foreach (NodeId nodeId in nodeIds)
            {
                values.Add(new DataValue(s.Get(nodeId.ToString())));
            }
            return values;
        }

        /// <summary>Writes each value to its node; false when a node does not exist.</summary>
        public bool WriteNodes(string[] tags, object[] values)
        {
            SimulatedOpcUaServer s = Session();
            bool ok = true;
            for (int i = 0; i < tags.Length; i++)
            {
                ok &= s.TryWrite(tags[i], values[i]);
            }
            return ok;
        }

        /// <summary>The children of a node, each shown by its path without the namespace part.</summary>
        public ReferenceDescription[] BrowseNodeReference(string tag)
        {
            SimulatedOpcUaServer s = Session();
            List<ReferenceDescription> references = new List<ReferenceDescription>();
            foreach (string child in s.Children(tag))
            {
                int start = child.IndexOf(";s=", StringComparison.Ordinal);
                references.Add(new ReferenceDescription(start < 0 ? child : child.Substring(start + 3)));
            }
            return references.ToArray();
        }

        private SimulatedOpcUaServer Session()
        {
            if (!Connected || server == null || !server.Running)
            {
                Connected = false;
                throw new InvalidOperationException("OPC UA session is not connected");
            }
            return server;
        }
    }
}
