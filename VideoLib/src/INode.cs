/*
 * Contract for a graph node: named input and output pins, a status announced via StatusChanged,
 * and lifecycle calls; SimpleQueueScheduler2 calls Init then UpdateStatus in Setup and runs a
 * node's work only while it is Ready.
 */
namespace VideoLib
{
    using System;
    using System.Collections.Generic;

    using VideoLib.Frames;

    public interface INode : IDisposable
    {
        string Name { get; }

        NodeStatus Status { get; }

        Topology Topology { get; }

        Dictionary<string, InputPin> InputPins { get; }

        Dictionary<string, OutputPin> OutputPins { get; }

        event NodeStatusChangedHandler StatusChanged;

        void NewFrameListener(object sender, NewFrameEventArgs e);

        void Init();

        void PreProcess();

        void Process();

        void PostProcess();

        void Stop();

        void UpdateStatus();
    }
}
