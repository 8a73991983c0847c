/*
 * Resolves a file name to a path inside the folder MyDocuments maps to, which on Android is the
 * app's private files folder.
 */
using System;
using System.IO;

namespace Bribeto.Droid
{
    public static class FileAccessHelper
    {
        public static string GetLocalFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(path, filename);
        }
    }
}
