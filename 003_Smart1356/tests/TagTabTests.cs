using System;
using System.Linq;
using System.Windows.Forms;
using MultiISO;
using Smart13_56;
using Xunit;

public class TagTabTests : IDisposable
{
    private readonly Form1 form = new Form1();
    private StandIn reader;

    public void Dispose()
    {
        form.Call("Disconnect");
        form.Dispose();
        if (reader != null)
            reader.Dispose();
    }

    private T C<T>(string name)
    {
        return form.Get<T>(name);
    }

    private void Click(string handler)
    {
        form.Call(handler, null, EventArgs.Empty);
    }

    private void Connect(string args)
    {
        reader = new StandIn("--module Smart13.56 " + args);
        C<ComboBox>("cbPort").Text = reader.Port;
        Click("btConnect_Click");
    }

    private string Text(string name)
    {
        return C<Control>(name).Text;
    }

    private string[] Log()
    {
        return C<ListBox>("lbLog").Items.Cast<string>().Select(s => s.Substring(s.IndexOf(' ') + 1)).ToArray();
    }

    [Fact]
    public void UltralightSearchReadAndWriteAPage()
    {
        Connect("--card ultralight");
        Assert.True(C<TabPage[]>("TagTabs").All(t => t.Enabled));
        Click("UltraLightSearchButton_Click");
        Assert.Equal("04A1B2C3D4E5F6", Text("tbUltraLightUID"));
        ListBox pages = C<ListBox>("lbUltraLightPages");
        Assert.Equal(16, pages.Items.Count);
        Assert.True(pages.Enabled);

        pages.SelectedIndex = 5;
        C<TextBox>("tbUltraLightData").Text = "01020304";
        Click("UltraLightWriteButton_Click");
        pages.SelectedIndex = 4;
        Assert.Equal("00000000", Text("tbUltraLightData"));
        C<TextBox>("tbUltraLightData").Text = "CAFEBABE";
        Click("UltraLightWriteButton_Click");
        // The other three pages of the read go back as they were.
        Assert.Equal("TX: w04CAFEBABE010203040000000000000000", Log()[Log().Length - 2]);
        pages.SelectedIndex = 3;
        pages.SelectedIndex = 4;
        Assert.Equal("CAFEBABE", Text("tbUltraLightData"));

        Click("btDisconnect_Click");
        Assert.True(C<TabPage[]>("TagTabs").All(t => !t.Enabled));
        Assert.Equal("", Text("tbUltraLightUID"));
        Assert.False(pages.Enabled);
    }

    [Fact]
    public void UltralightWriteFailureSaysSoAndResetsTheTab()
    {
        Connect("--card ultralight");
        Click("UltraLightSearchButton_Click");
        C<ListBox>("lbUltraLightPages").SelectedIndex = 1;
        using (Dialogs dialogs = new Dialogs())
        {
            Click("UltraLightWriteButton_Click");
            Assert.Equal(new[] { "Error writing page!" }, dialogs.Texts);
        }
        Assert.Equal("", Text("tbUltraLightUID"));
        Assert.False(C<ListBox>("lbUltraLightPages").Enabled);
    }

    [Theory]
    [InlineData("iso15693", "ISO15693", "E004010012345678", "ICode SL2 Tag, 28 blocks", 27)]
    [InlineData("srx", "SRX", "D002180011223344", "SRI512 Tag, 16 blocks", 15)]
    public void SearchShowsTheTypeAndBlocksThenReadsAndWritesABlock(string card, string tab, string uid, string type, int last)
    {
        Connect("--card " + card);
        Click(tab + "SearchButton_Click");
        Assert.Equal(uid, Text("tb" + tab + "UID"));
        Assert.Equal(type, Text("lb" + tab + "Type"));
        ComboBox blocks = C<ComboBox>("cb" + tab + "Block");
        Assert.Equal(last.ToString(), blocks.Items[blocks.Items.Count - 1]);

        blocks.SelectedIndex = last;
        Assert.Equal("00000000", Text("tb" + tab + "Data"));
        C<TextBox>("tb" + tab + "Data").Text = "11223344";
        Click(tab + "WriteButton_Click");
        Assert.Equal(new[] { "TX: w" + last.ToString("X2") + "11223344", "RX: 11223344", "TX: r" + last.ToString("X2"), "RX: 11223344" }, Log().Skip(Log().Length - 4));
        Assert.Equal("11223344", Text("tb" + tab + "Data"));
    }

