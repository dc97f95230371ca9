/*
 * Provides the main window: a query box, a Query button with a status label beside it, a details
 * list for results, and a menu for tagging files. Clicking Query clears the list and hands the
 * text to the shared RdfDbConnection, which calls processResultRecord once per tab-split response
 * line. The first non-blank record becomes the column headers, and later records become rows. The
 * menu items open file or folder pickers and pass the chosen paths to an MDDB built on the same
 * connection, while the Layout handler stacks the controls to fill the client area.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class QueryFrame : Form
{
    public QueryFrame()
    {
        rdfdb = new RdfDbConnection();
        mddb = new MDDB(rdfdb);

        Layout += new LayoutEventHandler(QueryFrame_Layout);
        queryButton.Click += new EventHandler(queryButton_Clicked);

        buildMenu();

        Text = "RDFDB C# Frontend";

        queryButton.Text = "Query";

        resultList.View = View.Details;

        statusLabel.Text = "Status: I haven't done anything yet";
        // Each status update resizes the label to fit its new text.
        statusLabel.Size = new Size(statusLabel.PreferredWidth, statusLabel.PreferredHeight);

        folderBrowserDialog.Description = "Pick a directory to add to MDDB.";
        folderBrowserDialog.ShowNewFolderButton = false;
        folderBrowserDialog.RootFolder = Environment.SpecialFolder.Personal;

        openFileDialog.Title = "Select some files to add to MDDB.";
        openFileDialog.Multiselect = true;
        openFileDialog.RestoreDirectory = true;

        Controls.Add(queryText);
        Controls.Add(queryButton);
        Controls.Add(statusLabel);
        Controls.Add(resultList);
    }
    
    /// <summary>
    /// Relies on resultList.Columns being empty at the start of each query: the first non-blank
    /// record sets the headers and every later one is added as a row.
    /// </summary>
    void processResultRecord(string[] record)
    {
        // ignore blank records (the last one is empty most of the time)
        
        if (record.Length <= 0 || (record.Length == 1 && record[0].Length == 0))
            return;

        // save the first line as the column definition
        
        if (resultList.Columns.Count > 0)
        {
            // make the results list

            ListViewItem lvi = new ListViewItem(record);
            resultList.Items.Add(lvi);
        }
        else
        {
            // A trailing empty field gets no column: a tab-terminated header "?s", "?o" splits
            // into three fields with the last one empty, giving two columns named s and o.
            int columns = (record[record.Length - 1].Length > 0 ? record.Length : record.Length - 1);

            for (int i = 0; i < columns; i++)
            {
                // strip out the question mark, if present

                if (record[i].Length > 1 && record[i][0] == '?')
                    record[i] = record[i].Remove(0, 1);

                // add a new one to the columns list

                resultList.Columns.Add(record[i], 100, HorizontalAlignment.Left);
            }
        }
    }

    void queryButton_Clicked(object sender, EventArgs e)
    {
        // update the status label

        statusLabel.Text = "Status: running...";
        statusLabel.Size = new Size(statusLabel.PreferredWidth, statusLabel.PreferredHeight);

        // clear the existing results

        resultList.Columns.Clear();
        // Clearing the columns as well is what lets the next query's first record define new
        // headers.
        resultList.Items.Clear();

        // run the damn thing

        int errorcode;

        // runQuery blocks the UI thread until the server's status line arrives; 0 means success,
        // and any other value is shown as the error code.
        if ((errorcode = rdfdb.runQuery(queryText.Text, new RdfDbConnection.processRecord(processResultRecord))) == 0)
        {
            statusLabel.Text = "Status: finished (retrieved " + resultList.Items.Count + " records)";
            statusLabel.Size = new Size(statusLabel.PreferredWidth, statusLabel.PreferredHeight);
        }
        else
        {
            statusLabel.Text = "Status: failed! (error code " + errorcode + ")";
            statusLabel.Size = new Size(statusLabel.PreferredWidth, statusLabel.PreferredHeight);
        }
    }

    void QueryFrame_Layout(object sender, LayoutEventArgs e)
    {
        Size size = ClientSize;
        int y_pos = 0;

        queryText.SetBounds(0, y_pos, size.Width, queryText.Size.Height);
        y_pos += queryText.Size.Height;

        queryButton.SetBounds(0, y_pos, queryButton.Size.Width, queryButton.Size.Height);
        // The label sits to the right of the button and is centered vertically within the taller
        // of the two, so a 23-pixel button and a 13-pixel label give an offset of 5.
        statusLabel.SetBounds(queryButton.Size.Width, y_pos + (Math.Max(queryButton.Size.Height, statusLabel.PreferredHeight) - statusLabel.PreferredHeight) / 2, statusLabel.PreferredWidth, statusLabel.PreferredHeight);
        y_pos += Math.Max(queryButton.Size.Height, statusLabel.Size.Height);

        // The result list takes all the remaining height below the button row.
        resultList.SetBounds(0, y_pos, size.Width, size.Height - y_pos);
        y_pos += resultList.Size.Height;
    }

    void addDirectory(object sender, EventArgs e)
    {
        DialogResult result = folderBrowserDialog.ShowDialog();

        // Files are renamed only on an OK result; cancelling leaves everything untouched.
        if (result == DialogResult.OK)
            mddb.addDirectory(folderBrowserDialog.SelectedPath);
    }

    void addFiles(object sender, EventArgs e)
    {
        DialogResult result = openFileDialog.ShowDialog();

        if (result == DialogResult.OK)
            mddb.addFiles(openFileDialog.FileNames);
    }

    void buildMenu()
    {
        MainMenu mainMenu = new MainMenu(new MenuItem[] {
            new MenuItem("Add directory", new EventHandler(addDirectory)),
            new MenuItem("Add files", new EventHandler(addFiles))}
        );
        Menu = mainMenu;
    }

    RdfDbConnection rdfdb;
    MDDB mddb;
    TextBox queryText = new TextBox();
    Button queryButton = new Button();
    Label statusLabel = new Label();
    ListView resultList = new ListView();
    FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
    OpenFileDialog openFileDialog = new OpenFileDialog();
}
