using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTK;
using VideoLib.OpenGL;
using VideoLib.Vision;

namespace RGBZcamera.Library.Config
{
	/// <summary>
	/// Parser for the configuration and calibration files. Settings
	/// in the calibration files begin with letters in lowercase, and
	/// settings in the general configuration file begin with letters
	/// in uppercase.
	/// </summary>
	public class ConfigReader
	{
		private IniFile iniFile;

		/// <summary>
		/// Camera settings for the video or RGB-cameras.
		/// </summary>
		public CameraReader Video { get; protected set; }

		/// <summary>
		/// Camera settings for the depth or Z-camera.
		/// </summary>
		public CameraReader Depth { get; protected set; }

		/// <summary>
		/// The name of this dataset, which is the name of the directory
		/// that holds the configuration file.
		/// </summary>
		public string DatasetName { get; protected set; }

		/// <summary>
		/// The directory that holds the configuration file and the recording.
		/// </summary>
		public string InputDir { get; protected set; }

		/// <summary>
		/// The directory where the recorded frames are written to.
		/// </summary>
		public string OutputDir { get; protected set; }

		/// <summary>
		/// The directory where the results of certain analyzers are stored.
		/// </summary>
		public string ResultsDir { get; protected set; }

		/// <summary>
		/// Constructs a new configuration file parser using the contents
		/// of the given filename.
		/// </summary>
		/// <param name="filename">The filename from which the configuration should be read.</param>
		public ConfigReader(string filename)
		{
			// Both camera readers open the same file on their own; they differ only in the section
			// key, so Video reads "Video"/"VideoCalib" and Depth reads "Depth"/"DepthCalib".
			Video = new CameraReader(filename, "Video");
			Depth = new CameraReader(filename, "Depth");

			iniFile = new IniFile(filename);
			// configPath == base directory two levels above the dataset directory
			string configPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(filename)));
			// The dataset name is the last part of the directory holding the file, e.g. "set1" for
			// "base/data/set1/config.ini".
			DatasetName = Path.GetFileName(Path.GetDirectoryName(filename));
			InputDir = Path.GetDirectoryName(filename);
			// Output and results directories are derived paths only; nothing here creates them on
			// disk.
			OutputDir = Path.Combine(Path.Combine(configPath, "output"), DatasetName);
			ResultsDir = Path.Combine(Path.Combine(configPath, "results"), DatasetName);
		}

		/// <summary>
		/// Finds the data directory by traversing from the given start directory
		/// up until the data directory is found. If the data directory cannot be
		/// found, it returns null.
		/// 
		/// This method helps to determine the path to the data directory regardless
		/// where the program is started: e.g. started from "{src}\bin", from "{src}",
		/// from "{build}", from "{build}\Debug" or from "{build}\Release".
		/// </summary>
		/// <param name="startDirectory">The directory from which to search.</param>
		/// <returns>The directory info of the data directory if found, null otherwise.</returns>
		public static DirectoryInfo FindDataDirectory(string startDirectory)
		{
			// The walk starts at the start directory itself, so a "data" folder directly inside it
			// wins over one further up; the root's Parent is null, which ends the loop.
			for (DirectoryInfo currentDir = new DirectoryInfo(startDirectory); currentDir != null; currentDir = currentDir.Parent)
			{
				string candidate = Path.Combine(currentDir.FullName, "data");
				if (Directory.Exists(candidate))
					return new DirectoryInfo(candidate);
			}

			return null;
		}

		/// <summary>
		/// Reads a float-tuple setting from the general configuration file.
		/// </summary>
		/// <param name="section">The section to be searched.</param>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>A float array. Size depends on the contents of the configuration file.</returns>
		public float[] ReadSetting(string section, string name, float[] defaultValue)
		{
			// An empty tuple means the key is absent or empty, so the default is returned as
			// given, possibly null when the caller passes null.
			float[] value = iniFile.ReadFloatTuple(section, name);
			if (value.Length == 0)
				return defaultValue;
			return value;
		}

		/// <summary>
		/// Reads a float setting from the general configuration file.
		/// </summary>
		/// <param name="section">The section to be searched.</param>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>A float value.</returns>
		public float ReadSetting(string section, string name, float defaultValue)
		{
			string value = iniFile.ReadString(section, name);
			if (value.Length == 0)
				return defaultValue;
			// A trailing 'f' is stripped so C#-style literals such as "0.5f" parse; parsing uses
			// the ini file's culture, and malformed text throws instead of falling back to the
			// default.
			return float.Parse(value.TrimEnd('f'), iniFile.Culture);
		}

		/// <summary>
		/// Reads an integer value from the general configuration file.
		/// </summary>
		/// <param name="section">The section to be searched.</param>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>An integer value.</returns>
		public int ReadSetting(string section, string name, int defaultValue)
		{
			string value = iniFile.ReadString(section, name);
			if (value.Length == 0)
				return defaultValue;
			// Unlike a missing key, a value that is not an integer throws FormatException rather
			// than returning the default.
			return int.Parse(value, iniFile.Culture);
		}

		/// <summary>
		/// Reads an enumerable value from the general configuration file.
		/// </summary>
		/// <param name="section">The section to be searched.</param>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>An integer that represents the enum value.</returns>
		public int ReadSetting(string section, string name, Enum defaultValue)
		{
			string value = iniFile.ReadString(section, name);
			if (value.Length == 0)
				return (int)(object)defaultValue;

			// check if str is actually the enumerable's name
			if (Enum.IsDefined(defaultValue.GetType(), value))
			{
				var converter = System.ComponentModel.TypeDescriptor.GetConverter(defaultValue.GetType());
				return (int)converter.ConvertFromString(value);
			}

			// else, assume it's an integer
			return int.Parse(value, iniFile.Culture);
		}

		/// <summary>
		/// Reads a boolean value from the general configuration file.
		/// </summary>
		/// <param name="section">The section to be searched.</param>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>A boolean value.</returns>
		public bool ReadSetting(string section, string name, bool defaultValue)
		{
			string value = iniFile.ReadString(section, name);
			if (value.Length == 0)
				return defaultValue;

			// read boolean as if it's a boolean
			bool result;
			// bool.TryParse accepts "true"/"false" in any case; anything else must be an integer,
			// where zero is false and any other number is true.
			if (bool.TryParse(value, out result))
				return result;

			// read as an integer and say 0 = false or otherwise whatever was defined
			return int.Parse(value, iniFile.Culture) != 0;
		}

		/// <summary>
		/// Reads/overrides all settings found in the given section. It will try to parse each value in the
		/// settings to the correct type.
		/// </summary>
		/// <param name="instance">The instance on which the settings needs to be applied.</param>
		/// <param name="section">The section to be searched.</param>
		/// <param name="settings">The settings.</param>
		public void ReadSettings(object instance, string section, params string[] settings)
		{
			// Each setting name must match a public property name exactly; the property's current
			// value is the default, so absent keys leave it unchanged.
			foreach (string setting in settings)
			{
				PropertyInfo property = instance.GetType().GetProperty(setting);
				if (property == null)
				{
					// Unknown or unsupported properties only log a warning and the loop goes on,
					// so a typo in a setting name does not stop the rest from being read.
					Console.WriteLine(string.Format("Warning: Property \"{0}\" not found in {1}.", setting, instance));
				}
				else if (property.PropertyType == typeof(float[]))
				{
					// The float-array branch must come before the other checks only for clarity;
					// each branch casts the current value to the exact property type, so a null
					// value in a non-nullable property would throw.
					property.SetValue(instance, ReadSetting(section, setting, (float[])property.GetValue(instance, null)), null);
				}
				else if (property.PropertyType == typeof(float))
				{
					property.SetValue(instance, ReadSetting(section, setting, (float)property.GetValue(instance, null)), null);
				}
				else if (property.PropertyType == typeof(int))
				{
					property.SetValue(instance, ReadSetting(section, setting, (int)property.GetValue(instance, null)), null);
				}
				else if (property.PropertyType.IsEnum)
				{
					// Enum properties are checked by IsEnum after the exact-type branches;
					// ReadSetting returns an int, which SetValue accepts for an int-based enum
					// property.
					property.SetValue(instance, ReadSetting(section, setting, (Enum)property.GetValue(instance, null)), null);
				}
				else if (property.PropertyType == typeof(bool))
				{
					property.SetValue(instance, ReadSetting(section, setting, (bool)property.GetValue(instance, null)), null);
				}
				else if (property.PropertyType == typeof(Vector2))
				{
					// Vectors are read as float tuples, so the file must list as many components
					// as the vector has, e.g. "1, 2" for a Vector2.
					property.SetValue(instance, ReadSetting(section, setting, ((Vector2)property.GetValue(instance, null)).ToFloatArray()).ToVector2(), null);
				}
				else if (property.PropertyType == typeof(Vector3))
				{
					property.SetValue(instance, ReadSetting(section, setting, ((Vector3)property.GetValue(instance, null)).ToFloatArray()).ToVector3(), null);
				}
				else if (property.PropertyType == typeof(Vector4))
				{
					property.SetValue(instance, ReadSetting(section, setting, ((Vector4)property.GetValue(instance, null)).ToFloatArray()).ToVector4(), null);
				}
				else
				{
					Console.WriteLine(string.Format("Warning: Setting \"{0}\" of type \"{1}\" is not supported.", setting, property.PropertyType));
				}
			}
		}

		/// <summary>
		/// Reads a float-tuple setting from the general configuration file.
		/// It searches in the Settings section.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>A float array. Size depends on the contents of the configuration file.</returns>
		public float[] ReadSetting(string name, float[] defaultValue)
		{
			// These overloads are shorthands that always search the "Settings" section.
			return ReadSetting("Settings", name, defaultValue);
		}

		/// <summary>
		/// Reads a float setting from the general configuration file. It searches
		/// in the Settings section.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>A float value.</returns>
		public float ReadSetting(string name, float defaultValue)
		{
			return ReadSetting("Settings", name, defaultValue);
		}

		/// <summary>
		/// Reads an integer value from the general configuration file. It searches
		/// in the Settings section.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="defaultValue">The default value if none found.</param>
		/// <returns>An integer value.</returns>
		public int ReadSetting(string name, int defaultValue)
		{
			return ReadSetting("Settings", name, defaultValue);
		}
	}
}
