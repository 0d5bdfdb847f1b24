/*
 * Modal dialog for picking the axis along which to flip a volume. The caller presets axis (0, 1 or
 * 2 for x, y, z), Load checks the matching radio button, and OK writes the choice back to axis.
 * Cancel leaves axis as it was.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	public class FlipVolumeDialog : System.Windows.Forms.Form
	{
		public int axis;  // 0=x-axis, 1=y-axis, 2=z-axis

		private System.Windows.Forms.RadioButton rbtnFlipX;
		private System.Windows.Forms.RadioButton rbtnFlipY;
		private System.Windows.Forms.RadioButton rbtnFlipZ;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.Container components;

		public FlipVolumeDialog ()
		{
			InitializeComponent();			
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
			   if (components != null)
				  components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.rbtnFlipX = new System.Windows.Forms.RadioButton();
			this.rbtnFlipY = new System.Windows.Forms.RadioButton();
			this.rbtnFlipZ = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// rbtnFlipX
			// 
			this.rbtnFlipX.Location = new System.Drawing.Point(16, 16);
			this.rbtnFlipX.Name = "rbtnFlipX";
			this.rbtnFlipX.Size = new System.Drawing.Size(104, 24);
			this.rbtnFlipX.TabIndex = 0;
			this.rbtnFlipX.Text = "Along x-axis";
			// 
			// rbtnFlipY
			// 
			this.rbtnFlipY.Location = new System.Drawing.Point(16, 48);
			this.rbtnFlipY.Name = "rbtnFlipY";
			this.rbtnFlipY.Size = new System.Drawing.Size(104, 24);
			this.rbtnFlipY.TabIndex = 1;
			this.rbtnFlipY.Text = "Along y-axis";
			// 
			// rbtnFlipZ
			// 
			this.rbtnFlipZ.Location = new System.Drawing.Point(16, 80);
			this.rbtnFlipZ.Name = "rbtnFlipZ";
			this.rbtnFlipZ.Size = new System.Drawing.Size(104, 24);
			this.rbtnFlipZ.TabIndex = 2;
			this.rbtnFlipZ.Text = "Along z-axis";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 112);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(104, 112);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FlipVolumeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(192, 148);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.rbtnFlipZ);
			this.Controls.Add(this.rbtnFlipY);
			this.Controls.Add(this.rbtnFlipX);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FlipVolumeDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Flip current volume";
			this.Load += new System.EventHandler(this.FlipVolumeDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Load always checks one button, so if neither X nor Y is checked, the choice is Z.
			if (rbtnFlipX.Checked)
			  axis = 0;
			else if (rbtnFlipY.Checked)
			   axis = 1;
			  else
			    axis = 2;
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void FlipVolumeDialog_Load(object sender, System.EventArgs e)
		{
			// Any value other than 0 or 1 preselects the z button.
			if (axis == 0)
			   rbtnFlipX.Checked = true;
			else if (axis == 1)
			   rbtnFlipY.Checked = true;
			 else
			   rbtnFlipZ.Checked = true;
		}
	}
}
