/*
 * Pairs a file path with an open stream and owns that stream.
 */
using System;
using System.IO;

namespace SkillReporter.Core.Models
{
    public class FileData : IDisposable
    {
        public string Path { get; }
        public Stream Stream { get; }

        public FileData(string path, Stream stream)
        {
            Path = path;
            Stream = stream;
        }

        /// <summary>
        /// Both calls are null-conditional, so a FileData built without a stream disposes without
        /// error.
        /// </summary>
        public void Dispose()
        {
            Stream?.Close();
            Stream?.Dispose();
        }
    }
}
