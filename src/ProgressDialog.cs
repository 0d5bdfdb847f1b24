/*
 * Shows a label and a progress bar for long work done on another thread, with an optional Cancel
 * button. Each IProgressCallback method queues its update with BeginInvoke. The worker therefore
 * never touches the controls directly, and updates run on the dialog's thread in the order they
 * were posted. Cancel only raises a flag, which the worker must poll through IsAborting. End
 * queues Close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	/// <summary>
	/// Modal progress window for a worker thread that is started once the window is shown. The
	/// worker reports through IProgressCallback from its own thread; every call is passed on to
	/// the dialog's thread, and End closes the dialog so that ShowDialog returns.
	/// </summary>
	public class ProgressDialog : System.Windows.Forms.Form, IProgressCallback
	{
		private System.Windows.Forms.Label labText;
		private System.Windows.Forms.ProgressBar prgProgress;
		private System.Windows.Forms.Button btnCancel;

		private System.ComponentModel.Container components;

		/// <summary>
		/// Set once by Cancel and never cleared; the worker decides when to stop.
		/// </summary>
		private bool aborting;

		public ProgressDialog (bool canAbort)
		{
			InitializeComponent();
			btnCancel.Visible = canAbort;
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
			this.labText = new System.Windows.Forms.Label();
			this.prgProgress = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labText
			// 
			this.labText.Location = new System.Drawing.Point(8, 12);
			this.labText.Name = "labText";
			this.labText.Size = new System.Drawing.Size(336, 16);
			this.labText.TabIndex = 0;
			// 
			// prgProgress
			// 
			this.prgProgress.Location = new System.Drawing.Point(8, 36);
			this.prgProgress.Name = "prgProgress";
			this.prgProgress.Size = new System.Drawing.Size(336, 20);
			this.prgProgress.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(252, 68);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(92, 24);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 100);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.prgProgress);
			this.Controls.Add(this.labText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait...";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			aborting = true;
			// Disabling the button shows that the request was taken and blocks repeated clicks.
			btnCancel.Enabled = false;
		}

		public void Begin(int minimum, int maximum)
		{
			// BeginInvoke needs the window handle and throws InvalidOperationException without
			// one, so these methods may be called only after the dialog has been shown.
			BeginInvoke((MethodInvoker) delegate {
				prgProgress.Minimum = minimum;
				prgProgress.Maximum = maximum;
				prgProgress.Value = minimum;
			});
		}

		public void Begin()
		{
			BeginInvoke((MethodInvoker) delegate { prgProgress.Value = prgProgress.Minimum; });
		}

		public void SetRange(int minimum, int maximum)
		{
			BeginInvoke((MethodInvoker) delegate {
				prgProgress.Minimum = minimum;
				prgProgress.Maximum = maximum;
			});
		}

		public void SetText(string text)
		{
			BeginInvoke((MethodInvoker) delegate { labText.Text = text; });
		}

		public void StepTo(int val)
		{
			BeginInvoke((MethodInvoker) delegate {
				// Clamps into the bar's range: with 0 to 100, a value of 150 becomes 100 and -5
				// becomes 0.
				prgProgress.Value = Math.Max(prgProgress.Minimum, Math.Min(prgProgress.Maximum, val));
			});
		}

		public void Increment(int val)
		{
			BeginInvoke((MethodInvoker) delegate { prgProgress.Increment(val); });
		}

		public bool IsAborting
		{
			get { return aborting; }
		}

		public void End()
		{
			// Queued behind the earlier updates, so they are applied before the window closes.
			BeginInvoke((MethodInvoker) delegate { Close(); });
		}
	}
}
