/*
 * Builds Windows Forms editors for an object's parameters and writes edited values back.
 * ParameterControlFactory picks the editor from the parameter's type: a check box for bool, a
 * scroll bar for int with both Minimum and Maximum set, and a text box for other int. Each editor
 * calls its setter once when constructed with the current value and again on every change, and the
 * factory's setters pass the value to ParameterInfo.SetValue. CreateControl places the editor at
 * X, Y in Parent and returns the space it took, so the caller can place the next one below.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VideoLib.Parameters
{
	abstract class AbstractParameterControl
	{
		protected Control[] controls;
		protected string ParamName;
		protected ValueSetter ParamSetter;
		abstract public Size CreateControl(Control Parent, int X, int Y);
		/// <summary>
		/// Disposes the shown controls and nulls the array, which is how CreateControl knows there
		/// is nothing to remove on its next call.
		/// </summary>
		public void DisposeControl()
		{
			foreach(Control ctrl in controls)
				if(ctrl != null)
					ctrl.Dispose();
			controls = null;
		}
	};
	
	class BooleanParameterControl : AbstractParameterControl
	{
		protected bool ParamValue;
        public BooleanParameterControl(string Name, bool DefaultVal, ValueSetter setter)
		{
            ParamName = Name;
            ParamValue = DefaultVal;
            ParamSetter = setter;
            // The setter runs with the default at once, so the parameter is written even if no
            // control is ever created.
            setter(DefaultVal);
		}
		public override Size CreateControl(Control Parent, int X, int Y)
		{
			if(controls != null)
				DisposeControl();
			CheckBox chk = new CheckBox();
			chk.Text = ParamName;
			chk.Checked = ParamValue;
			chk.Location = new Point(X, Y);
			chk.AutoSize = true;
			chk.Visible = true;
			Parent.Controls.Add(chk);
			chk.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
			controls = new Control[1];
			controls[0] = chk;
			return chk.Size;
		}
		void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
			ParamValue = (sender as CheckBox).Checked;
			ParamSetter(ParamValue);
		}
	};
	
	class IntParameterControl : AbstractParameterControl
	{
		protected int ParamValue;
		protected bool RangeLimited;
		protected int  MinVal;
		protected int  MaxVal;
        public IntParameterControl(string Name, int DefaultVal, ValueSetter setter)
        {
            ParamName = Name;
            ParamValue = DefaultVal;
            ParamSetter = setter;
            setter(DefaultVal);
            RangeLimited = false;
        }
        /// <summary>
        /// MinVal and MaxVal are used only when RangeLimited is set, which only this constructor
        /// does.
        /// </summary>
        public IntParameterControl(string Name, int DefaultVal, int MinVal, int MaxVal, ValueSetter setter)
        {
            ParamName = Name;
            ParamValue = DefaultVal;
            ParamSetter = setter;
            setter(DefaultVal);
            RangeLimited = true;
            this.MinVal = MinVal;
            this.MaxVal = MaxVal;
        }
		/// <summary>
		/// The label sits at X, Y and the editor to its right, sized to fill the rest of Parent's
		/// width; the size returned is Parent's full width and the taller of the two controls.
		/// </summary>
		public override Size CreateControl(Control Parent, int X, int Y)
		{
			if(controls != null)
				DisposeControl();
			controls = new Control[2];
			Label lbl = new Label();
			lbl.Text = ParamName;
			lbl.AutoSize = true;
			lbl.Location = new Point(X, Y);
			Parent.Controls.Add(lbl);
			controls[0] = lbl;
			int h;
			if(RangeLimited)
            {
				HScrollBar scr = new HScrollBar();
				scr.Minimum = MinVal;
				scr.Maximum = MaxVal;
				// A scroll bar reaches Maximum - LargeChange + 1, so a step of 1 lets it reach MaxVal.
				scr.LargeChange = 1;
				// ParamValue must lie between MinVal and MaxVal, since HScrollBar throws for a
				// Value outside its range.
				scr.Value = ParamValue;
				scr.Size = new Size(Parent.Width - lbl.Width - X, lbl.Height);
				scr.Location = new Point(X + lbl.Width, Y);
				h = scr.Height;
				Parent.Controls.Add(scr);
				scr.ValueChanged += new EventHandler(Scroll_Changed);
				controls[1] = scr;
			}
			else
            {
				TextBox txt = new TextBox();
				txt.Text = ParamValue.ToString();
				txt.Size = new Size(Parent.Width - lbl.Width - X, lbl.Height);
				txt.Location = new Point(X, Y);
				txt.Location = new Point(X + lbl.Width, Y);
				h = txt.Height;
				Parent.Controls.Add(txt);
				txt.TextChanged += new EventHandler(Text_Changed);
				controls[1] = txt;
			}
			return new Size(Parent.Width, Math.Max(h, lbl.Height));
		}
		void Scroll_Changed(object sender, EventArgs e)
        {
			ParamValue = (sender as HScrollBar).Value;
			ParamSetter(ParamValue);
		}
		/// <summary>
		/// Text that does not parse keeps the last good value, and the setter is still called with
		/// it: after "12", typing "12a" sends 12 again.
		/// </summary>
		void Text_Changed(object sender, EventArgs e)
        {
			int tryVal;
			if(Int32.TryParse((sender as TextBox).Text, out tryVal))
            {
				ParamValue = tryVal;
			}
			ParamSetter(ParamValue);
		}
	};
	
	class ParameterControlFactory
	{
		/// <summary>
		/// Returns null for parameter types other than bool and int. Each setter captures pi and
		/// obj, so edits go to the object passed here.
		/// </summary>
		public static AbstractParameterControl CreateParamControl(ParameterInfo pi, object obj)
		{
			AbstractParameterControl ctrl;
            if(pi.ParamType.Equals(typeof(bool)))
            {
                ctrl = new BooleanParameterControl(
                    pi.Name,
                    (bool)pi.GetValue(obj),
                    delegate(object x)
                    {
                        pi.SetValue(obj, x);
                        return true;
                    });
            }
            else if (pi.ParamType.Equals(typeof(int)))
            {
                if (pi.Maximum != null && pi.Minimum != null)
                {
                    ctrl = new IntParameterControl(
                        pi.Name,
                        (int)pi.GetValue(obj),
                        (int)pi.Minimum,
                        (int)pi.Maximum,
                        delegate(object x)
                        {
                            pi.SetValue(obj, x);
                            return true;
                        });
                }
                else
                {
                    ctrl = new IntParameterControl(
                        pi.Name,
                        (int)pi.GetValue(obj),
                        delegate(object x) 
                        {
                            pi.SetValue(obj, x);
                            return true; 
                        });
                }
            }
			else
				ctrl = null;
		
			return ctrl;
		}
	};
}
