using System.Drawing.Imaging;
using System.IO;
using VideoLib.Frames;

namespace VideoLib.Sinks {
	/// <summary>Writes frames to as an image sequence.</summary>
	public class ImageSequenceSink : Node {
		private bool madeDirs;
		/// <summary>Gets or sets the filename template.</summary>
		/// <value>The filename template.</value>
		public string Filenames { get; protected set; }
		/// <summary>Gets or sets the output image format.</summary>
		/// <value>The output image format.</value>
		public ImageFormat ImageFormat { get; protected set; }
		/// <summary>Gets the name of this node.</summary>
		/// <value>The name of this node.</value>
		public override string Name {
			get {
				return string.Format("{0}({1})", base.Name, Path.GetFileName(string.Format(Filenames, 1234)));
			}
		}
		/// <summary>Initializes a new instance of the <see cref="ImageSequenceSink"/> class.</summary>
		/// <param name="filenames">The filenames template.</param>
		public ImageSequenceSink(string filenames) {
			this.Filenames = filenames;
			AddInputPin("in");
			this.ImageFormat = GuessFormat();
		}
		/// <summary>Processes data on the input until a frame is ready only does work unless input frame is available.</summary>
		public override void Process() {
            var frame = this.GetInputFrame("in");
			// Wait for an EOS then finish
			if (frame is EndOfStreamFrame) {
				Status = NodeStatus.Finished;
				return;
			}
			// Generate the filename
			string nextname = string.Format(Filenames, frame.SequenceNumber);
			// Make sure the directories exist
			if (!madeDirs) MakeDirs(nextname);
			// Cast to a bitmap-ish class
			BitmapFrame bmpframe = CastFrameTo<BitmapFrame>(frame);
			// Save the bitmap (through a managed stream: GDI+ ignores MONO_IOMAP for backslash paths)
			using (var bitmap = bmpframe.Bitmap)
			using (var file = File.Create(nextname))
				bitmap.Save(file, ImageFormat);
		}
		private ImageFormat GuessFormat() {
			string dummyname = string.Format(Filenames, 0);
			string extension = new FileInfo(dummyname).Extension.ToLowerInvariant();
			switch (extension) {
				case ".bmp": return ImageFormat.Bmp;
				case ".gif": return ImageFormat.Gif;
				case ".jpg": return ImageFormat.Jpeg;
				case ".jpeg": return ImageFormat.Jpeg;
				case ".png": return ImageFormat.Png;
				case ".tif": return ImageFormat.Tiff;
				case ".tiff": return ImageFormat.Tiff;
				default: return ImageFormat.Png;
			}
		}
		private void MakeDirs(string filename) {
			FileInfo fi = new FileInfo(filename);
			DirectoryInfo di = fi.Directory;
			if (!di.Exists) di.Create();
			madeDirs = true;
		}
	}
}
