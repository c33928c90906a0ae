/*
 * Builds paths under Application.persistentDataPath for GIFs, GIF atlases, temp files, created and
 * downloaded levels and level previews. Each folder is created the first time it is asked for, so
 * callers can write into it at once. The class also keeps a log of uploaded GIF links, reads and
 * writes JPG level previews by file ID, lists files by pattern, and strips folders or extensions
 * from path strings. Every member is static, and the only state is constant names.
 */
using System.IO;
using UnityEngine;

public class SaveManager
{
    private const string NewLine = "\r\n";

    private const string LocalGifSubDirectory = "Gifs";
    private const string LocalGifAtlasSubDirectory = "GifAtlases";
    private const string LocalCreatedLevelsSubDirectory = "CreatedLevels";
    private const string LocalCreatedLevelPreviewsSubDirectory = "CreatedLevelPreviews";
    private const string LocalLevelPreviewsSubDirectory = "LevelPreviews";
    private const string LocalTempFilesSubDirectory = "TempFiles";
    private const string LocalDownloadedLevelsSubDirectory = "DownloadedLevels";
    private const string UploadedGifsFile = "UploadedGIFs.txt";
    private static char[] SlashChars = new char[] { '/', '\\' };

    public static void SaveGame()
    {
    }

    public static void LoadGame()
    {
    }

    public static string LocalGifDirectory()
    {
        // The existence check runs on every call, so a folder deleted while the game runs is
        // recreated on the next request.
        string path = Path.Combine(Application.persistentDataPath, LocalGifSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalAtlasGifDirectory()
    {
        string path = Path.Combine(Application.persistentDataPath, LocalGifAtlasSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalTempFilesDirectory()
    {
        string path = Path.Combine(Application.persistentDataPath, LocalTempFilesSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalCreatedLevelsDirectory()
    {
        string path = Path.Combine(Application.persistentDataPath, LocalCreatedLevelsSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalCreatedLevelPreviewsDirectory()
    {
        string path = Path.Combine(Application.persistentDataPath, LocalCreatedLevelPreviewsSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalLevelPreviewsDirectory()
    {
        string path = Path.Combine(Application.persistentDataPath, LocalLevelPreviewsSubDirectory);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalDownloadedLevelsDirectory()
    {
        // Backslashes become forward slashes so this path uses one separator throughout; the other
        // directory methods return Path.Combine's separators unchanged.
        string path = Path.Combine(Application.persistentDataPath, LocalDownloadedLevelsSubDirectory).Replace('\\', '/');
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string LocalCreatedLevelSubDirectory(string levelSaveName)
    {
        // Going through LocalCreatedLevelsDirectory also makes the parent folder before the
        // per-level folder under it.
        string path = Path.Combine(LocalCreatedLevelsDirectory(), levelSaveName);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    /// <summary>
    /// Creates the log as an empty file when it is missing, logs and swallows a creation failure,
    /// and appends only if the file then exists. Each entry starts with CRLF, so the file opens
    /// with a blank line followed by lines of short date, colon and URL.
    /// </summary>
    public static void AppendURLToUploadedGifsFile(string url)
    {
        string path = Path.Combine(LocalGifDirectory(), UploadedGifsFile);
        if (!File.Exists(path))
        {
            try
            {
                FileStream fs = File.Create(path);
                fs.Close();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        if(File.Exists(path))
        {
            File.AppendAllText(path, NewLine + System.DateTime.Now.ToShortDateString() + ": " + url);
        }
    }

    public static string GetPreviewTextureFile(ulong fileID)
    {
        // Previews are named by the numeric ID plus .jpg, for example 12345.jpg; null means no
        // cached preview exists.
        string path = Path.Combine(LocalLevelPreviewsDirectory(), fileID + ".jpg");
        return (File.Exists(path) ? path : null);
    }

    public static string SavePreviewTextureFile(ulong fileID, Texture2D tex)
    {
        string path = Path.Combine(LocalLevelPreviewsDirectory(), fileID + ".jpg");
        // Overwrites any existing preview; the method returns null, not the path.
        File.WriteAllBytes(path, tex.EncodeToJPG());
        return null;
    }

    public static string[] GetAllFilesOfType(string path, string searchPattern, bool recursive = false)
    {
        // An empty path or a missing folder gives null rather than an empty array, so callers must
        // check for it.
        string[] result = null;
        if (!string.IsNullOrEmpty(path))
        {
            if (Directory.Exists(path))
            {
                result = Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }
        }
        return result;
    }

    //From /.../.../file/filename to filename
    public static string StripPath(string file) 
    {
        // Both slash kinds count, so "levels/a\b.txt" gives "b.txt"; a path ending in a slash
        // yields an empty name.
        int lastSlash = file.LastIndexOfAny(SlashChars);
        if (lastSlash >= 0)
            return file.Substring(lastSlash + 1, file.Length - lastSlash - 1);
        else
            return file;
    }

    //From /.../.../file/filename to filename
    public static string[] StripPaths(string[] files)
    {
        // Applies the same rule as StripPath to each entry, filling a new array and leaving the
        // input unchanged.
        int l = files.Length;
        var stripped = new string[l];
        for (int i = 0; i < l; i++) {
            var file = files[i];
            int lastSlash = file.LastIndexOfAny(SlashChars);
            if (lastSlash >= 0)
                stripped[i] = file.Substring(lastSlash + 1, file.Length - lastSlash - 1);
            else
                stripped[i] = file;
        }

        return stripped;
    }

    //From /.../.../file.txt to /.../.../file
    public static string StripExtension(string file)
    {
        // Only the last period counts: "a.tar.gz" gives "a.tar", and "v1.2/map" gives "v1" because
        // the period sits in the folder name.
        int period = file.LastIndexOf('.');
        if (period >= 0)
        {
            return file.Substring(0, period);
        }
        else
        {
            return file;
        }
    }

    //From /.../.../file.txt to /.../.../file
    public static string[] StripExtensions(string[] files)
    {
        int l = files.Length;
        var stripped = new string[l];
        for (int i = 0; i < l; i++)
        {
            var file = files[i];
            int period = file.LastIndexOf('.');
            if (period >= 0)
            {
                stripped[i] = file.Substring(0, period);
            }
            else
            {
                stripped[i] = file;
            }
        }

        return stripped;
    }
}
