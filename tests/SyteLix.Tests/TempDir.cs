/*
 * Creates a uniquely named folder under the system temp path, builds paths inside it, and deletes
 * it recursively on Dispose.
 */
using System;
using System.IO;

namespace SyteLix.Tests
{
    /// <summary>A folder of its own for each test, removed afterwards.</summary>
    public class TempDir : IDisposable
    {
        public TempDir()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sytelix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            // An IOException leaves the folder behind rather than failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
