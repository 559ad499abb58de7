/*
 * Drives the real Form1 through its private event handlers and checks what its controls and its
 * log list show. Form1Test builds the form, connects it to a StandIn started with the arguments
 * each test passes, and tears both down afterwards. Mifare1kTests then walks the MIFARE 1k tab:
 * connect, search, pick sectors and blocks in the tree, change key handling, and write data and
 * value blocks. Error paths are checked through the message texts that a Dialogs scope records
 * while it is open, and through the last log entry.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Smart13_56;
using Xunit;

/// <summary>
/// A Form1 as the program starts it, connected to a stand-in, with its private parts at hand.
/// </summary>
public abstract class Form1Test : IDisposable
{
    protected readonly Form1 form = new Form1();
    protected StandIn reader;

    /// <summary>
    /// Disconnects before disposing the form so the port is released while the form still exists.
    /// The StandIn is disposed last, and only if a test left one in place; a test may set reader to
    /// null after disposing it itself.
    /// </summary>
    public void Dispose()
    {
        form.Call("Disconnect");
        form.Dispose();
        if (reader != null)
            reader.Dispose();
    }

    /// <summary>
    /// Fetches the form's member called name through Get, typed as T; tests use it for controls and
    /// fields alike.
    /// </summary>
    protected T C<T>(string name)
    {
        return form.Get<T>(name);
    }

    /// <summary>
    /// Raises a handler as if its control fired it, with a null sender and empty event arguments.
    /// </summary>
    protected void Click(string handler)
    {
        form.Call(handler, null, EventArgs.Empty);
    }

    /// <summary>
    /// Starts a fresh StandIn for the module with the extra arguments, puts its port into the port
    /// box, then presses Connect the way a user would.
    /// </summary>
    protected void Connect(string args)
    {
        reader = new StandIn("--module Smart13.56 " + args);
        C<ComboBox>("cbPort").Text = reader.Port;
        Click("btConnect_Click");
    }

    /// <summary>
    /// A new StandIn can have a different port, so Connect is run again in full rather than just
    /// reopening the old port.
    /// </summary>
    protected void Reconnect(string args)
    {
        Click("btDisconnect_Click");
        reader.Dispose();
        Connect(args);
    }

    /// <summary>
    /// Each log entry starts with a prefix that ends at its first space; dropping it leaves text
    /// like "TX: v" that tests can compare directly.
    /// </summary>
    protected string[] Log()
    {
        return C<ListBox>("lbLog").Items.Cast<string>().Select(s => s.Substring(s.IndexOf(' ') + 1)).ToArray();
    }

    protected string Text(string name)
    {
        return C<Control>(name).Text;
    }
}

public class Mifare1kTests : Form1Test
{
    /// <summary>
    /// Sector nodes sit under the tree's single root, and block nodes sit under their sector. With
    /// no block given, the click lands on the sector node itself, which the key handling tests use.
    /// </summary>
    private void Pick(int sector, int block = -1)
    {
        TreeView tv = C<TreeView>("tvMifare1k");
        TreeNode node = tv.Nodes[0].Nodes[sector];
        if (block >= 0)
        {
            node.Expand();
            node = node.Nodes[block];
        }
        form.Call("tvMifare1k_NodeMouseClick", tv, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
    }

    [Fact]
    public void ConnectShowsTheModuleWithTheLogAndDisconnectResets()
    {
        Connect("--card mifare1k --version 1.6");
        Assert.Equal("SMART13_56 1.6", Text("lbModule"));
        Assert.Equal(new[] { "TX: v", "RX: Smart13.56 1.6" }, Log());
        Assert.True(C<Button>("Mifare1kSearchButton").Enabled);
        Assert.False(C<Button>("btConnect").Enabled);

        // A search before disconnecting fills the UID box, so the checks below show that
        // disconnecting also clears it.
        Click("Mifare1kSearchButton_Click");
        Click("btDisconnect_Click");
        Assert.Equal("Not connected", Text("lbModule"));
        Assert.Equal("", Text("tbMifare1kUID"));
        Assert.False(C<Button>("Mifare1kSearchButton").Enabled || C<TreeView>("tvMifare1k").Enabled || C<GroupBox>("gbMifare1k_KeyHandling").Enabled);
        Assert.True(C<Button>("btConnect").Enabled);
    }

    [Fact]
    public void AFailedConnectIsLoggedAndShown()
    {
        // No device exists at this path, so opening the port fails before any command is sent.
        C<ComboBox>("cbPort").Text = "/tmp/no-such-port";
        using (Dialogs dialogs = new Dialogs())
        {
            Click("btConnect_Click");
            Assert.Equal(new[] { "Error opening COM-Port!" }, dialogs.Texts);
        }
        Assert.EndsWith("Error opening COM-Port!", Log().Last());
        Assert.Equal("Not connected", Text("lbModule"));
    }

    [Fact]
    public void SearchShowsTheUidAndEnablesTheCardOrResetsWhenNoneIsFound()
    {
        Connect("--card mifare1k:0A0B0C0D");
        Click("Mifare1kSearchButton_Click");
        Assert.Equal("0A0B0C0D", Text("tbMifare1kUID"));
        Assert.True(C<TreeView>("tvMifare1k").Enabled && C<GroupBox>("gbMifare1k_KeyHandling").Enabled);
        Assert.False(C<GroupBox>("gbMifare1k_SelectedBlock").Enabled);

        // A card of another type counts as no card found, and the earlier UID and enabled controls
        // must be cleared.
        Reconnect("--card iso15693");
        Click("Mifare1kSearchButton_Click");
        Assert.Equal("", Text("tbMifare1kUID"));
        Assert.False(C<TreeView>("tvMifare1k").Enabled || C<GroupBox>("gbMifare1k_KeyHandling").Enabled);
    }

    [Fact]
    public void PickingABlockSelectsLogsInAndReads()
    {
        Connect("--card mifare1k");
        Click("Mifare1kSearchButton_Click");
        Pick(1, 1);
        Assert.Equal(new string('0', 32), Text("tbMifare1k_RawData"));
        Assert.Equal("Selected Block (Sector 1 - Block 1)", Text("gbMifare1k_SelectedBlock"));
        Assert.True(C<GroupBox>("gbMifare1k_SelectedBlock").Enabled);
        Assert.False(C<Button>("Mifare1kCreditButton").Enabled);
        // Picking a block selects the card again, logs in to the sector and then reads. Sector 1
        // block 1 is absolute block 1*4+1 = 5, hence r05. An all-zero block is not a value block,
        // so Credit stays disabled.
        Assert.Equal(new[] { "TX: s", "RX: 3A4B5C6D", "TX: l01AA\r", "RX: L", "TX: r05", "RX: " + new string('0', 32) }, Log().Skip(Log().Length - 6));

        Pick(2);
        // Clicking a sector node rather than a block leaves the block group disabled and empties
        // the raw data box.
        Assert.Equal("Key Handling (Sector 2)", Text("gbMifare1k_KeyHandling"));
        Assert.False(C<GroupBox>("gbMifare1k_SelectedBlock").Enabled);
        Assert.Equal("", Text("tbMifare1k_RawData"));
    }

    [Fact]
    public void CardNotFoundWrongCardAndFailedLoginAreShown()
    {
        Connect("--card mifare1k");
        Click("Mifare1kSearchButton_Click");
        using (Dialogs dialogs = new Dialogs())
        {
            // Setting the FF transport key on sector 0 makes its login fail. A changed UID box
            // then gives "Wrong card!", and a card of another type gives "Card not found!", in
            // that order.
            C<RadioButton>("rbMifare1k_TransKeyFF").Checked = true;
            Click("Mifare1kApplyButton_Click");
            Pick(0, 1);
            C<TextBox>("tbMifare1kUID").Text = "11223344";
            Pick(0, 2);
            Reconnect("--card iso15693");
            Pick(0, 1);
            Assert.Equal(new[] { "Authentication failed!", "Wrong card!", "Card not found!" }, dialogs.Texts);
        }
        Assert.False(C<GroupBox>("gbMifare1k_SelectedBlock").Enabled);
    }

    [Fact]
    public void KeyHandlingPerSectorOrForTheWholeCard()
    {
        Connect("--card mifare1k");
        Click("Mifare1kSearchButton_Click");
        Pick(2);
        C<RadioButton>("rbMifare1k_ManualKey").Checked = true;
        C<RadioButton>("rbMifare1k_TypeB").Checked = true;
        C<TextBox>("tbMifare1k_EnterKey").Text = "B0B1B2B3B4B5";
        Click("Mifare1kApplyButton_Click");
        // A sector that was never changed still shows the AABB transport key with type A, so
        // settings are kept for each sector.
        Pick(3);
        Assert.True(C<RadioButton>("rbMifare1k_TransKeyAABB").Checked && C<RadioButton>("rbMifare1k_TypeA").Checked);
        Pick(2, 0);
        Assert.True(C<RadioButton>("rbMifare1k_ManualKey").Checked && C<RadioButton>("rbMifare1k_TypeB").Checked);
        Assert.Equal("B0B1B2B3B4B5", Text("tbMifare1k_EnterKey"));
        // The last four log entries are the login, its reply, the read and its reply. The login
        // carries sector 02, key type BB and the manual key as typed.
        Assert.Equal("TX: l02BBB0B1B2B3B4B5", Log()[Log().Length - 4]);
        Assert.Equal(new string('0', 32), Text("tbMifare1k_RawData"));

        // With one setting for the whole card, Apply writes the same key source into every one of
        // the 16 sectors. Unticking the box goes back to the sector last picked.
        C<CheckBox>("cbMifare1k_UseOneSetting").Checked = true;
        Assert.Equal("Key Handling (Card)", Text("gbMifare1k_KeyHandling"));
        C<RadioButton>("rbMifare1k_EEPROMKey").Checked = true;
        C<TextBox>("tbMifare1k_EEPROMKey").Text = "1F";
        Click("Mifare1kApplyButton_Click");
        Form1.MifareClassic card = form.Get<Form1.MifareClassic>("mifare1k");
        Assert.All(card.Sectors.Take(16), s => Assert.True(s.UseEEPROMKey && s.EEPROM_Key_Addr == 0x1F && !s.UseTransportKeyAABB));
        C<CheckBox>("cbMifare1k_UseOneSetting").Checked = false;
        Assert.Equal("Key Handling (Sector 2)", Text("gbMifare1k_KeyHandling"));
    }

    [Fact]
    public void WriteADataBlockAndSeeItReadBack()
    {
        Connect("--card mifare1k");
        Click("Mifare1kSearchButton_Click");
        Pick(1, 2);
        C<TextBox>("tbMifare1k_RawData").Text = "00112233445566778899AABBCCDDEEFF";
        Click("Mifare1kWriteDataButton_Click");
        Assert.Equal("00112233445566778899AABBCCDDEEFF", Text("tbMifare1k_RawData"));
        // After a write the block is read back, so the read of block 1*4+2 = 6 is the
        // second-to-last log entry.
        Assert.Equal("TX: r06", Log()[Log().Length - 2]);

        // Writing block 0 of sector 0 fails. The raw data box then shows the block as read back,
        // not the zeros that were typed.
        Pick(0, 0);
        using (Dialogs dialogs = new Dialogs())
        {
            C<TextBox>("tbMifare1k_RawData").Text = new string('0', 32);
            Click("Mifare1kWriteDataButton_Click");
            Assert.Equal(new[] { "Error writing data-block!" }, dialogs.Texts);
        }
        Assert.StartsWith("3A4B5C6D", Text("tbMifare1k_RawData"));
    }

    [Fact]
    public void ValueBlocksWriteCreditAndDebit()
    {
        Connect("--card mifare1k");
        Click("Mifare1kSearchButton_Click");
        Pick(1, 1);
        // Writing value 0x64 gives the layout shown: the value low byte first, its bitwise inverse
        // 9BFFFFFF, the value again, then the address bytes 00FF00FF.
        C<TextBox>("tbMifare1k_ValueData").Text = "00000064";
        Click("Mifare1kWriteValueButton_Click");
        Assert.Equal("640000009BFFFFFF6400000000FF00FF", Text("tbMifare1k_RawData"));
        Assert.Equal("00000064", Text("tbMifare1k_ValueData"));
        Assert.True(C<Button>("Mifare1kCreditButton").Enabled && C<Button>("Mifare1kDebitButton").Enabled);

        // Credit adds to the stored value, 0x64 + 0x05 = 0x69. Debit then subtracts, 0x69 - 0x10 =
        // 0x59.
        C<TextBox>("tbMifare1k_Credit").Text = "00000005";
        Click("Mifare1kCreditButton_Click");
        Assert.Equal("00000069", Text("tbMifare1k_ValueData"));
        C<TextBox>("tbMifare1k_Debit").Text = "00000010";
        Click("Mifare1kDebitButton_Click");
        Assert.Equal("00000059", Text("tbMifare1k_ValueData"));

        // A raw write whose bytes are not read as a value block, here with address bytes 01FE01FE,
        // clears the value box and disables Credit and Debit again.
        C<TextBox>("tbMifare1k_RawData").Text = "59000000A6FFFFFF5900000001FE01FE";
        Click("Mifare1kWriteDataButton_Click");
        Assert.Equal("", Text("tbMifare1k_ValueData"));
        Assert.False(C<Button>("Mifare1kCreditButton").Enabled || C<Button>("Mifare1kDebitButton").Enabled);
    }

    [Fact]
    public void ACommunicationErrorLogsDisconnectsAndSaysSo()
    {
        Connect("--card mifare1k");
        // reader is set to null so that Dispose does not dispose it a second time. The next
        // command to the closed port is what fails.
        reader.Dispose();
        reader = null;
        using (Dialogs dialogs = new Dialogs())
        {
            Click("Mifare1kSearchButton_Click");
            Assert.Equal(new[] { "Communication error!" }, dialogs.Texts);
        }
        Assert.EndsWith("Communication error!", Log().Last());
        Assert.Equal("Not connected", Text("lbModule"));
    }
}
