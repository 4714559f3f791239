/*
 * Combines two bitmap streams into one: each Process call takes one frame from in0 and in1,
 * forwards an end-of-stream frame if one arrives, and otherwise pushes the frame ComputeDiff
 * builds from the pair, Offset and Scale.
 */
namespace VideoLib.Filters
{
    using System.Collections.Generic;

    using VideoLib.Frames;

    public partial class DiffFilter : Node
    {
        public double Offset { get; set; }

        public double Scale { get; set; }

        public DiffFilter()
            : base()
        {
            this.AddInputPins( new string[] { "in0", "in1", });
            this.AddOutputPin("out");

            // Offset and Scale are narrowed to float on every Process call, so a change takes
            // effect from the next frame.
            this.Offset = 0.5;
            this.Scale = 1.0;
        }
    
        public override void Process()
        {
            // get input frames
            Dictionary<string, Frame> inFrames = GetInputFrames("in0", "in1");

            // if empty, pass it on
            if (PassOnEndOfStreamFrame(inFrames))
                return;

            // cast
            Dictionary<string, BitmapFrame> bitmapFrames = this.CastFramesTo<BitmapFrame>(inFrames);

            // grab
            BitmapFrame destination = ComputeDiff(bitmapFrames["in0"], bitmapFrames["in1"], (float)Offset, (float)Scale);

            // push
            this.PushFrame(destination);
        }
    }
}
