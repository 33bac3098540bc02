/*
 * Saves and loads level replays as JSON text files under the Replay/ directory, named by title
 * plus .txt, through FileManager and Unity's JsonUtility. SaveReplay serializes a LevelModel,
 * deletes any file already at that path and writes a new one. ParseReplay reads a file back into
 * the requested type. GetReplaysList scans the directory and turns file names into positive level
 * ids, and IsReplayExist checks a level id against that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ReplayManager
{
    /// <summary>
    /// Название директории с реплеями
    /// </summary>
    public static readonly string DirectoryPath = "Replay/";

    public ReplayManager() { }

    /// <summary>
    /// Проверяет реплей на существование.
    /// </summary>
    /// <param name="levelId">Id уровня.</param>
    public static bool IsReplayExist(int levelId)
    {
        // Ids of 0 or below are rejected early; GetReplaysList never lists them anyway.
        if (levelId <= 0)
        {
            Debug.LogError("Not correct value! Level id must be a number greater than 0");
            return false;
        }
        // The directory is rescanned on every call.
        if (!GetReplaysList().Contains(levelId))
        {
            Debug.LogErrorFormat("There is no replay for level {0}", levelId);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Загружает реплей.
    /// </summary>
    /// <typeparam name="T">Тип получаемого реплея.</typeparam>
    /// <param name="title">Название файла с реплеем.</param>
    /// <returns>Реплей.</returns>
    public static T ParseReplay<T>(string title)
    {
        string replayJSON = GetReplayFromFile(title);
        T replay = JsonUtility.FromJson<T>(replayJSON);
        return replay;
    }

    /// <summary>
    /// Сохраняет реплей для определенного levelId
    /// </summary>
    /// <param name="levelId">Id уровня.</param>
    /// <param name="model">Модель уровня с сериализуемыми данными.</param>
    public static void SaveReplay(string levelId, LevelModel model)
    {
        // The model is serialized before the file is touched, so an exception during Serialize
        // leaves any existing replay in place.
        string json = JsonUtility.ToJson(model.Serialize());
        if (FileManager.GetFileExists(GetFilePath(levelId)))
        {
            FileManager.DeleteFile(GetFilePath(levelId));
        }
        string filePath = GetFilePath(levelId);
        FileManager.CreateFile(filePath);
        FileManager.SetFileContents(filePath, json);
        Debug.LogFormat("Replay сохранен в {0}", filePath);
    }

    /// <summary>
    /// Получает список доступных реплеев
    /// </summary>
    /// <returns>Список доступных реплеев</returns>
    public static List<int> GetReplaysList()
    {
        List<int> result = new List<int>();
        // The directory is created first so that Directory.GetFiles has a folder to list.
        FileManager.CreateDirectory(DirectoryPath);
        var files = Directory.GetFiles(DirectoryPath);
        foreach (var item in files)
        {
            int id = 0;
            // A path such as Replay/12.txt becomes 12. A name that does not parse, such as abc,
            // leaves id at 0 and is skipped.
            string levelName = item.Replace(DirectoryPath, string.Empty).Replace(".txt", string.Empty);
            int.TryParse(levelName, out id);
            if (id > 0 && !result.Contains(id))
            {
                result.Add(id);
            }
        }
        result.Sort();
        return result;
    }

    private static string GetReplayFromFile(string title)
    {
        // A missing or empty file is logged and gives an empty string, which is then passed on to
        // JsonUtility.
        if (!FileManager.GetFileExists(GetFilePath(title.ToString())))
        {
            Debug.LogErrorFormat("Replay for level {0} not exist", title);
            return string.Empty;
        }

        string fileContents = FileManager.GetFileContents(GetFilePath(title));
        if (string.IsNullOrEmpty(fileContents))
        {
            Debug.LogErrorFormat("Replay for level {0} is empty", title);
            return string.Empty;
        }
        return fileContents;
    }

    private static string GetFilePath(string title)
    {
        // A relative path: title 7 gives Replay/7.txt.
        return DirectoryPath + title + ".txt";
    }
}
