using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

/// <summary>
/// Class used for event logging.
/// </summary>
public class DataLogger : MonoBehaviour
{
    public enum LogType : int { General, Network };

    [SerializeField] private string _folderPath = "/EventLogs";   // Folder name to store logs under the application data path
    [Tooltip("Create new log file after this amount of days")]
    [SerializeField] private int _fileExpiryDay = 1;              // AFter how many days should create a new log file. Useful for saving space on drive for big logs.
    [Tooltip("Delete log file after this amount of days")]
    [SerializeField] private int _fileDeleteDay = 3;              // AFter how many days should it be deleted.
    /// <summary>
    /// The data path is part of each key, so every install location keeps its own file registry.
    /// The array index follows the LogType order. The path is read on use, since the engine refuses
    /// it while it loads the component.
    /// </summary>
    private static string[] _logFileKeys => new[] { Application.dataPath + "generalEventLogPath", Application.dataPath + "networkEventLogPath"};    // Playerprefs registry to store log file paths between sessions.
    private List<string> _generalLogFiles; // Array of registered general log files.
    private List<string> _networkLogFiles; // Array of registered network log files.

    /// <summary>
    /// Buffered text reaches disk only when a session ends or the application quits.
    /// </summary>
    private string _generalDataBuffer; // Buffer for General logs.
    private string _networkDataBuffer; // Buffer for Network logs.

    /// <summary>
    /// Subscrive to event
    /// </summary>
    private void OnEnable()
    {
        GameManager.OnStateChange += OnGameStateChanged;
    }
    private void OnDisable()
    {
        GameManager.OnStateChange -= OnGameStateChanged;
    }

    /// <summary>
    /// Load log file paths.
    /// </summary>
    private void Start()
    {
        // The folder must exist before CheckAndCreateLogFile writes a header.
        if(!Directory.Exists(Application.dataPath + _folderPath))
        {
            Directory.CreateDirectory(Application.dataPath + _folderPath);
        }

        GetLogFiles();
        // These entries are only buffered here and are written at the next flush.
        LogData("Start", DateTime.UtcNow.ToString(), LogType.General);
        LogData("Start", DateTime.UtcNow.ToString(), LogType.Network);
    }

    /// <summary>
    /// Get all stashed log files.
    /// Log files are stashed in an array.
    /// </summary>
    private void GetLogFiles()
    {
        // This is null when the key was never stored; CheckLogFileList turns null into an empty
        // list.
        _generalLogFiles = Wrapper<string>.DeserializeWrappedList(PlayerPrefs.GetString(_logFileKeys[(int)LogType.General]));
        _networkLogFiles = Wrapper<string>.DeserializeWrappedList(PlayerPrefs.GetString(_logFileKeys[(int)LogType.Network]));

        CheckLogFileList(ref _generalLogFiles, LogType.General);
        CheckLogFileList(ref _networkLogFiles, LogType.Network);
    }

    /// <summary>
    /// Check passed log file list.
    /// Remove expired log files.
    /// Create a new log file if there are none OR if the last one is of an older day.
    /// Throw out extra information from the log file registry and re-store it.
    /// </summary>
    private void CheckLogFileList(ref List<string> LogFiles, LogType type)
    {
        if (LogFiles == null)
        {
            LogFiles = new List<string>();
        }

        if (LogFiles.Count > 0)
        {
            // A new file is added only when the newest one has expired. Older entries stay in the
            // list for the delete check below.
            if (FileIsOlder(LogFiles[LogFiles.Count - 1], _fileExpiryDay))
            {
                LogFiles.Add(CreateFileName(type));
            }
        }
        else
        {
            LogFiles.Add(CreateFileName(type));
        }
        // Writes always go to the last entry, so that file must exist.
        CheckAndCreateLogFile(LogFiles[LogFiles.Count - 1]);

        // Iterates backwards so RemoveAt does not skip an entry. An entry is removed only after
        // its delete succeeds, so a failed delete is retried on the next start.
        for (int i = LogFiles.Count - 1; i >= 0; --i)
        {
            if (FileIsOlder(LogFiles[i], _fileDeleteDay)) 
            {
                try
                {
                    File.Delete(LogFiles[i]);
                    LogFiles.RemoveAt(i);
                }
                catch
                {
                }
            }
        }

        string wrappedJson = Wrapper<string>.WrapAndSerializeRawList(LogFiles);
        PlayerPrefs.SetString(_logFileKeys[(int)type], wrappedJson);
    }

