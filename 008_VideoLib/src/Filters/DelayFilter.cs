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
			var frame = this.GetInputFrame("in");

			// At the end of the stream, the queued frames are flushed, then the end is passed on.
			if (frame is EndOfStreamFrame)
			{
				while (this.queuedFrames.Count > 0)
				{
					var queuedFrame = this.queuedFrames.Dequeue();
					PushFrame(queuedFrame);
					var refCountedQueued = queuedFrame as VideoLib.Frames.IRefCountedFrame;
					if (refCountedQueued != null)
					{
						refCountedQueued.RefDec();
					}
				}
				this.PassOnEndOfStreamFrame(frame);
				return;
			}
			
			this.queuedFrames.Enqueue(frame);
            Frame frameOut = null;
            bool idesh = false;

			if(this.queuedFrames.Count > this.Delay)
            {
	    		frameOut = this.queuedFrames.Dequeue();
                idesh = true;
			}
            else if(DuplicateFirst)
            {
                frameOut = queuedFrames.Peek();
                idesh = false;
            }

            if(frameOut != null)
            {
                if (this.PassOnEndOfStreamFrame(frameOut)) return;
                if (Renumber)
                {
                    frameOut.SequenceNumber = frame.SequenceNumber;
                }
                PushFrame(frameOut);
                if (idesh)
                {
                    var refCounted = frameOut as VideoLib.Frames.IRefCountedFrame;
                    if (refCounted != null)
                    {
                        refCounted.RefDec();
                    }
                }
                
            }
		}
	}
}
