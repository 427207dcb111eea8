/*
 * Shows the four realtime functions in value order, so a list index is the RealtimeFN value. The
 * constructor selects the current value, and OK writes the selected index back. Cancel changes
 * nothing.
 */
namespace MAIv2MAL.Configuration
{
	using IPETRONIK.IPEmotion.Acquisition.MalApi;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Lists the realtime functions of an AD packet; a function's value is its position (1 is
	/// RtFunction.FilterRt, 2 RtFunction.FFTRt, the PID controller). OK sets RealtimeFN.
	/// </summary>
	public class FormChangeRealtimeFunction : Form
	{
		/// <summary>Resource names of the realtime functions, by value.</summary>
		private static readonly string[] FunctionNames = new string[] {
			"RealtimeFN_None", "RealtimeFN_FIR", "RealtimeFN_PID", "RealtimeFN_Trigger"
		};
		private IMalNode adPacket;
		private IContainer components;
		private ListBox listBoxFunctions;
		private Button buttonOK;
		private Button buttonCancel;

		public FormChangeRealtimeFunction(IMalNode adPacket)
		{
			this.adPacket = adPacket;
			this.InitializeComponent();
			foreach (string name in FunctionNames)
			{
				this.listBoxFunctions.Items.Add(MAI2MALHelper.GetResString(name));
			}
			// A missing RealtimeFN converts to 0 and selects the first entry. A value outside 0 to
			// 3 is not a valid ListBox index and throws ArgumentOutOfRangeException.
			this.listBoxFunctions.SelectedIndex = Convert.ToInt32(adPacket.GetParameter("RealtimeFN"));
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (this.listBoxFunctions.SelectedIndex != -1)
			{
				// Stored as a uint, whereas the counter mode dialog stores an int.
				this.adPacket.SetParameter("RealtimeFN", (uint)this.listBoxFunctions.SelectedIndex);
			}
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
			this.listBoxFunctions = new ListBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			base.SuspendLayout();
			this.listBoxFunctions.Location = new Point(12, 12);
			this.listBoxFunctions.Name = "listBoxFunctions";
			this.listBoxFunctions.Size = new Size(700, 82);
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(556, 104);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(637, 104);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			base.AcceptButton = this.buttonOK;
			base.CancelButton = this.buttonCancel;
			base.ClientSize = new Size(724, 139);
			base.Controls.Add(this.listBoxFunctions);
			base.Controls.Add(this.buttonOK);
			base.Controls.Add(this.buttonCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "FormChangeRealtimeFunction";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Realtime function";
			base.ResumeLayout(false);
		}
	}
}
