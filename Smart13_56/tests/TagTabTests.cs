/*
 * Exercises the Ultralight, ISO15693 and SRX tag tabs against a connected reader, checking the
 * shown UID, type and page or block lists and the exact TX and RX lines logged for each write and
 * read-back. Each test first connects with the card arguments it needs and then drives the form
 * through its button handlers. Failure cases check the dialog text, that the tab is cleared, and
 * that a communication error drops the connection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Smart13_56;
using Xunit;

public class TagTabTests : Form1Test
{
    [Fact]
    public void UltralightSearchReadAndWriteAPage()
    {
        Connect("--card ultralight");
        Assert.True(C<TabPage[]>("TagTabs").All(t => t.Enabled));
        Click("UltraLightSearchButton_Click");
        // The search fills the UID box, and the page list follows from the read.
        Assert.Equal("04A1B2C3D4E5F6", Text("tbUltraLightUID"));
        ListBox pages = C<ListBox>("lbUltraLightPages");
        Assert.Contains(pages.Parent.Controls.OfType<Label>(), l => l.Text == "Pages" && l.Left == pages.Left && l.Top == pages.Top - 16);
        Assert.Equal(16, pages.Items.Count);
        Assert.True(pages.Enabled);

        // Page 5 gets written first so that the later write of page 4 shows it inside the same
        // four-page frame.
        pages.SelectedIndex = 5;
        C<TextBox>("tbUltraLightData").Text = "01020304";
        Click("UltraLightWriteButton_Click");
        pages.SelectedIndex = 4;
        Assert.Equal("00000000", Text("tbUltraLightData"));
        C<TextBox>("tbUltraLightData").Text = "CAFEBABE";
        Click("UltraLightWriteButton_Click");
        // The other three pages of the read go back as they were.
        Assert.Equal("TX: w04CAFEBABE010203040000000000000000", Log()[Log().Length - 2]);
        // Moving the selection away and back refills the data box from the tag, which shows that
        // page 4 really holds the new value.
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
        // A write to page 1 is expected to fail here.
        C<ListBox>("lbUltraLightPages").SelectedIndex = 1;
        // The Dialogs object must exist before the click, because the message box it answers is
        // modal and would block the test.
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
        // The list runs from block 0 to the last block, so 28 blocks end at "27".
        Assert.Equal(last.ToString(), blocks.Items[blocks.Items.Count - 1]);

        blocks.SelectedIndex = last;
        Assert.Equal("00000000", Text("tb" + tab + "Data"));
        C<TextBox>("tb" + tab + "Data").Text = "11223344";
        Click(tab + "WriteButton_Click");
        // The block number goes out as two hex digits, so 27 becomes "1B" and 15 becomes "0F";
        // each write is followed by a read of the same block.
        Assert.Equal(new[] { "TX: w" + last.ToString("X2") + "11223344", "RX: 11223344", "TX: r" + last.ToString("X2"), "RX: 11223344" }, Log().Skip(Log().Length - 4));
        Assert.Equal("11223344", Text("tb" + tab + "Data"));
    }

    [Fact]
    public void NoTagOrATagOfAnotherKindIsNotTaken()
    {
        // Neither card present is ISO15693 or SRX, so both searches must leave their tabs empty
        // and disabled.
        Connect("--card ultralight --card mifare1k --module MultiISO");
        Click("ISO15693SearchButton_Click");
        Click("SRXSearchButton_Click");
        Assert.Equal("", Text("tbISO15693UID") + Text("tbSRXUID") + Text("lbISO15693Type"));
        Assert.Empty(C<ComboBox>("cbSRXBlock").Items);
        Assert.False(C<ComboBox>("cbISO15693Block").Enabled || C<TextBox>("tbSRXData").Enabled);
        Click("UltraLightSearchButton_Click");
        Assert.Equal("04A1B2C3D4E5F6", Text("tbUltraLightUID"));
        // With no Ultralight card after reconnecting, the search that worked above now has to
        // clear the tab.
        Reconnect("--card mifare1k --card iso15693");
        Click("UltraLightSearchButton_Click");
        Assert.Equal("", Text("tbUltraLightUID"));
        Assert.False(C<ListBox>("lbUltraLightPages").Enabled);
    }

    [Fact]
    public void ACommunicationErrorOnATagTabDisconnects()
    {
        Connect("--card srx");
        // The reader is disposed and dropped, so the search's first exchange fails.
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
