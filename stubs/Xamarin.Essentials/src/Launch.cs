// Stand-in for Xamarin.Essentials.Browser, Launcher, Share and FilePicker: the phone prints what
// it would open or send, and the file picker returns the path the host gives it.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External,
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[Browser] open {uri} ({launchMode})");
            return Task.CompletedTask;
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
        public Rectangle PresentationSourceBounds { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[Launcher] open {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[Share] {request.Title}: {request.File.FullPath} ({new FileInfo(request.File.FullPath).Length} bytes)");
            return Task.CompletedTask;
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public static class FilePicker
    {
        /// <summary>The file the user will pick next (given by the host); null cancels the picker.</summary>
        public static string NextPick { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = NextPick;
            NextPick = null;
            Console.WriteLine($"[FilePicker] {options?.PickerTitle}: {path ?? "cancelled"}");
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
