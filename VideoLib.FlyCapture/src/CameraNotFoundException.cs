/*
 * Exception raised by FlyCaptureSource.Init when the bus reports zero cameras; each constructor,
 * including the serialization one, passes its arguments straight to FlyCaptureException.
 */
using System;
using System.Runtime.Serialization;

namespace VideoLib.FlyCapture
{
	[Serializable]
	public class CameraNotFoundException : FlyCaptureException
	{
		public CameraNotFoundException()
			: base()
		{
		}

		public CameraNotFoundException(string message)
			: base(message)
		{
		}

		public CameraNotFoundException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected CameraNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
