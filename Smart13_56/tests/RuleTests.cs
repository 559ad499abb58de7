/*
 * Checks the rules behind the card classes, away from the form. Most tests drive a CommandSet over
 * a StandIn and compare the commands it sent, which are read back from the TX entries it writes
 * into a ListBox. Others feed fixed UIDs or block data to the MIFARE, ISO 15693 and SRX classes,
 * or exercise SearchAndSelectTXP and MyHexBox directly, so that address arithmetic, key choice,
 * type detection and input filtering can be checked case by case.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MultiISO;
using Smart13_56;
using Xunit;

public class RuleTests : IDisposable
{
    private StandIn reader;
    private readonly ListBox log = new ListBox();

    public void Dispose()
    {
        if (reader != null)
            reader.Dispose();
    }

    /// <summary>
    /// Disposes any earlier StandIn before starting the next one, so a test can switch cards
    /// several times. Every CommandSet logs into the same ListBox.
    /// </summary>
    private CommandSet Reader(string args)
    {
        if (reader != null)
            reader.Dispose();
        reader = new StandIn(args);
        CommandSet cmd = new CommandSet(reader.Port, 9600, log, 0);
        cmd.Connect();
        return cmd;
    }

    private string[] Sent()
    {
        // Keeps only the sent commands, in order, with their prefix cut off after "TX: ".
        return log.Items.Cast<string>().Where(s => s.Contains(" TX: ")).Select(s => s.Substring(s.IndexOf("TX: ") + 4)).ToArray();
    }

    private static ReaderModule Module(ReaderType type, byte major, byte minor)
    {
        ReaderModule mod = new ReaderModule();
        mod.Module = type;
        mod.FirmwareVersionMajor = major;
        mod.FirmwareVersionMinor = minor;
        return mod;
    }

    [Fact]
    public void ValueBlockFormatAndValue()
    {
        Form1.Block_t block = new Form1.Block_t();
        block.Data = "05000000FAFFFFFF0500000000FF00FF";
        Assert.True(block.IsValueBlock());
        Assert.Equal("00000005", block.GetValue());
        // Each bad sample breaks one check: the second copy of the value, the address bytes, or
        // the inverted copy, FA to FB.
        foreach (string bad in new[] { "05000000FAFFFFFF0600000000FF00FF", "05000000FAFFFFFF0500000001FE01FE", "05000000FBFFFFFF0500000000FF00FF" })
        {
            block.Data = bad;
            Assert.False(block.IsValueBlock());
        }
    }

    [Fact]
    public void BlockAddressAndLoginSectorAddressOnLargeCards()
    {
        CommandSet cmd = Reader("--card mifare1k");
        Form1.MifareClassic card = new Form1.MifareClassic(cmd, Form1.TXP.TXPType_t.TXP_mifare_4k);
        // Blocks below sector 32 are sector*4+block, so sector 5 block 2 gives 22, that is r16.
        // From sector 32 on, each sector has 16 blocks: 128 + (33-32)*16 + 3 = 147, sent as rb93.
        // Login sends the sector number below 32; above that it sends 32 + (s-32)*4, which gives
        // 0x24 for sector 33 and 0x3C for sector 39.
        Assert.Equal(40, card.SectorCount);
        card.SelectedSector = 5;
        card.Sectors[5].SelectedBlock = 2;
        card.ReadData();
        card.SelectedSector = 33;
        card.Sectors[33].SelectedBlock = 3;
        card.ReadData();
        card.Login();
        card.SelectedSector = 39;
        card.Login();
        Assert.Equal(new[] { "r16", "rb93", "l24AA\r", "l3CAA\r" }, Sent());
    }

    [Fact]
    public void LoginTakesTheFirstKeySourceThatIsSet()
    {
        CommandSet cmd = Reader("--card mifare1k");
        Form1.MifareClassic card = new Form1.MifareClassic(cmd, Form1.TXP.TXPType_t.TXP_mifare_1k);
        Form1.Sector_t s = card.Sectors[0];
        s.UseTransportKeyFF = true;
        s.KeyType = Form1.MifareKeyType.KEY_B;
        // The expected l00BB\r means a fresh sector already has the AABB transport key set, and
        // that it wins over FF. The transport keys come first, then the EEPROM slot, and the
        // manual key is sent only when no other source is set.
        card.Login();
        s.UseTransportKeyAABB = false;
        card.Login();
        s.UseTransportKeyFF = false;
        s.UseEEPROMKey = true;
        s.EEPROM_Key_Addr = 2;
        card.Login();
        s.UseEEPROMKey = false;
        s.KeyType = Form1.MifareKeyType.KEY_A;
        s.Key = new byte[] { 1, 2, 3, 4, 5, 6 };
        card.Login();
        Assert.Equal(new[] { "l00BB\r", "l00FF\r", "l0032", "l00AA010203040506" }, Sent());
    }

    [Fact]
    public void SelectSetsTheTagTypeOnlyOnSmart1356AndGatesTheProtectionFlag()
    {
        CommandSet cmd = Reader("--card mifare1k");
        Form1.MifareClassic card = new Form1.MifareClassic(cmd, Form1.TXP.TXPType_t.TXP_mifare_1k);
        card.SelectTXP(Module(ReaderType.SMART13_56, 1, 5));
        Assert.Equal(new[] { "oa", "of1300", "of1400", "s" }, Sent());
        log.Items.Clear();
        // Firmware 1.6 on SMART13_56 sends one more setting than 1.5. A RT_MultiISO module sends
        // only the select command.
        card.SelectTXP(Module(ReaderType.SMART13_56, 1, 6));
        Assert.Equal(new[] { "oa", "of1300", "of1400", "of1500", "s" }, Sent());
        log.Items.Clear();
        Assert.NotNull(card.SelectTXP(Module(ReaderType.RT_MultiISO, 1, 6)));
        Assert.Equal(new[] { "s" }, Sent());
    }

    [Fact]
    public void ClassicCardsHaveFourOrSevenByteUids()
    {
        CommandSet cmd = Reader("--card iso15693 --card ultralight");
        Form1.MifareClassic card = new Form1.MifareClassic(cmd, Form1.TXP.TXPType_t.TXP_mifare_1k);
        // The first card does not count as a classic card, so null is returned. The second select
        // gets the next card, which has a seven-byte UID.
        Assert.Null(card.SelectTXP(Module(ReaderType.RT_MultiISO, 1, 6)));
        Assert.Equal(7, card.SelectTXP(Module(ReaderType.SMART13_56, 1, 6)).Length);
    }

    [Fact]
    public void SearchAndSelectEnablesOnlyForFourByteIds()
    {
        Button search = new Button();
        TextBox uid = new TextBox();
        Control[] controls = { new Button(), new GroupBox() };
        // Room for 2 controls, so a third AddControl throws. Only a four-byte ID enables them;
        // three bytes disable them again.
        SearchAndSelectTXP sas = new SearchAndSelectTXP(search, uid, 2);
        foreach (Control c in controls)
            sas.AddControl(c);
        Assert.Throws<IndexOutOfRangeException>(() => sas.AddControl(new Button()));
        sas.SelectButtonClick(new byte[4]);
        Assert.True(controls.All(c => c.Enabled));
        sas.SelectButtonClick(new byte[3]);
        Assert.True(controls.All(c => !c.Enabled));
        sas.SelectButtonClick(new byte[7]);
        uid.Text = "0102030405060708";
        sas.ResetControls();
        Assert.Equal("", uid.Text);
        Assert.True(controls.All(c => !c.Enabled));
    }

    [Fact]
    public void HexBoxPadsFiltersAndClampsOnLeaving()
    {
        // A new box is filled with zeros up to its four digits.
        MyHexBox box = new MyHexBox(0, 0, 4, 0, 0);
        Assert.Equal("0000", box.Text);
        Assert.Equal(42, box.Width);
        // Spaces are dropped and letters upper-cased, and the result is padded on the left to four
        // digits when the box is left.
        foreach (string text in new[] { "1f", "1 f" })
        {
            box.Text = text;
            box.Call("OnLeave", EventArgs.Empty);
            Assert.Equal("001F", box.Text);
        }

        // Keys that are not hex digits are marked handled, so they never reach the text.
        KeyPressEventArgs key = new KeyPressEventArgs('g');
        box.Call("OnKeyPress", key);
        Assert.True(key.Handled);
        key = new KeyPressEventArgs('a');
        box.Call("OnKeyPress", key);
        Assert.False(key.Handled);

        // This box starts empty. On leaving it, "abc" becomes AB0C.
        MyHexBox odd = new MyHexBox(0, 0, 32, 0, 0, "Data", false);
        Assert.Equal("", odd.Text);
        odd.Text = "abc";
        odd.Call("OnLeave", EventArgs.Empty);
        Assert.Equal("AB0C", odd.Text);

        // With 0x1F passed, any value above it, such as 7A or 100, is clamped to 1F on leaving.
        MyHexBox slot = new MyHexBox(0, 0, 2, 0x1F, 0);
        foreach (string text in new[] { "7A", "100" })
        {
            slot.Text = text;
            slot.Call("OnLeave", EventArgs.Empty);
            Assert.Equal("1F", slot.Text);
        }
    }

    [Fact]
    public void Iso15693TypeFromUidBytesOneAndTwo()
    {
        // Each row gives the UID, the expected type name and block count. A combination not in the
        // list gives the plain name and 0 blocks.
        string[,] cases = {
            { "E004020000000001", "ICode SL2-S Tag", "40" }, { "E007000000000001", "TagIT HFI Plus Inlay", "64" },
            { "E007800000000001", "TagIT HFI Plus Chip", "64" }, { "E007C00000000001", "TagIT HFI Standard Tag", "8" },
            { "E007C20000000001", "TagIT HFI Pro Tag", "8" }, { "E005010000000001", "ISO 15693 Tag", "0" } };
        for (int i = 0; i < cases.GetLength(0); i++)
        {
            Form1.ISO15693 tag = new Form1.ISO15693(Reader("--card iso15693:" + cases[i, 0]));
            Assert.NotNull(tag.SelectTXP(new ReaderModule()));
            Assert.Equal(cases[i, 1], tag.GetTXPTypeString());
            Assert.Equal(cases[i, 2], tag.BlockCnt.ToString());
        }
    }

    [Fact]
    public void SrxTypeFromTheChipByteShiftedRightByTwo()
    {
        // The third byte shifted right by two picks the type: 0x33 >> 2 = 0x0C and 0x1B >> 2 =
        // 0x06. A first byte of D1 gives the plain name and 0 blocks.
        string[,] cases = {
            { "D002330000000001", "SRT512 Tag", "16" }, { "D0021B0000000001", "SRI512 Tag", "16" },
            { "D0023C0000000001", "SRI2K Tag", "64" }, { "D0021F0000000001", "SRI4K Tag", "128" },
            { "D0020C0000000001", "SRIX4K Tag", "128" }, { "D1021B0000000001", "SRX Tag", "0" } };
        for (int i = 0; i < cases.GetLength(0); i++)
        {
            Form1.SRX tag = new Form1.SRX(Reader("--card srx:" + cases[i, 0]));
            Assert.NotNull(tag.SelectTXP(new ReaderModule()));
            Assert.Equal(cases[i, 1], tag.GetTXPTypeString());
            Assert.Equal(cases[i, 2], tag.BlockCnt.ToString());
        }
    }

    [Fact]
    public void BlockReadsOfOtherThanFourBytesFail()
    {
        CommandSet cmd = Reader("--card ultralight");
        cmd.Select();
        Form1.ISO15693 iso = new Form1.ISO15693(cmd);
        Form1.SRX srx = new Form1.SRX(cmd);
        // The selected card answers block reads with data of other than four bytes, so both
        // classes return null, while the ultralight class reads 16 bytes.
        Assert.Null(iso.ReadData());
        Assert.Null(srx.ReadData());
        Assert.Equal(16, new Form1.MifareUltraLight(cmd).ReadData().Length);

        cmd = Reader("--card iso15693");
        cmd.Select();
        iso = new Form1.ISO15693(cmd);
        iso.SelectedBlock = 27;
        Assert.Equal(4, iso.ReadData().Length);
        // Block 27 reads four bytes, but block 28 returns null.
        iso.SelectedBlock = 28;
        Assert.Null(iso.ReadData());
    }
}
