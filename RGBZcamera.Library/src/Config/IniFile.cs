using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RGBZcamera.Library.Config
{
	/// <summary>
	/// Reads values from a Windows-style .ini file: "[Section]" headers, "key = value" lines and
	/// comment lines starting with ';' or '#'. Section and key names are case-insensitive. The file
	/// is read again on every call, so edits show up on the next read.
	/// </summary>
	public class IniFile
	{
		/// <summary>
		/// The path of the .ini file.
		/// </summary>
		public string Path { get; protected set; }

		/// <summary>
		/// The culture used to parse numbers: invariant, so "0.5" reads the same in every locale.
		/// </summary>
		public CultureInfo Culture { get; protected set; }

		/// <summary>
		/// Opens the given .ini file for reading.
		/// </summary>
		/// <param name="path">The .ini file.</param>
		public IniFile(string path)
		{
			Path = path;
			Culture = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// Reads the value of a key, trimmed; "" when the file, section or key is absent.
		/// </summary>
		public string ReadString(string section, string key)
		{
			if (!File.Exists(Path))
				return "";

			bool inSection = false;
			foreach (string rawLine in File.ReadAllLines(Path))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
					continue;

				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
					continue;
				}

				int equals = line.IndexOf('=');
				if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(equals + 1).Trim();
			}

			return "";
		}

		/// <summary>
		/// Reads an integer; 0 when the key is absent.
		/// </summary>
		public int ReadInt(string section, string key)
		{
			string value = ReadString(section, key);
			return value.Length == 0 ? 0 : int.Parse(value, Culture);
		}

		/// <summary>
		/// Reads a float; 0 when the key is absent.
		/// </summary>
		public float ReadFloat(string section, string key)
		{
			string value = ReadString(section, key);
			return value.Length == 0 ? 0 : float.Parse(value, Culture);
		}

		/// <summary>
		/// Reads a list of floats separated by commas, semicolons or white space; brackets are
		/// ignored, so Calib_Results lines such as "[ 319.5 ; 239.5 ]" parse. An absent key gives an
		/// empty array.
		/// </summary>
		public float[] ReadFloatTuple(string section, string key)
		{
			return ReadString(section, key)
				.Split(new[] { ',', ';', ' ', '\t', '[', ']' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => float.Parse(x, Culture))
				.ToArray();
		}
	}
}
