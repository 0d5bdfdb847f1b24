/*
 * Edits three voxel dimensions in millimetres and a text description. The caller sets the four
 * public fields and calls ShowDialog. The Load handler moves the fields into three NumericUpDown
 * boxes and a text box. OK converts the boxes' decimal values back to double and stores the text.
 * Cancel or Escape closes without touching the fields. Values leave the dialog only through these
 * fields, so the caller reads them after a DialogResult.OK result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	/// <summary>
	/// Modal dialog for the voxel sizes in mm and the description of the current volume. Load
	/// copies the public fields into the controls, OK copies them back, Cancel leaves them.
	/// </summary>
	public class SettingsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Size of one voxel along the width in millimetres. Like the height and depth fields, it
		/// must lie between 0.001 and 1000 before the dialog loads.
		/// </summary>
		public double voxelWidth_mm;
		public double voxelHeight_mm;
		public double voxelDepth_mm;
		/// <summary>
		/// Copied into the text box unchanged by Load, and replaced by whatever was typed on OK,
		/// empty text included.
		/// </summary>
		public string description = "";
		private System.Windows.Forms.Label statVoxelWidth;
		private System.Windows.Forms.Label statVoxelHeight;
		private System.Windows.Forms.Label statVoxelDepth;
		private System.Windows.Forms.Label statDescription;
		private System.Windows.Forms.NumericUpDown txtVoxelWidth;
		private System.Windows.Forms.NumericUpDown txtVoxelHeight;
		private System.Windows.Forms.NumericUpDown txtVoxelDepth;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.Container components;

		public SettingsDialog ()
		{
			InitializeComponent ();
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

		private void InitializeComponent ()
		{
			this.statVoxelWidth = new System.Windows.Forms.Label();
			this.statVoxelHeight = new System.Windows.Forms.Label();
			this.statVoxelDepth = new System.Windows.Forms.Label();
			this.statDescription = new System.Windows.Forms.Label();
			this.txtVoxelWidth = new System.Windows.Forms.NumericUpDown();
			this.txtVoxelHeight = new System.Windows.Forms.NumericUpDown();
			this.txtVoxelDepth = new System.Windows.Forms.NumericUpDown();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelDepth)).BeginInit();
			this.SuspendLayout();
			// 
			// statVoxelWidth
			// 
			this.statVoxelWidth.Location = new System.Drawing.Point(8, 16);
			this.statVoxelWidth.Name = "statVoxelWidth";
			this.statVoxelWidth.Size = new System.Drawing.Size(120, 16);
			this.statVoxelWidth.TabIndex = 0;
			this.statVoxelWidth.Text = "Voxel width in mm:";
			// 
			// txtVoxelWidth
			// 
			this.txtVoxelWidth.DecimalPlaces = 3;
			this.txtVoxelWidth.Location = new System.Drawing.Point(136, 12);
			// 1000 with scale 0, and 1 with scale 3 (0.001): voxel sizes stay above zero.
			this.txtVoxelWidth.Maximum = new System.Decimal(new int[] {1000, 0, 0, 0});
			this.txtVoxelWidth.Minimum = new System.Decimal(new int[] {1, 0, 0, 196608});
			this.txtVoxelWidth.Name = "txtVoxelWidth";
			this.txtVoxelWidth.Size = new System.Drawing.Size(84, 20);
			this.txtVoxelWidth.TabIndex = 1;
			// 
			// statVoxelHeight
			// 
			this.statVoxelHeight.Location = new System.Drawing.Point(8, 48);
			this.statVoxelHeight.Name = "statVoxelHeight";
			this.statVoxelHeight.Size = new System.Drawing.Size(120, 16);
			this.statVoxelHeight.TabIndex = 2;
			this.statVoxelHeight.Text = "Voxel height in mm:";
			// 
			// txtVoxelHeight
			// 
			this.txtVoxelHeight.DecimalPlaces = 3;
			this.txtVoxelHeight.Location = new System.Drawing.Point(136, 44);
			this.txtVoxelHeight.Maximum = new System.Decimal(new int[] {1000, 0, 0, 0});
			this.txtVoxelHeight.Minimum = new System.Decimal(new int[] {1, 0, 0, 196608});
			this.txtVoxelHeight.Name = "txtVoxelHeight";
			this.txtVoxelHeight.Size = new System.Drawing.Size(84, 20);
			this.txtVoxelHeight.TabIndex = 3;
			// 
			// statVoxelDepth
			// 
			this.statVoxelDepth.Location = new System.Drawing.Point(8, 80);
			this.statVoxelDepth.Name = "statVoxelDepth";
			this.statVoxelDepth.Size = new System.Drawing.Size(120, 16);
			this.statVoxelDepth.TabIndex = 4;
			this.statVoxelDepth.Text = "Voxel depth in mm:";
			// 
			// txtVoxelDepth
			// 
			this.txtVoxelDepth.DecimalPlaces = 3;
			this.txtVoxelDepth.Location = new System.Drawing.Point(136, 76);
			this.txtVoxelDepth.Maximum = new System.Decimal(new int[] {1000, 0, 0, 0});
			this.txtVoxelDepth.Minimum = new System.Decimal(new int[] {1, 0, 0, 196608});
			this.txtVoxelDepth.Name = "txtVoxelDepth";
			this.txtVoxelDepth.Size = new System.Drawing.Size(84, 20);
			this.txtVoxelDepth.TabIndex = 5;
			// 
			// statDescription
			// 
			this.statDescription.Location = new System.Drawing.Point(8, 112);
			this.statDescription.Name = "statDescription";
			this.statDescription.Size = new System.Drawing.Size(120, 16);
			this.statDescription.TabIndex = 6;
			this.statDescription.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(136, 108);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(208, 20);
			this.txtDescription.TabIndex = 7;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 144);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(92, 24);
			this.btnOK.TabIndex = 8;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(252, 144);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 24);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SettingsDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 176);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.statDescription);
			this.Controls.Add(this.txtVoxelDepth);
			this.Controls.Add(this.statVoxelDepth);
			this.Controls.Add(this.txtVoxelHeight);
			this.Controls.Add(this.statVoxelHeight);
			this.Controls.Add(this.txtVoxelWidth);
			this.Controls.Add(this.statVoxelWidth);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.SettingsDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtVoxelDepth)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Value always stays within the box limits, so after OK all three fields hold positive
			// sizes of at most 1000 mm.
			voxelWidth_mm = (double)txtVoxelWidth.Value;
			voxelHeight_mm = (double)txtVoxelHeight.Value;
			voxelDepth_mm = (double)txtVoxelDepth.Value;
			// The description is taken as typed, with no trimming or check.
			description = txtDescription.Text;
			// Setting DialogResult closes the modal form, and the fields are already updated when
			// ShowDialog returns OK.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void SettingsDialog_Load(object sender, System.EventArgs e)
		{
			// The Value setter throws ArgumentOutOfRangeException for a size outside 0.001 to
			// 1000. An unset field still holds 0 and fails here, so the caller must set every size
			// in range first.
			txtVoxelWidth.Value = (Decimal)voxelWidth_mm;
			txtVoxelHeight.Value = (Decimal)voxelHeight_mm;
			txtVoxelDepth.Value = (Decimal)voxelDepth_mm;
			txtDescription.Text = description;
		}
	}
}
