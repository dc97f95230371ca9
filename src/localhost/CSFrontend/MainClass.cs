/*
 * Starts the Windows Forms message loop with a QueryFrame as the main window.
 */
using System.Windows.Forms;

class MainClass
{
    public static void Main()
    {
        Application.Run(new QueryFrame());
    }
}
