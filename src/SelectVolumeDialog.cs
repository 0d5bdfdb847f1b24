/*
 * A modal dialog for picking one of Image3D.NUM_VOLUMES volume slots and editing each slot's
 * description. The caller may set title and selection before showing it. The Load handler puts
 * title in the caption, clamps selection into range, checks that slot's radio button and fills
 * every row from Image3D.image3D.volumeData. OK writes every row's description back to volumeData
 * and stores the checked index in selection. Cancel writes nothing back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Image3D_2
{
	public class SelectVolumeDialog : System.Windows.Forms.Form
	{
		public string title = "";

		public int selection;

		private RadioButton[] rbtnVolume;
		private TextBox[] txtDescription;
		private TextBox[] txtDirectory;
		private System.Windows.Forms.Label statVolume;
		private System.Windows.Forms.Label statDescription;
		private System.Windows.Forms.Label statDirectory;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectVolumeDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Each slot gets one radio button and two text boxes at the same index. Rows are
			// stacked 28 pixels apart from y 32, so slot 2 sits at y 88.
			rbtnVolume = new RadioButton[Image3D.NUM_VOLUMES];
			txtDescription = new TextBox[Image3D.NUM_VOLUMES];
			txtDirectory = new TextBox[Image3D.NUM_VOLUMES];

			for(int i=0; i<Image3D.NUM_VOLUMES; i++) {
				rbtnVolume[i] = new RadioButton();
				rbtnVolume[i].Text = "#" + i;
				rbtnVolume[i].Location = new Point(12, 32 + i*28);
				rbtnVolume[i].Size = new Size(70, 20);
				rbtnVolume[i].TabIndex = i;
				// All radio buttons sit directly on the form, so WinForms lets only one of them be
				// checked at a time.
				Controls.Add(rbtnVolume[i]);

				txtDescription[i] = new TextBox();
				// These placeholder texts are replaced from volumeData in the Load handler.
				txtDescription[i].Text = "test";
				txtDescription[i].Location = new Point(92, 32 + i*28);
				txtDescription[i].Size = new Size(208, 20);
				Controls.Add(txtDescription[i]);

				txtDirectory[i] = new TextBox();
				txtDirectory[i].Text = "dir.";
				txtDirectory[i].Location = new Point(316, 32 + i*28);
				txtDirectory[i].Size = new Size(320, 20);
				txtDirectory[i].ReadOnly = true;
				Controls.Add(txtDirectory[i]);
			}

			title = "Select a 3D volume";
			selection = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.statVolume = new System.Windows.Forms.Label();
			this.statDescription = new System.Windows.Forms.Label();
			this.statDirectory = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// statVolume
			// 
			this.statVolume.Location = new System.Drawing.Point(12, 12);
			this.statVolume.Name = "statVolume";
			this.statVolume.Size = new System.Drawing.Size(60, 16);
			this.statVolume.TabIndex = 0;
			this.statVolume.Text = "Volume";
			// 
			// statDescription
			// 
			this.statDescription.Location = new System.Drawing.Point(92, 12);
			this.statDescription.Name = "statDescription";
			this.statDescription.Size = new System.Drawing.Size(68, 16);
			this.statDescription.TabIndex = 1;
			this.statDescription.Text = "Description";
			// 
			// statDirectory
			// 
			this.statDirectory.Location = new System.Drawing.Point(316, 12);
			this.statDirectory.Name = "statDirectory";
			this.statDirectory.Size = new System.Drawing.Size(56, 16);
			this.statDirectory.TabIndex = 2;
			this.statDirectory.Text = "Directory";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(12, 152);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(112, 24);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(520, 152);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(112, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SelectVolumeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(648, 182);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.statDirectory);
			this.Controls.Add(this.statDescription);
			this.Controls.Add(this.statVolume);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectVolumeDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select a volume slot";
			this.Load += new System.EventHandler(this.SelectVolumeDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Descriptions are written back for every slot, whether edited or not. If no button is
			// checked, selection keeps its old value.
			for(int i=0; i<Image3D.NUM_VOLUMES; i++) {
				Image3D.image3D.volumeData[i].description = txtDescription[i].Text;
				if (rbtnVolume[i].Checked) {
					selection = i;
				}
			}
			// Setting DialogResult on a modal form closes it and hands OK to the caller.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void SelectVolumeDialog_Load(object sender, System.EventArgs e)
		{
			Text = title;
			// For example, a selection of -3 becomes 0 and one of NUM_VOLUMES + 2 becomes
			// NUM_VOLUMES - 1, so the index used below is always in range.
			if (selection < 0) selection = 0;
			if (selection >= Image3D.NUM_VOLUMES) selection = Image3D.NUM_VOLUMES-1;
			rbtnVolume[selection].Checked = true;
			for(int i=0; i<Image3D.NUM_VOLUMES; i++) {
				txtDescription[i].Text = Image3D.image3D.volumeData[i].description;
				txtDirectory[i].Text = Image3D.image3D.volumeData[i].directory;
			}
		}
	}
}
