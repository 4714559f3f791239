/*
 * Defines the abstract base for pipeline nodes. A node owns named input and output pins, registers
 * with a Topology when it is constructed, and keeps a NodeStatus whose changes raise StatusChanged
 * and, on reaching Finished, notify the topology. Each processing step is bracketed by two calls:
 * PreProcess marks the node Running, and PostProcess drops it to Waiting and then re-evaluates
 * readiness from pin state. Frame arrival triggers the same re-evaluation through
 * NewFrameListener. Subclasses create pins in Init and do their work in Process, using the frame
 * getters, casts, PushFrame and end-of-stream helpers, plus static assertions that check whether
 * input frames agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using VideoLib.Frames;

namespace VideoLib
{
	/// <summary>
	/// Each node represents some kind of encapsulated processing unit that
	/// can be connected to other nodes in order to perform actions on
	/// some kind of input.
	/// </summary>
	/// <remarks>
	/// To implement an actual node, the following methods need to be overriden:
	///  * Constructor
	///  * Dispose(bool disposing)
	///  * Init:
	///     * Create(named) pins via AddInputPin and AddOutputPin. Default pins (one input, one output) can be created via AddDefaultPins.
	///     * Perform
	///  * Process
	/// </remarks>
	[DebuggerDisplay("{Name} ({Status})")]
	public abstract class Node : INode, IDisposable
	{
		#region Private variables

		#region Status
		/// <summary>
		/// Backing field for Status. It is written only through the Status setter, so every change
		/// raises StatusChanged.
		/// </summary>
		private NodeStatus status;
		private object statusLock = new object();
		#endregion

		/// <summary>
		/// Backing field for Topology. It is assigned only through the property, so removal from
		/// the old topology and addition to the new one stay in step.
		/// </summary>
		private Topology topology;
		#endregion

		#region Abstract methods

		/// <summary>
		/// Subclasses put their per-step work here, built from GetInputFrame,
		/// PassOnEndOfStreamFrame and PushFrame below.
		/// </summary>
		public abstract void Process();

		#endregion // Abstract methods

		#region Public properties
		#region Name
		/// <summary>
		/// The setter is protected so subclasses can rename the node; otherwise the constructor's
		/// default applies.
		/// </summary>
		[Category("General")]
		[Description("The name of this node.")]
		[ReadOnly(true)]
		public virtual string Name
		{
			get;
			protected set;
		}
		#endregion // Name

		#region Verbose
		[Category("General")]
		[Description("Indicates of this node produces verbose command line output.")]
		[DefaultValue(false)]
		public bool Verbose
		{
			get;
			set;
		}
		#endregion // Verbose
		#endregion // Public properties

		#region Constructor & Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="VideoLib.Node"/> class.
		/// </summary>
		public Node()
		{
			// Uses the runtime type, so a subclass instance is named after the subclass rather
			// than Node.
			Name = this.GetType().Name;
			Verbose = false;
			InputPins = new Dictionary<string, InputPin>();
			OutputPins = new Dictionary<string, OutputPin>();

			// Assigning through the property registers every new node with the main topology
			// before any subclass constructor body runs.
			Topology = Topology.MainInstance;
		}

		/// <summary>
		/// Joins pin names in dictionary order; a node with default pins prints its name followed
		/// by " with (in) =&gt; (out)".
		/// </summary>
		public string PrintDetail()
		{
			return Name + " with ("
				 + string.Join(", ", InputPins.Keys.ToArray())
				 + ") => ("
				 + string.Join(", ", OutputPins.Keys.ToArray())
				 + ")";
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Standard dispose pattern: managed cleanup runs with disposing true, and the finalizer is
		/// then suppressed because cleanup already happened.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Reached only if Dispose was never called; passes false so overrides skip touching other
		/// managed objects.
		/// </summary>
		~Node()
		{
			Dispose(false);
		}

		/// <summary>
		/// Overrides release their resources here and should release managed ones only when
		/// disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion // Constructor & Destructor

		#region Init
		/// <summary>
		/// Called before a video is opened, so all parameters of the node can be changed.
		/// Can be used to initialize input and outputs pins.
		/// </summary>
		public virtual void Init()
		{
		}
		#endregion // Init

		#region PreProcess & PostProcess
		/// <summary>
		/// Called before processing a frame.
		/// </summary>
		public void PreProcess()
		{
			// Locks on the node itself, the same monitor that UpdateStatus uses, so status
			// transitions from different threads do not interleave.
			lock (this)
			{
				// Update the status to RUNNING...except if we already reached the end of the stream
				if (Status != NodeStatus.Stopped)
					Status = NodeStatus.Running;
			}
		}

		/// <summary>
		/// Called after processing a frame.
		/// </summary>
		public void PostProcess()
		{
			// The monitor is reentrant, so the nested lock taken by UpdateStatus inside this block
			// does not deadlock. Finished and Ready survive unchanged; any other status becomes
			// Waiting, and UpdateStatusImpl may then promote it straight to Ready.
			lock (this)
			{
				// Update the status to WAITING...
				if (Status != NodeStatus.Finished && Status != NodeStatus.Ready)
					Status = NodeStatus.Waiting;

				// ...and check whether it is ready
				UpdateStatus();
			}
		}

		/// <summary>
		/// Indicates that the node should stop processing data.
		/// </summary>
		public virtual void Stop()
		{
			// Reports completion to the topology without changing Status.
			Topology.NodeFinished();
		}
		#endregion // PreProcess & PostProcess

		#region Status
		[Browsable(false)]
		public virtual NodeStatus Status {
			get { return status; }
			// Comparing first means assigning the current value raises no event. This also means
			// Finished notifies the topology only once per transition.
			protected set {
				if (status != value)
				{
					NodeStatus oldStatus = status;

					status = value;

					OnStatusChanged(oldStatus, status);
				}
			}
		}

		#region StatusChanged
		/// <summary>
		/// The event raised when the status changes.
		/// </summary>
		public event NodeStatusChangedHandler StatusChanged;

		/// <summary>
		/// Executes the StatusChanged event.
		/// </summary>
		/// <param name="oldStatus">The old status</param>
		/// <param name="newStatus">The new status</param>
		protected virtual void OnStatusChanged(NodeStatus oldStatus, NodeStatus newStatus)
		{
			// Call StatusChanged event
			if (StatusChanged != null)
				StatusChanged(this, new NodeStatusChangedEventArgs(oldStatus, newStatus));

			// Notify topology about finished node
			if (status == NodeStatus.Finished)
				Topology.NodeFinished();
		}
		#endregion // StatusChanged

		/// <summary>
		/// Matches an event-handler signature, so it can be attached to a frame-arrival event. A
		/// new frame re-evaluates readiness under the node lock.
		/// </summary>
		public virtual void NewFrameListener(object sender, NewFrameEventArgs e)
		{
			UpdateStatus();
		}

		public void UpdateStatus()
		{
			lock (this)
			{
				UpdateStatusImpl();
			}
		} /* UpdateStatus() */

		/// <summary>
		/// Only a node in Waiting, or in a status not tested here such as the initial default, goes
		/// on to check its pins. Finished, Stopped, Running and Ready return unchanged, so Running
		/// and Ready nodes are left to PostProcess.
		/// </summary>
		protected virtual void UpdateStatusImpl()
		{
			if (Status == NodeStatus.Finished)
			{
				// Nothing to do - once finished you need to call reset() to be able to restart calculations on this node.
				return;
			}

			if (Status == NodeStatus.Stopped)
			{
				// Also nothing to do
				return;
			}

			// We need to check if all input data is already there and the
			// node can start with the calculation
			if (Status == NodeStatus.Running)
				return;

			// If the node is ready noone is going to take notice till is has finished calculating.
			// So we need to be the one since we cannot trust the thread to be back here before returning the getFrame from mediaControllerFilter.
			if (Status == NodeStatus.Ready)
				return;

			// Inputs are checked before outputs. A node with no pins at all skips both loops and
			// becomes Ready at once.
			foreach (InputPin inputPin in this.InputPins.Values)
			{
				// Return if an input pin has no frame available
				if (!inputPin.DataAvailable)
				{
					Status = NodeStatus.Waiting;
					return;
				}
			}

			// Return if an output pin is not ready for the next frame
			foreach (OutputPin outputPin in this.OutputPins.Values)
			{
				// Any output pin not in PinStatus.Ready holds the whole node in Waiting, even when
				// all inputs have data.
				if (outputPin.Status != PinStatus.Ready)
				{
					Status = NodeStatus.Waiting;
					return;
				}
			}

			// OK! We are ready for the next process step!
			Status = NodeStatus.Ready;
		}
		#endregion // Status

		#region Topology
		[Browsable(false)]
		public Topology Topology
		{
			get
			{
				return topology;
			}
			// Detaches from the previous topology before attaching to the new one, so a node is
			// never listed in two; assigning null simply detaches it.
			set
			{
				if (topology != null)
					topology.RemoveNode(this);

				topology = value;

				if (topology != null)
					topology.AddNode(this);
			}
		}
		#endregion // Topology

		#region Pins
		#region InputPins & OutputPins

		/// <summary>
		/// The input pins.
		/// </summary>
		[Browsable(false)]
		public Dictionary<string, InputPin> InputPins { get; private set; }

		/// <summary>
		/// The output pins.
		/// </summary>
		[Browsable(false)]
		public Dictionary<string, OutputPin> OutputPins { get; private set; }

		/// <summary>
		/// Simple accessor to input and output pins
		/// </summary>
		/// <param name="pinName">The name of a pin, as a string.</param>
		/// <returns>If an input pin is found, a reference to the pin is returned.
		/// Otherwise, when an output pin is found, a reference to the pin is returned.</returns>
		public Pin this[string pinName]
		{
			// An input pin wins if an input and an output share a name. A name found in neither
			// throws PinNotFoundException rather than returning null.
			get
			{
				if (InputPins.ContainsKey(pinName))
					return InputPins[pinName];

				if (OutputPins.ContainsKey(pinName))
					return OutputPins[pinName];

				throw new PinNotFoundException(String.Format("Could not find pin \"{0}\".", pinName));
			}
		}
		#endregion // InputPins & OutputPins

		#region AddInputPin & AddOutputPin
		/// <summary>
		/// Creates an input pin. If there is already an input pin with the given name, an exception is thrown.
		/// </summary>
		/// <param name="name">Name for creating an input pin.</param>
		/// <exception cref="System.Exception">Pin with name.</exception>
		protected void AddInputPin(string name)
		{
			// String check whether there is already an input pin with this name
			if (InputPins.Keys.Contains(name))
				throw new Exception(String.Format("Input pin with name \"{0}\" already exists.", name));

			InputPins.Add(name, new InputPin(name, this));
		}

		/// <summary>
		/// Creates a list of named input pins.
		/// </summary>
		/// <param name="names">Names.</param>
		protected void AddInputPins(params string[] names)
		{
			// Stops at the first duplicate name; pins added earlier in the same call remain in
			// place.
			foreach (var name in names)
				AddInputPin(name);
		}

		/// <summary>
		/// Creates an output pin. If there is already an output pin with the given name, an exception is thrown.
		/// </summary>
		/// <param name="name">Name.</param>
		protected void AddOutputPin(string name)
		{
			// Check whether there is already an output pin with this name
			if (OutputPins.Keys.Contains(name))
				throw new Exception(String.Format("Output pin with name \"{0}\" already exists.", name));

			OutputPins.Add(name, new OutputPin(name, this));
		}

		/// <summary>
		/// Creates a list of named output pins.
		/// </summary>
		/// <param name="names">Names.</param>
		protected void AddOutputPins(params string[] names)
		{
			foreach (var name in names)
				AddOutputPin(name);
		}

		/// <summary>
		/// Simply creates an input (named "in") and an output pin (named "out").
		/// </summary>
		protected void AddDefaultPins()
		{
			AddInputPin("in");
			AddOutputPin("out");
		}
		#endregion // AddInputPin & AddOutputPin

		#region PinConnections

		#region GetInputPin
		/// <summary>
		/// Returns the input pin with the specific name or null if no such pin exists.
		/// </summary>
		/// <param name="name">The name of the pin.</param>
		/// <returns>The input pin.</returns>
		public InputPin GetInputPin(string name)
		{
			// Check if pin exists, return null otherwise
			if (!InputPins.ContainsKey(name))
				return null;

			return InputPins[name];
		}

		/// <summary>
		/// Returns the input pin with the default name ("in") or null if no such pin exists.
		/// </summary>
		/// <returns>The input pin.</returns>
		public InputPin GetInputPin()
		{
			// Returns null instead of throwing when the node has no "in" pin, unlike GetOutputPin,
			// which throws.
			return GetInputPin("in");
		}
		#endregion // GetInputPin

		#region GetOutputPin
		/// <summary>
		/// Returns the output pin with the specific name; throws an exception if no such pin exists.
		/// </summary>
		/// <param name="name">The name of the pin.</param>
		/// <returns>The output pin.</returns>
		public OutputPin GetOutputPin(string name)
		{
			// Throws ArgumentException naming both the node and the pin, e.g. "Output pin X[out]
			// does not exist."
			if (!OutputPins.ContainsKey(name))
				throw new ArgumentException(String.Format("Output pin {0}[{1}] does not exist.", Name, name), "name");
			return OutputPins[name];
		}

		/// <summary>
		/// Returns the output pin with the default name ("out"); throws an exception if no such pin exists.
		/// </summary>
		/// <returns>The output pin.</returns>
		public OutputPin GetOutputPin()
		{
			return GetOutputPin("out");
		}
		#endregion // GetOutputPin

		#region GetInputFrame
		/// <summary>
		/// Returns a frame from an input pin.
		/// </summary>
		/// <returns>The input frame.</returns>
		public Frame GetInputFrame()
		{
			return GetInputFrame("in");
		}

		/// <summary>
		/// Returns a frame from an input pin with a given name.
		/// </summary>
		/// <param name="inputPinName">Input pin name.</param>
		/// <returns>The input frame.</returns>
		public Frame GetInputFrame(string inputPinName)
		{
			return GetInputPin(inputPinName).GetFrame();
		}

		public T GetInputFrame<T>(string inputPinName) where T : Frame
		{
			Frame frame = GetInputFrame(inputPinName);
			return CastFrameTo<T>(frame);
		}

		/// <summary>
		/// Returns a list of frames from multiple input pins.
		/// </summary>
		/// <param name="inputPinNames">A variable array of the input pin names.</param>
		/// <returns>The input frames.</returns>
		public Dictionary<string, Frame> GetInputFrames(params string[] inputPinNames)
		{
			// Keys are the requested pin names. Passing the same name twice makes Dictionary.Add
			// throw ArgumentException.
			Dictionary<string, Frame> result = new Dictionary<string, Frame>();

			foreach (string inputPinName in inputPinNames)
			{
				result.Add(inputPinName, GetInputFrame(inputPinName));
			}

			return result;
		}

		/// <summary>
		/// Returns a list of frames from all input pins.
		/// </summary>
		/// <returns>The input frames.</returns>
		public Dictionary<string, Frame> GetInputFrames()
		{
			return GetInputFrames(InputPins.Keys.ToArray());
		}
		#endregion // GetInputFrame

		#region CastFrameTo
		/// <summary>
		/// Casts "frame" to the specific frame type.
		/// </summary>
		/// <typeparam name="T">The type of the frame.</typeparam>
		/// <param name="frame">The frame to be casted.</param>
		/// <returns>The casted frame.</returns>
		public T CastFrameTo<T>(Frame frame) where T : Frame
		{
			// A null frame also fails the is-test, so it throws FrameNotSupportedException instead
			// of returning null.
			if (!(frame is T))
				throw new FrameNotSupportedException(frame);

			return (T)frame;
		}

		/// <summary>
		/// Casts all frames in the frames list to the specific frame type.
		/// </summary>
		/// <typeparam name="T">The frame type.</typeparam>
		/// <param name="frames">The frames to be casted.</param>
		/// <returns>The casted frames.</returns>
		public Dictionary<string, T> CastFramesTo<T>(Dictionary<string, Frame> frames) where T : Frame
		{
			Dictionary<string, T> result = new Dictionary<string, T>();

			// All frames must be of type T. The first one that is not, including a null value,
			// throws, and no partial result is returned.
			foreach (var item in frames)
			{
				if (item.Value is T)
					result.Add(item.Key, (T)item.Value);
				else
					throw new FrameNotSupportedException(item.Value);
			}

			return result;
		}
		#endregion // CastFrameTo

		#region PushFrame
		public void PushFrame(string outputPinName, object outputFrame)
		{
			// Anything that is not a Frame, null included, is rejected. An unknown pin name throws
			// from GetOutputPin.
			if (outputFrame is Frame)
				GetOutputPin(outputPinName).PushFrame((Frame)outputFrame);
			else
				throw new ArgumentException("Invalid output frame.", "outputFrame");
		}

		public void PushFrame(object outputFrame)
		{
			PushFrame("out", outputFrame);
		}
		#endregion
		#endregion PinConnections
		#endregion // Pins

		#region Utility

		#region PassOnEndOfStreamFrame
		public virtual bool PassOnEndOfStreamFrame(Frame frame)
		{
			// The same end-of-stream frame object is forwarded to every output pin. Setting
			// Finished afterwards makes OnStatusChanged notify the topology. A true result tells
			// the caller to skip normal processing.
			if (frame is EndOfStreamFrame)
			{
				foreach (OutputPin outputPin in OutputPins.Values)
					outputPin.PushFrame(frame);

				Status = NodeStatus.Finished;

				return true;
			}

			return false;
		}

		public bool PassOnEndOfStreamFrame(Dictionary<string, Frame> frames)
		{
			// Stops at the first end-of-stream frame, so the marker is forwarded and Finished is
			// set only once even if several inputs end together.
			foreach (var item in frames)
				if (PassOnEndOfStreamFrame(item.Value))
					return true;

			return false;
		}
		#endregion

		#region FrameProps
		/// <summary>
		/// Flags can be combined. For example, Size | Stride equals 0x03 | 0x04 = 0x07, which
		/// checks width, height and stride.
		/// </summary>
		[Flags]
		public enum FrameProps
		{
			Width = 0x01,
			Height = 0x02,
			Stride = 0x04,
			Type = 0x08,
			Layout = 0x10,
			SequenceNumber = 0x20,
			/// <summary>
			/// Composite values: Format is 0x08 | 0x10 = 0x18, checking both Type and Layout, and
			/// Number is an alias for SequenceNumber.
			/// </summary>
			Format = Type | Layout,
			Number = SequenceNumber,
			Size = Width | Height,
		};
		#endregion // FrameProps

		#region AssertFrameProperties
		public static void AssertFrameProperties<TFrame>(Dictionary<string, TFrame> bitmapFrames, FrameProps frameProps) where TFrame : VideoFrame
		{
			// With i starting at 0 and the condition i < 1, the loop runs at most once and
			// compares the first and second values in dictionary order. With fewer than two
			// frames, no check happens.
			const int choseItemA = 0, choseItemB = 1;

			/* during the loop one of the items is chosen to be the first and the other one to be the second test */
			for (int i = choseItemA, j = choseItemB; i < choseItemB && j < bitmapFrames.Count; i++, j++)
			{
				TFrame frameA = bitmapFrames.Values.ElementAt(i);
				TFrame frameB = bitmapFrames.Values.ElementAt(j);

				// Each property is tested only if all of its flag bits are set in frameProps. The
				// error message recovers each frame's pin name by a reference-equality lookup in
				// the dictionary.
				if ((frameProps & FrameProps.Width) == FrameProps.Width && frameA.Width != frameB.Width)
				{
					throw new Exception(String.Format("Frames \"{0}\" ({1} x {2}) and \"{3}\" ({4} x {5}) need to have the same width.",
						bitmapFrames.First(x => x.Value == frameA).Key,
						frameA.Width,
						frameA.Height,
						bitmapFrames.First(x => x.Value == frameB).Key,
						frameB.Width,
						frameB.Height));
				}

				if ((frameProps & FrameProps.Height) == FrameProps.Height && frameA.Height != frameB.Height)
				{
					throw new Exception(String.Format("Frames \"{0}\" ({1} x {2}) and \"{3}\" ({4} x {5}) need to have the same height.",
						bitmapFrames.First(x => x.Value == frameA).Key,
						frameA.Width,
						frameA.Height,
						bitmapFrames.First(x => x.Value == frameB).Key,
						frameB.Width,
						frameB.Height));
				}

				// Stride is compared only when both frames are BitmapFrame instances. Otherwise
				// this check passes silently.
				if ((frameProps & FrameProps.Stride) == FrameProps.Stride)
				{
					BitmapFrame bitmapFrameA = frameA as BitmapFrame;
					BitmapFrame bitmapFrameB = frameB as BitmapFrame;

					if (bitmapFrameA != null && bitmapFrameB != null && bitmapFrameA.Stride != bitmapFrameB.Stride)
					{
						throw new Exception(String.Format("Frames \"{0}\" ({1} x {2}, stride {3}) and \"{4}\" ({5} x {6}, stride {7}) need to have the same stride.",
							bitmapFrames.First(x => x.Value == bitmapFrameA).Key,
							bitmapFrameA.Width,
							bitmapFrameA.Height,
							bitmapFrameA.Stride,
							bitmapFrames.First(x => x.Value == bitmapFrameB).Key,
							bitmapFrameB.Width,
							bitmapFrameB.Height,
							bitmapFrameB.Stride));
					}
				}

				// Compares only the format bits selected by this mask. Formats that differ only
				// outside it still pass the Type check.
				if ((frameProps & FrameProps.Type) == FrameProps.Type && (frameA.Format & PixelFormat.TypeMask) != (frameB.Format & PixelFormat.TypeMask))
				{
					throw new Exception(String.Format("Frames \"{0}\" ({1}) and \"{2}\" ({3}) need to have the same data type of pixels.",
						bitmapFrames.First(x => x.Value == frameA).Key,
						frameA.Format,
						bitmapFrames.First(x => x.Value == frameB).Key,
						frameB.Format));
				}

				// Uses a separate mask from the Type check, so Type and Layout can be requested
				// independently or together through FrameProps.Format.
				if ((frameProps & FrameProps.Layout) == FrameProps.Layout && (frameA.Format & PixelFormat.LayoutMask) != (frameB.Format & PixelFormat.LayoutMask))
				{
					throw new Exception(String.Format("Frames \"{0}\" ({1}) and \"{2}\" ({3}) need to have the same layout of colour components.",
						bitmapFrames.First(x => x.Value == frameA).Key,
						frameA.Format,
						bitmapFrames.First(x => x.Value == frameB).Key,
						frameB.Format));
				}

				// Sequence numbers must be exactly equal, which keeps frames from different inputs
				// belonging to the same step together.
				if ((frameProps & FrameProps.SequenceNumber) == FrameProps.SequenceNumber && frameA.SequenceNumber != frameB.SequenceNumber)
				{
					throw new Exception(String.Format("Frames \"{0}\" (#{1}) and \"{2}\" (#{3}) need to have the same sequence number.",
						bitmapFrames.First(x => x.Value == frameA).Key,
						frameA.SequenceNumber,
						bitmapFrames.First(x => x.Value == frameB).Key,
						frameB.SequenceNumber));
				}
			}
		}
		#endregion AssertFrameProperties

		#region AssertPixelFormat
		public static void AssertPixelFormat(VideoFrame frame, PixelFormat pixelFormat)
		{
			// Requires the whole format value to match exactly, unlike the masked Type and Layout
			// comparisons in AssertFrameProperties.
			if (frame.Format != pixelFormat)
				throw new Exception(String.Format("Frame with pixel format {0} needs to have the pixel format {1}.", frame.Format, pixelFormat));
		}

		public static void AssertPixelFormat<TFrame>(Dictionary<string, TFrame> frames, PixelFormat pixelFormat) where TFrame : VideoFrame
		{
			// Throws on the first frame whose format differs, naming its pin key. An empty
			// dictionary passes.
			foreach (var item in frames)
			{
				var frame = item.Value;
				if (frame.Format != pixelFormat)
					throw new Exception(String.Format("Frame \"{0}\" (pixel format: {1}) needs to have the pixel format {2}.", item.Key, item.Value.Format, pixelFormat));
			}
		}
		#endregion AssertPixelFormat

		#endregion // Utility
	}
}
