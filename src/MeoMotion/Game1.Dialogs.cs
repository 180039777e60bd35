using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MeoMotion
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Shows one file dialog without blocking the game loop. Windows Forms cannot run in this
        /// net10.0 process, so the dialog is the net48 program FileDialogs.exe run under Mono; it
        /// prints the chosen path, or nothing on cancel. kind is "open", "save" or "folder".
        /// store receives the path ("" on cancel or failure), then done is set, which is what the
        /// wait_for_* states in Update poll for.
        /// </summary>
        private void RunFileDialog(string kind, string title, string filter, string start_folder, Action<string> store)
        {
            // The build copies FileDialogs.exe beside the editor's own assembly.
            string exe_path = Path.Combine(AppContext.BaseDirectory, "FileDialogs.exe");

            // A background thread, so Update and Draw keep running while the dialog is open, and
            // an editor that quits does not wait for a dialog left open.
            Thread dialog_thread = new Thread(() =>
            {
                string path = "";
                try
                {
                    ProcessStartInfo start_info = new ProcessStartInfo("mono");
                    // ArgumentList passes each argument unsplit, so titles, filters and folders
                    // with spaces or an empty start folder arrive as they are.
                    start_info.ArgumentList.Add(exe_path);
                    start_info.ArgumentList.Add(kind);
                    start_info.ArgumentList.Add(title ?? "");
                    start_info.ArgumentList.Add(filter ?? "");
                    start_info.ArgumentList.Add(start_folder ?? "");
                    start_info.UseShellExecute = false;
                    start_info.RedirectStandardOutput = true;

                    using (Process dialog = Process.Start(start_info))
                    {
                        // The path is the only thing the program prints; ReadToEnd returns once it exits.
                        path = dialog.StandardOutput.ReadToEnd().TrimEnd('\r', '\n');
                        dialog.WaitForExit();
                    }
                }
                catch (Exception e)
                {
                    // Without mono or FileDialogs.exe the dialog counts as cancelled, so the
                    // waiting state still ends instead of hanging the editor.
                    Console.Error.WriteLine("File dialog failed: " + e.Message);
                    path = "";
                }

                store(path);
                // Volatile so the game thread cannot see done before the path that store wrote.
                Volatile.Write(ref done, true);
            });
            dialog_thread.IsBackground = true;
            dialog_thread.Start();
        }
    }
}
