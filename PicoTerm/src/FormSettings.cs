/*
 * Implements a modal dialog for choosing serial-port settings and line-handling options. The
 * constructor fills the controls with defaults and runs Verify, which parses them into a CData and
 * stores it in Data only when every field is valid. The OK button and the Enter key run Verify
 * again, and the dialog closes with DialogResult.OK only when that check passes. UpdateCOMPorts
 * fills the port list with one PortInfo per system port name, using GetPortInfo to look up each
 * port in the registry. cbPort_DrawItem shows each port's friendly name in the list, and
 * IsDeviceInstalled checks a PortInfo's device path against its service's Enum key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;

namespace PicoTerm
{
    public class FormSettings : Form
    {
        private GroupBox gbPort;
        public ComboBox cbPort;
        private GroupBox gbBaudrate;
        private GroupBox gbParity;
        private GroupBox gbStopbits;
        public ComboBox cbBaudrate;
        public ComboBox cbParity;
        public ComboBox cbStopbits;
        private Button btCancel;
        private Button btOk;
        private GroupBox gbDatabits;
        public ComboBox cbDatabits;
        private GroupBox gbTX;
        private GroupBox gbRX;
        private CheckBox ckTXLocalEcho;
        private CheckBox ckRXAppendLineFeed;
        private CheckBox ckRXBreakLines;
        private CheckBox ckRXBeepNewLine;
        private CheckBox ckTXCarriageReturn;
        private CheckBox ckTXLineFeed;
        private Container components = null;

        /// <summary>
        /// Holds every setting at once. Verify builds a new instance on each successful check
        /// instead of changing the old one.
        /// </summary>
        public class CData
        {
            public string Port;
            public int Baudrate;
            public int Databits;
            public Parity Parity;
            public StopBits Stopbits;
            public bool TXCarriageReturn;
            public bool TXLineFeed;
            public bool TXLocalEcho;
            public bool RXAppendLineFeed;
            public bool RXBreakLines;
            public bool RXBeepNewLine;
        }

        /// <summary>
        /// Holds one port name plus the registry details GetPortInfo found for it. FriendlyName,
        /// Device and Service stay null when no matching device instance is found.
        /// </summary>
        public class PortInfo
        {
            public string Name;
            public string FriendlyName;
            public string Device;
            public string Service;

            public PortInfo(string Name)
            {
                this.Name = Name;
                FriendlyName = null;
                Device = null;
                Service = null;
            }

            /// <summary>
            /// The combo box text and Verify's Port use this, so it must stay the bare port name;
            /// the friendly name is only drawn in the list.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Falls back to the port name when the registry gave no friendly name.
            /// </summary>
            public string GetFriendlyName()
            {
                if (FriendlyName != null)
                    return FriendlyName;
                return Name;
            }
        }

        /// <summary>
        /// Is the dialog's result. Verify replaces it as a whole, and only after all parsing has
        /// succeeded.
        /// </summary>
        public CData Data = new CData();

        public FormSettings()
        {
            InitializeComponent();

            // cbPort keeps the default editable style, so "COM1" stands as text even before
            // UpdateCOMPorts adds any items. The other combo boxes are DropDownList, so each
            // default here is one of their listed item strings.
            cbPort.Text = "COM1";
            cbBaudrate.Text = "9600";

            cbDatabits.Text = "8";
            cbParity.Text = "None";
            cbStopbits.Text = "1";

            ckTXCarriageReturn.Checked = true;
            ckTXLineFeed.Checked = false;
            ckTXLocalEcho.Checked = false;
            ckRXAppendLineFeed.Checked = false;
            ckRXBreakLines.Checked = false;
            ckRXBeepNewLine.Checked = false;

            // Fills Data with these defaults so it is valid before the dialog is ever shown.
            Verify();
        }

        /// <summary>
        /// Disposes the component container, if one exists, before the form itself when called from
        /// Dispose().
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout. btOk has DialogResult.None, so closing goes through btOk_Click
        /// and Verify. CancelButton lets Escape close the dialog as Cancel without verifying, which
        /// leaves Data as it was. cbPort is owner-drawn through cbPort_DrawItem.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPort = new GroupBox();
            this.cbPort = new ComboBox();
            this.gbBaudrate = new GroupBox();
            this.cbBaudrate = new ComboBox();
            this.gbParity = new GroupBox();
            this.cbParity = new ComboBox();
            this.gbStopbits = new GroupBox();
            this.cbStopbits = new ComboBox();
            this.btCancel = new Button();
            this.btOk = new Button();
            this.gbDatabits = new GroupBox();
            this.cbDatabits = new ComboBox();
            this.gbTX = new GroupBox();
            this.ckTXLineFeed = new CheckBox();
            this.ckTXLocalEcho = new CheckBox();
            this.ckTXCarriageReturn = new CheckBox();
            this.gbRX = new GroupBox();
            this.ckRXBeepNewLine = new CheckBox();
            this.ckRXBreakLines = new CheckBox();
            this.ckRXAppendLineFeed = new CheckBox();
            this.gbPort.SuspendLayout();
            this.gbBaudrate.SuspendLayout();
            this.gbParity.SuspendLayout();
            this.gbStopbits.SuspendLayout();
            this.gbDatabits.SuspendLayout();
            this.gbTX.SuspendLayout();
            this.gbRX.SuspendLayout();
            SuspendLayout();
            // 
            // gbPort
            // 
            this.gbPort.Controls.Add(this.cbPort);
            this.gbPort.Location = new Point(8, 8);
            this.gbPort.Name = "gbPort";
            this.gbPort.Size = new Size(320, 48);
            this.gbPort.TabIndex = 0;
            this.gbPort.TabStop = false;
            this.gbPort.Text = "Port";
            // 
            // cbPort
            // 
            this.cbPort.DrawMode = DrawMode.OwnerDrawFixed;
            this.cbPort.Location = new Point(8, 16);
            this.cbPort.MaxDropDownItems = 15;
            this.cbPort.Name = "cbPort";
            this.cbPort.Size = new Size(306, 21);
            this.cbPort.TabIndex = 0;
            this.cbPort.DrawItem += new DrawItemEventHandler(this.cbPort_DrawItem);
            // 
            // gbBaudrate
            // 
            this.gbBaudrate.Controls.Add(this.cbBaudrate);
            this.gbBaudrate.Location = new Point(8, 64);
            this.gbBaudrate.Name = "gbBaudrate";
            this.gbBaudrate.Size = new Size(136, 48);
            this.gbBaudrate.TabIndex = 1;
            this.gbBaudrate.TabStop = false;
            this.gbBaudrate.Text = "Baudrate";
            // 
            // cbBaudrate
            // 
            this.cbBaudrate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbBaudrate.Items.AddRange(
              new object[] {
                "110",
                "300",
                "1200",
                "2400",
                "4800",
                "9600",
                "19200",
                "38400",
                "57600",
                "115200",
                "230400",
                "460800",
                "921600"});
            this.cbBaudrate.Location = new Point(8, 16);
            this.cbBaudrate.MaxDropDownItems = 15;
            this.cbBaudrate.Name = "cbBaudrate";
            this.cbBaudrate.Size = new Size(120, 21);
            this.cbBaudrate.TabIndex = 0;
            // 
            // gbParity
            // 
            this.gbParity.Controls.Add(this.cbParity);
            this.gbParity.Location = new Point(8, 176);
            this.gbParity.Name = "gbParity";
            this.gbParity.Size = new Size(136, 48);
            this.gbParity.TabIndex = 3;
            this.gbParity.TabStop = false;
            this.gbParity.Text = "Parity";
            // 
            // cbParity
            // 
            this.cbParity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbParity.Items.AddRange(
              new object[] {
                "None",
                "Odd",
                "Even",
                "Mark",
                "Space"});
            this.cbParity.Location = new Point(8, 16);
            this.cbParity.Name = "cbParity";
            this.cbParity.Size = new Size(120, 21);
            this.cbParity.TabIndex = 0;
            // 
            // gbStopbits
            // 
            this.gbStopbits.Controls.Add(this.cbStopbits);
            this.gbStopbits.Location = new Point(8, 232);
            this.gbStopbits.Name = "gbStopbits";
            this.gbStopbits.Size = new Size(136, 48);
            this.gbStopbits.TabIndex = 4;
            this.gbStopbits.TabStop = false;
            this.gbStopbits.Text = "Stopbits";
            // 
            // cbStopbits
            // 
            this.cbStopbits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbStopbits.Items.AddRange(
              new object[] {
                "1",
                "1.5",
                "2"});
            this.cbStopbits.Location = new Point(8, 16);
            this.cbStopbits.Name = "cbStopbits";
            this.cbStopbits.Size = new Size(120, 21);
            this.cbStopbits.TabIndex = 0;
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(232, 295);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(80, 24);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "Cancel";
            // 
            // btOk
            // 
            this.btOk.DialogResult = DialogResult.None;
            this.btOk.Location = new Point(120, 295);
            this.btOk.Name = "btOk";
            this.btOk.Size = new Size(80, 24);
            this.btOk.TabIndex = 6;
            this.btOk.Text = "OK";
            this.btOk.Click += new EventHandler(this.btOk_Click);
            // 
            // gbDatabits
            // 
            this.gbDatabits.Controls.Add(this.cbDatabits);
            this.gbDatabits.Location = new Point(8, 120);
            this.gbDatabits.Name = "gbDatabits";
            this.gbDatabits.Size = new Size(136, 48);
            this.gbDatabits.TabIndex = 2;
            this.gbDatabits.TabStop = false;
            this.gbDatabits.Text = "Databits";
            // 
            // cbDatabits
            // 
            this.cbDatabits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDatabits.Items.AddRange(
              new object[] {
                "5",
                "6",
                "7",
                "8"});
            this.cbDatabits.Location = new Point(8, 16);
            this.cbDatabits.Name = "cbDatabits";
            this.cbDatabits.Size = new Size(120, 21);
            this.cbDatabits.TabIndex = 0;
            // 
            // gbTX
            // 
            this.gbTX.Controls.Add(this.ckTXLineFeed);
            this.gbTX.Controls.Add(this.ckTXLocalEcho);
            this.gbTX.Controls.Add(this.ckTXCarriageReturn);
            this.gbTX.Location = new Point(160, 64);
            this.gbTX.Name = "gbTX";
            this.gbTX.Size = new Size(168, 104);
            this.gbTX.TabIndex = 7;
            this.gbTX.TabStop = false;
            this.gbTX.Text = "Character Transmission";
            // 
            // ckTXLineFeed
            // 
            this.ckTXLineFeed.Location = new Point(8, 48);
            this.ckTXLineFeed.Name = "ckTXLineFeed";
            this.ckTXLineFeed.Size = new Size(144, 16);
            this.ckTXLineFeed.TabIndex = 4;
            this.ckTXLineFeed.Text = "Send LF at end of line";
            // 
            // ckTXLocalEcho
            // 
            this.ckTXLocalEcho.Location = new Point(8, 72);
            this.ckTXLocalEcho.Name = "ckTXLocalEcho";
            this.ckTXLocalEcho.Size = new Size(144, 16);
            this.ckTXLocalEcho.TabIndex = 3;
            this.ckTXLocalEcho.Text = "Local echo";
            // 
            // ckTXCarriageReturn
            // 
            this.ckTXCarriageReturn.Location = new Point(8, 24);
            this.ckTXCarriageReturn.Name = "ckTXCarriageReturn";
            this.ckTXCarriageReturn.Size = new Size(144, 16);
            this.ckTXCarriageReturn.TabIndex = 2;
            this.ckTXCarriageReturn.Text = "Send CR at end of line";
            // 
            // gbRX
            // 
            this.gbRX.Controls.Add(this.ckRXBeepNewLine);
            this.gbRX.Controls.Add(this.ckRXBreakLines);
            this.gbRX.Controls.Add(this.ckRXAppendLineFeed);
            this.gbRX.Location = new Point(160, 176);
            this.gbRX.Name = "gbRX";
            this.gbRX.Size = new Size(168, 104);
            this.gbRX.TabIndex = 8;
            this.gbRX.TabStop = false;
            this.gbRX.Text = "Character Receiption";
            // 
            // ckRXBeepNewLine
            // 
            this.ckRXBeepNewLine.Location = new Point(8, 72);
            this.ckRXBeepNewLine.Name = "ckRXBeepNewLine";
            this.ckRXBeepNewLine.Size = new Size(144, 16);
            this.ckRXBeepNewLine.TabIndex = 4;
            this.ckRXBeepNewLine.Text = "Beep on new lines";
            // 
            // ckRXBreakLines
            // 
            this.ckRXBreakLines.Location = new Point(8, 48);
            this.ckRXBreakLines.Name = "ckRXBreakLines";
            this.ckRXBreakLines.Size = new Size(144, 16);
            this.ckRXBreakLines.TabIndex = 3;
            this.ckRXBreakLines.Text = "Break lines";
            // 
            // ckRXAppendLineFeed
            // 
            this.ckRXAppendLineFeed.Location = new Point(8, 24);
            this.ckRXAppendLineFeed.Name = "ckRXAppendLineFeed";
            this.ckRXAppendLineFeed.Size = new Size(144, 16);
            this.ckRXAppendLineFeed.TabIndex = 2;
            this.ckRXAppendLineFeed.Text = "Append line feed";
            // 
            // FormSettings
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(338, 334);
            this.Controls.Add(this.gbRX);
            this.Controls.Add(this.gbTX);
            this.Controls.Add(this.gbDatabits);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.gbStopbits);
            this.Controls.Add(this.gbParity);
            this.Controls.Add(this.gbBaudrate);
            this.Controls.Add(this.gbPort);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSettings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.gbPort.ResumeLayout(false);
            this.gbBaudrate.ResumeLayout(false);
            this.gbParity.ResumeLayout(false);
            this.gbStopbits.ResumeLayout(false);
            this.gbDatabits.ResumeLayout(false);
            this.gbTX.ResumeLayout(false);
            this.gbRX.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Parses into a fresh CData and assigns Data only when every field succeeds, so a failed
        /// check leaves the previous Data untouched.
        /// </summary>
        private bool Verify()
        {
            CData dt = new CData();

            try
            {
                // The port text is copied as typed, with no check. Convert.ToInt32 throws
                // FormatException on empty or non-numeric text, and the catch below handles it.
                dt.Port = this.cbPort.Text;
                dt.Baudrate = Convert.ToInt32(cbBaudrate.Text);
                dt.Databits = Convert.ToInt32(cbDatabits.Text);

                // Matches the exact item strings of cbParity; renaming a list item breaks this
                // mapping.
                if (cbParity.Text == "None")
                    dt.Parity = Parity.None;
                else if (cbParity.Text == "Odd")
                    dt.Parity = Parity.Odd;
                else if (cbParity.Text == "Even")
                    dt.Parity = Parity.Even;
                else if (cbParity.Text == "Mark")
                    dt.Parity = Parity.Mark;
                else if (cbParity.Text == "Space")
                    dt.Parity = Parity.Space;
                else
                    throw new ApplicationException("Invalid value for parity");

                // Matches the exact item strings of cbStopbits.
                if (cbStopbits.Text == "1")
                    dt.Stopbits = StopBits.One;
                else if (cbStopbits.Text == "1.5")
                    dt.Stopbits = StopBits.OnePointFive;
                else if (cbStopbits.Text == "2")
                    dt.Stopbits = StopBits.Two;
                else
                    throw new ApplicationException("Invalid value for stopbit");

                // The check box states are copied unchanged, with no parsing or failure case.
                dt.TXCarriageReturn = ckTXCarriageReturn.Checked;
                dt.TXLineFeed = ckTXLineFeed.Checked;
                dt.TXLocalEcho = ckTXLocalEcho.Checked;

                dt.RXAppendLineFeed = ckRXAppendLineFeed.Checked;
                dt.RXBreakLines = ckRXBreakLines.Checked;
                dt.RXBeepNewLine = ckRXBeepNewLine.Checked;

                Data = dt;
                return true;
            }
            catch (Exception ex)
            {
                // Every failure ends here, whether it is FormatException or one of the
                // ApplicationExceptions above. For example, parity text "Foo" shows "Invalid value
                // for parity" and returns false.
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Searches HKLM\SYSTEM\CurrentControlSet\Enum three levels deep for the device instance
        /// whose "Device Parameters" PortName equals PortName exactly, case included. The first
        /// match wins. If none matches, or Enum can't be opened, only Name is set.
        /// </summary>
        public static PortInfo GetPortInfo(string PortName)
        {
            PortInfo info = new PortInfo(PortName);

            // OpenSubKey opens the key read-only and returns null when the key is absent.
            RegistryKey key1 = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (key1 == null)
                return info;

            string[] k1 = key1.GetSubKeyNames();
            // Walks Enum\k1\k2\k3, opening one level per loop. Each level's key is closed when its
            // loop finishes.
            foreach (string k1_name in k1)
            {
                RegistryKey key2 = key1.OpenSubKey(k1_name);
                // A subkey that cannot be opened is skipped rather than ending the search.
                if (key2 == null)
                    continue;

                string[] k2 = key2.GetSubKeyNames();
                foreach (string k2_name in k2)
                {
                    RegistryKey key3 = key2.OpenSubKey(k2_name);
                    if (key3 == null)
                        continue;

                    string[] k3 = key3.GetSubKeyNames();
                    foreach (string k3_name in k3)
                    {
                        RegistryKey key4 = key3.OpenSubKey(k3_name);
                        if (key4 == null)
                            continue;

                        // An instance without a "Device Parameters" subkey can't name a port, so
                        // it is closed and skipped.
                        RegistryKey key5 = key4.OpenSubKey("Device Parameters");
                        if (key5 == null)
                        {
                            key4.Close();
                            continue;
                        }

                        // GetValue returns null when PortName is absent, so such instances count
                        // as non-matching.
                        object o = key5.GetValue("PortName");
                        key5.Close();

                        // Non-matching instances are skipped, and key4 is closed first because the
                        // loop goes on.
                        if (o == null || o.ToString() != PortName)
                        {
                            key4.Close();
                            continue;
                        }

                        // FriendlyName and Service are read from the instance key itself, not from
                        // Device Parameters. Either one may stay null.
                        o = key4.GetValue("FriendlyName");
                        if (o != null)
                            info.FriendlyName = o.ToString();

                        o = key4.GetValue("Service");
                        if (o != null)
                            info.Service = o.ToString();

                        // Relative path of the instance under Enum, e.g. "A\B\C" for k1_name "A",
                        // k2_name "B", k3_name "C". IsDeviceInstalled compares against this
                        // string.
                        info.Device = k1_name + @"\" + k2_name + @"\" + k3_name;

                        // Every open key is closed before the early return; the loop's own Close
                        // calls are skipped on this path.
                        key4.Close();
                        key3.Close();
                        key2.Close();
                        key1.Close();
                        return info;
                    }
                    // Reached only when no instance under this key matched.
                    key3.Close();
                }
                key2.Close();
            }
            key1.Close();
            // No instance matched, so info carries only Name.
            return info;
        }

        /// <summary>
        /// True only if a value under the service's Enum key equals Info.Device exactly.
        /// </summary>
        public static bool IsDeviceInstalled(PortInfo Info)
        {
            // A null Service is joined as an empty string by the concatenation. A missing key
            // gives false.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + Info.Service + @"\Enum");
            if (key == null)
                return false;

            // Every value under the key is checked, whatever its name. The == comparison is
            // ordinal and case-sensitive, so the path must match GetPortInfo's exactly.
            string[] values = key.GetValueNames();
            foreach (string value in values)
            {
                object o = key.GetValue(value);
                if (o != null && o.ToString() == Info.Device)
                {
                    key.Close();
                    return true;
                }
            }
            key.Close();
            return false;
        }

        /// <summary>
        /// Every port triggers a full registry scan in GetPortInfo, so this grows with port count
        /// times device count.
        /// </summary>
        public void UpdateCOMPorts()
        {
            this.cbPort.Items.Clear();
            // Ports are added in the order GetPortNames returns them. The list is not sorted here.
            string[] ports = SerialPort.GetPortNames();
            for (int i = 0; i < ports.Length; i++)
                this.cbPort.Items.Add(GetPortInfo(ports[i]));
        }

        /// <summary>
        /// Owner drawing shows the friendly name in the list while each item still holds a
        /// PortInfo.
        /// </summary>
        private void cbPort_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The background is painted first, then the text, then the focus rectangle on top.
            e.DrawBackground();

            // e.Index can be -1 when there is no item to draw, so only the background and focus
            // are painted then.
            if (e.Index >= 0 && e.Index < this.cbPort.Items.Count)
            {
                PortInfo info = (PortInfo)this.cbPort.Items[e.Index];
                // The text is always drawn in black, whatever the item's selection state.
                e.Graphics.DrawString(info.GetFriendlyName(), e.Font, Brushes.Black, e.Bounds, StringFormat.GenericDefault);
            }

            e.DrawFocusRectangle();
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // The dialog stays open while the input does not verify.
            if (!Verify())
                return;

            // OK is set only after Verify has replaced Data, so a result of OK always comes with
            // the newly parsed values.
            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
