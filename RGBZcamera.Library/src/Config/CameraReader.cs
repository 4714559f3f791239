using System.Linq;
using System.IO;
using VideoLib.Vision;

namespace RGBZcamera.Library.Config
{
	/// <summary>
	/// Configuration file parser. It reads all settings found in a given .ini file.
	/// </summary>
	public class CameraReader
	{
		private IniFile iniFile;

		/// <summary>
		/// The camera intrinsic parameters as defined in the configuration file.
		/// </summary>
		public IntrinsicParameters IntrParams { get { return ReadIntrinsicParameters(); } }

		/// <summary>
		/// The camera extrinsic parameters as defined in the configuration file.
		/// </summary>
		public ExtrinsicParameters ExtrParams { get { return ReadExtrinsicParameters(); } }

		/// <summary>
		/// The search-string for all files that belong to this camera. The first
		/// file should correspond to the first frame. The files are taken from
		/// the input directory.
		/// </summary>
		public string Files
		{
			get
			{
				// The "Filenames" pattern is resolved against the ini file's directory, not the
				// working directory.
				return Path.Combine(Path.GetDirectoryName(iniFile.Path),
					iniFile.ReadString(CameraKey, "Filenames"));
			}
		}

		/// <summary>
		/// The first frame that should be played.
		/// </summary>
		public int FirstFrame { get { return iniFile.ReadInt(CameraKey, "FirstFrame"); } }

		/// <summary>
		/// The last frame that should be played.
		/// </summary>
		public int LastFrame { get { return iniFile.ReadInt(CameraKey, "LastFrame"); } }

		/// <summary>
		/// The key used to search for this camera.
		/// </summary>		
		public string CameraKey { get; protected set; }

		/// <summary>
		/// Calibration values sit in a section named after the camera key plus "Calib", e.g.
		/// "DepthCalib".
		/// </summary>
		private string CalibSection { get { return CameraKey + "Calib"; } }

		/// <summary>
		/// Constructs a new configuration file parser. It searches in the file that
		/// the filename points to.
		/// </summary>
		/// <param name="filename">The .ini file.</param>
		/// <param name="cameraKey">The camera key, usually either Video or Depth.</param>
		public CameraReader(string filename, string cameraKey)
		{
			iniFile = new IniFile(filename);
			CameraKey = cameraKey;
		}

		private IntrinsicParameters ReadIntrinsicParameters()
		{
			return new IntrinsicParameters
			{
				F = iniFile.ReadFloat(CalibSection, "fc"),
				C = iniFile.ReadFloatTuple(CalibSection, "cc"),
				K = iniFile.ReadFloatTuple(CalibSection, "kc")
			};
		}

		private ExtrinsicParameters ReadExtrinsicParameters()
		{
			return new ExtrinsicParameters
			{	// translation needs to be provided in meters
				T = iniFile.ReadFloatTuple(CalibSection, "tc").Select(x => x / 1000.0f).ToArray(),
				O = iniFile.ReadFloatTuple(CalibSection, "omc")
			};
		}
	}
}
