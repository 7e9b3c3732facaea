using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MiriLia
{
	public partial class ItemList
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label = new Label();
			this.vScrollBar = new VScrollBar();
			this.panel = new Panel();
			this.hScrollBar = new HScrollBar();

			this.SuspendLayout();
			//
			// label
			//
			this.label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.label.BackColor = SystemColors.Control;
			this.label.Location = new Point(0, 0);
			this.label.Name = "label";
			this.label.Size = new Size(200, 200);
			this.label.TabIndex = 0;
			this.label.TextAlign = ContentAlignment.MiddleCenter;
			this.label.UseMnemonic = false;
			// 
			// vScrollBar
			// 
			this.vScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.vScrollBar.Location = new Point(0, 0);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new Size(16, 200);
			this.vScrollBar.TabIndex = 0;
			this.vScrollBar.ValueChanged += new EventHandler(this.vScrollBar_ValueChanged);
			// 
			// panel
			// 
			this.panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
						| AnchorStyles.Left | AnchorStyles.Right;
			this.panel.BackColor = SystemColors.Window;
			this.panel.BorderStyle = BorderStyle.Fixed3D;
			this.panel.Location = new Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new Size(500, 200);
			this.panel.TabIndex = 0;
			this.panel.TabStop = true;
			this.panel.MouseMove += new MouseEventHandler(this.panel_MouseMove);
			this.panel.MouseDown += new MouseEventHandler(this.panel_MouseDown);
			// 
			// hScrollBar
			// 
			this.hScrollBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.hScrollBar.Location = new Point(0, 0);
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new Size(200, 16);
			this.hScrollBar.TabIndex = 0;
			this.hScrollBar.ValueChanged += new EventHandler(this.hScrollBar_ValueChanged);
			// 
			// ItemList
			// 
			this.BackColor = SystemColors.Control;
			this.Dock = DockStyle.Fill;
			this.Layout += new LayoutEventHandler(this.ItemList_Layout);
			this.Leave += new EventHandler(this.ItemList_Leave);
			this.Resize += new EventHandler(this.ItemList_Resize);
			this.KeyPress += new KeyPressEventHandler(this.ItemList_KeyPress);
			this.Enter += new EventHandler(this.ItemList_Enter);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
