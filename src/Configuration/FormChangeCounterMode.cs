/*
 * Shows the counter modes whose bit is set in the node's CounterTypes mask and, on OK, writes the
 * chosen mode's bit position to CounterMode. The constructor fills the list box and the parallel
 * modes list in the same order, so a list index maps straight to a bit. buttonOK_Click uses that
 * mapping before the form closes with DialogResult.OK. Cancel writes nothing.
 */
namespace MAIv2MAL.Configuration
{
	using IPETRONIK.IPEmotion.Acquisition.MalApi;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Lists the counter modes the counter's CounterTypes allows (all of them where it is 0) and
	/// sets CounterMode to the bit position of the chosen one.
	/// </summary>
	public class FormChangeCounterMode : Form
	{
		/// <summary>Resource names of the counter modes, in bit order.</summary>
		private static readonly string[] ModeNames = new string[] {
			"CTMODE_IsIncremental", "CTMODE_IsUpDown", "CTMODE_IsImpulse", "CTMODE_IsIncrementalExtTime",
			"CTMODE_IsIncrementalExtFlow", "CTMODE_IsFrequency", "CTMODE_IsPeriod", "CTMODE_IsPulswidth"
		};
		private IMalNode counter;
		/// <summary>The bit position of each list entry.</summary>
		private List<int> modes = new List<int>();
		private IContainer components;
		private ListBox listBoxModes;
		private Button buttonOK;
		private Button buttonCancel;

		public FormChangeCounterMode(IMalNode counter)
		{
			this.counter = counter;
			this.InitializeComponent();
			uint counterTypes = Convert.ToUInt32(counter.GetParameter("CounterTypes"));
			for (int bit = 0; bit < ModeNames.Length; bit++)
			{
				// A mask of 0x24 (bits 2 and 5) gives modes [2, 5] and lists CTMODE_IsImpulse and
				// CTMODE_IsFrequency. A mask of 0 lists all eight. Bits above 7 are never looked
				// at.
				if (counterTypes == 0 || (counterTypes & (1u << bit)) != 0)
				{
					this.modes.Add(bit);
					this.listBoxModes.Items.Add(MAI2MALHelper.GetResString(ModeNames[bit]));
				}
			}
			// With modes [2, 5] and a CounterMode of 5, index 1 is selected. A mode that is not
			// listed gives IndexOf -1, so nothing is selected.
			this.listBoxModes.SelectedIndex = this.modes.IndexOf(Convert.ToInt32(counter.GetParameter("CounterMode")));
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// With no entry selected, OK leaves CounterMode as it was.
			if (this.listBoxModes.SelectedIndex != -1)
			{
				this.counter.SetParameter("CounterMode", this.modes[this.listBoxModes.SelectedIndex]);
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
			this.listBoxModes = new ListBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			base.SuspendLayout();
			this.listBoxModes.Location = new Point(12, 12);
			this.listBoxModes.Name = "listBoxModes";
			this.listBoxModes.Size = new Size(260, 134);
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(116, 156);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(197, 156);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			base.AcceptButton = this.buttonOK;
			base.CancelButton = this.buttonCancel;
			base.ClientSize = new Size(284, 191);
			base.Controls.Add(this.listBoxModes);
			base.Controls.Add(this.buttonOK);
			base.Controls.Add(this.buttonCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "FormChangeCounterMode";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Counter mode";
			base.ResumeLayout(false);
		}
	}
}
