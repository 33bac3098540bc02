using System.IO;

/// <summary>
/// Plain file access for the replay files; paths are relative to the working folder, as
/// ReplayManager lists them.
/// </summary>
public static class FileManager
{
    public static bool GetFileExists(string path)
    {
        return File.Exists(path);
    }

    public static void DeleteFile(string path)
    {
        File.Delete(path);
    }

    /// <summary>
    /// Creates an empty file, and its folder when missing.
    /// </summary>
    public static void CreateFile(string path)
    {
        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        File.Create(path).Dispose();
    }

    public static void SetFileContents(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    public static string GetFileContents(string path)
    {
        return File.ReadAllText(path);
    }

    public static DirectoryInfo CreateDirectory(string path)
    {
        return Directory.CreateDirectory(path);
    }
}
