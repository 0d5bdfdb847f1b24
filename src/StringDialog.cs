/*
 * Prompts for a single line of text in a modal window. The caller fills title, description and
 * input before ShowDialog. The Load handler puts title in the caption bar, description in the
 * label above the box, and input in the box as a preset answer. OK stores the box's text in input
 * and closes with DialogResult.OK. Cancel or Escape closes with DialogResult.Cancel and leaves
 * input as the caller set it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	/// <summary>
	/// Modal dialog that asks for one line of text. The caller sets title, description (the
	/// prompt) and input; OK copies the text box back into input, Cancel leaves it.
	/// </summary>
	public class StringDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Becomes the window caption in Load; InitializeComponent sets no caption of its own.
		/// </summary>
		public string title = "";
		/// <summary>
		/// Shown in the label above the text box. The label is one line high and 336 pixels wide.
		/// </summary>
		public string description = "";
		/// <summary>
		/// Holds the preset answer on entry and the typed answer after OK. It can come back empty
		/// if the user clears the box.
		/// </summary>
		public string input = "";
		private System.Windows.Forms.Label labDescription;
		private System.Windows.Forms.TextBox txtInput;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.Container components;

		public StringDialog ()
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
			this.labDescription = new System.Windows.Forms.Label();
			this.txtInput = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labDescription
			// 
			this.labDescription.Location = new System.Drawing.Point(8, 12);
			this.labDescription.Name = "labDescription";
			this.labDescription.Size = new System.Drawing.Size(336, 16);
			this.labDescription.TabIndex = 0;
			// 
			// txtInput
			// 
			this.txtInput.Location = new System.Drawing.Point(8, 36);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new System.Drawing.Size(336, 20);
			this.txtInput.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 68);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(92, 24);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(252, 68);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// StringDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 100);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtInput);
			this.Controls.Add(this.labDescription);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StringDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.StringDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The text is taken as typed, with no trimming.
			input = txtInput.Text;
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void StringDialog_Load(object sender, System.EventArgs e)
		{
			// Runs when the form loads, so the fields must be set before ShowDialog for them to
			// appear.
			Text = title;
			labDescription.Text = description;
			txtInput.Text = input;
		}
	}
}
