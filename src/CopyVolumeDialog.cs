/*
 * Lets the user pick a source slot and a target slot among the program's volume slots. The caller
 * writes source and target before ShowDialog. The Load handler fills both drop-down lists with one
 * entry per slot from Image3D.image3D.volumeData and selects the entries at those indices. OK
 * reads the two selected indices back into the fields and closes with DialogResult.OK. Cancel or
 * Escape closes with DialogResult.Cancel and leaves the fields as they were. The dialog copies no
 * volume data itself; the caller reads the fields after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	/// <summary>
	/// Modal dialog that picks the source and the target slot for copying a volume. Load copies
	/// the public fields into the lists, OK copies the choices back, Cancel leaves them.
	/// </summary>
	public class CopyVolumeDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Slot index from 0 to Image3D.NUM_VOLUMES - 1. Load reads it to preselect an entry, and
		/// OK overwrites it.
		/// </summary>
		public int  source;
		/// <summary>
		/// Defaults to slot 1, so source (0) and target differ when the caller sets neither.
		/// </summary>
		public int  target = 1;
		private System.Windows.Forms.Label statSource;
		private System.Windows.Forms.Label statTarget;
		private System.Windows.Forms.ComboBox lstSource;
		private System.Windows.Forms.ComboBox lstTarget;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.Container components;

		public CopyVolumeDialog ()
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
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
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
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 84);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(92, 24);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(252, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 24);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// CopyVolumeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 116);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lstTarget);
			this.Controls.Add(this.lstSource);
			this.Controls.Add(this.statTarget);
			this.Controls.Add(this.statSource);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CopyVolumeDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Copy volume";
			this.Load += new System.EventHandler(this.CopyVolumeDialog_Load);
			this.ResumeLayout(false);

		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// A list index equals the slot number, because Load adds one entry per slot in slot
			// order.
			source = lstSource.SelectedIndex;
			target = lstTarget.SelectedIndex;
			// Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void CopyVolumeDialog_Load(object sender, System.EventArgs e)
		{
			// Clearing first keeps each list at exactly NUM_VOLUMES entries even if Load runs more
			// than once.
			lstSource.Items.Clear();
			lstTarget.Items.Clear();
			for (int i = 0; i < Image3D.NUM_VOLUMES; i++)
			{
				// Entries read like "#3: Head" for slot 3 described as Head, and both lists get
				// the same text.
				lstSource.Items.Add("#"+i+": "+Image3D.image3D.volumeData[i].description);
				lstTarget.Items.Add("#"+i+": "+Image3D.image3D.volumeData[i].description);
			}
			// Throws ArgumentOutOfRangeException if source or target lies outside 0 to NUM_VOLUMES
			// - 1, so the caller must keep both in range.
			lstSource.SelectedIndex = source; 
			lstTarget.SelectedIndex = target; 
		}
	}
}
