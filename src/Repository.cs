/*
 * Keeps LauncherData in a JSON file under the persistent RepoFiles folder. It is loaded lazily,
 * cached in memory and written back by Save. Delete removes the file but keeps the cached object,
 * so a later Save recreates it.
 */
using System.IO;
using Data.Models;

public class Repository : RepositoryBase<Repository>
{
    private readonly string _persistentDataPath = Path.Combine(Helpers.PersistentDataPath, @"RepoFiles", @"G22sLLLaaa3dDaasdasds132sat12fa.dat");

    private LauncherData _launcherData;

    public LauncherData LauncherData
    {
        // Disk is read only while nothing is cached. A missing file or null content yields a fresh
        // LauncherData, so this getter never returns null.
        get
        {
            Read();
            return _launcherData;
        }
    }
    
    public void Save()
    {
        Write(_launcherData, _persistentDataPath);
    }

    public void Delete()
    {
        Helpers.DeleteFile(_persistentDataPath);
    }
    
    private void Read()
    {
        if (_launcherData == null)
        {
            _launcherData =  Read<LauncherData>(_persistentDataPath);
            if (_launcherData == null)
            {
                _launcherData = new LauncherData();    
            }
        }
    }
}
