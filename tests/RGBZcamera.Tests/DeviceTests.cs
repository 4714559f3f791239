/*
 * Checks the SwissRanger4000Source and FlyCaptureSource nodes and the FlyCapture VideoMode table.
 * Streaming tests call Run, which connects one Collector per named output pin into the shared
 * Topology.MainInstance. It drives the graph with a SimpleDequeScheduler until each collector
 * holds enough frames, then returns the frames so the tests can check size, stride, format,
 * sequence numbers and pixels. Tests that create nodes clear the main topology first, since Run
 * and the nodes share that one instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using VideoLib;
using VideoLib.Frames;
using VideoLib.Scheduling;
using VideoLib.SR4000;
using VideoLib.FlyCapture;
using FlyCapture2Managed;
using PixelFormat = VideoLib.Frames.PixelFormat;
using Xunit;

namespace RGBZcamera.Tests
{
	public class DeviceTests
	{
		/// <summary>
		/// Sink with one input pin, in, that keeps each frame it receives in arrival order; Process
		/// casts every input to BitmapFrame.
		/// </summary>
		class Collector : Node
		{
			public readonly List<BitmapFrame> Frames = new List<BitmapFrame>();
			public Collector() { AddInputPin("in"); }
			/// <summary>
			/// Locked while adding because Process runs on the scheduler's worker thread, not on
			/// the test thread.
			/// </summary>
			public override void Process() { lock (Frames) Frames.Add((BitmapFrame)GetInputFrame("in")); }
		}

		// Runs source -> one collector per pin through a SimpleDequeScheduler until each has `count` frames.
		static Dictionary<string, List<BitmapFrame>> Run(Node source, int count, params string[] pins)
		{
			var sinks = pins.ToDictionary(p => p, p => new Collector());
			foreach (var p in pins)
				Topology.MainInstance.Connect((OutputPin)source[p], (InputPin)sinks[p]["in"]);
			var scheduler = new SimpleDequeScheduler(Topology.MainInstance);
			scheduler.Setup();
			scheduler.StartWorkers(1);
			var clock = Stopwatch.StartNew();
			// Polls every 5 ms for up to 20 s; running out of time throws nothing here and instead
			// fails the assertion below.
			while (sinks.Values.Any(s => s.Frames.Count < count) && clock.ElapsedMilliseconds < 20000)
				Thread.Sleep(5);
			scheduler.Stop();
			Assert.All(sinks.Values, s => Assert.True(s.Frames.Count >= count));
			return sinks.ToDictionary(s => s.Key, s => s.Value.Frames);
		}

		static ushort[] Pixels(BitmapFrame f)
		{
			var result = new ushort[f.Width * f.Height];
			// Reads Width * Height 16-bit values from the start of Data, which are the pixels when
			// rows are packed, as with stride 352 = 176 * 2 here.
			Buffer.BlockCopy(f.Data, 0, result, 0, result.Length * 2);
			return result;
		}

		[Fact]
		public void SwissRangerPushesDepthAmplitudeConfidenceAndCoords()
		{
			Topology.MainInstance.Clear();
			var sr = new SwissRanger4000Source { ConfidenceMap = true, Coordinates = true };
			var got = Run(sr, 2, "depth", "amplitude", "confidence", "coords");

			foreach (var pin in new[] { "depth", "amplitude", "confidence" })
				Assert.All(got[pin], f => Assert.Equal(new object[] { 176, 144, 352, PixelFormat.Grey16 }, new object[] { f.Width, f.Height, f.Stride, f.Format }));
			Assert.All(got["coords"], f => Assert.Equal(new object[] { 176, 144, PixelFormat.FloatRGB }, new object[] { f.Width, f.Height, f.Format }));
			for (int i = 0; i < 2; i++)
				Assert.All(got.Values, frames => Assert.Equal(i, frames[i].SequenceNumber));
			Assert.NotEqual(Pixels(got["depth"][0]), Pixels(got["depth"][1]));
			Assert.Contains(Pixels(got["confidence"][0]), c => c > 0);

			// Z of the centre pixel (along the optical axis) is its distance, 0xFFFF = 5 m
			int centre = 72 * 176 + 88;
			// FloatRGB stores 3 floats, 12 bytes, per pixel, so offset 8 skips X and Y to reach Z;
			// centre is row 72, column 88, so 72 * 176 + 88 = 12760.
			float z = BitConverter.ToSingle(got["coords"][0].Data, centre * 12 + 8);
			// Depth counts scale linearly, so 32768 gives about 2.5 m; the comparison is to two
			// decimals.
			Assert.Equal(Pixels(got["depth"][0])[centre] * 5.0 / 65535, z, 2);
		}

		[Fact]
		public void SwissRangerSettingsReachTheCamera()
		{
			// what the simulated camera was last told through the SR_* calls
			Func<string, object> camera = name =>
			{
				// Reads the static non-public field opened of the NativeMethods type in the
				// source's assembly, then that object's public field of the given name, afresh on
				// every call.
				var device = typeof(SwissRanger4000Source).Assembly.GetType("NativeMethods").GetField("opened", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				return device.GetType().GetField(name).GetValue(device);
			};
			Topology.MainInstance.Clear();
			using (var sr = new SwissRanger4000Source { AutoExposure = false, IntegrationTime = 4f, Timeout = 500 })
			{
				sr.Init();
				// manual exposure: auto exposure off (0xFF) and the integration time in the camera's steps
				Assert.Equal(new object[] { (byte)0xFF, sr.TimeFromMs(4f), 500 }, new[] { camera("AEMin"), camera("IntegrationTime"), camera("Timeout") });
				// a setting changed while running reaches the camera before the next frame
				sr.AutoExposure = true;
				sr.Process();
				// Auto exposure sends the min and max limits as camera steps through TimeFromMs,
				// along with the values 5 and 70, which the test never set.
				Assert.Equal(new object[] { sr.TimeFromMs(sr.AEMinIntegrationTime), sr.TimeFromMs(sr.AEMaxIntegrationTime), (byte)5, (byte)70 },
					new[] { camera("AEMin"), camera("AEMax"), camera("AEPercentOverPos"), camera("AEDesiredPos") });
				// so do new auto exposure limits and target
				sr.AEMaxIntegrationTime = 10f;
				sr.AEDesiredPos = 50;
				sr.Process();
				Assert.Equal(new object[] { sr.TimeFromMs(10f), (byte)50 }, new[] { camera("AEMax"), camera("AEDesiredPos") });
			}
		}

		[Fact]
		public void SwissRangerThatCannotOpenKeepsNoCamera()
		{
			Topology.MainInstance.Clear();
			using (var sr = new SwissRanger4000Source())
			using (var other = new SwissRanger4000Source())
			{
				sr.Init();
				// the one camera is taken: opening fails, and the source is left without a camera
				Assert.Throws<Exception>(() => other.Init());
				// Width -1 marks the source without a camera; disposing it must not close sr's
				// camera, which keeps its width of 176.
				Assert.Equal(-1, other.Width);
				other.Dispose();
				Assert.Equal(176, sr.Width);
			}
		}

		[Fact]
		public void SwissRangerIntegrationTimeRoundTrips()
		{
			Topology.MainInstance.Clear();
			var sr = new SwissRanger4000Source();
			// Every step value 0..255 must survive TimeToMs followed by TimeFromMs unchanged.
			for (int time = 0; time < 256; time++)
				Assert.Equal(time, sr.TimeFromMs(sr.TimeToMs((byte)time)));
		}

		[Fact]
		public void FlyCaptureSourceCapturesInTheModeSet()
		{
			// grey: the camera's Y8 frames as they are
			Topology.MainInstance.Clear();
			var grey = Run(new FlyCaptureSource { Width = 640, CaptureFormat = Formats.Grey8, Framerate = Framerates._60 }, 2, "out")["out"];
			Assert.All(grey, f => Assert.Equal(new object[] { 640, 480, 640, PixelFormat.Grey8 }, new object[] { f.Width, f.Height, f.Stride, f.Format }));

			// colour: YUV 4:4:4 converted to BGR, a new picture every frame
			Topology.MainInstance.Clear();
			var colour = Run(new FlyCaptureSource { Width = 160, CaptureFormat = Formats.Yuv444, Framerate = Framerates._15 }, 3, "out")["out"];
			Assert.All(colour, f => Assert.Equal(new object[] { 160, 120, 480, PixelFormat.BGR24 }, new object[] { f.Width, f.Height, f.Stride, f.Format }));
			Assert.Equal(new[] { 0, 1, 2 }, colour.Take(3).Select(f => f.SequenceNumber));
			Assert.NotEqual(colour[0].Data, colour[1].Data);
			var first = colour[0].Data;
			// At least one pixel must have unequal colour bytes, so the converted frame is not
			// grey.
			Assert.Contains(Enumerable.Range(0, 160 * 120), p => first[3 * p] != first[3 * p + 1] || first[3 * p + 1] != first[3 * p + 2]);

			// 160 pixels wide is offered in YUV 4:4:4 only
			Topology.MainInstance.Clear();
			using (var source = new FlyCaptureSource { Width = 160, CaptureFormat = Formats.Grey8 })
				Assert.Throws<InvalidVideoModeException>(() => source.Init());
		}

		[Fact]
		public void VideoModeListsTheValidCombinations()
		{
			Assert.Equal(23, VideoLib.FlyCapture.VideoMode.GetAllVideoModes().Count());
			var mode = new VideoLib.FlyCapture.VideoMode(640, Formats.Grey8);
			Assert.Equal("Grey16 Rgb Yuv411 Yuv422", string.Join(" ", mode.GetOtherFormats().Select(f => f.ToString()).OrderBy(f => f)));
			Assert.Equal(new[] { 800, 1024, 1280, 1600 }, mode.GetOtherResolutions().OrderBy(w => w));
			Assert.Equal(FlyCapture2Managed.VideoMode.VideoMode640x480Y8, (FlyCapture2Managed.VideoMode)mode);
		}
	}
}
