/*
 * Holds the processing graph: the node list and each edge stored twice, once under its output pin
 * and once under its input pin. Connect and ConnectFan add edges from pins or from nodes' default
 * "in" and "out" pins, RemoveNode drops a node with its edges, and the scheduler reads
 * OutgoingEdges to forward frames. A running-node counter, raised by AddNode and lowered by
 * NodeFinished and RemoveNode, lets Join block until every node is done. It can also warn about
 * miswired inputs, print itself and export Graphviz dot text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace VideoLib
{
    public class Topology
    {
        public Topology()
        {
            // Clear creates the node list and both edge maps, so a new topology starts with empty
            // collections.
            this.Clear();
        }

        #region Singleton

        /// <summary>
        /// Shared instance, created on first access.
        /// </summary>
        public static Topology MainInstance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// The explicit static constructor makes the instance get built when MainInstance is first
        /// read, not earlier.
        /// </summary>
        class Nested
        {
            static Nested()
            {
            }

            internal static readonly Topology instance = new Topology();
        }

        #endregion

        #region Public Members

        public List<INode> Nodes { get; protected set; }
        /// <summary>
        /// The two maps mirror each other: for every edge the input pin is in the output pin's list
        /// and the output pin is in the input pin's list.
        /// </summary>
        public Dictionary<InputPin, List<OutputPin>> IncomingEdges { get; protected set; }
        public Dictionary<OutputPin, List<InputPin>> OutgoingEdges { get; protected set; }
        private AutoResetEvent finished = new AutoResetEvent(false);
        /// <summary>
        /// Counts nodes not yet finished; Join waits for it to reach zero.
        /// </summary>
        private int runningNodes = 0;
        public AutoResetEvent Finished { get { return finished; } }

        #endregion

        #region Public Methods

        public void AddNode(INode node)
        {
            this.Nodes.Add(node);
            // Interlocked because other threads may call NodeFinished at the same time.
            Interlocked.Increment(ref this.runningNodes);
        }

        public void RemoveNode(INode node)
        {
            // The edges go from both ends, so no other node keeps a pin of the removed one.
            foreach (OutputPin pin in node.OutputPins.Values)
            {
                // Unconnected pins have no map entry, hence the checks before touching the lists.
                if (this.OutgoingEdges.ContainsKey(pin))
                    this.OutgoingEdges[pin].ForEach(inputPin => this.IncomingEdges[inputPin].Remove(pin));
                this.OutgoingEdges.Remove(pin);
            }
            foreach (InputPin pin in node.InputPins.Values)
            {
                if (this.IncomingEdges.ContainsKey(pin))
                    this.IncomingEdges[pin].ForEach(outputPin => this.OutgoingEdges[outputPin].Remove(pin));
                this.IncomingEdges.Remove(pin);
            }

            // A removed node no longer counts towards Join (inner nodes leave with Topology = null).
            if (this.Nodes.Remove(node) && node.Status != NodeStatus.Finished)
                Interlocked.Decrement(ref this.runningNodes);
        }

        public void Clear()
        {
            this.Nodes = new List<INode>();
            this.IncomingEdges = new Dictionary<InputPin, List<OutputPin>>();
            this.OutgoingEdges = new Dictionary<OutputPin, List<InputPin>>();
            // The collections are replaced, not emptied, so references taken earlier still see the
            // old contents.
            this.runningNodes = 0;
        }

        public void Connect(OutputPin outputPin, InputPin inputPin)
        {
            // Lists are created on demand, so unconnected pins stay absent from the maps, which
            // GetOutputPinStatus and CheckConnections rely on.
            if (!this.OutgoingEdges.ContainsKey(outputPin))
            {
                this.OutgoingEdges[outputPin] = new List<InputPin>();
            }
            if (!this.IncomingEdges.ContainsKey(inputPin))
            {
                this.IncomingEdges[inputPin] = new List<OutputPin>();
            }
            // Repeating a call records the edge twice, and CheckConnections then counts two
            // sources for the input pin.
            this.OutgoingEdges[outputPin].Add(inputPin);
            this.IncomingEdges[inputPin].Add(outputPin);
        }

        public INode Connect(params object[] nodeChain)
        {
            // No items returns null; a single item is returned as an INode, or null if it is a
            // pin.
            if (nodeChain.Length < 1)
            {
                return null;
            }
            if (nodeChain.Length < 2)
            {
                return nodeChain[0] as INode;
            }

            // Each neighbouring pair becomes one edge; e.g. Connect(a, b, c) wires a's out to b's
            // in and b's out to c's in, then returns c. Messages count parameters from 1, and an
            // error partway leaves earlier edges in place.
            for (int i = 0; i + 1 < nodeChain.Length; i++)
            {
                OutputPin outPin = GetAsOutputPin(nodeChain[i]);
                InputPin inPin = GetAsInputPin(nodeChain[i + 1]);

                if (outPin == null)
                {
                    throw new ArgumentException(string.Format(
                        "Could not find output pin of {0} (parameter {1}).",
                        nodeChain[i], i + 1));
                }
                if (inPin == null)
                {
                    throw new ArgumentException(string.Format(
                        "Could not find input pin of {0} (parameter {1}).",
                        nodeChain[i + 1], i + 2));
                }

                this.Connect(outPin, inPin);
            }
            return nodeChain[nodeChain.Length - 1] as INode;
        }

        public void ConnectFan(params object[] nodeChain)
        {
            // One item or none adds nothing.
            if (nodeChain.Length < 2)
            {
                return;
            }

            OutputPin outPin = GetAsOutputPin(nodeChain[0]);
            if (outPin == null)
            {
                throw new ArgumentException(string.Format(
                    "Could not find output pin of {0} (first parameter).",
                    nodeChain[0]));
            }

            // Every later item gets an edge from the first item's output pin; a bad item stops the
            // loop with earlier edges kept.
            for (int i = 1; i < nodeChain.Length; i++)
            {
                InputPin inPin = GetAsInputPin(nodeChain[i]);

                if (inPin == null)
                {
                    throw new ArgumentException(string.Format(
                        "Could not find input pin of {0} (parameter {1}).",
                        nodeChain[i], i + 1));
                }

                this.Connect(outPin, inPin);
            }
        }

        /// <summary>
        /// Accepts a pin directly, otherwise a node's input pin named "in"; anything else gives
        /// null, which the callers turn into an ArgumentException.
        /// </summary>
        private static InputPin GetAsInputPin(object input)
        {
            InputPin pin = input as InputPin;
            if (pin != null) return pin;

            INode node = input as INode;
            if (node != null && node.InputPins.ContainsKey("in"))
            {
                return node.InputPins["in"];
            }

            return null;
        }

        /// <summary>
        /// Same rule for output pins, using the name "out".
        /// </summary>
        private static OutputPin GetAsOutputPin(object output)
        {
            OutputPin pin = output as OutputPin;
            if (pin != null) return pin;

            INode node = output as INode;
            if (node != null && node.OutputPins.ContainsKey("out"))
            {
                return node.OutputPins["out"];
            }

            return null;
        }

        public void Join()
        {
            // The count follows AddNode, RemoveNode and Clear, so nodes that finished before Join
            // still count, and Scheduler.Stop's Clear ends the wait; the event only wakes it early.
            while (this.runningNodes > 0)
                this.Finished.WaitOne(100);
        }

        /// <summary>
        /// The decrement is atomic, so among racing callers only the one reaching zero sets
        /// Finished, which wakes Join at once instead of after its poll.
        /// </summary>
        public void NodeFinished()
        {
            if (Interlocked.Decrement(ref this.runningNodes) == 0)
            {
                this.Finished.Set();
            }
        }

        #endregion

        public void PrintState()
        {
            Console.WriteLine("Topology:");
            Console.WriteLine("  Nodes:");
            // Lists the nodes, then every edge as "output => input" using the pins' own text.
            this.Nodes.ForEach(node => { Console.WriteLine("    - " + node.ToString()); });
            Console.WriteLine();
            Console.WriteLine("  Edges:");
            foreach (OutputPin outputPin in this.OutgoingEdges.Keys)
            {
                this.OutgoingEdges[outputPin].ForEach(
                    inputPin => { Console.WriteLine("    - " + outputPin + " => " + inputPin); });
            }
            Console.WriteLine();
        }

        internal PinStatus GetOutputPinStatus(OutputPin outputPin)
        {


            // An output pin with no edges is Ready; otherwise a single Blocked receiver is enough
            // to report Blocked.
            if (!this.OutgoingEdges.Keys.Contains(outputPin))
            {
                return PinStatus.Ready;
            }

            foreach (InputPin inputPin in this.OutgoingEdges[outputPin])
            {
                if (inputPin.Status == PinStatus.Blocked)
                {
                    return PinStatus.Blocked;
                }
            }
            return PinStatus.Ready;
        }

        public void CheckConnections()
        {
            // Only prints warnings, for input pins with no source or with more than one; nothing
            // is changed or thrown.
            foreach (INode node in this.Nodes)
            {
                foreach (KeyValuePair<string, InputPin> kvpInputPin in node.InputPins)
                {
                    if (!this.IncomingEdges.ContainsKey(kvpInputPin.Value))
                    {
                        Console.WriteLine(string.Format(
                            "Warning: Input pin {0}.{1} is not connected.",
                            node.Name, kvpInputPin.Value.Name));
                    }
                    else if (this.IncomingEdges[kvpInputPin.Value].Count > 1)
                    {
                        Console.WriteLine(string.Format(
                            "Warning: Input pin {0}.{1} has more than one input ({2} inputs).",
                            node.Name, kvpInputPin.Value.Name, this.IncomingEdges[kvpInputPin.Value].Count));
                    }
                }
            }
        }

        private static string FormatNodeAsDotRecord(INode node)
        {
            string fillcolor = "white";
            // Colour is chosen by interface name only; a node with both interfaces ends up light
            // blue, since the second check wins.
            if (node.GetType().GetInterfaces().Select(x => x.Name).Contains("ICudaNode"))
            {
                fillcolor = "palegreen";
            }
            if (node.GetType().GetInterfaces().Select(x => x.Name).Contains("IOpenGLNode"))
            {
                fillcolor = "lightskyblue";
            }

            // Pins are sorted by name and each becomes a record field whose port id is its name,
            // which the edge lines in ExportToDotGraph refer to.
            string inputText = string.Join(" | ",
                node.InputPins.Values.OrderBy(x => x.Name)
                    .Select(x => string.Format("<{0}> {0}", x.Name))
                    .ToArray());

            string outputText = string.Join(" | ",
                node.OutputPins.Values.OrderBy(x => x.Name)
                    .Select(x => string.Format("<{0}> {0}", x.Name))
                    .ToArray());

            // The hash code serves as the dot node id, and the label puts the node's text beside
            // an input column and an output column; doubled braces are literal braces in
            // string.Format.
            return string.Format(
                "{0} [shape = record, style = filled, fillcolor = {1}, label = \"<node> {2} |{{ {{ {3} }} | {{ {4} }} }}\"];",
                node.GetHashCode(), fillcolor,
                node.ToString(), inputText, outputText);
        }

        public string ExportToDotGraph()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("digraph g {");
            builder.AppendLine("graph [rankdir = LR]");
            builder.AppendLine("node [fontsize = 10, fontname = Verdana]");
            builder.AppendLine("edge []");
            builder.AppendLine();

            builder.AppendLine("// sources");
            builder.AppendLine("{ rank = same");
            // Nodes with no input pins, including any with no pins at all, share the source rank.
            foreach (INode node in Nodes.Where(x => x.InputPins.Count == 0))
            {
                builder.AppendLine(FormatNodeAsDotRecord(node));
            }
            builder.AppendLine("}");
            builder.AppendLine();

            builder.AppendLine("// sinks");
            builder.AppendLine("{ rank = same");
            // Sinks have inputs but no outputs; nodes with both are filters and get no rank
            // constraint.
            foreach (INode node in Nodes.Where(x => x.InputPins.Count != 0 && x.OutputPins.Count == 0))
            {
                builder.AppendLine(FormatNodeAsDotRecord(node));
            }
            builder.AppendLine("}");
            builder.AppendLine();

            builder.AppendLine("// filters");
            foreach (INode node in Nodes.Where(x => x.InputPins.Count != 0 && x.OutputPins.Count != 0))
            {
                builder.AppendLine(FormatNodeAsDotRecord(node));
            }
            builder.AppendLine();


            builder.AppendLine("// edges");
            foreach (var kvpEdgeList in OutgoingEdges)
            {
                foreach (var target in kvpEdgeList.Value)
                {
                    // Each edge runs from "hash:pinName" to "hash:pinName", matching the ids and
                    // ports written above.
                    builder.AppendLine(string.Format(
                        "{0}:{1} -> {2}:{3};",
                        kvpEdgeList.Key.Node.GetHashCode(), kvpEdgeList.Key.Name,
                        target.Node.GetHashCode(), target.Name));
                }
            }

            builder.AppendLine("}");

            return builder.ToString();
        }
    }
}
