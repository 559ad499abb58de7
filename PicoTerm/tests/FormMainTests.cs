/*
 * Drives PicoTerm's FormMain and its FormSettings dialog through members named by string, using
 * Get and Call, without showing the window. Toolbar clicks go through tbMain_ButtonClick and
 * keystrokes through FormMain_KeyPress. Incoming data is either fed byte by byte to
 * ReceiveByteASCII or ReceiveByteHex, or taken from a StandIn reader by running tMain_Tick. Lines
 * rebuilds the held history from the form's ring buffer. The settings dialog is answered inside a
 * Dialogs scope that fills its controls and clicks OK or Cancel. Dispose closes the port before
 * disposing the form and the reader.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PicoTerm;
using Xunit;

public class FormMainTests : IDisposable
{
    private readonly FormMain form = new FormMain();
    private readonly FormSettings settings;
    private StandIn reader;

    public FormMainTests()
    {
        // Tests read and change this one dialog instance directly, both its combo boxes and its
        // Data.
        settings = form.Get<FormSettings>("FSettings");
    }

    public void Dispose()
    {
        form.Call("CommClose");
        form.Dispose();
        if (reader != null)
            reader.Dispose();
    }

    private SerialPort Port { get { return form.Get<SerialPort>("COMPort"); } }

    private void Button(string name)
    {
        // Passes the named button to the toolbar handler, as a click on that button would.
        form.Call("tbMain_ButtonClick", form.Get<ToolBar>("tbMain"), new ToolBarButtonClickEventArgs(form.Get<ToolBarButton>(name)));
    }

    /// <summary>
    /// Sets the port and more in the Settings dialog, as its user does, and clicks OK.
    /// </summary>
    private void Set(string port, Action more = null)
    {
        // The callback gets the opened dialog f, fills the port box, applies more, then presses OK
        // on f to close it.
        using (new Dialogs(f => { settings.cbPort.Text = port; if (more != null) more(); f.Get<Button>("btOk").PerformClick(); }))
            Button("tbbSettings");
    }

    private void Open(string args)
    {
        reader = new StandIn(args);
        Set(reader.Port);
        Button("tbbOpen");
        Assert.True(Port.IsOpen);
    }

    private void Type(string keys)
    {
        foreach (char c in keys)
            form.Call("FormMain_KeyPress", form, new KeyPressEventArgs(c));
    }

    private void Receive()
    {
        // Waits 200 ms for the reply to reach the port, then runs the timer handler once to take
        // it in.
        Thread.Sleep(200);
        form.Call("tMain_Tick", form, EventArgs.Empty);
    }

    private void Feed(string text)
    {
        // Each char is cast to a byte, so only characters below 256 keep their value.
        foreach (char c in text)
            form.Call("ReceiveByteASCII", (byte)c);
    }

    private string[] Lines()
    {
        string[] buf = form.Get<string[]>("Buffer");
        int put = form.Get<int>("BufPosPut"), count = form.Get<int>("LineCount");
        // BufPosPut is the slot of the newest line, so the oldest held line sits at put - count +
        // 1. Adding buf.Length before % keeps the index from going negative. For example, put 1
        // and count 3 with length 10000 give slots 9999, 0 and 1.
        return Enumerable.Range(0, count).Select(i => buf[(put - count + 1 + i + buf.Length) % buf.Length]).ToArray();
    }

    private string Status(int panel)
    {
        return form.Get<StatusBar>("sbMain").Panels[panel].Text;
    }

    [Fact]
    public void OpenAndCloseWithTheSettingsShownInTheStatusBar()
    {
        reader = new StandIn("--register");
        Set(reader.Port, () =>
        {
            settings.cbBaudrate.Text = "19200";
            settings.cbDatabits.Text = "7";
            settings.cbParity.Text = "Even";
            settings.cbStopbits.Text = "2";
        });
        Button("tbbOpen");
        Assert.True(Port.IsOpen);
        Assert.Equal(19200, Port.BaudRate);
        Assert.Equal(7, Port.DataBits);
        Assert.Equal(Parity.Even, Port.Parity);
        Assert.Equal(StopBits.Two, Port.StopBits);
        // The parameters panel shows baud rate, data bits, the parity's initial and stop bits, and
        // Open stays disabled while connected.
        Assert.Equal(new[] { "Status: Connected", "Port: " + reader.Port, "Parameters: 19200 7E2" }, new[] { Status(0), Status(1), Status(2) });
        Assert.False(form.Get<ToolBarButton>("tbbOpen").Enabled);

        Button("tbbClose");
        Assert.False(Port.IsOpen);
        Assert.Equal("Status: Not connected", Status(0));
        Assert.True(form.Get<ToolBarButton>("tbbOpen").Enabled);
        Assert.False(form.Get<ToolBarButton>("tbbClose").Enabled);
    }

    [Fact]
    public void AFailedOpenSaysWhyAndLeavesThePortClosed()
    {
        Set("/tmp/no-such-port");
        // The Dialogs scope counts message boxes, and a failed open shows exactly one.
        using (Dialogs dialogs = new Dialogs())
        {
            Button("tbbOpen");
            Assert.Single(dialogs.Texts);
        }
        Assert.False(Port.IsOpen);
        Assert.Equal("Status: Not connected", Status(0));
    }

    [Fact]
    public void SettingsDialogOkKeepsAndReopensCancelDrops()
    {
        Open("--register");
        // OK while connected stores the new rate and leaves the port open at 38400; Cancel below
        // keeps 38400 although 57600 was typed.
        Set(reader.Port, () => settings.cbBaudrate.Text = "38400");
        Assert.Equal(38400, settings.Data.Baudrate);
        Assert.True(Port.IsOpen);
        Assert.Equal(38400, Port.BaudRate);
        Assert.Equal("Parameters: 38400 8N1", Status(2));

        using (new Dialogs(f => { settings.cbBaudrate.Text = "57600"; f.Get<Button>("btCancel").PerformClick(); }))
            Button("tbbSettings");
        Assert.Equal(38400, settings.Data.Baudrate);
        Assert.Equal(38400, Port.BaudRate);
    }

    [Fact]
    public void ReturnSendsWhatTheSettingsSayAndLocalEchoShowsTheKeys()
    {
        Open("--register --card mifare1k");
        // A transport-key login is complete only with its CR.
        Type("s");
        Type("l00AA\r");
        Receive();
        // By default Return sends a CR. The last, empty line is where the cursor stands after the
        // reply.
        Assert.Equal(new[] { "3A4B5C6D", "L", "" }, Lines());

        // Now Return sends an LF instead of a CR and the keys are echoed, which shows before any
        // reply arrives.
        settings.Data.TXCarriageReturn = false;
        settings.Data.TXLineFeed = true;
        settings.Data.TXLocalEcho = true;
        form.Clear();
        Type("l00AA\r");
        Assert.Equal(new[] { "l00AA" }, Lines());
        Receive();
        // The echoed CR put the cursor back to column 0, where the reply's refusal landed.
        Assert.Equal(new[] { "X00AA", "" }, Lines());
    }

    [Fact]
    public void ReceivedBytesShowInAsciiOrInHex()
    {
        Open("--register --station 2A");
        Type("g");
        Receive();
        // In ASCII mode the reply shows as "2A" followed by a line break. In hex mode the same
        // characters, 2, A, CR and LF, show as 32 41 0D 0A.
        Assert.Equal(new[] { "2A", "" }, Lines());
        Button("tbbHex");
        Type("g");
        Receive();
        Assert.Equal(" 32 41 0D 0A", Lines().Last());
    }

    [Fact]
    public void ThePortClosesWhenItsDeviceGoesAway()
    {
        Open("--register");
        string port = reader.Port;
        // Disposing the reader makes the next tick close the port, and the friendly name then
        // falls back to the bare port name.
        Assert.Equal("RFID reader stand-in (" + port + ")", FormSettings.GetPortInfo(port).GetFriendlyName());
        Receive();
        Assert.True(Port.IsOpen);
        reader.Dispose();
        reader = null;
        Receive();
        Assert.False(Port.IsOpen);
        Assert.Equal("Status: Not connected", Status(0));
        Assert.Equal(port, FormSettings.GetPortInfo(port).GetFriendlyName());
    }

    [Fact]
    public void ExportAppendsTheHistoryToExportTxt()
    {
        string cwd = Environment.CurrentDirectory;
        // A fresh temp directory means export.txt starts absent; the finally restores the working
        // directory.
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        try
        {
            Feed("ab\ncd");
            Button("tbbExport");
            Button("tbbExport");
            // Two exports append the history twice. "cd" starts at column 2 because the bare LF
            // moved down without returning to column 0.
            Assert.Equal(new[] { "ab", "  cd", "ab", "  cd" }, File.ReadAllLines("export.txt"));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    [Fact]
    public void ClearFromTheToolbarAndTheContextMenu()
    {
        Feed("a\r\nb");
        Button("tbbClear");
        // Both clear paths leave a single empty line and put the cursor at column 0.
        Assert.Equal(new[] { "" }, Lines());
        Feed("c\r\nd");
        form.Call("clearToolStripMenuItem_Click", null, EventArgs.Empty);
        Assert.Equal(new[] { "" }, Lines());
        Assert.Equal(0, form.Get<int>("CursorPosX"));
    }

    [Fact]
    public void CopyLineTakesTheCursorLineAndCopyAllTheHistory()
    {
        Feed("first\r\nsecond");
        form.Call("copyLineToolStripMenuItem_Click", null, EventArgs.Empty);
        // Copy Line takes the cursor's line, the last one, while Copy All joins every line with
        // CRLF, including a trailing one.
        Assert.Equal("second", Clipboard.GetText());
        form.Call("copyAllToolStripMenuItem_Click", null, EventArgs.Empty);
        Assert.Equal("first\r\nsecond\r\n", Clipboard.GetText());
    }

    [Fact]
    public void TheWindowSnapsToTheScreenEdgeAfterAMove()
    {
        Rectangle screen = Screen.GetWorkingArea(form);
        form.Location = new Point(screen.Right - 100, screen.Top + 50);
        form.Call("FormMain_ResizeEnd", form, EventArgs.Empty);
        // Placed 100 px from the right edge, the form moves to the right and top of the working
        // area and takes its full height; a form 30 px past the left edge moves to the left and
        // top.
        Assert.Equal(new Point(screen.Right - form.Width, screen.Top), form.Location);
        Assert.Equal(screen.Height, form.Height);

        form.Location = new Point(screen.Left - 30, screen.Top + 50);
        form.Call("FormMain_ResizeEnd", form, EventArgs.Empty);
        Assert.Equal(new Point(screen.Left, screen.Top), form.Location);
    }

    [Fact]
    public void TheRingBufferWrapsAndTheScrollBarFollowsTheLastPage()
    {
        for (int i = 0; i < 10005; i++)
            form.Call("TermLineFeed");
        // After 10005 line feeds into a 10000-line ring, the count stays at 10000 and the put
        // position wraps to 10005 % 10000 = 5. The scroll value is LineCount minus ScreenHeight.
        Assert.Equal(10000, form.Get<int>("LineCount"));
        Assert.Equal(5, form.Get<int>("BufPosPut"));
        VScrollBar bar = form.Get<VScrollBar>("sbTerm");
        Assert.Equal(10000 - form.Get<int>("ScreenHeight"), bar.Value);
        Assert.Equal(9998, bar.Maximum);
    }

    [Fact]
    public void LinesBreakAt80OnlyWhenSet()
    {
        Feed(new string('a', 85));
        // Without RXBreakLines an 85-char line stays whole. With it set, the line wraps after 80
        // chars, leaving 5; the RXBeepNewLine beep is not checked.
        Assert.Equal(new[] { new string('a', 85) }, Lines());
        form.Clear();
        settings.Data.RXBreakLines = true;
        settings.Data.RXBeepNewLine = true;
        Feed(new string('b', 85));
        Assert.Equal(new[] { new string('b', 80), "bbbbb" }, Lines());
    }

    [Fact]
    public void TabsBackspaceUnprintableAndAppendedLineFeeds()
    {
        Feed("ab\tc\t\t\x01\b");
        // Tabs move to the next multiple of 8: "ab" pads to 8, "c" ends at 9, and the two tabs
        // reach 16 and then 24. The line holds only those spaces after \x01 and \b, and the cursor
        // stays at 24.
        Assert.Equal(new[] { "ab      c               " }, Lines());
        Assert.Equal(24, form.Get<int>("CursorPosX"));
        form.Clear();
        Feed("\b\x7f");
        // On an empty line, \b followed by \x7f leaves a single '?'.
        Assert.Equal(new[] { "?" }, Lines());
        settings.Data.RXAppendLineFeed = true;
        Feed("\rxy\rz");
        // With RXAppendLineFeed each CR also starts a new line, so "xy" and "z" land on lines of
        // their own.
        Assert.Equal(new[] { "?", "xy", "z" }, Lines());
    }

    [Fact]
    public void HexModeWrites16BytesARow()
    {
        for (int b = 0; b < 17; b++)
            form.Call("ReceiveByteHex", (byte)b);
        // Each byte shows as a space and two hex digits, 16 per row, so the 17th byte opens a
        // second row.
        Assert.Equal(new[] { " 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F", " 10" }, Lines());
    }

    [Fact]
    public void VerifyMapsTheDialogChoices()
    {
        string[] parities = { "None", "Odd", "Even", "Mark", "Space" };
        string[] stopbits = { "1", "1.5", "2" };
        // Pairing parity i with stop bits i % 3 covers all five parities and all three stop-bit
        // choices in five passes.
        for (int i = 0; i < parities.Length; i++)
        {
            settings.cbParity.Text = parities[i];
            settings.cbStopbits.Text = stopbits[i % 3];
            Assert.True((bool)settings.Call("Verify"));
            Assert.Equal(new[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space }[i], settings.Data.Parity);
            Assert.Equal(new[] { StopBits.One, StopBits.OnePointFive, StopBits.Two }[i % 3], settings.Data.Stopbits);
        }
        // Check boxes set directly reach Data only once the dialog is confirmed through Set below.
        foreach (string box in new[] { "ckTXLineFeed", "ckTXLocalEcho", "ckRXAppendLineFeed", "ckRXBreakLines", "ckRXBeepNewLine" })
            settings.Get<CheckBox>(box).Checked = true;
        settings.Get<CheckBox>("ckTXCarriageReturn").Checked = false;
        Set("COM3");
        FormSettings.CData d = settings.Data;
        Assert.Equal("COM3", d.Port);
        Assert.True(d.TXLineFeed && d.TXLocalEcho && d.RXAppendLineFeed && d.RXBreakLines && d.RXBeepNewLine);
        Assert.False(d.TXCarriageReturn);
    }
}
