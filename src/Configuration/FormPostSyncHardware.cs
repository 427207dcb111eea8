/*
 * Lets the user choose, after a synchronization, which removals to do. The caller sets RemoveDevs
 * and RemoveChannels before showing the form, and the Load handler copies them into the boxes. OK
 * copies the boxes back. After Cancel the properties keep their incoming values, so the caller
 * should act on them only after OK.
 */
namespace MAIv2MAL.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Asks after a synchronization whether configured devices that are not installed, and
	/// channels the hardware does not have, are removed. The boxes start from RemoveDevs and
	/// RemoveChannels, and OK writes them back.
	/// </summary>
	public class FormPostSyncHardware : Form
	{
		private IContainer components;
		private CheckBox checkBoxRemoveDevs;
		private CheckBox checkBoxRemoveChannels;
		private Button buttonOK;
		private Button buttonCancel;

		public FormPostSyncHardware()
		{
			this.InitializeComponent();
		}

		public bool RemoveDevs { get; set; }

		public bool RemoveChannels { get; set; }

		/// <summary>
		/// This runs on Load rather than in the constructor. That way, values set between
		/// construction and showing the dialog are the ones displayed.
		/// </summary>
		private void FormPostSyncHardware_Load(object sender, EventArgs e)
		{
			this.checkBoxRemoveDevs.Checked = this.RemoveDevs;
			this.checkBoxRemoveChannels.Checked = this.RemoveChannels;
		}

		/// <summary>
		/// The Click handler runs before the dialog closes with DialogResult.OK, so the properties
		/// are current once ShowDialog returns.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			this.RemoveDevs = this.checkBoxRemoveDevs.Checked;
			this.RemoveChannels = this.checkBoxRemoveChannels.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.checkBoxRemoveDevs = new CheckBox();
			this.checkBoxRemoveChannels = new CheckBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			base.SuspendLayout();
			this.checkBoxRemoveDevs.Location = new Point(12, 12);
			this.checkBoxRemoveDevs.Name = "checkBoxRemoveDevs";
			this.checkBoxRemoveDevs.Size = new Size(360, 24);
			this.checkBoxRemoveDevs.Text = "Remove configured devices that are not installed";
			this.checkBoxRemoveChannels.Location = new Point(12, 42);
			this.checkBoxRemoveChannels.Name = "checkBoxRemoveChannels";
			this.checkBoxRemoveChannels.Size = new Size(360, 24);
			this.checkBoxRemoveChannels.Text = "Remove channels the hardware does not have";
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(216, 80);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(297, 80);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			base.AcceptButton = this.buttonOK;
			base.CancelButton = this.buttonCancel;
			base.ClientSize = new Size(384, 115);
			base.Controls.Add(this.checkBoxRemoveDevs);
			base.Controls.Add(this.checkBoxRemoveChannels);
			base.Controls.Add(this.buttonOK);
			base.Controls.Add(this.buttonCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "FormPostSyncHardware";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Synchronize hardware";
			base.Load += new EventHandler(this.FormPostSyncHardware_Load);
			base.ResumeLayout(false);
		}
	}
}
