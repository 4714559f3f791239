/*
 * Builds editing controls for an object's parameters and stacks them from top to bottom.
 * LinkWithVariable asks ParameterReflector for the parameters of the object's type, creates one
 * control per parameter through ParameterControlFactory and places each one directly below the
 * previous one. The panel's height becomes the sum of their heights. A later call disposes the
 * earlier controls first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace VideoLib.Parameters
{
	public class ParameterControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		// container for all AbstractParameterControls
		private List<AbstractParameterControl> ParamControls = new List<AbstractParameterControl>();

		public ParameterControl()
		{
			InitializeComponent();
		}

		public void LinkWithVariable(object var)
		{
			// A null argument throws NullReferenceException here.
			Type type = var.GetType();
			List<ParameterInfo> paramInfos = ParameterReflector.EnumerateParameters(type);
			//destroy previous controls if LinkWithVariable is called another time with another class
			if (ParamControls.Count > 0)
			{
				foreach (AbstractParameterControl paramControl in ParamControls) 
				{
					paramControl.DisposeControl();
				}
				ParamControls.Clear();
			}

			AbstractParameterControl abstractParamControl;
			int totalHeight = 0;
			foreach (ParameterInfo paramInfo in paramInfos)
			{
				abstractParamControl = ParameterControlFactory.CreateParamControl(paramInfo, var);
				// The factory makes controls for bool and int only; other types get none.
				if (abstractParamControl == null)
					continue;
				ParamControls.Add(abstractParamControl);
				// The running total is both the y position of the next control and the final
				// height; for heights 25 and 30 they sit at y 0 and y 25, and the total is 55.
				totalHeight += abstractParamControl.CreateControl(this, 0, totalHeight).Height;
			}

			//reset size of parent to cover all allocated controls
			Size = new Size(Width, totalHeight);

		}



		protected override void OnPaint(PaintEventArgs e)
		{
			if (DesignMode)
			{
				// Shown only in the designer, where no parameters are linked.
				Font font = new Font("Arial", 24f, FontStyle.Bold, GraphicsUnit.Pixel);
				e.Graphics.DrawString("Parameter Control", font, Brushes.Black, 0, 0);
			}
		}
		protected override void Dispose(bool disposing) { if (disposing && (components != null)) { components.Dispose(); } base.Dispose(disposing); }
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ParameterControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "ParameterControl";
			this.Size = new System.Drawing.Size(153, 153);
			this.ResumeLayout(false);

		}
	}
}
