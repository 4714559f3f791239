using System;
using System.Windows.Forms;

namespace VideoLib.Vision {
	/// <summary>A collection of properties for an intrinsic camera matrix.</summary>
	public class IntrinsicParameters {
		/// <summary>Gets or sets the horizontal focal length in pixels.</summary>
		/// <value>The horizontal focal length in pixels.</value>
		public float Fx { get; set; }
		/// <summary>Gets or sets the vertical focal length in pixels.</summary>
		/// <value>The vertical focal length in pixels.</value>
		public float Fy { get; set; }
		/// <summary>Gets or sets the horizontal principle point coordinate in pixels.</summary>
		/// <value>The horizontal principle point coordinate in pixels.</value>
		public float Cx { get; set; }
		/// <summary>Gets or sets the vertical principle point coordinate in pixels.</summary>
		/// <value>The vertical principle point coordinate in pixels.</value>
		public float Cy { get; set; }
		/// <summary>Gets or sets the skew constant.</summary>
		/// <value>The skew constant.</value>
		public float Alpha { get; set; }
		/// <summary>Gets or sets the first order radial distortion constant.</summary>
		/// <value>The first order radial distortion constant.</value>
		public float K1 { get; set; }
		/// <summary>Gets or sets the second order radial distortion constant.</summary>
		/// <value>The second order radial distortion constant.</value>
		public float K2 { get; set; }
		/// <summary>Gets or sets the third order radial distortion constant.</summary>
		/// <value>The third order radial distortion constant.</value>
		public float K3 { get; set; }
		/// <summary>Gets or sets the first order tangential distortion constant.</summary>
		/// <value>The first order tangential distortion constant.</value>
		public float K4 { get; set; }
		/// <summary>Gets or sets the second order tangential distortion constant.</summary>
		/// <value>The second order tangential distortion constant.</value>
		public float K5 { get; set; }
		/// <summary>Gets or sets the principle point coordinates in pixels.</summary>
		/// <value>The principle point coordinates in pixels.</value>
		public float[] C {
			get { return new float[] { Cx, Cy }; }
			set {
				if (value.Length != 2) throw new ArgumentException("Expecting float[2].");
				Cx = value[0];
				Cy = value[1];
			}
		}
		/// <summary>Sets the horizontal and vertical focal lengths in pixels.</summary>
		/// <value>The horizontal and vertical focal lengths in pixels.</value>
		public float F {
			set { Fx = value; Fy = value; }
		}
		/// <summary>Gets or sets the radial and tangential distortions.</summary>
		/// <value>The radial and tangential distortions.</value>
		public float[] K {
			get { return new float[] { K1, K2, K3, K4, K5 }; }
			set {
				if (value.Length >= 1) K1 = value[0];
				if (value.Length >= 2) K2 = value[1];
				if (value.Length >= 3) K3 = value[2];
				if (value.Length >= 4) K4 = value[3];
				if (value.Length >= 5) K5 = value[4];
			}
		}
	}
}
