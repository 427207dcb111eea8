/*
 * Provides a dialog that yields a card serial number, or a device index in its place. The serial
 * can be picked from cards listed through MAI2MALHelper.GetInstalledCards, typed as five
 * dash-separated parts, or replaced by a device index. Callers set DeviceTypeSerial,
 * MalConfiguration, Anonymous and SerialNumber before showing the dialog. Load fills the fields
 * and the list from those values, and OK or a double click on a card writes SerialNumber and
 * DeviceIndex back. A set DeviceTypeSerial locks parts two to four to its own three parts and
 * filters the card list to cards that match it.
 */
namespace MAIv2MAL.Configuration
{
	using IPETRONIK.IPEmotion.Acquisition.MalApi;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public class FormSetSerialNumber : Form
	{
		/// <summary>
		/// Holds the parts of DeviceTypeSerial split on '-'. It stays null until that property is
		/// set, and the code that reads it expects three parts.
		/// </summary>
		private string[] DeviceSerialPattern;
		private IContainer components;
		private Button buttonOK;
		private Button buttonCancel;
		private ListBox listBoxInstalledCards;
		private NumericUpDown numericUpDownDevIndex;
		private TextBox textBoxSN1;
		private Label label5;
		private TextBox textBoxSN5;
		private Label label4;
		private TextBox textBoxSN4;
		private Label label3;
		private TextBox textBoxSN3;
		private ComboBox comboBoxSN2;
		private Label label2;
		private RadioButton rbDeviceIndex;
		private RadioButton rbChooseFromList;
		private RadioButton rbManualSerial;
		private Label label1;
		private TextBox tbIPAddress;
		private Button bRefreshDevList;
		private Button button1;
		private Label label6;

		public FormSetSerialNumber()
		{
			this.InitializeComponent();
		}

		private void FormSetSerialNumber_Load(object sender, EventArgs e)
		{
			// The else branch runs only when the pattern has exactly three parts, because
			// DeviceTypeSerial returns empty otherwise, so indices 0 to 2 exist there.
			if (string.IsNullOrEmpty(this.DeviceTypeSerial))
			{
				this.comboBoxSN2.Enabled = true;
				this.textBoxSN3.Enabled = true;
				this.textBoxSN4.Enabled = true;
			}
			else
			{
				this.comboBoxSN2.Enabled = false;
				this.textBoxSN3.Enabled = false;
				this.textBoxSN4.Enabled = false;
				this.comboBoxSN2.Text = this.DeviceSerialPattern[0];
				this.textBoxSN3.Text = this.DeviceSerialPattern[1];
				this.textBoxSN4.Text = this.DeviceSerialPattern[2];
			}
			this.listBoxInstalledCards.Items.Clear();
			if (this.MalConfiguration != null)
			{
				// Fills the list right away by running the refresh handler, and only when a
				// configuration exists to query.
				this.button1_Click(this.button1, EventArgs.Empty);
			}
			// When this changes the button's state, CheckedChanged runs radiobuttons and so
			// UpdateControlsAbility.
			this.rbDeviceIndex.Checked = this.Anonymous;
			if (this.SerialNumber == null)
			{
				return;
			}
			// Fills the fields in order and stops at the first missing part. For example, "A-B-C"
			// fills fields 1 to 3 and returns, and an empty first part fills nothing.
			string[] serialParts = this.SerialNumber.Split(new char[] { '-' });
			if (serialParts.Length < 1)
			{
				return;
			}
			if (string.IsNullOrEmpty(serialParts[0]))
			{
				return;
			}
			this.textBoxSN1.Text = serialParts[0];
			if (serialParts.Length < 2)
			{
				return;
			}
			this.comboBoxSN2.Text = serialParts[1];
			if (serialParts.Length < 3)
			{
				return;
			}
			this.textBoxSN3.Text = serialParts[2];
			if (serialParts.Length < 4)
			{
				return;
			}
			this.textBoxSN4.Text = serialParts[3];
			if (serialParts.Length < 5)
			{
				return;
			}
			this.textBoxSN5.Text = serialParts[4];
			// This line is reached only when all five parts are present.
			this.UpdateControlsAbility();
		}

		/// <summary>Prüft, ob die Seriennummer zum eingestellten Gerätetyp passt</summary>
		/// <param name="AISerial">Die zu prüfende Kartenseriennummer.</param>
		/// <returns>true, wenn die Seriennummer zum Gerätetyp passt</returns>
		private bool SerialMatchesType(string AISerial)
		{
			if (string.IsNullOrEmpty(this.DeviceTypeSerial))
			{
				return true;
			}
			// Compares only parts 2 to 4 of the card serial with the three pattern parts, so parts
			// 1 and 5 can be anything. With pattern "X-Y-Z", the serial "1-X-Y-Z-9" matches.
			string[] serialParts = AISerial.Split(new char[] { '-' });
			if (serialParts[1] != this.DeviceSerialPattern[0])
			{
				return false;
			}
			if (serialParts[2] != this.DeviceSerialPattern[1])
			{
				return false;
			}
			if (serialParts[3] != this.DeviceSerialPattern[2])
			{
				return false;
			}
			return true;
		}

		private void listBoxInstalledCards_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Double clicks are ignored in device-index mode. Otherwise the clicked card becomes
			// the result and the dialog closes with OK.
			if (this.Anonymous)
			{
				return;
			}
			if (this.listBoxInstalledCards.SelectedIndex != -1)
			{
				this.SerialNumber = this.listBoxInstalledCards.SelectedItem.ToString();
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		public string SerialNumber { get; set; }

		public string DeviceTypeSerial
		{
			get
			{
				if (this.DeviceSerialPattern == null)
				{
					return "";
				}
				if (this.DeviceSerialPattern.Length != 3)
				{
					return "";
				}
				// Joins the three parts back with '-', so a setter value of "X-Y-Z" reads back
				// unchanged.
				return this.DeviceSerialPattern[0] +
					"-" + this.DeviceSerialPattern[1] +
					"-" + this.DeviceSerialPattern[2];
			}
			set
			{
				this.DeviceSerialPattern = value.Split(new char[] { '-' });
			}
		}

		public bool Anonymous { get; set; }

		public bool CreateChannels { get; set; }

		public uint DeviceIndex { get; set; }

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// A card selected in the list is the serial, as on a double click. Otherwise the serial
			// is the five fields joined with '-'; for example, "A", "B", "C", "D", "E" give "A-B-C-D-E".
			if (!this.Anonymous)
			{
				this.SerialNumber = this.listBoxInstalledCards.SelectedIndex != -1 ? this.listBoxInstalledCards.SelectedItem.ToString() :
					this.textBoxSN1.Text.Trim() +
					"-" + this.comboBoxSN2.Text.Trim() +
					"-" + this.textBoxSN3.Text.Trim() +
					"-" + this.textBoxSN4.Text.Trim() +
					"-" + this.textBoxSN5.Text.Trim();
				// A serial result always comes with DeviceIndex 0.
				this.DeviceIndex = 0;
			}
			else
			{
				this.SerialNumber = "";
				// In index mode the serial is empty and the index comes from the up-down control,
				// whose Maximum is set to 16.
				this.DeviceIndex = Convert.ToUInt32(this.numericUpDownDevIndex.Value);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void textBoxSN5_TextChanged(object sender, EventArgs e)
		{
		}

		private void textBoxSN4_TextChanged(object sender, EventArgs e)
		{
		}

		private void textBoxSN3_TextChanged(object sender, EventArgs e)
		{
		}

		private void comboBoxSN2_TextChanged(object sender, EventArgs e)
		{
		}

		private void textBoxSN1_TextChanged(object sender, EventArgs e)
		{
		}

		private void enableManualSN(bool AIEnabled)
		{
			this.textBoxSN5.Enabled = AIEnabled;
			// Parts 2 to 4 stay locked while a device type sets them.
			bool typePartsEnabled = AIEnabled && string.IsNullOrEmpty(this.DeviceTypeSerial);
			this.textBoxSN4.Enabled = typePartsEnabled;
			this.textBoxSN3.Enabled = typePartsEnabled;
			this.comboBoxSN2.Enabled = typePartsEnabled;
			this.textBoxSN1.Enabled = AIEnabled;
		}

		private void enableDevicelist(bool AIEnabled)
		{
			this.listBoxInstalledCards.Enabled = AIEnabled;
			this.bRefreshDevList.Enabled = AIEnabled;
			if (!AIEnabled)
			{
				// Clearing the selection here makes buttonOK_Click fall back to the typed fields
				// instead of a leftover list choice.
				this.listBoxInstalledCards.SelectedIndex = -1;
			}
		}

		private void enableRemoteDevice(bool AIEnabled)
		{
			this.tbIPAddress.Enabled = AIEnabled;
		}

		private void enableAnonymousDevice(bool AIEnabled)
		{
			this.numericUpDownDevIndex.Enabled = AIEnabled;
		}

		private void radiobuttons(object sender, EventArgs e)
		{
			// All three radio buttons share this CheckedChanged handler.
			this.Anonymous = this.rbDeviceIndex.Checked;
			this.UpdateControlsAbility();
		}

		private void UpdateControlsAbility()
		{
			this.enableManualSN(this.rbManualSerial.Checked);
			this.enableDevicelist(this.rbChooseFromList.Checked);
			this.enableAnonymousDevice(this.rbDeviceIndex.Checked);
		}

		private void button1_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				this.listBoxInstalledCards.Items.Clear();
				// The IP text is passed with a trailing ';'. Only cards that pass
				// SerialMatchesType are listed, and the finally block restores the cursor even if
				// the query throws.
				string[] installedCards = MAI2MALHelper.GetInstalledCards(this.MalConfiguration, this.tbIPAddress.Text.Trim() + ";");
				for (int i = 0; i < installedCards.Length; i++)
				{
					if (this.SerialMatchesType(installedCards[i]))
					{
						this.listBoxInstalledCards.Items.Add(installedCards[i]);
					}
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		public IMalConfiguration MalConfiguration { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both bRefreshDevList and button1 are wired to button1_Click.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager manager = new ComponentResourceManager(typeof(FormSetSerialNumber));
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.listBoxInstalledCards = new ListBox();
			this.label5 = new Label();
			this.textBoxSN5 = new TextBox();
			this.label4 = new Label();
			this.textBoxSN4 = new TextBox();
			this.label3 = new Label();
			this.textBoxSN3 = new TextBox();
			this.comboBoxSN2 = new ComboBox();
			this.label2 = new Label();
			this.textBoxSN1 = new TextBox();
			this.numericUpDownDevIndex = new NumericUpDown();
			this.rbDeviceIndex = new RadioButton();
			this.rbChooseFromList = new RadioButton();
			this.rbManualSerial = new RadioButton();
			this.label1 = new Label();
			this.tbIPAddress = new TextBox();
			this.bRefreshDevList = new Button();
			this.button1 = new Button();
			this.label6 = new Label();
			this.numericUpDownDevIndex.BeginInit();
			base.SuspendLayout();
			manager.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			manager.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			manager.ApplyResources(this.listBoxInstalledCards, "listBoxInstalledCards");
			this.listBoxInstalledCards.FormattingEnabled = true;
			this.listBoxInstalledCards.Name = "listBoxInstalledCards";
			this.listBoxInstalledCards.MouseDoubleClick += new MouseEventHandler(this.listBoxInstalledCards_MouseDoubleClick);
			manager.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			manager.ApplyResources(this.textBoxSN5, "textBoxSN5");
			this.textBoxSN5.Name = "textBoxSN5";
			this.textBoxSN5.TextChanged += new EventHandler(this.textBoxSN5_TextChanged);
			manager.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			manager.ApplyResources(this.textBoxSN4, "textBoxSN4");
			this.textBoxSN4.Name = "textBoxSN4";
			this.textBoxSN4.TextChanged += new EventHandler(this.textBoxSN4_TextChanged);
			manager.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			manager.ApplyResources(this.textBoxSN3, "textBoxSN3");
			this.textBoxSN3.Name = "textBoxSN3";
			this.textBoxSN3.TextChanged += new EventHandler(this.textBoxSN3_TextChanged);
			manager.ApplyResources(this.comboBoxSN2, "comboBoxSN2");
			this.comboBoxSN2.FormattingEnabled = true;
			this.comboBoxSN2.Items.AddRange(new object[] { 
				manager.GetString("comboBoxSN2.Items"), manager.GetString("comboBoxSN2.Items1"), manager.GetString("comboBoxSN2.Items2"), manager.GetString("comboBoxSN2.Items3"), manager.GetString("comboBoxSN2.Items4"), manager.GetString("comboBoxSN2.Items5"), manager.GetString("comboBoxSN2.Items6"), manager.GetString("comboBoxSN2.Items7"), manager.GetString("comboBoxSN2.Items8"), manager.GetString("comboBoxSN2.Items9")
			 });
			this.comboBoxSN2.Name = "comboBoxSN2";
			this.comboBoxSN2.TextChanged += new EventHandler(this.comboBoxSN2_TextChanged);
			manager.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			manager.ApplyResources(this.textBoxSN1, "textBoxSN1");
			this.textBoxSN1.Name = "textBoxSN1";
			this.textBoxSN1.TextChanged += new EventHandler(this.textBoxSN1_TextChanged);
			manager.ApplyResources(this.numericUpDownDevIndex, "numericUpDownDevIndex");
			this.numericUpDownDevIndex.Maximum = new decimal(new int[] { 0x10, 0, 0, 0 });
			this.numericUpDownDevIndex.Name = "numericUpDownDevIndex";
			manager.ApplyResources(this.rbDeviceIndex, "rbDeviceIndex");
			this.rbDeviceIndex.Name = "rbDeviceIndex";
			this.rbDeviceIndex.UseVisualStyleBackColor = true;
			this.rbDeviceIndex.CheckedChanged += new EventHandler(this.radiobuttons);
			manager.ApplyResources(this.rbChooseFromList, "rbChooseFromList");
			this.rbChooseFromList.Checked = true;
			this.rbChooseFromList.Name = "rbChooseFromList";
			this.rbChooseFromList.TabStop = true;
			this.rbChooseFromList.UseVisualStyleBackColor = true;
			this.rbChooseFromList.CheckedChanged += new EventHandler(this.radiobuttons);
			manager.ApplyResources(this.rbManualSerial, "rbManualSerial");
			this.rbManualSerial.Name = "rbManualSerial";
			this.rbManualSerial.UseVisualStyleBackColor = true;
			this.rbManualSerial.CheckedChanged += new EventHandler(this.radiobuttons);
			manager.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			manager.ApplyResources(this.tbIPAddress, "tbIPAddress");
			this.tbIPAddress.Name = "tbIPAddress";
			manager.ApplyResources(this.bRefreshDevList, "bRefreshDevList");
			this.bRefreshDevList.Name = "bRefreshDevList";
			this.bRefreshDevList.UseVisualStyleBackColor = true;
			this.bRefreshDevList.Click += new EventHandler(this.button1_Click);
			manager.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			manager.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			manager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.label6);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.bRefreshDevList);
			base.Controls.Add(this.tbIPAddress);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.rbManualSerial);
			base.Controls.Add(this.textBoxSN5);
			base.Controls.Add(this.rbChooseFromList);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.rbDeviceIndex);
			base.Controls.Add(this.textBoxSN4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.numericUpDownDevIndex);
			base.Controls.Add(this.textBoxSN3);
			base.Controls.Add(this.comboBoxSN2);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.listBoxInstalledCards);
			base.Controls.Add(this.textBoxSN1);
			base.Controls.Add(this.buttonCancel);
			base.Controls.Add(this.buttonOK);
			this.Name = "FormSetSerialNumber";
			base.TopMost = true;
			base.Load += new EventHandler(this.FormSetSerialNumber_Load);
			this.numericUpDownDevIndex.EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