    [Fact]
    public void NoTagOrATagOfAnotherKindIsNotTaken()
    {
        Connect("--card ultralight --card mifare1k --module MultiISO");
        Click("ISO15693SearchButton_Click");
        Click("SRXSearchButton_Click");
        Assert.Equal("", Text("tbISO15693UID") + Text("tbSRXUID") + Text("lbISO15693Type"));
        Assert.Empty(C<ComboBox>("cbSRXBlock").Items);
        Assert.False(C<ComboBox>("cbISO15693Block").Enabled || C<TextBox>("tbSRXData").Enabled);
        Click("UltraLightSearchButton_Click");
        Assert.Equal("04A1B2C3D4E5F6", Text("tbUltraLightUID"));
        Click("btDisconnect_Click");

        reader.Dispose();
        Connect("--card mifare1k --card iso15693");
        Click("UltraLightSearchButton_Click");
        Assert.Equal("", Text("tbUltraLightUID"));
        Assert.False(C<ListBox>("lbUltraLightPages").Enabled);
    }

    [Fact]
    public void ACommunicationErrorOnATagTabDisconnects()
    {
        Connect("--card srx");
        reader.Dispose();
        reader = null;
        using (Dialogs dialogs = new Dialogs())
        {
            Click("SRXSearchButton_Click");
            Assert.Equal(new[] { "Communication error!" }, dialogs.Texts);
        }
        Assert.EndsWith("Communication error!", Log().Last());
        Assert.Equal("Not connected", Text("lbModule"));
        Assert.False(C<TabPage[]>("TagTabs")[2].Enabled);
    }
}

public class TagTypeTests : IDisposable
{
    private StandIn reader;
    private static readonly ReaderModule Plain = new ReaderModule();

    public void Dispose()
    {
        if (reader != null)
            reader.Dispose();
    }

    private CommandSet Reader(string args)
    {
        if (reader != null)
            reader.Dispose();
        reader = new StandIn(args);
        CommandSet cmd = new CommandSet(reader.Port, 9600);
        cmd.Connect();
        return cmd;
    }

    [Fact]
    public void Iso15693TypeFromUidBytesOneAndTwo()
    {
        string[,] cases = {
            { "E004020000000001", "ICode SL2-S Tag", "40" }, { "E007000000000001", "TagIT HFI Plus Inlay", "64" },
            { "E007800000000001", "TagIT HFI Plus Chip", "64" }, { "E007C00000000001", "TagIT HFI Standard Tag", "8" },
            { "E007C20000000001", "TagIT HFI Pro Tag", "8" }, { "E005010000000001", "ISO 15693 Tag", "0" } };
        for (int i = 0; i < cases.GetLength(0); i++)
        {
            Form1.ISO15693 tag = new Form1.ISO15693(Reader("--card iso15693:" + cases[i, 0]));
            Assert.NotNull(tag.SelectTXP(Plain));
            Assert.Equal(cases[i, 1], tag.GetTXPTypeString());
            Assert.Equal(cases[i, 2], tag.BlockCnt.ToString());
        }
    }

    [Fact]
    public void SrxTypeFromTheChipByteShiftedRightByTwo()
    {
        string[,] cases = {
            { "D002330000000001", "SRT512 Tag", "16" }, { "D0021B0000000001", "SRI512 Tag", "16" },
            { "D0023C0000000001", "SRI2K Tag", "64" }, { "D0021F0000000001", "SRI4K Tag", "128" },
            { "D0020C0000000001", "SRIX4K Tag", "128" }, { "D1021B0000000001", "SRX Tag", "0" } };
        for (int i = 0; i < cases.GetLength(0); i++)
        {
            Form1.SRX tag = new Form1.SRX(Reader("--card srx:" + cases[i, 0]));
            Assert.NotNull(tag.SelectTXP(Plain));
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
        Assert.Null(iso.ReadData());
        Assert.Null(srx.ReadData());
        Assert.Equal(16, new Form1.MifareUltraLight(cmd).ReadData().Length);

        cmd = Reader("--card iso15693");
        cmd.Select();
        iso = new Form1.ISO15693(cmd);
        iso.SelectedPage = 27;
        Assert.Equal(4, iso.ReadData().Length);
        iso.SelectedPage = 28;
        Assert.Null(iso.ReadData());
    }
}
