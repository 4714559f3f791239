/*
 * Exception for a width, height and format combination that has no entry in VideoMode's table.
 * VideoMode's implicit conversion throws it.
 */
using System;
using System.Runtime.Serialization;

namespace VideoLib.FlyCapture
{
	[Serializable]
	public class InvalidVideoModeException : FlyCaptureException
	{
		public InvalidVideoModeException()
		{
		}

		/// <summary>
		/// The message is built from the mode's fields: 640, 480, Rgb gives "VideoMode 640x480-Rgb
		/// is not supported."
		/// </summary>
		public InvalidVideoModeException(VideoLib.FlyCapture.VideoMode videoMode) 
			: base (String.Format("VideoMode {0}x{1}-{2} is not supported.", videoMode.Width, videoMode.Height, videoMode.Format))
		{
		}

		public InvalidVideoModeException(string message)
			: base(message)
		{
		}

		public InvalidVideoModeException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected InvalidVideoModeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
