// Stand-in for the maker's web API: the records it keeps (users, devices, shares, trial requests) in
// <DataDir>/records.json, the update files published in <DataDir>/update/, and the word list for rhymes.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ApiServer;

public class User
{
    public string Email { get; set; } = "";
    public string Name { get; set; } = "";
    public string UserId { get; set; } = "";
    public string? Token { get; set; }
}

public class Device
{
    public string Email { get; set; } = "";
    public string? MachineId { get; set; }
    public string? DeviceName { get; set; }
    public DateTime? ActivatedOnDt { get; set; }
    public int Activated { get; set; }
}

public class Share
{
    public string? CloudFileShareId { get; set; }
    public string? Email { get; set; }
    public string? SharingCode { get; set; }
    public string? SharedToEmail { get; set; }
    public string? SharedCloudUserEmail { get; set; }
    public string? ShareComments { get; set; }
    public string? Notes { get; set; }
    public string? RevisionNotes { get; set; }
    public string? SongName { get; set; }
    public string? GenreName { get; set; }
    public string? SongDetails { get; set; }
    public string? DriveShareURL { get; set; }
    public int ShareStatus { get; set; }
    public string? CloudDriveUserEmail { get; set; }
    public int SharedOnDT { get; set; }
    public int ExpiredOnDT { get; set; }
    public string? SharedToName { get; set; }
}

public class TrialRequest
{
    public string? email { get; set; }
    public string? trialReason { get; set; }
    public string? trialDesc { get; set; }
    public DateTime RequestedOn { get; set; }
}

public class Records
{
    public List<User> Users { get; set; } = new();
    public List<Device> Devices { get; set; } = new();
    public List<Share> Shares { get; set; } = new();
    public List<TrialRequest> TrialRequests { get; set; } = new();
}

public record PublishedVersion(string Version, string Url, string Description, DateTime PublishedOn);

public class Store
{
    public const int DeviceLimit = 3;
    static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    readonly object _lock = new();
    readonly string _file;
    readonly string _dataDir;
    readonly Records _records;
    string[]? _words;

    public string UpdateDir => Path.Combine(_dataDir, "update");

    public Store(string dataDir)
    {
        _dataDir = dataDir;
        Directory.CreateDirectory(UpdateDir);
        _file = Path.Combine(dataDir, "records.json");
        _records = File.Exists(_file) ? JsonSerializer.Deserialize<Records>(File.ReadAllText(_file)) ?? new Records() : new Records();
    }

    public T Read<T>(Func<Records, T> read)
    {
        lock (_lock) return read(_records);
    }

    public T Write<T>(Func<Records, T> change)
    {
        lock (_lock)
        {
            T result = change(_records);
            File.WriteAllText(_file, JsonSerializer.Serialize(_records, Json));
            return result;
        }
    }

    public void Write(Action<Records> change) => Write(r => { change(r); return 0; });

    /// <summary>The [application] section of the published update.ini, or null when none is published.
    /// program_desc (release notes, '#'-separated) is this stand-in's own key; the client ignores it.</summary>
    public PublishedVersion? PublishedUpdate()
    {
        string path = Path.Combine(UpdateDir, "update.ini");
        if (!File.Exists(path)) return null;
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
            else if (section.Equals("application", StringComparison.OrdinalIgnoreCase) && line.Contains('='))
                values[line[..line.IndexOf('=')].Trim()] = line[(line.IndexOf('=') + 1)..].Trim();
        }
        return new PublishedVersion(values.GetValueOrDefault("program_version", ""), values.GetValueOrDefault("program_url", ""),
            values.GetValueOrDefault("program_desc", ""), File.GetLastWriteTime(path));
    }

    public List<string> Rhymes(string word)
    {
        string key = RhymeKey(word);
        if (key.Length == 0) return new List<string>();
        _words ??= LoadWords();
        return _words.Where(w => !w.Equals(word.Trim(), StringComparison.OrdinalIgnoreCase) && RhymeKey(w) == key)
                     .Distinct(StringComparer.OrdinalIgnoreCase).Take(200).ToList();
    }

    // The ending from the last vowel group on ("night" -> "ight", "away" -> "ay").
    static string RhymeKey(string word)
    {
        var m = Regex.Match(word.Trim().ToLower(CultureInfo.InvariantCulture), "[aeiouy]+[^aeiouy]*$");
        return m.Success ? m.Value : "";
    }

    string[] LoadWords()
    {
        foreach (var path in new[] { Path.Combine(_dataDir, "words.txt"), "/usr/share/dict/words" })
            if (File.Exists(path))
                return File.ReadAllLines(path).Select(w => w.Trim()).Where(w => Regex.IsMatch(w, "^[A-Za-z]+$")).ToArray();
        return Array.Empty<string>();
    }
}
