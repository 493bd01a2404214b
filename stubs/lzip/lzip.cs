// Replacement for the lzip zip plug-in, written from UpdateController.ProcessData: unpacks a zip with
// System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class lzip
{
    /// <summary>
    /// Extracts every entry of the zip into the folder, keeping sub-folders, and counts the entries done in
    /// progress[0]. Returns 1 on success, -1 when the zip can't be read.
    /// </summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer, ulong[] proc, string password)
    {
        try
        {
            using (var archive = ZipFile.OpenRead(zipArchive))
            {
                foreach (var entry in archive.Entries)
                {
                    var target = Path.GetFullPath(Path.Combine(outPath, entry.FullName));
                    if (entry.FullName.EndsWith("/"))
                        Directory.CreateDirectory(target);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                    if (progress != null) progress[0]++;
                }
            }
            return 1;
        }
        catch (IOException)
        {
            return -1;
        }
        catch (InvalidDataException)
        {
            return -1;
        }
    }
}
