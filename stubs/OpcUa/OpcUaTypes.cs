// Stand-in for the Opc.Ua types that the programs use (NodeId, DataValue, ReferenceDescription):
// the OPC UA stack is not served here. Called members only; see README (stubs/).
namespace Opc.Ua
{
    /// <summary>Node id in its text form, e.g. "ns=2;s=General.CurrentSpeed".</summary>
    public class NodeId
    {
        private readonly string text;

        public NodeId(string text)
        {
            this.text = text ?? "";
        }

        public static implicit operator NodeId(string text)
        {
            return new NodeId(text);
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>Value read from a node; null when the node is unknown to the server.</summary>
    public class DataValue
    {
        public DataValue(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        /// <summary>The value's text ("" for no value), as the callers convert it.</summary>
        public override string ToString()
        {
            return System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }
    }

    /// <summary>A child found by browsing a node.</summary>
    public class ReferenceDescription
    {
        private readonly string displayName;

        public ReferenceDescription(string displayName)
        {
            this.displayName = displayName;
        }

        public override string ToString()
        {
            return displayName;
        }
    }
}
