namespace Smart13_56
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbReader = new System.Windows.Forms.GroupBox();
            this.lbPort = new System.Windows.Forms.Label();
            this.cbPort = new System.Windows.Forms.ComboBox();
            this.lbBaudrate = new System.Windows.Forms.Label();
            this.cbBaudrate = new System.Windows.Forms.ComboBox();
            this.btConnect = new System.Windows.Forms.Button();
            this.btDisconnect = new System.Windows.Forms.Button();
            this.lbModule = new System.Windows.Forms.Label();
            this.tcTags = new System.Windows.Forms.TabControl();
            this.tabPageMifare1k = new System.Windows.Forms.TabPage();
            this.Mifare1kSearchButton = new System.Windows.Forms.Button();
            this.lbMifare1kUID = new System.Windows.Forms.Label();
            this.tbMifare1kUID = new System.Windows.Forms.TextBox();
            this.tvMifare1k = new System.Windows.Forms.TreeView();
            this.gbMifare1k_KeyHandling = new System.Windows.Forms.GroupBox();
            this.rbMifare1k_TransKeyAABB = new System.Windows.Forms.RadioButton();
            this.rbMifare1k_TransKeyFF = new System.Windows.Forms.RadioButton();
            this.rbMifare1k_EEPROMKey = new System.Windows.Forms.RadioButton();
            this.tbMifare1k_EEPROMKey = new Smart13_56.MyHexBox(120, 67, 2, 0x1F, 3);
            this.rbMifare1k_ManualKey = new System.Windows.Forms.RadioButton();
            this.tbMifare1k_EnterKey = new Smart13_56.MyHexBox(120, 91, 12, 0, 5);
            this.pnMifare1k_KeyType = new System.Windows.Forms.Panel();
            this.rbMifare1k_TypeA = new System.Windows.Forms.RadioButton();
            this.rbMifare1k_TypeB = new System.Windows.Forms.RadioButton();
            this.cbMifare1k_UseOneSetting = new System.Windows.Forms.CheckBox();
            this.Mifare1kApplyButton = new System.Windows.Forms.Button();
            this.gbMifare1k_SelectedBlock = new System.Windows.Forms.GroupBox();
            this.lbMifare1k_RawData = new System.Windows.Forms.Label();
            this.tbMifare1k_RawData = new Smart13_56.MyHexBox(64, 20, 32, 0, 0);
            this.Mifare1kWriteDataButton = new System.Windows.Forms.Button();
            this.lbMifare1k_ValueData = new System.Windows.Forms.Label();
            this.tbMifare1k_ValueData = new Smart13_56.MyHexBox(64, 48, 8, 0, 2);
            this.Mifare1kWriteValueButton = new System.Windows.Forms.Button();
            this.lbMifare1k_Credit = new System.Windows.Forms.Label();
            this.tbMifare1k_Credit = new Smart13_56.MyHexBox(64, 76, 8, 0, 4);
            this.Mifare1kCreditButton = new System.Windows.Forms.Button();
            this.lbMifare1k_Debit = new System.Windows.Forms.Label();
            this.tbMifare1k_Debit = new Smart13_56.MyHexBox(64, 104, 8, 0, 6);
            this.Mifare1kDebitButton = new System.Windows.Forms.Button();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.gbReader.SuspendLayout();
            this.tcTags.SuspendLayout();
            this.tabPageMifare1k.SuspendLayout();
            this.gbMifare1k_KeyHandling.SuspendLayout();
            this.pnMifare1k_KeyType.SuspendLayout();
            this.gbMifare1k_SelectedBlock.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbReader
            // 
            this.gbReader.Controls.Add(this.lbPort);
            this.gbReader.Controls.Add(this.cbPort);
            this.gbReader.Controls.Add(this.lbBaudrate);
            this.gbReader.Controls.Add(this.cbBaudrate);
            this.gbReader.Controls.Add(this.btConnect);
            this.gbReader.Controls.Add(this.btDisconnect);
            this.gbReader.Controls.Add(this.lbModule);
            this.gbReader.Location = new System.Drawing.Point(8, 8);
            this.gbReader.Name = "gbReader";
            this.gbReader.Size = new System.Drawing.Size(744, 52);
            this.gbReader.TabIndex = 0;
            this.gbReader.Text = "Reader";
            this.gbReader.TabStop = false;
            // 
            // lbPort
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Location = new System.Drawing.Point(8, 22);
            this.lbPort.Name = "lbPort";
            this.lbPort.Size = new System.Drawing.Size(26, 16);
            this.lbPort.Text = "Port";
            // 
            // cbPort
            // 
            this.cbPort.Location = new System.Drawing.Point(40, 18);
            this.cbPort.Name = "cbPort";
            this.cbPort.Size = new System.Drawing.Size(140, 21);
            this.cbPort.TabIndex = 0;
            // 
            // lbBaudrate
            // 
            this.lbBaudrate.AutoSize = true;
            this.lbBaudrate.Location = new System.Drawing.Point(192, 22);
            this.lbBaudrate.Name = "lbBaudrate";
            this.lbBaudrate.Size = new System.Drawing.Size(50, 16);
            this.lbBaudrate.Text = "Baudrate";
            // 
            // cbBaudrate
            // 
            this.cbBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBaudrate.Items.AddRange(new object[] {
                "9600",
                "19200",
                "38400",
                "57600",
                "115200"});
            this.cbBaudrate.Location = new System.Drawing.Point(248, 18);
            this.cbBaudrate.Name = "cbBaudrate";
            this.cbBaudrate.Size = new System.Drawing.Size(90, 21);
            this.cbBaudrate.TabIndex = 1;
            // 
            // btConnect
            // 
            this.btConnect.Location = new System.Drawing.Point(352, 17);
            this.btConnect.Name = "btConnect";
            this.btConnect.Size = new System.Drawing.Size(80, 23);
            this.btConnect.TabIndex = 2;
            this.btConnect.Text = "Connect";
            this.btConnect.UseVisualStyleBackColor = true;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // btDisconnect
            // 
            this.btDisconnect.Location = new System.Drawing.Point(440, 17);
            this.btDisconnect.Name = "btDisconnect";
            this.btDisconnect.Size = new System.Drawing.Size(80, 23);
            this.btDisconnect.TabIndex = 3;
            this.btDisconnect.Text = "Disconnect";
            this.btDisconnect.UseVisualStyleBackColor = true;
            this.btDisconnect.Click += new System.EventHandler(this.btDisconnect_Click);
            // 
            // lbModule
            // 
            this.lbModule.AutoSize = true;
            this.lbModule.Location = new System.Drawing.Point(536, 22);
            this.lbModule.Name = "lbModule";
            this.lbModule.Size = new System.Drawing.Size(200, 16);
            this.lbModule.Text = "Not connected";
            // 
            // tcTags
            // 
            this.tcTags.Controls.Add(this.tabPageMifare1k);
            this.tcTags.Location = new System.Drawing.Point(8, 66);
            this.tcTags.Name = "tcTags";
            this.tcTags.Size = new System.Drawing.Size(744, 380);
            this.tcTags.TabIndex = 1;
            this.tcTags.SelectedIndex = 0;
            // 
            // tabPageMifare1k
            // 
            this.tabPageMifare1k.Controls.Add(this.Mifare1kSearchButton);
            this.tabPageMifare1k.Controls.Add(this.lbMifare1kUID);
            this.tabPageMifare1k.Controls.Add(this.tbMifare1kUID);
            this.tabPageMifare1k.Controls.Add(this.tvMifare1k);
            this.tabPageMifare1k.Controls.Add(this.gbMifare1k_KeyHandling);
            this.tabPageMifare1k.Controls.Add(this.gbMifare1k_SelectedBlock);
            this.tabPageMifare1k.Location = new System.Drawing.Point(4, 22);
            this.tabPageMifare1k.Name = "tabPageMifare1k";
            this.tabPageMifare1k.Size = new System.Drawing.Size(736, 354);
            this.tabPageMifare1k.TabIndex = 0;
            this.tabPageMifare1k.Text = "Mifare 1k";
            this.tabPageMifare1k.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMifare1k.UseVisualStyleBackColor = true;
            // 
            // Mifare1kSearchButton
            // 
            this.Mifare1kSearchButton.Location = new System.Drawing.Point(8, 8);
            this.Mifare1kSearchButton.Name = "Mifare1kSearchButton";
            this.Mifare1kSearchButton.Size = new System.Drawing.Size(75, 23);
            this.Mifare1kSearchButton.TabIndex = 0;
            this.Mifare1kSearchButton.Text = "Search";
            this.Mifare1kSearchButton.UseVisualStyleBackColor = true;
            this.Mifare1kSearchButton.Click += new System.EventHandler(this.Mifare1kSearchButton_Click);
            // 
            // lbMifare1kUID
            // 
            this.lbMifare1kUID.AutoSize = true;
            this.lbMifare1kUID.Location = new System.Drawing.Point(96, 12);
            this.lbMifare1kUID.Name = "lbMifare1kUID";
            this.lbMifare1kUID.Size = new System.Drawing.Size(26, 16);
            this.lbMifare1kUID.Text = "UID";
            // 
            // tbMifare1kUID
            // 
            this.tbMifare1kUID.ReadOnly = true;
            this.tbMifare1kUID.Location = new System.Drawing.Point(128, 9);
            this.tbMifare1kUID.Name = "tbMifare1kUID";
            this.tbMifare1kUID.Size = new System.Drawing.Size(160, 20);
            this.tbMifare1kUID.TabIndex = 1;
            // 
            // tvMifare1k
            // 
            this.tvMifare1k.HideSelection = false;
            this.tvMifare1k.Location = new System.Drawing.Point(8, 40);
            this.tvMifare1k.Name = "tvMifare1k";
            this.tvMifare1k.Size = new System.Drawing.Size(200, 304);
            this.tvMifare1k.TabIndex = 2;
            this.tvMifare1k.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvMifare1k_NodeMouseClick);
            this.tvMifare1k.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tvMifare1k_KeyUp);
            // 
            // gbMifare1k_KeyHandling
            // 
            this.gbMifare1k_KeyHandling.Controls.Add(this.rbMifare1k_TransKeyAABB);
            this.gbMifare1k_KeyHandling.Controls.Add(this.rbMifare1k_TransKeyFF);
            this.gbMifare1k_KeyHandling.Controls.Add(this.rbMifare1k_EEPROMKey);
            this.gbMifare1k_KeyHandling.Controls.Add(this.tbMifare1k_EEPROMKey);
            this.gbMifare1k_KeyHandling.Controls.Add(this.rbMifare1k_ManualKey);
            this.gbMifare1k_KeyHandling.Controls.Add(this.tbMifare1k_EnterKey);
            this.gbMifare1k_KeyHandling.Controls.Add(this.pnMifare1k_KeyType);
            this.gbMifare1k_KeyHandling.Controls.Add(this.cbMifare1k_UseOneSetting);
            this.gbMifare1k_KeyHandling.Controls.Add(this.Mifare1kApplyButton);
            this.gbMifare1k_KeyHandling.Location = new System.Drawing.Point(216, 40);
            this.gbMifare1k_KeyHandling.Name = "gbMifare1k_KeyHandling";
            this.gbMifare1k_KeyHandling.Size = new System.Drawing.Size(512, 140);
            this.gbMifare1k_KeyHandling.TabIndex = 3;
            this.gbMifare1k_KeyHandling.Text = "Key Handling";
            this.gbMifare1k_KeyHandling.TabStop = false;
            // 
            // rbMifare1k_TransKeyAABB
            // 
            this.rbMifare1k_TransKeyAABB.Checked = true;
            this.rbMifare1k_TransKeyAABB.Location = new System.Drawing.Point(8, 20);
            this.rbMifare1k_TransKeyAABB.Name = "rbMifare1k_TransKeyAABB";
            this.rbMifare1k_TransKeyAABB.Size = new System.Drawing.Size(180, 20);
            this.rbMifare1k_TransKeyAABB.TabIndex = 0;
            this.rbMifare1k_TransKeyAABB.Text = "Transport key AA / BB";
            this.rbMifare1k_TransKeyAABB.UseVisualStyleBackColor = true;
            // 
            // rbMifare1k_TransKeyFF
            // 
            this.rbMifare1k_TransKeyFF.Location = new System.Drawing.Point(8, 44);
            this.rbMifare1k_TransKeyFF.Name = "rbMifare1k_TransKeyFF";
            this.rbMifare1k_TransKeyFF.Size = new System.Drawing.Size(180, 20);
            this.rbMifare1k_TransKeyFF.TabIndex = 1;
            this.rbMifare1k_TransKeyFF.Text = "Transport key FF";
            this.rbMifare1k_TransKeyFF.UseVisualStyleBackColor = true;
            // 
            // rbMifare1k_EEPROMKey
            // 
            this.rbMifare1k_EEPROMKey.Location = new System.Drawing.Point(8, 68);
            this.rbMifare1k_EEPROMKey.Name = "rbMifare1k_EEPROMKey";
            this.rbMifare1k_EEPROMKey.Size = new System.Drawing.Size(104, 20);
            this.rbMifare1k_EEPROMKey.TabIndex = 2;
            this.rbMifare1k_EEPROMKey.Text = "EEPROM key";
            this.rbMifare1k_EEPROMKey.UseVisualStyleBackColor = true;
            // 
            // tbMifare1k_EEPROMKey
            // 
            this.tbMifare1k_EEPROMKey.Name = "tbMifare1k_EEPROMKey";
            // 
            // rbMifare1k_ManualKey
            // 
            this.rbMifare1k_ManualKey.Location = new System.Drawing.Point(8, 92);
            this.rbMifare1k_ManualKey.Name = "rbMifare1k_ManualKey";
            this.rbMifare1k_ManualKey.Size = new System.Drawing.Size(104, 20);
            this.rbMifare1k_ManualKey.TabIndex = 4;
            this.rbMifare1k_ManualKey.Text = "Manual key";
            this.rbMifare1k_ManualKey.UseVisualStyleBackColor = true;
            // 
            // tbMifare1k_EnterKey
            // 
            this.tbMifare1k_EnterKey.Name = "tbMifare1k_EnterKey";
            // 
            // pnMifare1k_KeyType
            // 
            this.pnMifare1k_KeyType.Controls.Add(this.rbMifare1k_TypeA);
            this.pnMifare1k_KeyType.Controls.Add(this.rbMifare1k_TypeB);
            this.pnMifare1k_KeyType.Location = new System.Drawing.Point(280, 16);
            this.pnMifare1k_KeyType.Name = "pnMifare1k_KeyType";
            this.pnMifare1k_KeyType.Size = new System.Drawing.Size(120, 52);
            this.pnMifare1k_KeyType.TabIndex = 6;
            // 
            // rbMifare1k_TypeA
            // 
            this.rbMifare1k_TypeA.Checked = true;
            this.rbMifare1k_TypeA.Location = new System.Drawing.Point(4, 4);
            this.rbMifare1k_TypeA.Name = "rbMifare1k_TypeA";
            this.rbMifare1k_TypeA.Size = new System.Drawing.Size(100, 20);
            this.rbMifare1k_TypeA.TabIndex = 0;
            this.rbMifare1k_TypeA.Text = "Key A";
            this.rbMifare1k_TypeA.UseVisualStyleBackColor = true;
            // 
            // rbMifare1k_TypeB
            // 
            this.rbMifare1k_TypeB.Location = new System.Drawing.Point(4, 28);
            this.rbMifare1k_TypeB.Name = "rbMifare1k_TypeB";
            this.rbMifare1k_TypeB.Size = new System.Drawing.Size(100, 20);
            this.rbMifare1k_TypeB.TabIndex = 1;
            this.rbMifare1k_TypeB.Text = "Key B";
            this.rbMifare1k_TypeB.UseVisualStyleBackColor = true;
            // 
            // cbMifare1k_UseOneSetting
            // 
            this.cbMifare1k_UseOneSetting.Location = new System.Drawing.Point(280, 80);
            this.cbMifare1k_UseOneSetting.Name = "cbMifare1k_UseOneSetting";
            this.cbMifare1k_UseOneSetting.Size = new System.Drawing.Size(224, 20);
            this.cbMifare1k_UseOneSetting.TabIndex = 7;
            this.cbMifare1k_UseOneSetting.Text = "One setting for the whole card";
            this.cbMifare1k_UseOneSetting.UseVisualStyleBackColor = true;
            this.cbMifare1k_UseOneSetting.CheckedChanged += new System.EventHandler(this.cbMifare1k_UseOneSetting_CheckedChanged);
            // 
            // Mifare1kApplyButton
            // 
            this.Mifare1kApplyButton.Location = new System.Drawing.Point(424, 108);
            this.Mifare1kApplyButton.Name = "Mifare1kApplyButton";
            this.Mifare1kApplyButton.Size = new System.Drawing.Size(80, 23);
            this.Mifare1kApplyButton.TabIndex = 8;
            this.Mifare1kApplyButton.Text = "Apply";
            this.Mifare1kApplyButton.UseVisualStyleBackColor = true;
            this.Mifare1kApplyButton.Click += new System.EventHandler(this.Mifare1kApplyButton_Click);
            // 
            // gbMifare1k_SelectedBlock
            // 
            this.gbMifare1k_SelectedBlock.Controls.Add(this.lbMifare1k_RawData);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.tbMifare1k_RawData);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.Mifare1kWriteDataButton);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.lbMifare1k_ValueData);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.tbMifare1k_ValueData);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.Mifare1kWriteValueButton);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.lbMifare1k_Credit);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.tbMifare1k_Credit);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.Mifare1kCreditButton);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.lbMifare1k_Debit);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.tbMifare1k_Debit);
            this.gbMifare1k_SelectedBlock.Controls.Add(this.Mifare1kDebitButton);
            this.gbMifare1k_SelectedBlock.Location = new System.Drawing.Point(216, 188);
            this.gbMifare1k_SelectedBlock.Name = "gbMifare1k_SelectedBlock";
            this.gbMifare1k_SelectedBlock.Size = new System.Drawing.Size(512, 156);
            this.gbMifare1k_SelectedBlock.TabIndex = 4;
            this.gbMifare1k_SelectedBlock.Text = "Selected Block";
            this.gbMifare1k_SelectedBlock.TabStop = false;
            // 
            // lbMifare1k_RawData
            // 
            this.lbMifare1k_RawData.AutoSize = true;
            this.lbMifare1k_RawData.Location = new System.Drawing.Point(8, 24);
            this.lbMifare1k_RawData.Name = "lbMifare1k_RawData";
            this.lbMifare1k_RawData.Size = new System.Drawing.Size(30, 16);
            this.lbMifare1k_RawData.Text = "Data";
            // 
            // tbMifare1k_RawData
            // 
            this.tbMifare1k_RawData.Name = "tbMifare1k_RawData";
            // 
            // Mifare1kWriteDataButton
            // 
            this.Mifare1kWriteDataButton.Location = new System.Drawing.Point(344, 19);
            this.Mifare1kWriteDataButton.Name = "Mifare1kWriteDataButton";
            this.Mifare1kWriteDataButton.Size = new System.Drawing.Size(90, 23);
            this.Mifare1kWriteDataButton.TabIndex = 1;
            this.Mifare1kWriteDataButton.Text = "Write";
            this.Mifare1kWriteDataButton.UseVisualStyleBackColor = true;
            this.Mifare1kWriteDataButton.Click += new System.EventHandler(this.Mifare1kWriteDataButton_Click);
            // 
            // lbMifare1k_ValueData
            // 
            this.lbMifare1k_ValueData.AutoSize = true;
            this.lbMifare1k_ValueData.Location = new System.Drawing.Point(8, 52);
            this.lbMifare1k_ValueData.Name = "lbMifare1k_ValueData";
            this.lbMifare1k_ValueData.Size = new System.Drawing.Size(34, 16);
            this.lbMifare1k_ValueData.Text = "Value";
            // 
            // tbMifare1k_ValueData
            // 
            this.tbMifare1k_ValueData.Name = "tbMifare1k_ValueData";
            // 
            // Mifare1kWriteValueButton
            // 
            this.Mifare1kWriteValueButton.Location = new System.Drawing.Point(344, 47);
            this.Mifare1kWriteValueButton.Name = "Mifare1kWriteValueButton";
            this.Mifare1kWriteValueButton.Size = new System.Drawing.Size(90, 23);
            this.Mifare1kWriteValueButton.TabIndex = 3;
            this.Mifare1kWriteValueButton.Text = "Write Value";
            this.Mifare1kWriteValueButton.UseVisualStyleBackColor = true;
            this.Mifare1kWriteValueButton.Click += new System.EventHandler(this.Mifare1kWriteValueButton_Click);
            // 
            // lbMifare1k_Credit
            // 
            this.lbMifare1k_Credit.AutoSize = true;
            this.lbMifare1k_Credit.Location = new System.Drawing.Point(8, 80);
            this.lbMifare1k_Credit.Name = "lbMifare1k_Credit";
            this.lbMifare1k_Credit.Size = new System.Drawing.Size(36, 16);
            this.lbMifare1k_Credit.Text = "Credit";
            // 
            // tbMifare1k_Credit
            // 
            this.tbMifare1k_Credit.Name = "tbMifare1k_Credit";
            // 
            // Mifare1kCreditButton
            // 
            this.Mifare1kCreditButton.Location = new System.Drawing.Point(152, 75);
            this.Mifare1kCreditButton.Name = "Mifare1kCreditButton";
            this.Mifare1kCreditButton.Size = new System.Drawing.Size(75, 23);
            this.Mifare1kCreditButton.TabIndex = 5;
            this.Mifare1kCreditButton.Text = "Credit";
            this.Mifare1kCreditButton.UseVisualStyleBackColor = true;
            this.Mifare1kCreditButton.Click += new System.EventHandler(this.Mifare1kCreditButton_Click);
            // 
            // lbMifare1k_Debit
            // 
            this.lbMifare1k_Debit.AutoSize = true;
            this.lbMifare1k_Debit.Location = new System.Drawing.Point(8, 108);
            this.lbMifare1k_Debit.Name = "lbMifare1k_Debit";
            this.lbMifare1k_Debit.Size = new System.Drawing.Size(34, 16);
            this.lbMifare1k_Debit.Text = "Debit";
            // 
            // tbMifare1k_Debit
            // 
            this.tbMifare1k_Debit.Name = "tbMifare1k_Debit";
            // 
            // Mifare1kDebitButton
            // 
            this.Mifare1kDebitButton.Location = new System.Drawing.Point(152, 103);
            this.Mifare1kDebitButton.Name = "Mifare1kDebitButton";
            this.Mifare1kDebitButton.Size = new System.Drawing.Size(75, 23);
            this.Mifare1kDebitButton.TabIndex = 7;
            this.Mifare1kDebitButton.Text = "Debit";
            this.Mifare1kDebitButton.UseVisualStyleBackColor = true;
            this.Mifare1kDebitButton.Click += new System.EventHandler(this.Mifare1kDebitButton_Click);
            // 
            // lbLog
            // 
            this.lbLog.FormattingEnabled = true;
            this.lbLog.HorizontalScrollbar = true;
            this.lbLog.Location = new System.Drawing.Point(8, 452);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new System.Drawing.Size(744, 134);
            this.lbLog.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 594);
            this.Controls.Add(this.lbLog);
            this.Controls.Add(this.tcTags);
            this.Controls.Add(this.gbReader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Smart13_56";
            this.gbReader.ResumeLayout(false);
            this.gbReader.PerformLayout();
            this.tcTags.ResumeLayout(false);
            this.tabPageMifare1k.ResumeLayout(false);
            this.tabPageMifare1k.PerformLayout();
            this.gbMifare1k_KeyHandling.ResumeLayout(false);
            this.gbMifare1k_KeyHandling.PerformLayout();
            this.pnMifare1k_KeyType.ResumeLayout(false);
            this.pnMifare1k_KeyType.PerformLayout();
            this.gbMifare1k_SelectedBlock.ResumeLayout(false);
            this.gbMifare1k_SelectedBlock.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbReader;
        private System.Windows.Forms.Label lbPort;
        private System.Windows.Forms.ComboBox cbPort;
        private System.Windows.Forms.Label lbBaudrate;
        private System.Windows.Forms.ComboBox cbBaudrate;
        private System.Windows.Forms.Button btConnect;
        private System.Windows.Forms.Button btDisconnect;
        private System.Windows.Forms.Label lbModule;
        private System.Windows.Forms.TabControl tcTags;
        private System.Windows.Forms.TabPage tabPageMifare1k;
        private System.Windows.Forms.Button Mifare1kSearchButton;
        private System.Windows.Forms.Label lbMifare1kUID;
        private System.Windows.Forms.TextBox tbMifare1kUID;
        private System.Windows.Forms.TreeView tvMifare1k;
        private System.Windows.Forms.GroupBox gbMifare1k_KeyHandling;
        private System.Windows.Forms.RadioButton rbMifare1k_TransKeyAABB;
        private System.Windows.Forms.RadioButton rbMifare1k_TransKeyFF;
        private System.Windows.Forms.RadioButton rbMifare1k_EEPROMKey;
        private Smart13_56.MyHexBox tbMifare1k_EEPROMKey;
        private System.Windows.Forms.RadioButton rbMifare1k_ManualKey;
        private Smart13_56.MyHexBox tbMifare1k_EnterKey;
        private System.Windows.Forms.Panel pnMifare1k_KeyType;
        private System.Windows.Forms.RadioButton rbMifare1k_TypeA;
        private System.Windows.Forms.RadioButton rbMifare1k_TypeB;
        private System.Windows.Forms.CheckBox cbMifare1k_UseOneSetting;
        private System.Windows.Forms.Button Mifare1kApplyButton;
        private System.Windows.Forms.GroupBox gbMifare1k_SelectedBlock;
        private System.Windows.Forms.Label lbMifare1k_RawData;
        private Smart13_56.MyHexBox tbMifare1k_RawData;
        private System.Windows.Forms.Button Mifare1kWriteDataButton;
        private System.Windows.Forms.Label lbMifare1k_ValueData;
        private Smart13_56.MyHexBox tbMifare1k_ValueData;
        private System.Windows.Forms.Button Mifare1kWriteValueButton;
        private System.Windows.Forms.Label lbMifare1k_Credit;
        private Smart13_56.MyHexBox tbMifare1k_Credit;
        private System.Windows.Forms.Button Mifare1kCreditButton;
        private System.Windows.Forms.Label lbMifare1k_Debit;
        private Smart13_56.MyHexBox tbMifare1k_Debit;
        private System.Windows.Forms.Button Mifare1kDebitButton;
        private System.Windows.Forms.ListBox lbLog;
    }
}
