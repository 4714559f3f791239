/*
 * A panel with a combo box listing nodes above a PropertyGrid that edits the selected node. The
 * constructor builds this two-row layout with layout suspended until every control is configured.
 * SetNodes fills the list, and a selection change shows the chosen node in the grid. A
 * context-menu "Reset" item resets the selected property, and it is enabled only when the property
 * supports resetting. A resize handler keeps both controls at the panel's width and gives the grid
 * the height left below the combo row.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;

namespace VideoLib.Utils
{
	public class NodePropertyGrid : System.Windows.Forms.TableLayoutPanel
	{
		private ComboBox comboBox;

		private PropertyGrid propertyGrid;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem resetItem;

		public NodePropertyGrid()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.contextMenu = new ContextMenuStrip();
			this.resetItem = new ToolStripMenuItem();

			this.comboBox = new ComboBox();

			// Suspending layout lets all the properties below be applied with a single layout pass
			// at the end.
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();

			//
			// comboBox
			//
			comboBox.Dock = DockStyle.Fill;
			comboBox.FlatStyle = FlatStyle.Popup;
			comboBox.FormattingEnabled = true;
			comboBox.Location = new System.Drawing.Point(0, 0);
			comboBox.Margin = new Padding(0, 0, 0, 2);
			comboBox.MaxDropDownItems = 30;
			comboBox.Name = "comboBox";
			comboBox.Size = new Size(this.Width, 21); // no real reason to do this, as width and height are modified on demand anyway...
			comboBox.TabIndex = 0;

			//
			// propertyGrid
			//

			this.propertyGrid.ContextMenuStrip = this.contextMenu;
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.Location = new System.Drawing.Point(0, 23);
			this.propertyGrid.Margin = new Padding(0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(this.Width, this.Height - 23); // no real reason to do this, as width and height are modified on demand anyway...
			this.propertyGrid.TabIndex = 1;
			this.propertyGrid.ToolbarVisible = false;
			//
			// contextMenu
			//
			this.contextMenu.Items.AddRange(new ToolStripItem[] {
            this.resetItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.ShowImageMargin = false;
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			//
			// resetItem
			//
			this.resetItem.Name = "resetItem";
			this.resetItem.Text = "Reset";
			this.resetItem.Click += new System.EventHandler(this.resetValueMenuItem_Click);

			//
			// this
			//
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.ColumnCount = 1;
			this.ColumnStyles.Add(new ColumnStyle());
			// The grid goes in row 1 and the combo box in row 0, so the combo box sits on top.
			this.Controls.Add(this.propertyGrid, 0, 1);
			this.Controls.Add(this.comboBox, 0, 0);

			this.Dock = DockStyle.Fill;
			this.Location = new Point(3, 16);
			this.RowCount = 2;
			this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			this.RowStyles.Add(new RowStyle(SizeType.AutoSize));

			this.Resize += new System.EventHandler(this.NodePropertyGrid_Resize);

			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public void SetNodes(IEnumerable<INode> nodes)
		{
			// Each call adds one more handler, and each of them copies the selected node into the
			// grid.
			this.comboBox.SelectedIndexChanged += new System.EventHandler((object sender, System.EventArgs eventArgs) =>
			{
				propertyGrid.SelectedObject = comboBox.SelectedItem;
			});

			comboBox.DataSource = nodes.ToList();

			// BEGIN: this item needs to be executed on the "GUI looper" thread...
			this.BeginInvoke((System.Delegate)new System.Action(() =>
		   {
			   comboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
			   comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;

			   propertyGrid.SelectedObject = comboBox.SelectedItem;
		   }));
			// END: this item needs to be executed on the "GUI looper" thread...
		}

		private void NodePropertyGrid_Resize(object sender, System.EventArgs e)
		{
			comboBox.Width = this.Width;
			propertyGrid.Width = this.Width;
			// The 23 pixels left for the top row are the combo box's 21-pixel height plus its
			// 2-pixel bottom margin.
			propertyGrid.Height = this.Height - 23;
		}

		private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var selectedItem = this.propertyGrid.SelectedGridItem;
			// The item is enabled only when the selected grid item has a property descriptor whose
			// value can be reset, so the Click handler acts only on such a property.
			this.resetItem.Enabled =
				selectedItem != null && selectedItem.PropertyDescriptor != null &&
				selectedItem.PropertyDescriptor.CanResetValue(this.propertyGrid.SelectedObject);
		}
		private void resetValueMenuItem_Click(object sender, System.EventArgs e)
		{
			this.propertyGrid.SelectedGridItem.PropertyDescriptor.ResetValue(this.propertyGrid.SelectedObject);
			// Refresh makes the grid show the value after the reset.
			this.propertyGrid.Refresh();
		}
	}
}
