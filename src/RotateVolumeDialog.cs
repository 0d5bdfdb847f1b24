/*
 * Modal dialog that collects a rotation request: source and target volume indices, an axis and an
 * angle in degrees. The caller presets the four public fields. Load fills both drop-down lists
 * with one entry per volume from Image3D.image3D.volumeData, selects the preset indices, checks
 * the matching axis button and shows the angle. OK copies the controls back into the fields and
 * closes with DialogResult.OK, while Cancel or Esc closes without changing them. List positions
 * match volumeData positions, so source and target index that array directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	public class RotateVolumeDialog : System.Windows.Forms.Form
	{
		public int  source;
		/// <summary>
		/// With source left at 0, a fresh dialog preselects volume #0 as source and #1 as target.
		/// Load then needs NUM_VOLUMES to be at least 2, since setting SelectedIndex outside the
		/// list throws.
		/// </summary>
		public int  target = 1;
		/// <summary>
		/// 0 is x and 1 is y. Load treats any other value as z, and OK writes z as 2.
		/// </summary>
		public int  axis;
		/// <summary>
		/// Must lie within -180 to 180 when Load runs, because txtAngle rejects values outside its
		/// Minimum and Maximum.
		/// </summary>
		public double angle_deg;
		private System.Windows.Forms.Label statSource;
		private System.Windows.Forms.Label statTarget;
		private System.Windows.Forms.ComboBox lstSource;
		private System.Windows.Forms.ComboBox lstTarget;
		private System.Windows.Forms.RadioButton rbtnX;
		private System.Windows.Forms.RadioButton rbtnY;
		private System.Windows.Forms.RadioButton rbtnZ;
		private System.Windows.Forms.Label statAngle;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.NumericUpDown txtAngle;

		private System.ComponentModel.Container components;

		public RotateVolumeDialog ()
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
			this.statSource = new System.Windows.Forms.Label();
			this.statTarget = new System.Windows.Forms.Label();
			this.lstSource = new System.Windows.Forms.ComboBox();
			this.lstTarget = new System.Windows.Forms.ComboBox();
			this.rbtnX = new System.Windows.Forms.RadioButton();
			this.rbtnY = new System.Windows.Forms.RadioButton();
			this.rbtnZ = new System.Windows.Forms.RadioButton();
			this.statAngle = new System.Windows.Forms.Label();
			this.txtAngle = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.txtAngle)).BeginInit();
			this.SuspendLayout();
			// 
			// statSource
			// 
			this.statSource.Location = new System.Drawing.Point(4, 16);
			this.statSource.Name = "statSource";
			this.statSource.Size = new System.Drawing.Size(88, 16);
			this.statSource.TabIndex = 0;
			this.statSource.Text = "Source volume:";
			// 
			// statTarget
			// 
			this.statTarget.Location = new System.Drawing.Point(4, 48);
			this.statTarget.Name = "statTarget";
			this.statTarget.Size = new System.Drawing.Size(84, 16);
			this.statTarget.TabIndex = 1;
			this.statTarget.Text = "Target volume:";
			// 
			// lstSource
			// 
			this.lstSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstSource.Location = new System.Drawing.Point(92, 12);
			this.lstSource.Name = "lstSource";
			this.lstSource.Size = new System.Drawing.Size(248, 21);
			this.lstSource.TabIndex = 2;
			// 
			// lstTarget
			// 
			this.lstTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstTarget.Location = new System.Drawing.Point(92, 44);
			this.lstTarget.Name = "lstTarget";
			this.lstTarget.Size = new System.Drawing.Size(248, 21);
			this.lstTarget.TabIndex = 3;
			// 
			// rbtnX
			// 
			this.rbtnX.Location = new System.Drawing.Point(8, 84);
			this.rbtnX.Name = "rbtnX";
			this.rbtnX.Size = new System.Drawing.Size(104, 20);
			this.rbtnX.TabIndex = 4;
			this.rbtnX.Text = "Around x-axis";
			// 
			// rbtnY
			// 
			this.rbtnY.Location = new System.Drawing.Point(128, 84);
			this.rbtnY.Name = "rbtnY";
			this.rbtnY.Size = new System.Drawing.Size(104, 20);
			this.rbtnY.TabIndex = 5;
			this.rbtnY.Text = "Around y-axis";
			// 
			// rbtnZ
			// 
			this.rbtnZ.Location = new System.Drawing.Point(248, 84);
			this.rbtnZ.Name = "rbtnZ";
			this.rbtnZ.Size = new System.Drawing.Size(104, 20);
			this.rbtnZ.TabIndex = 6;
			this.rbtnZ.Text = "Around z-axis";
			// 
			// statAngle
			// 
			this.statAngle.Location = new System.Drawing.Point(8, 120);
			this.statAngle.Name = "statAngle";
			this.statAngle.Size = new System.Drawing.Size(88, 16);
			this.statAngle.TabIndex = 7;
			this.statAngle.Text = "Angle in degree:";
			// 
			// txtAngle
			// 
			this.txtAngle.DecimalPlaces = 2;
			this.txtAngle.Location = new System.Drawing.Point(108, 116);
			this.txtAngle.Maximum = new System.Decimal(new int[] {
																	 180,
																	 0,
																	 0,
																	 0});
			// The four ints are the low, middle and high 32-bit words plus a flags word. Setting
			// only the flags' sign bit makes this -180, so the angle ranges from -180 to 180 with
			// two decimals.
			this.txtAngle.Minimum = new System.Decimal(new int[] {
																	 180,
																	 0,
																	 0,
																	 -2147483648});
			this.txtAngle.Name = "txtAngle";
			this.txtAngle.Size = new System.Drawing.Size(84, 20);
			this.txtAngle.TabIndex = 8;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 156);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(92, 24);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(252, 156);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 24);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// RotateVolumeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 188);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtAngle);
			this.Controls.Add(this.statAngle);
			this.Controls.Add(this.rbtnZ);
			this.Controls.Add(this.rbtnY);
			this.Controls.Add(this.rbtnX);
			this.Controls.Add(this.lstTarget);
			this.Controls.Add(this.lstSource);
			this.Controls.Add(this.statTarget);
			this.Controls.Add(this.statSource);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RotateVolumeDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Rotate volume";
			this.Load += new System.EventHandler(this.RotateVolumeDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.txtAngle)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Reads the axis buttons the same way as the flip dialog: if neither X nor Y is checked,
		/// the axis is Z.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (rbtnX.Checked)
			  axis = 0;
			else if (rbtnY.Checked)
			   axis = 1;
			  else
			    axis = 2;
			angle_deg = (double)txtAngle.Value;
			// These indices are volumeData positions because Load added the volumes in index
			// order. A list with no selection gives -1.
			source = lstSource.SelectedIndex;
			target = lstTarget.SelectedIndex;
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void RotateVolumeDialog_Load(object sender, System.EventArgs e)
		{
			// Clearing first keeps each list at exactly NUM_VOLUMES entries if Load runs again on
			// the same instance.
			lstSource.Items.Clear();
			lstTarget.Items.Clear();
			for (int i = 0; i < Image3D.NUM_VOLUMES; i++)
			{
				// Entries read like "#2: " followed by the description, so the number shown equals
				// the list position.
				lstSource.Items.Add("#"+i+": "+Image3D.image3D.volumeData[i].description);
				lstTarget.Items.Add("#"+i+": "+Image3D.image3D.volumeData[i].description);
			}
			// These setters throw if source or target lies outside -1 to NUM_VOLUMES-1.
			lstSource.SelectedIndex = source; 
			lstTarget.SelectedIndex = target; 
			
			if (axis == 0)
			   rbtnX.Checked = true;
			else if (axis == 1)
			   rbtnY.Checked = true;
			 else
			   rbtnZ.Checked = true;
			// Setting Value throws if angle_deg lies outside -180 to 180.
			txtAngle.Value = (Decimal)angle_deg;
		}
	}
}
