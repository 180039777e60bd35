// FileDialogs: a tiny Windows Forms program that shows one open, save or folder dialog and prints
// the chosen path on stdout. The editor runs on net10.0 with MonoGame, where Windows Forms is not
// available, so it starts this program under Mono instead of showing the dialog itself.
// Usage: FileDialogs.exe kind title filter startFolder   (kind: open | save | folder)
using System;
using System.IO;
using System.Windows.Forms;

namespace FileDialogs
{
    public static class Program
    {
        // Windows Forms dialogs need a single-threaded apartment.
        [STAThread]
        static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0] : "open";
            string title = args.Length > 1 ? args[1] : "";
            string filter = args.Length > 2 ? args[2] : "";
            string start_folder = args.Length > 3 ? args[3] : "";
            // A missing start folder would make the dialog fail or open somewhere odd.
            if (Directory.Exists(start_folder) == false) start_folder = "";

            Application.EnableVisualStyles();
            string path = "";
            if (kind == "folder")
            {
                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.Description = title;
                    if (start_folder != "") dlg.SelectedPath = start_folder;
                    if (dlg.ShowDialog() == DialogResult.OK) path = dlg.SelectedPath;
                }
            }
            else
            {
                FileDialog dlg = kind == "save" ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
                using (dlg)
                {
                    dlg.Title = title;
                    // An empty filter string is valid and means "all files"; a bad one throws.
                    try { dlg.Filter = filter; } catch (ArgumentException) { dlg.Filter = ""; }
                    if (start_folder != "") dlg.InitialDirectory = start_folder;
                    if (dlg.ShowDialog() == DialogResult.OK) path = dlg.FileName;
                }
            }

            // Cancel prints nothing, so the caller reads an empty string as "no file".
            if (path != "") Console.WriteLine(path);
            return 0;
        }
    }
}
