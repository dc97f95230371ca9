/*
 * xUnit tests for the start-up window and for MDDB's file tagging. StartTests runs MainClass.Main
 * with an Application.Idle handler that records and closes the first open form, then checks that
 * form's type, title and menu. MDDBTests gets a fresh random temporary directory for each test,
 * because xUnit builds a new instance per test and calls Dispose after it. Those tests check three
 * things: untagged files gain a {LUID...} tag of 24 hex digits before their extension, already
 * tagged files keep their names, and separate files get separate LUIDs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// the windows share one display: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void mainOpensTheQueryFrame()
    {
        Form opened = null;
        // Declared as null first so the anonymous method can refer to itself and unsubscribe,
        // which makes it run on the first idle moment only. It reads OpenForms[0] before calling
        // Close, because a closed form drops out of that collection.
        EventHandler close = null;
        close = delegate
        {
            Application.Idle -= close;
            opened = Application.OpenForms[0];
            opened.Close();
        };
        Application.Idle += close;

        MainClass.Main();

        Assert.IsType<QueryFrame>(opened);
        Assert.Equal("RDFDB C# Frontend", opened.Text);
        // The menu must hold exactly these two items, in this order.
        Assert.Equal(new[] { "Add directory", "Add files" }, opened.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
    }
}

public class MDDBTests : IDisposable
{
    [Fact]
    public void addDirectoryTagsEveryUntaggedFileBelowIt()
    {
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        File.WriteAllText(Path.Combine(root, "a.txt"), "a");
        // This name already carries a LUID tag, only 8 hex digits long, and must come through
        // unrenamed.
        File.WriteAllText(Path.Combine(root, "x {LUID0123abcd}.txt"), "x");
        File.WriteAllText(Path.Combine(root, "sub", "b.dat"), "b");

        new MDDB(new RdfDbConnection()).addDirectory(root);

        // Paths are made relative to root, where the extra one strips the separator. Sorting gives
        // a, sub/b, x, the order the asserts below rely on, and the second pattern expects '/' as
        // the separator.
        string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => f.Substring(root.Length + 1)).OrderBy(f => f).ToArray();
        Assert.Equal(3, files.Length);
        Assert.Matches(@"^a \{LUID[0-9a-f]{24}\}\.txt$", files[0]);
        Assert.Matches(@"^sub/b \{LUID[0-9a-f]{24}\}\.dat$", files[1]);
        Assert.Equal("x {LUID0123abcd}.txt", files[2]);
        // The renamed file still holds its original content.
        Assert.Equal("a", File.ReadAllText(Path.Combine(root, files[0])));
    }

    [Fact]
    public void addFilesGivesEachFileItsOwnLuid()
    {
        string[] picked = { Path.Combine(root, "one.txt"), Path.Combine(root, "two.txt") };
        foreach (string file in picked)
            File.WriteAllText(file, "");

        new MDDB(new RdfDbConnection()).addFiles(picked);

        // A name that fails the pattern yields an empty group, which the NotEmpty check below
        // catches.
        string[] luids = Directory.GetFiles(root).Select(f => Path.GetFileName(f)).OrderBy(f => f)
            .Select(f => System.Text.RegularExpressions.Regex.Match(f, @"^(one|two) \{LUID([0-9a-f]{24})\}\.txt$").Groups[2].Value).ToArray();
        Assert.Equal(2, luids.Length);
        Assert.All(luids, luid => Assert.NotEmpty(luid));
        Assert.NotEqual(luids[0], luids[1]);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
}
