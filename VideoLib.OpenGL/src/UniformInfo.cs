/*
 * Links one property of a node instance to a uniform in its shader program, and uploads the
 * property's current value on each UpdateUniform call. Location also serves as state: -1 means the
 * uniform was not found, so a warning prints once and Location drops to -2. Texture properties are
 * rebound to the attribute's unit on every call. Other values are skipped when they equal the last
 * uploaded one, except arrays, which are always re-sent.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Reflection;

namespace VideoLib.OpenGL
{
	public class UniformInfo
	{
		public UniformInfo (object instance, PropertyInfo propertyInfo, string uniformName, int location, UniformAttribute attribute)
		{
			Instance = instance;
			Property = propertyInfo;
			Name = uniformName;
			Location = location;
			Attribute = attribute;
		}

		public object Instance { get; protected set; }
		public PropertyInfo Property { get; protected set; }
		public string Name { get; protected set; }
		public int Location { get; protected set; }
		public UniformAttribute Attribute { get; set; }

		private object lastValue;

		public void UpdateUniform()
		{
			// A value below -1 marks a missing uniform that has already been reported.
			if (Location < -1)
			{
				return;
			}
			else if (Location == -1)
			{
				Console.WriteLine(string.Format("Warning: The uniform '{0}' could not be found in {1}'s shader program.", Name, Instance));
				// Lowering the value to -2 makes the warning print only once.
				--Location;
				return;
			}

			var value = Property.GetValue(Instance, null);
			var t = Property.PropertyType;

			if (Property.PropertyType.Equals(typeof(Texture)))
			{
				var tex = (Texture)value;
				GL.Uniform1(Location, Attribute.Unit);
				tex.Bind(TextureUnit.Texture0 + Attribute.Unit);
				return;
			}

			// The check compares boxed values with Equals, so a float that stays at 0.5 skips the
			// GL call.
			if (lastValue != null && !t.IsArray && lastValue.Equals(value))
			{
				return;
			}

			if (t.Equals(typeof(float)))
			{
				GL.Uniform1(Location, (float)value);
			}
			else if (t.Equals(typeof(uint)))
			{
				GL.Uniform1(Location, (uint)value);
			}
			else if (t.Equals(typeof(int)))
			{
				GL.Uniform1(Location, (int)value);
			}
			else if (t.Equals(typeof(bool)))
			{
				GL.Uniform1(Location, ((bool)value) ? 1 : 0);
			}
			else if (t.IsEnum)
			{
				GL.Uniform1(Location, (int)value);
			}
			else if (t.Equals(typeof(Vector2)))
			{
				GL.Uniform2(Location, (Vector2)value);
			}
			else if (t.Equals(typeof(Vector3)))
			{
				GL.Uniform3(Location, (Vector3)value);
			}
			else if (t.Equals(typeof(Vector4)))
			{
				GL.Uniform4(Location, (Vector4)value);
			}
			else if (t.Equals(typeof(float[])))
			{
				float[] data = (float[])value;
				// The GL call receives a reference to the first element and uses Length as the
				// element count.
				GL.Uniform1(Location, data.Length, ref data[0]);
			}
			else if (t.Equals(typeof(Vector2[])))
			{
				Vector2[] data = (Vector2[])value;
				GL.Uniform2(Location, data.Length, ref data[0].X);
			}
			else if (t.Equals(typeof(Vector3[])))
			{
				Vector3[] data = (Vector3[])value;
				GL.Uniform3(Location, data.Length, ref data[0].X);
			}
			else if (t.Equals(typeof(Vector4[])))
			{
				Vector4[] data = (Vector4[])value;
				GL.Uniform4(Location, data.Length, ref data[0].X);
			}
			else
			{
				throw new NotImplementedException(string.Format("Cannot handle type '{0}'.", t));
			}

			// The value is cached only after an upload, so an unsupported type throws before
			// anything is cached.
			lastValue = value;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} => {2}", Property.PropertyType.Name, Name, Location);
		}
	}
}
