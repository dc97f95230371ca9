using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// starts the RDFDB stand-in on the port that QueryFrame's connection uses
public class RdfDbStandIn
{
    public RdfDbStandIn()
    {
        // A background thread, so the endless serve loop does not keep the test process alive once
        // the tests finish.
        Thread thread = new Thread(new RdfDbServer(7001).serve);
        thread.IsBackground = true;
        thread.Start();
    }
}

public class QueryTests : IClassFixture<RdfDbStandIn>
{
    [Fact]
    public void queryButtonListsTheRecords()
    {
        RdfDbConnection rdfdb = new RdfDbConnection();
        Assert.Equal(0, rdfdb.runQuery("create database people"));
        Assert.Equal(0, rdfdb.addTriple("people", "DanB", "name", "'Dan Brickley'"));
        Assert.Equal(0, rdfdb.addTriple("people", "Eric", "name", "'Eric Miller'"));

        using (QueryFrame frame = new QueryFrame())
        {
            Assert.Equal("Status: finished (retrieved 2 records)", query(frame, "select ?x ?y from people where (name ?x ?y)"));

            ListView list = frame.Controls.OfType<ListView>().Single();
            Assert.Equal(new[] { "x", "y" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(new[] { "DanB|'Dan Brickley'", "Eric|'Eric Miller'" },
                list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
        }
    }

    [Fact]
    public void joinBindsAVariableInBothPatterns()
    {
        RdfDbConnection rdfdb = new RdfDbConnection();
        rdfdb.runQuery("create database friends");
        rdfdb.addTriple("friends", "DanB", "name", "'Dan Brickley'");
        rdfdb.addTriple("friends", "DanB", "mbox", "mailto:danbri@w3.org");
        rdfdb.addTriple("friends", "Eric", "name", "'Eric Miller'");

        List<string> records = new List<string>();
        // Trace: (name ?p ?n) binds ?p to DanB and to Eric, then (mbox ?p ?m) matches only the
        // DanB triple, so one row follows the header. The last, empty record comes from the blank
        // line the server writes before its status.
        int code = rdfdb.runQuery("select ?n ?m from friends where (name ?p ?n), (mbox ?p ?m)", r => records.Add(string.Join("|", r)));

        Assert.Equal(0, code);
        Assert.Equal(new[] { "?n|?m", "'Dan Brickley'|mailto:danbri@w3.org", "" }, records);
    }

    [Fact]
    public void failuresReportTheirErrorCode()
    {
        using (QueryFrame frame = new QueryFrame())
            Assert.Equal("Status: failed! (error code -5)", query(frame, "select ?x from nowhere where (name ?x 'Dan Brickley')"));

        // Binding port 0 yields a free port, and stopping the listener leaves that port closed, so
        // the connection is refused and runQuery gives 1.
        TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        int port = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        Assert.Equal(1, new RdfDbConnection("127.0.0.1", port).runQuery("create database people"));

        // a server that reads the query and goes away before its status line
        TcpListener dropping = new TcpListener(IPAddress.Loopback, 0);
        dropping.Start();
        Thread thread = new Thread(() =>
        {
            // Reads only the first line, which holds the whole single-line query, then closes
            // without writing records or a status line. Both query forms below must then give 1.
            for (;;)
                using (TcpClient client = dropping.AcceptTcpClient())
                    new StreamReader(client.GetStream()).ReadLine();
        });
        thread.IsBackground = true;
        thread.Start();
        RdfDbConnection dropped = new RdfDbConnection("127.0.0.1", ((IPEndPoint)dropping.LocalEndpoint).Port);
        Assert.Equal(1, dropped.runQuery("create database people"));
        Assert.Equal(1, dropped.runQuery("select ?x from people where (name ?x ?y)", r => { }));
    }

    // types the query into the window, clicks Query and reads the status line
    static string query(QueryFrame frame, string text)
    {
        // Shown first, because Button.PerformClick raises Click only when the button can be
        // selected, which requires it to be visible.
        frame.Show();
        // Single requires exactly one text box, one button and one label directly among the
        // frame's controls.
        frame.Controls.OfType<TextBox>().Single().Text = text;
        frame.Controls.OfType<Button>().Single().PerformClick();
        return frame.Controls.OfType<Label>().Single().Text;
    }
}