    /// <summary>
    /// Check if a file is older than N given days.
    /// </summary>
    /// <returns>
    /// True if the file is older than N days.
    /// </returns>
    private bool FileIsOlder(string path, int days)
    {
        // TimeSpan.Days counts whole days and the test is strict. With days 1, a file 47 hours old
        // gives Days 1 and is not older.
        return (DateTime.Now - File.GetCreationTime(path)).Days > days;
    }

    /// <summary>
    /// Generate a logfile path and name
    /// </summary>
    /// <returns>
    /// File path string.
    /// </returns>
    private string CreateFileName(LogType type)
    {
        // The name is the type name plus the alphanumerics of the local time in "g" format. That
        // format has no seconds, so two files created in the same minute get the same name.
        return Application.dataPath + _folderPath + "/" + Enum.GetName(typeof(LogType), type) + System.Text.RegularExpressions.Regex.Replace(DateTime.Now.ToString("g"), "[^a-zA-Z0-9]", string.Empty) + ".csv";
    }

    /// <summary>
    /// Check if list file exists, if not create a new one.
    /// </summary>
    private void CheckAndCreateLogFile(string path)
    {
        if(!File.Exists(path)) 
        {
            // The header columns match the three comma-separated fields that LogData writes.
            File.WriteAllText(path, "Event, Details, Time(s)\n");
        }
    }

    /// <summary>
    /// Write data to a data log file.
    /// Performance intesive, avoid using Update() for data loggins.
    /// </summary>
    public void LogData(string data, string details, LogType type = LogType.General)
    {
        switch (type)
        {
            case LogType.General:
                // Time.time is seconds since startup. A comma or newline inside data or details
                // shifts the columns of that row.
                _generalDataBuffer = _generalDataBuffer + ' ' + data + ",  " + details + ", " + Time.time.ToString() + ' ' + '\n';
                break;
            case LogType.Network:
                _networkDataBuffer = _networkDataBuffer + ' ' + data + ", " + details + ", " + Time.time.ToString() + ' ' + '\n';
                break;
        }
    }

    /// <summary>
    /// Wtire all data from buffers to files
    /// </summary>
    private void WriteAllLogsToFile()
    {
        WriteLogToFile(LogType.General);
        WriteLogToFile(LogType.Network);
    }

    /// <summary>
    /// Write a single buffer to file
    /// </summary>
    private void WriteLogToFile(LogType type)
    {
        switch (type)
        {
            case LogType.General:
                // An empty buffer leaves the file untouched and returns from the whole method.
                if (string.IsNullOrEmpty(_generalDataBuffer)) return;
                // Appends to the newest registered file.
                using (StreamWriter generalStreamWriter = new StreamWriter(_generalLogFiles[^1], true))
                {
                    // WriteLine adds another newline after the buffer's own trailing one, so each
                    // flush ends with a blank line.
                    generalStreamWriter.WriteLine(_generalDataBuffer);
                }
                _generalDataBuffer = "";
                break;
            case LogType.Network:
                if (string.IsNullOrEmpty(_networkDataBuffer)) return;
                using (StreamWriter networkStreamWriter = new StreamWriter(_networkLogFiles[^1], true))
                {
                    networkStreamWriter.WriteLine(_networkDataBuffer);
                }
                _networkDataBuffer = "";
                break;
        }
    }

    private void OnGameStateChanged(GameState state) 
    {
        if(state == GameState.EndedSession)
        {
            WriteAllLogsToFile();
        }
    }

    /// <summary>
    /// Write all buffers to file to not lose on quit. 
    /// Lag-free solution.
    /// </summary>
    private void OnApplicationQuit()
    {
        WriteAllLogsToFile();
    }
}
