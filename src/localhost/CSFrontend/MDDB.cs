/*
 * Tags files by renaming them so their names carry a generated LUID in braces, working from
 * explicit file lists or whole directory trees. addFiles and addDirectories feed addFile one path
 * at a time, with addDirectory recursing into each subdirectory. addFile uses the LUID regex to
 * skip names that are already tagged, so running it again leaves those files unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

class MDDB
{
    public MDDB()
    {
        rdfdb = new RdfDbConnection();
    }

    public MDDB(RdfDbConnection rdfdb_p)
    {
        rdfdb = rdfdb_p;
    }

    public bool isInMDDB(string filename)
    {
        // Only the name without its extension is tested, and a tag anywhere in it counts, e.g.
        // "song {LUID1a2b}.mp3" matches.
        if (luidregex.IsMatch(Path.GetFileNameWithoutExtension(filename)))
            return true;
        else
            return false;
    }

    public void addFile(string filename)
    {
        // get components of file path
        string directory = Path.GetDirectoryName(filename);
        string oldname = Path.GetFileNameWithoutExtension(filename);
        string extension = Path.GetExtension(filename);
        Console.WriteLine("Adding file: " + oldname + extension);

        if (!isInMDDB(filename))
        {
            LUID luid = new LUID();
            // The tag goes between the old name and the extension in the same directory: "a.txt"
            // becomes "a {LUID" plus 24 hex characters plus "}.txt".
            string newname = Path.Combine(directory, oldname + " {LUID" + luid + "}" + extension);
            File.Move(filename, newname);
            Console.WriteLine("  New filename: " + Path.GetFileName(newname));
        }
        else
            Console.WriteLine("  Skipping (already in MDDB)");
    }

    public void addFiles(string[] filenames)
    {
        foreach (string filename in filenames)
            addFile(filename);
    }

    public void addDirectory(string directory)
    {
        // add all files

        string[] children = Directory.GetFiles(directory);
        // Files in a directory are tagged before its subdirectories are visited.
        foreach (string child in children)
            addFile(Path.Combine(directory, child));

        // recurse through subdirectories

        string[] subdirectories = Directory.GetDirectories(directory);
        foreach (string subdirectory in subdirectories)
            addDirectory(Path.Combine(directory, subdirectory));
    }

    public void addDirectories(string[] directories)
    {
        foreach (string directory in directories)
            addDirectory(directory);
    }

    RdfDbConnection rdfdb;
    Regex luidregex = new Regex("{LUID[0-9a-zA-Z]+}");
}
