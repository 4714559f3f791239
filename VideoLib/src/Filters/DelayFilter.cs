using System.Collections.Generic;
using VideoLib.Frames;

namespace VideoLib.Filters
{
	/// <summary>
	/// This filter delays the input video by a given number of frames.
	/// </summary>
	public class DelayFilter : Node
	{
		private Queue<Frame> queuedFrames = new Queue<Frame>();
		private bool flushing = false;
		
		/// <summary>
		/// The number of frames by which the output is delayed.
		/// If <paramref name="Delay"/> is zero or negative the frames are passed on without delay.
		/// </summary>
		public int  Delay { get; set; }

		/// <summary>
		/// If <c>true</c> outputs the 1st queued frame repeatedly while the queue is being filled.
		/// </summary>
		public bool DuplicateFirst { get; set; }

		/// <summary>
		/// If <c>true</c> renumbers output frames sequence numbers to ones of input frames.
		/// </summary>
		public bool Renumber { get; set; }
		
		/// <summary>
		/// Constructor creates a DelayFilter with 1 frame delay.
		/// </summary>
		public DelayFilter()
			: this(1) { }
		
		/// <summary>
		/// Constructor creates a DelayFilter where the amount of delay is specified.
		/// </summary>
		/// <param name="delay">
		/// Specifies the number of frames delay.
		/// </param>
		public DelayFilter(int delay)
		{
			this.Delay = delay;
			this.DuplicateFirst = false;
			this.Renumber = false;
			
			this.AddInputPin("in");
			this.AddOutputPin("out");
		}
		
		/// <summary>
		/// Processes a frame. This enqueues an incoming frames until the queue is filled.
		/// After every dequeue an enqueued frame is pushed to next componet.
		/// </summary>
		public override void Process()
		{
			// Once the end of the stream has arrived, each run passes on one queued frame, the end last.
			var frame = this.flushing ? null : this.GetInputFrame("in");
			this.flushing = this.flushing || frame is EndOfStreamFrame;
			
			if (frame != null) this.queuedFrames.Enqueue(frame);
            Frame frameOut = null;
            bool dequeued = false;

			if(this.queuedFrames.Count > this.Delay || this.flushing)
            {
	    		frameOut = this.queuedFrames.Dequeue();
                dequeued = true;
			}
            else if(DuplicateFirst)
            {
                frameOut = queuedFrames.Peek();
                dequeued = false;
            }

            if(frameOut != null)
            {
                if (this.PassOnEndOfStreamFrame(frameOut)) return;
                if (Renumber && !this.flushing)
                {
                    frameOut.SequenceNumber = frame.SequenceNumber;
                }
                // With Renumber the frames left at the end have no input frame's number to take: they are dropped.
                if (!Renumber || !this.flushing)
                    PushFrame(frameOut);
                if (dequeued)
                {
                    var refCounted = frameOut as VideoLib.Frames.IRefCountedFrame;
                    if (refCounted != null)
                    {
                        refCounted.RefDec();
                    }
                }
                
            }
		}

		/// <summary>
		/// While flushing, the queued frames stand in for the input: the node is ready whenever its output is.
		/// </summary>
		protected override void UpdateStatusImpl()
		{
			base.UpdateStatusImpl();
			if (this.flushing && this.Status == NodeStatus.Waiting && this.OutputPins["out"].Status == PinStatus.Ready)
				this.Status = NodeStatus.Ready;
		}
	}
}
