using System;
using System.Collections.Generic;
using System.Linq;
using VideoLib.Frames;
using System.Diagnostics;
namespace VideoLib.Filters
{
    public class SwitchFilter : Node
    {
        public int OutputCount { get; protected set; }

        public string[] PinNames { get; protected set; }

        public int SelectedOutput { get; set; }

        /// <summary>
        /// If MultipleOutput == true, then the filter will output the frame to all output
        /// pins enabled in SelectedOutput.
        /// </summary>
        public bool MultipleOutputs { get; set; }

        public SwitchFilter(int outputCount, params string[] pinNames)
        {
            PinNames = pinNames;
            OutputCount = outputCount;

            this.SelectedOutput = 0;
            this.MultipleOutputs = false;

            foreach (var pinName in PinNames)
            {
                AddInputPin(pinName + "In");
                for (int i = 0; i < OutputCount; i++)
                {
                    AddOutputPin(String.Format("{0}Out{1}", pinName, i));
                }
            }
        }

        public override void Process()
        {
            var frames = GetInputFrames(InputPins.Keys.ToArray());

            if (PassOnEndOfStreamFrame(frames))
                return;

            foreach (var pinName in PinNames)
            {
                // Note that no copy is needed, since the frame will only be pushed to ONE
                // output pin. If the MultipleOutput option is used, each output gets a copy of its own,
                // whose reference passes to that output.
                var frame = frames[pinName + "In"];

                foreach (int output in EnumerateOutputs(SelectedOutput))
                {
                    var outFrame = MultipleOutputs ? (Frame)frame.Clone() : frame;
                    PushFrame(String.Format("{0}Out{1}", pinName, output), outFrame);
                    if (MultipleOutputs && outFrame is IRefCountedFrame)
                        ((IRefCountedFrame)outFrame).RefDec();
                }

                // Release our reference on this frame.
                //
                // That means all the other filters up-stream can share get() this frame,
                // and only the end filter returns it back to a free pool.
                var refCounted = frame as IRefCountedFrame;
                if(refCounted != null)
                    refCounted.RefDec();
            }
        }

        /// <summary>
        /// Interprets the output number depending on the setting of MultipleOutputs.
        /// </summary>
        /// <param name="output"></param>
        /// <returns>An iterator which iterates a correct set of outputs.</returns>
        protected IEnumerable<int> EnumerateOutputs(int output)
        {
            if (MultipleOutputs)
            {
                // Yield a list of enabled indices.
                for (int i = 0; i < OutputCount; i++)
                    if ((output & (1 << i)) > 0)
                        yield return i;
            }
            else
            {
                if (output >= 0 && output < OutputCount)
                    yield return SelectedOutput;
            }
        }
    }
}
