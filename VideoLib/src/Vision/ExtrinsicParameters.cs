using System;

namespace VideoLib.Vision {
	/// <summary>A collection of properties for the extrinsic camera matrix.</summary>
	public class ExtrinsicParameters {
		/// <summary>Gets or sets the 3-by-4 extrinsic matrix entries.</summary>
		/// <value>The 3-by-4 extrinsic matrix entries.</value>
		public float[] P { get; set; }
		/// <summary>Initializes a new instance of the <see cref="ExtrinsicParameters"/> class.</summary>
		public ExtrinsicParameters() {
			P = new float[12];
			P[0] = 1.0f;
			P[5] = 1.0f;
			P[10] = 1.0f;
		}

		/// <summary>Gets or sets the <see cref="System.Single"/> at the specified index.</summary>
		/// <value>The <see cref="System.Single"/>.</value>
		public float this[int index] {
			get {
				if (P == null || P.Length != 12) P = new float[12];
				return P[index];
			}
			set {
				if (P == null || P.Length != 12) P = new float[12];
				if (index >= 0 && index < P.Length) P[index] = value;
			}
		}
		/// <summary>Gets or sets the rotation matrix.</summary>
		/// <value>The rotation matrix.</value>
		public float[] R {
			get { return new float[] { P[0], P[1], P[2], P[4], P[5], P[6], P[8], P[9], P[10] }; }
			set {
				if (value.Length != 9) throw new ArgumentException("Rotation matrix requries 9 entries (3-by-3).");
				if (P == null || P.Length != 12) P = new float[12];
				P[0] = value[0];
				P[1] = value[1];
				P[2] = value[2];
				P[4] = value[3];
				P[5] = value[4];
				P[6] = value[5];
				P[8] = value[6];
				P[9] = value[7];
				P[10] = value[8];
			}
		}
		/// <summary>Gets or sets the translation vector.</summary>
		/// <value>The translation vector.</value>
		public float[] T {
			get { return new float[] { P[3], P[7], P[11] }; }
			set {
				if (value.Length != 3) throw new ArgumentException("Translation vector requries 3 entries.");
				if (P == null || P.Length != 12) P = new float[12];
				P[3] = value[0];
				P[7] = value[1];
				P[11] = value[2];
			}
		}
		/// <summary>Sets the rotation vector.</summary>
		/// <value>The rotation vector.</value>
		public float[] O {
			set {
				if (value.Length != 3) throw new ArgumentException("Rotation vector requries 3 entries.");
				if (P == null || P.Length != 12) P = new float[12];
				float magnitude = (float)Math.Sqrt((value[0] * value[0])
				                                   + (value[1] * value[1])
				                                   + (value[2] * value[2]));
				if (magnitude < Single.Epsilon) {
					R = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
					return;
				}
				float x = value[0] / magnitude;
				float y = value[1] / magnitude;
				float z = value[2] / magnitude;
				float cosine = (float)Math.Cos(magnitude);
				float sine = (float)Math.Sin(magnitude);
				float cosine1 = 1.0f - cosine;
				P[0] = cosine + x * x * cosine1; P[1] = -z * sine + x * y * cosine1; P[2] = y * sine + x * z * cosine1;
				P[4] = z * sine + y * x * cosine1; P[5] = cosine + y * y * cosine1; P[6] = -x * sine + y * z * cosine1;
				P[8] = -y * sine + z * x * cosine1; P[9] = x * sine + z * y * cosine1; P[10] = cosine + z * z * cosine1;
			}
		}
	}
}
