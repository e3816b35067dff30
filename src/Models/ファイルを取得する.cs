/*
 * Shows an open-file dialog and returns the chosen path, or an empty string on cancel. A selected
 * .lnk shortcut is resolved through Windows Script Host to its target path.
 */
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System;
using File = System.IO.File; //FileからSystem.IO.FileをFileに別名で指定
using Path = System.IO.Path; //PathからSystem.IO.PathをPathに別名で指定

namespace PDF_Filer.Models
{
    /// <summary>
    /// ファイルを取得するクラス
    /// </summary>
    public static class ファイルを取得する
    {
        public static string GetFile()
        {
            var ofd = new OpenFileDialog()
            {
                Multiselect = true,
                Title = "Please select a file."
            };

            ofd.ShowDialog();

            // With several files selected, FileName holds only the first one.
            var path = ofd.FileName;

            if (path == "") return string.Empty;

            if (Path.GetExtension(path).ToLower() == ".lnk")
            {
                var shell = new WshShell();
                // CreateShortcut opens the existing .lnk for reading here; nothing is written.
                path = ((IWshShortcut)shell.CreateShortcut(path)).TargetPath;
            }

            return path;
        }
    }
}
