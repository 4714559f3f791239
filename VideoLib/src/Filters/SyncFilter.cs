/*
 * Passes N streams through in step: Process takes one frame from every pin inK and pushes each one
 * to the matching outK, or pushes nothing when an end-of-stream frame turns up.
 */
namespace VideoLib.Filters
{
    using System.Collections.Generic;
    using System.Linq;

    using VideoLib.Frames;

    public class SyncFilter : Node
    {
        private int _n;
        public int N
        {
            get { return _n; }
            protected set
            {
                lock (this)
                {
                    _n = value;
                    // Name tracks N, e.g. N = 3 gives "SyncFilter(3)".
                    this.Name = string.Format("SyncFilter({0})", _n);
                }
            }
        }

        public SyncFilter(int numStreams)
            : base()
        {
            N = numStreams;
            for (int i = 0; i < N; i++)
            {
                AddInputPin("in" + i);
                AddOutputPin("out" + i);
            }
        }

        public override void Process()
        {
            Dictionary<int, Frame> inFrames = new Dictionary<int, Frame>();
            foreach (int i in System.Linq.Enumerable.Range(0, N))
            {
                inFrames.Add(i, GetInputFrame("in" + i));
            }
            // Any stops at the first true, so PassOnEndOfStreamFrame runs only up to the first
            // stream that reports end of stream.
            if (inFrames.Select(x => PassOnEndOfStreamFrame(x.Value)).Any(x => x))
                return;

            foreach (var t in inFrames)
            {
                PushFrame("out" + t.Key, t.Value);

                // After the push, one reference is released on reference-counted frames; other
                // frames are left alone.
                var r = t.Value as IRefCountedFrame;
                if (r != null)
                {
                    r.RefDec();
                }
            }
            
        }
    }
}
