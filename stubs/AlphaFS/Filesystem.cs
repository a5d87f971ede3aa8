// Stand-in for the AlphaFS package (Alphaleonis.Win32.Filesystem), which is Win32-only: the file-system classes
// src/ calls, handing on to System.IO.
using System.IO;
using IO = System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    /// <summary>
    /// File operations (System.IO.File).
    /// </summary>
    public static class File
    {
        public static bool Exists(string path)
        {
            return IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            IO.File.Delete(path);
        }

        public static FileStream Open(string path, FileMode mode)
        {
            return IO.File.Open(path, mode);
        }

        public static FileStream OpenRead(string path)
        {
            return IO.File.OpenRead(path);
        }
    }

    /// <summary>
    /// Directory operations (System.IO.Directory).
    /// </summary>
    public static class Directory
    {
        public static bool Exists(string path)
        {
            return IO.Directory.Exists(path);
        }
    }

    /// <summary>
    /// Path operations (System.IO.Path).
    /// </summary>
    public static class Path
    {
        public static string Combine(params string[] paths)
        {
            return IO.Path.Combine(paths);
        }

        public static string GetExtension(string path)
        {
            return IO.Path.GetExtension(path);
        }

        public static string GetFileName(string path)
        {
            return IO.Path.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return IO.Path.GetFileNameWithoutExtension(path);
        }
    }

    /// <summary>
    /// A file (wraps System.IO.FileInfo).
    /// </summary>
    public class FileInfo
    {
        private readonly IO.FileInfo _info;

        public FileInfo(string fileName)
        {
            _info = new IO.FileInfo(fileName);
        }

        public string Name { get { return _info.Name; } }
        public string FullName { get { return _info.FullName; } }
        public string Extension { get { return _info.Extension; } }
        public bool Exists { get { _info.Refresh(); return _info.Exists; } }
        public long Length { get { _info.Refresh(); return _info.Length; } }
        public string DirectoryName { get { return _info.DirectoryName; } }
        public DirectoryInfo Directory { get { return new DirectoryInfo(_info.DirectoryName); } }

        public FileStream Open(FileMode mode)
        {
            return _info.Open(mode);
        }

        public FileStream Open(FileMode mode, FileAccess access, FileShare share)
        {
            return _info.Open(mode, access, share);
        }

        public FileStream OpenRead()
        {
            return _info.OpenRead();
        }

        public override string ToString()
        {
            return _info.ToString();
        }
    }

    /// <summary>
    /// A directory (wraps System.IO.DirectoryInfo).
    /// </summary>
    public class DirectoryInfo
    {
        private readonly IO.DirectoryInfo _info;

        public DirectoryInfo(string path)
        {
            _info = new IO.DirectoryInfo(path);
        }

        public string Name { get { return _info.Name; } }
        public string FullName { get { return _info.FullName; } }
        public bool Exists { get { _info.Refresh(); return _info.Exists; } }

        public void Create()
        {
            _info.Create();
        }
    }
}
