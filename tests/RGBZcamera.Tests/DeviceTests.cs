using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoLib;
using VideoLib.Frames;
using VideoLib.Scheduling;
using VideoLib.SR4000;
using VideoLib.FlyCapture;
using FlyCapture2Managed;
using FlyCapture2Managed.Gui;
using PixelFormat = VideoLib.Frames.PixelFormat;
using Xunit;

namespace RGBZcamera.Tests
{
	public class DeviceTests
	{
		class Collector : Node
		{
			public readonly List<BitmapFrame> Frames = new List<BitmapFrame>();
			public readonly List<double> Arrivals = new List<double>();
			static readonly Stopwatch clock = Stopwatch.StartNew();
			public Collector() { AddInputPin("in"); }
			public override void Process() { lock (Frames) { Frames.Add((BitmapFrame)GetInputFrame("in")); Arrivals.Add(clock.Elapsed.TotalSeconds); } }
		}

		// Runs source -> one collector per pin through a SimpleDequeScheduler until each has `count` frames.
		static Dictionary<string, List<BitmapFrame>> Run(Node source, int count, params string[] pins)
		{
			return RunCollectors(source, count, pins).ToDictionary(s => s.Key, s => s.Value.Frames);
		}

		static Dictionary<string, Collector> RunCollectors(Node source, int count, params string[] pins)
		{
			var sinks = pins.ToDictionary(p => p, p => new Collector());
			foreach (var p in pins)
				Topology.MainInstance.Connect((OutputPin)source[p], (InputPin)sinks[p]["in"]);
			var scheduler = new SimpleDequeScheduler(Topology.MainInstance);
			scheduler.Setup();
			scheduler.StartWorkers(1);
			var clock = Stopwatch.StartNew();
			while (sinks.Values.Any(s => s.Frames.Count < count) && clock.ElapsedMilliseconds < 20000)
				Thread.Sleep(5);
			scheduler.Stop();
			Assert.All(sinks.Values, s => Assert.True(s.Frames.Count >= count));
			return sinks;
		}

		static ushort[] Pixels(BitmapFrame f)
		{
			var result = new ushort[f.Width * f.Height];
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
			float z = BitConverter.ToSingle(got["coords"][0].Data, centre * 12 + 8);
			Assert.Equal(Pixels(got["depth"][0])[centre] * 5.0 / 65535, z, 2);
		}

		[Fact]
		public void SwissRangerSettingsReachTheCamera()
		{
			Func<Action<SwissRanger4000Source>, int, ushort[]> amplitudeAfter = (set, frames) =>
			{
				Topology.MainInstance.Clear();
				var sr = new SwissRanger4000Source();
				set(sr);
				return Pixels(Run(sr, frames, "amplitude")["amplitude"][frames - 1]);
			};
			// manual exposure: the amplitude grows with the integration time
			var at2 = amplitudeAfter(sr => { sr.AutoExposure = false; sr.IntegrationTime = 2f; }, 1).Average(a => a);
			var at4 = amplitudeAfter(sr => { sr.AutoExposure = false; sr.IntegrationTime = 4f; }, 1).Average(a => a);
			Assert.InRange(at4 / at2, 1.6, 2.5);

			// auto exposure: after a few frames 5 % of the pixels lie above 70 % of full scale
			var auto = amplitudeAfter(sr => { sr.IntegrationTime = 2f; }, 4).OrderBy(a => a).ToArray();
			Assert.InRange(auto[auto.Length * 95 / 100], 0.6 * 65535, 0.8 * 65535);

			// a timeout shorter than one frame: nothing is acquired
			var none = amplitudeAfter(sr => { sr.AutoExposure = false; sr.Timeout = 5; }, 2);
			Assert.All(none, a => Assert.Equal(0, a));
		}

		[Fact]
		public void SwissRangerIntegrationTimeRoundTrips()
		{
			Topology.MainInstance.Clear();
			var sr = new SwissRanger4000Source();
			for (int time = 0; time < 256; time++)
				Assert.Equal(time, sr.TimeFromMs(sr.TimeToMs((byte)time)));
		}

		[Fact]
		public void FlyCaptureSourceCapturesInTheModeSet()
		{
			// grey: the camera's Y8 frames as they are
			Topology.MainInstance.Clear();
			var grey = RunCollectors(new FlyCaptureSource { Width = 640, CaptureFormat = Formats.Grey8, Framerate = Framerates._60 }, 2, "out")["out"];
			Assert.All(grey.Frames, f => Assert.Equal(new object[] { 640, 480, 640, PixelFormat.Grey8 }, new object[] { f.Width, f.Height, f.Stride, f.Format }));

			// colour: YUV 4:4:4 converted to BGR, at about 15 frames a second, changing from frame to frame
			Topology.MainInstance.Clear();
			var colour = RunCollectors(new FlyCaptureSource { Width = 160, CaptureFormat = Formats.Yuv444, Framerate = Framerates._15 }, 4, "out")["out"];
			Assert.All(colour.Frames, f => Assert.Equal(new object[] { 160, 120, 480, PixelFormat.BGR24 }, new object[] { f.Width, f.Height, f.Stride, f.Format }));
			Assert.Equal(new[] { 0, 1, 2 }, colour.Frames.Take(3).Select(f => f.SequenceNumber));
			Assert.InRange(colour.Arrivals[3] - colour.Arrivals[1], 2 / 15.0 - 0.03, 2 / 15.0 + 0.15);
			Assert.NotEqual(colour.Frames[0].Data, colour.Frames[1].Data);
			var first = colour.Frames[0].Data;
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

		[Fact]
		public void FlyCapture2ManagedMembersWork()
		{
			Assert.Equal(new uint[] { 8, 12, 16, 24 }, new[] { FlyCapture2Managed.PixelFormat.PixelFormatMono8, FlyCapture2Managed.PixelFormat.PixelFormat411Yuv8,
				FlyCapture2Managed.PixelFormat.PixelFormat422Yuv8, FlyCapture2Managed.PixelFormat.PixelFormatBgr }.Select(ManagedImage.DetermineBitsPerPixel));

			using (var bus = new ManagedBusManager())
			using (var camera = new ManagedCamera())
			using (var image = new ManagedImage())
			using (var statistics = new ManagedImageStatistics())
			using (var control = new CameraControlDialog())
			using (var selection = new CameraSelectionDialog())
			{
				camera.Connect(bus.GetCameraFromIndex(0));
				camera.SetVideoModeAndFrameRate(FlyCapture2Managed.VideoMode.VideoMode640x480Y8, FrameRate.FrameRate60);
				camera.StartCapture();
				camera.RetrieveBuffer(image);
				image.CalculateStatistics(statistics);
				uint rangeMin = 0, rangeMax = 0, min = 0, max = 0, values = 0;
				float mean = 0;
				var histogram = new int[256];
				statistics.GetStatistics(StatisticsChannel.Grey, ref rangeMin, ref rangeMax, ref min, ref max, ref values, ref mean, histogram);
				Assert.Equal(new uint[] { 0, 255 }, new[] { rangeMin, rangeMax });
				Assert.Equal(640 * 480, histogram.Sum());
				Assert.Equal((int)values, histogram.Count(h => h > 0));
				Assert.InRange(mean, min, max);

				control.Connect(camera);
				control.Show();
				Assert.True(control.IsVisible());
				control.Hide();
				Assert.False(control.IsVisible());
				control.Disconnect();
				Assert.Empty(selection.GetSelectedCameraGuids());
			}
		}
	}
}
