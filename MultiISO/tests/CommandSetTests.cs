/*
 * Exercises CommandSet end to end against a StandIn reader that Start builds from an argument
 * string. Each test connects through Start, drives commands, and checks both the results and the
 * exact command strings that went out. Those strings come from the ListBox log: lines containing "
 * TX: " are the sent commands, and Sent keeps what follows that marker. Dispose disconnects before
 * disposing the reader, and xUnit calls it after every test; one test also calls it itself to
 * restart with another card.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using MultiISO;
using Xunit;

public class CommandSetTests : IDisposable
{
    private StandIn reader;
    private readonly ListBox log = new ListBox();
    private CommandSet cmd;

    private void Start(string args)
    {
        reader = new StandIn(args);
        // Sent reads the TX lines back from this ListBox, so every check of sent commands depends
        // on the log being passed here.
        cmd = new CommandSet(reader.Port, 9600, log, 0);
        Assert.True(cmd.Connect());
    }

    public void Dispose()
    {
        // Each step is null-checked because a test may have disposed the reader and set it to null
        // already; Disconnect runs before the reader is disposed.
        if (cmd != null)
            cmd.Disconnect();
        if (reader != null)
            reader.Dispose();
    }

    private string[] Sent()
    {
        // A log line ending " TX: rp06" yields "rp06"; lines without the marker, such as received
        // data, are dropped.
        return log.Items.Cast<string>().Where(s => s.Contains(" TX: ")).Select(s => s.Substring(s.IndexOf("TX: ") + 4)).ToArray();
    }

    private static byte[] Hex(string s)
    {
        // Parses pairs of hex digits into bytes, so "A0A1" gives { 0xA0, 0xA1 }; an odd trailing
        // digit is ignored because Length / 2 rounds down.
        return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
    }

    [Fact]
    public void ConnectsByNameOrWithAGivenPortAndDisconnects()
    {
        Start("--card mifare1k");
        Assert.True(cmd.IsConnected());
        cmd.Disconnect();
        Assert.False(cmd.IsConnected());

        // Connect(port) takes a port the caller configured, here with a CRLF line ending and a 500
        // ms read timeout.
        SerialPort port = new SerialPort(reader.Port, 9600);
        port.NewLine = "\r\n";
        port.ReadTimeout = 500;
        Assert.True(cmd.Connect(port));
        Assert.Equal(ReaderType.RT_MultiISO, cmd.GetFirmwareVersion().Module);

        // A path that is not a port makes Connect throw ApplicationException instead of returning
        // false.
        Exception ex = Assert.Throws<ApplicationException>(() => new CommandSet("/tmp/no-such-port", 9600).Connect());
        Assert.Equal("Error opening COM-Port!", ex.Message);
    }

    [Theory]
    [InlineData("MultiISO", ReaderType.RT_MultiISO)]
    [InlineData("Mifare", ReaderType.RT_mifare)]
    [InlineData("MifareNFC", ReaderType.RT_MifareNFC)]
    [InlineData("Smart13.56", ReaderType.SMART13_56)]
    [InlineData("Other", ReaderType.RT_Unknown)]
    public void FirmwareVersionNamesTheModule(string word, ReaderType type)
    {
        // "2.13" splits into major 2 and minor 13, and only the single "v" command goes out.
        Start("--module " + word + " --version 2.13");
        ReaderModule mod = cmd.GetFirmwareVersion();
        Assert.Equal(type, mod.Module);
        Assert.Equal(2, mod.FirmwareVersionMajor);
        Assert.Equal(13, mod.FirmwareVersionMinor);
        Assert.Equal(new[] { "v" }, Sent());
    }

    [Fact]
    public void EepromCommandAndAddressFollowTheReaderType()
    {
        // RT_mifare uses the "e" commands and keeps its baud-rate code at address 6, while
        // RT_MultiISO and RT_MifareNFC use the "p" commands and read the baud-rate code from
        // address 12. Addresses go out as two hex digits, so 12 is sent as "0C". Here code 0x01 at
        // address 6 gives 19200, and code 0x09 at address 12 gives 9600.
        Start("--baud 57600");
        Assert.True(cmd.WriteEEPROM(6, 0x01, ReaderType.RT_mifare));
        Assert.Equal(0x01, cmd.ReadEEPROM(6, ReaderType.RT_MifareNFC));
        Assert.Equal(19200, cmd.GetReaderBaudRate(ReaderType.RT_mifare));
        Assert.Equal(57600, cmd.GetReaderBaudRate(ReaderType.RT_MultiISO));
        Assert.True(cmd.WriteEEPROM(12, 0x09, ReaderType.RT_MultiISO));
        Assert.Equal(9600, cmd.GetReaderBaudRate(ReaderType.RT_MifareNFC));
        Assert.Equal(new[] { "we0601", "rp06", "re06", "rp0C", "wp0C09", "rp0C" }, Sent());
    }

    [Fact]
    public void DeviceIdAndStationId()
    {
        Start("--device-id 0A0B0C0D0E --station 2A");
        // The five id bytes come back for RT_MultiISO, while RT_MifareNFC gets null.
        Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0x0E }, cmd.GetDeviceID(ReaderType.RT_MultiISO));
        Assert.Null(cmd.GetDeviceID(ReaderType.RT_MifareNFC));
        Assert.Equal(0x2A, cmd.GetStationID());
    }

    [Fact]
    public void SupportedTranspondersPerReaderType()
    {
        // No card is needed, since the transponder map depends only on the reader type passed in.
        Start("");
        TransponderMap tm = cmd.GetSupportedTransponders(ReaderType.RT_MultiISO);
        Assert.True(tm.ISO14443A && tm.ISO14443B && tm.SRX && tm.ISO15693 && tm.picopass);
        Assert.False(tm.FeliCa);
        tm = cmd.GetSupportedTransponders(ReaderType.RT_MifareNFC);
        Assert.True(tm.ISO14443A && tm.ISO14443B && tm.SRX && tm.picopass && tm.FeliCa);
        Assert.False(tm.ISO15693);
        tm = cmd.GetSupportedTransponders(ReaderType.RT_mifare);
        Assert.True(tm.ISO14443A);
        Assert.False(tm.ISO14443B || tm.SRX || tm.ISO15693 || tm.picopass || tm.FeliCa);
    }

    [Fact]
    public void ProtocolConfigurationFromTheEepromBits()
    {
        Start("");
        // These EEPROM bytes feed the flags read back for RT_MultiISO, including a reset recovery
        // multiplier of 2.
        cmd.WriteEEPROM(11, 0x8D, ReaderType.RT_MultiISO);
        cmd.WriteEEPROM(19, 0x2A, ReaderType.RT_MultiISO);
        cmd.WriteEEPROM(27, 0xC0, ReaderType.RT_MultiISO);
        ProtocolConfigurationMap pcm = cmd.GetProtocolConfiguration(ReaderType.RT_MultiISO);
        Assert.True(pcm.AutoStart && pcm.MultiTag && pcm.NewSerialMode && pcm.ExtID);
        Assert.True(pcm.DisableStartupMessage && pcm.NoisyEnvironment && pcm.ReqAExtID && pcm.TagInfo);
        Assert.Equal(2, pcm.ResetRecoveryTimeMultiplier);
        Assert.False(pcm.BinaryProtocol || pcm.BinaryTimeout);

        // For RT_mifare only the byte at address 5 is written; the flags that follow from it are
        // set, and AutoStart, ExtID and TagInfo stay false.
        cmd.WriteEEPROM(5, 0x1A, ReaderType.RT_mifare);
        pcm = cmd.GetProtocolConfiguration(ReaderType.RT_mifare);
        Assert.True(pcm.BinaryProtocol && pcm.BinaryTimeout && pcm.MultiTag);
        Assert.False(pcm.AutoStart || pcm.ExtID || pcm.TagInfo);
    }

    [Fact]
    public void TagTypeDecidesWhichCardIsSelected()
    {
        // Two cards are present, and the tag-type filter decides which one Select reports: the
        // ISO15693 card gives 8 UID bytes and the Mifare card 4. SetTagType sends "o" plus a
        // letter, IncludeTagType sends "o+" and ExcludeTagType sends "o-". With both types
        // included, the 4-byte card comes back. With only SRX allowed, no card matches and Select
        // returns null.
        Start("--card mifare1k --card iso15693");
        Assert.True(cmd.SetTagType(TagType.TT_ISO15693));
        Assert.Equal(8, cmd.Select().Length);
        Assert.True(cmd.IncludeTagType(TagType.TT_ISO14443A));
        Assert.Equal(4, cmd.Select().Length);
        Assert.True(cmd.ExcludeTagType(TagType.TT_ISO14443A));
        Assert.Equal(8, cmd.Select().Length);
        Assert.True(cmd.SetTagType(TagType.TT_SRX));
        Assert.Null(cmd.Select());
        Assert.Equal(new[] { "ov", "s", "o+a", "s", "o-a", "s", "os", "s" }, Sent());
    }

    [Fact]
    public void ConfigurationFlagRegisterAndBeep()
    {
        Start("--card mifare1k");
        // Flag and register numbers go out as two hex digits followed by the value, so
        // CF_EXTEND_ID true is sent as "of0501" and CR_AFI 0x1F as "og081F". Beep returns 0x00
        // before a Select and 0x01 after one.
        Assert.True(cmd.SetConfigurationFlag(ConfigFlag.CF_EXTEND_ID, true));
        Assert.True(cmd.SetConfigurationFlag(ConfigFlag.CF_TAGINFO, false));
        Assert.True(cmd.SetConfigurationRegister(ConfigRegister.CR_AFI, 0x1F));
        Assert.Equal(0x00, cmd.Beep());
        cmd.Select();
        Assert.Equal(0x01, cmd.Beep());
        Assert.Equal(new[] { "of0501", "of1200", "og081F", "b", "s", "b" }, Sent());
    }

    [Fact]
    public void MifareLoginInItsThreeForms()
    {
        // The ":11223344" suffix sets the UID the card reports. Transport-key logins send sector,
        // key letters and a CR ("l00AA\r"). Per the expected strings, key B slot 2 uses the key
        // written to slot 34 (2 + 32, sent as "wm22"), and the login byte is 0x10 plus that
        // number, giving "l0112" for A and "l0132" for B. Slot 3 + 32 holds no key, so that login
        // fails. An explicit key sends the key letters and then six key bytes.
        Start("--card mifare1k:11223344");
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, cmd.Select());
        Assert.True(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA));
        Assert.True(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_BB));
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_FF));

        Assert.True(cmd.WriteMifareClassicKey(2, Hex("A0A1A2A3A4A5")));
        Assert.True(cmd.WriteMifareClassicKey(34, Hex("B0B1B2B3B4B5")));
        Assert.True(cmd.MifareLogin(1, MifareKeyType.MIFARE_CLASSIC_KEYA, 2));
        Assert.True(cmd.MifareLogin(1, MifareKeyType.MIFARE_CLASSIC_KEYB, 2));
        Assert.False(cmd.MifareLogin(1, MifareKeyType.MIFARE_CLASSIC_KEYB, 3));

        Assert.True(cmd.MifareLogin(2, MifareKeyType.MIFARE_CLASSIC_KEYB, Hex("B0B1B2B3B4B5")));
        Assert.False(cmd.MifareLogin(2, MifareKeyType.MIFARE_CLASSIC_KEYA, Hex("B0B1B2B3B4B5")));
        Assert.Equal(new[] { "s", "l00AA\r", "l00BB\r", "l00FF\r", "wm02A0A1A2A3A4A5", "wm22B0B1B2B3B4B5",
            "l0112", "l0132", "l0133", "l02BBB0B1B2B3B4B5", "l02AAB0B1B2B3B4B5" }, Sent());
    }

    [Fact]
    public void KeySlotRangeChecksSendNothing()
    {
        Start("--card mifare1k");
        // Each of these is refused before anything is sent: classic slot 32, ULC slot 16, a 5-byte
        // classic key, a 6-byte ULC key, and KEYA with neither slot nor key.
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_KEYA, 32));
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_ULC, 16));
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_KEYA, new byte[5]));
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_ULC, new byte[6]));
        Assert.False(cmd.MifareLogin(0, MifareKeyType.MIFARE_CLASSIC_KEYA));
        Assert.Empty(Sent());
        // A 16-byte 3DES key goes out after the two-digit slot as 32 hex digits.
        Assert.True(cmd.Write3DESKey(1, new byte[16]));
        Assert.Equal("wd0100000000000000000000000000000000", Sent()[0]);
    }

    [Fact]
    public void DataBlocksReadAndWriteAfterLogin()
    {
        Start("--card mifare1k");
        cmd.Select();
        // Reading fails before login. After logging into sector 1, block 5 reads back what was
        // written, while block 9 lies in sector 2 and is refused. Block 200 goes out as "rbC8".
        Assert.Null(cmd.ReadDataBlock(5));
        Assert.True(cmd.MifareLogin(1, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA));
        byte[] data = Hex("00112233445566778899AABBCCDDEEFF");
        Assert.True(cmd.WriteDataBlock(5, data));
        Assert.Equal(data, cmd.ReadDataBlock(5));
        Assert.False(cmd.WriteDataBlock(9, data));
        Assert.Null(cmd.ReadDataBlock(200));
        Assert.Equal("rbC8", Sent().Last());
    }

    [Fact]
    public void ValueBlocksWriteCreditAndDebit()
    {
        Start("--card mifare1k");
        cmd.Select();
        cmd.MifareLogin(1, MifareKeyType.MIFARE_CLASSIC_TRANSPORTKEY_AA);
        // The value goes out as 8 hex digits (100 as "00000064"), but the block stores it low byte
        // first, as the leading 64000000 shows.
        Assert.True(cmd.WriteValueBlock(6, 100));
        Assert.Equal(Hex("640000009BFFFFFF6400000000FF00FF"), cmd.ReadDataBlock(6));
        // The running value is traced 100 + 5 = 105, then 105 - 10 = 95. Block 5, overwritten with
        // zeros, is then credited and gives 0.
        Assert.Equal(105u, cmd.CreditValueBlock(6, 5));
        Assert.Equal(95u, cmd.DebitValueBlock(6, 10));
        cmd.WriteDataBlock(5, new byte[16]);
        Assert.Equal(0u, cmd.CreditValueBlock(5, 1));
        // Skip(2) passes over the "s" and the transport-key login sent before the value commands.
        Assert.Equal(new[] { "wv0600000064", "r06", "+0600000005", "-060000000A" }, Sent().Skip(2).Take(4));
    }

    [Fact]
    public void WriteAfiNeedsAnIso15693Card()
    {
        Start("--card iso15693");
        Assert.True(cmd.WriteAFI(0x42));
        // Disposes mid-test to drop the ISO15693 reader, so the second Start sees only a Mifare
        // card, on which WriteAFI returns false.
        Dispose();
        Start("--card mifare1k");
        Assert.False(cmd.WriteAFI(0x42));
    }

    [Fact]
    public void DesfireAndSamTransport()
    {
        Start("--card desfire");
        // Even without a selected card the command is sent ("t010F6A") and null comes back. Both
        // transports put the data length as two hex digits right after the command letters.
        Assert.Null(cmd.DESFireTransport(new byte[] { 0x6A }));
        cmd.Select();
        Assert.Equal(new byte[] { 0x00, 0x01, 0x02 }, cmd.DESFireTransport(new byte[] { 0x6A, 0x01, 0x02 }));
        Assert.Equal(new byte[] { 0x3B, 0x10, 0x96 }, cmd.SAMInit(true));
        Assert.Equal(new byte[] { 0x3B, 0x00 }, cmd.SAMInit(false));
        Assert.Equal(new byte[] { 0x00, 0xA4, 0x90, 0x00 }, cmd.SAMTransport(new byte[] { 0x00, 0xA4 }));
        Assert.Equal(new[] { "t010F6A", "s", "t030F6A0102", "ei01", "ei00", "et020000A4" }, Sent());
    }

    [Fact]
    public void GpioLevels()
    {
        Start("");
        // SetGPIO returns the level now on the pin, and GPIO3, never set, reads LOW.
        Assert.Equal(LogicalState.HIGH, cmd.SetGPIO(GPIO.GPIO2, LogicalState.HIGH));
        Assert.Equal(LogicalState.HIGH, cmd.GetGPIO(GPIO.GPIO2));
        Assert.Equal(LogicalState.LOW, cmd.GetGPIO(GPIO.GPIO3));
        Assert.Equal(LogicalState.LOW, cmd.SetGPIO(GPIO.GPIO2, LogicalState.LOW));
        Assert.Equal(new[] { "iw0201", "ir02", "ir03", "iw0200" }, Sent());
    }

    [Fact]
    public void BreakAndSoftResetLeaveNoStaleReply()
    {
        Start("--card mifare1k --card iso15693");
        cmd.SetTagType(TagType.TT_ISO15693);
        cmd.Break();
        // After Break the card is no longer selected, so Beep returns 0x00.
        Assert.Equal(0x00, cmd.Beep());
        cmd.SoftReset();
        // The restart line arrives a moment later; the next command discards it.
        System.Threading.Thread.Sleep(200);
        // The 4-byte Mifare UID comes back although ISO15693 alone was set before, so that setting
        // no longer applies after SoftReset.
        Assert.Equal(4, cmd.Select().Length);
        Assert.Equal(new[] { "ov", ".", "b", "x", "s" }, Sent());
    }

    [Fact]
    public void CommunicationErrorWhenTheReaderIsGone()
    {
        Start("");
        // With the reader gone, the next command throws "Communication error!". Setting reader to
        // null keeps the class Dispose from disposing it again.
        reader.Dispose();
        reader = null;
        Exception ex = Assert.Throws<ApplicationException>(() => cmd.GetFirmwareVersion());
        Assert.Equal("Communication error!", ex.Message);
    }

    [Fact]
    public void LogClearsAtItsLimitAndShowsTheNewestLine()
    {
        ListBox lb = new ListBox();
        // With a limit of 3, the fourth AddLine clears the list and keeps only the new line, which
        // is selected. Each item ends with the text, so EndsWith is used.
        Log limited = new Log(lb, 3);
        for (int i = 0; i < 3; i++)
            limited.AddLine("line " + i);
        Assert.Equal(3, lb.Items.Count);
        limited.AddLine("line 3");
        Assert.Single(lb.Items);
        Assert.EndsWith(" line 3", (string)lb.Items[0]);
        Assert.Equal(0, lb.SelectedIndex);

        // A limit of 0 never clears: ten more lines join the one left from before, giving 11
        // items, and the newest, at index 10, is selected.
        Log unlimited = new Log(lb, 0);
        for (int i = 0; i < 10; i++)
            unlimited.AddLine("x");
        Assert.Equal(11, lb.Items.Count);
        Assert.Equal(10, lb.SelectedIndex);
    }
}
