/*
 * Turns the path of a document tree URI from the storage access framework into a file-system-like
 * path. For "/tree/Volume:dir" it returns "/Volume/dir". For "primary:" trees it returns a path
 * under /storage/emulated/0/ only when the text after "primary:" still contains a colon. Every
 * other path, including "/tree/primary:dir", comes back unchanged, and a null document yields an
 * empty string.
 */
using AndroidX.DocumentFile.Provider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SkillReporter.App.Droid.Infrastructure
{
    public static class FileUtil
    {

        public static string GetRealPath(DocumentFile treeUri)
        {
            if (treeUri == null) return string.Empty;

            var path = treeUri.Uri.Path;      //    content://com.android.externalstorage.documents/tree/primary:dir
            //    or   content://com.android.externalstorage.documents/tree/D86D-B48E:dir
            if (path.StartsWith("/tree/"))
            {
                string dirName = path.Remove(0, "/tree/".Length);
                if (dirName.StartsWith("primary:"))
                {
                    string exactPathName = dirName.Remove(0, "primary:".Length);
                    if (exactPathName.Contains(":"))
                    {
                        string primaryFolderPattern = "/storage/emulated/0/";
                        // Takes the text after the last colon, so "primary:a:b" maps to
                        // "/storage/emulated/0/b".
                        string externalStrorageFilePath = dirName.Split(':').LastOrDefault();
                        string realSdcardFolderPath = primaryFolderPattern + externalStrorageFilePath;
                        return realSdcardFolderPath;
                    }

                }
                else if (dirName.Contains(":"))
                {
                    //   content://com.android.externalstorage.documents/tree/D86D-B48E:dir
                    //     Sdcard:      D86D - B48E
                    //      and    /sdcard/dir
                    string sdcardPath = dirName.Split(':').FirstOrDefault();
                    string secondDirPath = sdcardPath;
                    string sdcardPath2 = dirName.Split(':').LastOrDefault();
                    // The split gives the text before the first colon and after the last, so
                    // "ABCD-1234:Music" becomes "/ABCD-1234/Music".
                    string fullSdcardPath2 = "/" + secondDirPath + "/" + sdcardPath2;
                    return fullSdcardPath2;

                }
            }
            return path;
        }
    }
}
