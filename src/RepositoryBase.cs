/*
 * JSON persistence helpers. Write and Read serialize to and from files after making sure the
 * RepoFiles folder exists, and ReadResource loads a TextAsset from Resources.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class RepositoryBase<T>
    where T : class, new()
{
    public virtual void Write<U>(U obj, string path)
    {
        InitFolders();
        string serialized = JsonConvert.SerializeObject(obj);
        File.WriteAllText(path, serialized);
    }

    public virtual U Read<U>(string path)
    {
        InitFolders();

        // A missing file returns default (null for reference types) instead of throwing.
        if (File.Exists(path))
            return JsonConvert.DeserializeObject<U>(File.ReadAllText(path));
        
        return default;
    }
    
    public virtual U ReadResource<U>(string path)
    {
        var resource = Resources.Load<TextAsset>(path);
        // A missing resource also falls back to default.
        if (resource != null)
            return JsonConvert.DeserializeObject<U>(resource.text);
        return default;
    }

    private void InitFolders()
    {
        var reposPath = Path.Combine(Helpers.PersistentDataPath, "RepoFiles");
        if (!Directory.Exists(reposPath))
            Directory.CreateDirectory(reposPath);
            
    }
}
