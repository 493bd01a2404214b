using System.IO;
using UnityEngine;

public static class Helpers
{
    public static string PersistentDataPath => Application.persistentDataPath;

    public static string DataPath => Application.dataPath;

    /// <summary>
    /// Empties the folder of its files and sub-folders; the folder itself stays.
    /// </summary>
    public static void DeleteFilesFromFolder(string path)
    {
        if (!Directory.Exists(path))
            return;
        foreach (var file in Directory.GetFiles(path))
            File.Delete(file);
        foreach (var directory in Directory.GetDirectories(path))
            Directory.Delete(directory, true);
    }

    public static void DeleteFile(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }
}
