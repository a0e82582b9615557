// Stand-ins for the image picker (Kakera.Unimgpicker), the Windows file dialog
// (WindowPlatform.Dialogs) and the iOS permission request (UnityiOS); none of them is on these
// machines. The picker and the dialog take their answer as the next line typed on the console.
using System;
using UnityEngine;

namespace Kakera
{
    public class Unimgpicker : MonoBehaviour
    {
        public delegate void ImageDelegate(string path);

        /// <summary>Raised with the picked path only; a cancel raises nothing.</summary>
        public event ImageDelegate Completed;

        public void Show(string title, string outputFileName, int maxSize)
        {
            Console.WriteLine(title + " (image path, empty to cancel):");
            string path = Console.In.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(path)) Completed?.Invoke(path);
        }
    }
}

namespace WindowPlatform
{
    public static class Dialogs
    {
        /// <summary>The typed path, "" when the line is empty.</summary>
        public static string ShowFileDialog(string title, string filter, string initialDirectory, bool save)
        {
            Console.WriteLine(title + " " + filter.Replace('\0', ' ') + " (path, empty to cancel):");
            return Console.In.ReadLine()?.Trim() ?? "";
        }
    }
}

public static class UnityiOS
{
    /// <summary>Nothing to ask on this machine.</summary>
    public static void RequestPermissions() { }
}
