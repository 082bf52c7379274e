using Newtonsoft.Json;

#pragma warning disable 1591

public class UserLevelProgress : ResponseBase
{
    private decimal _percent;

    private int _level;

    private int _contributors;

    private int _levelGoal;

    private int _levelTotal;

    private int _totalGoal;

    private int _total;

    [JsonProperty("userId")] public string UserId { get; set; }

    [JsonProperty("userName")] public string UserName { get; set; }

    [JsonProperty("userDisplay")] public string UserDisplay { get; set; }

    /// <summary>
    ///     The sub bombing/gifting level
    /// </summary>
    [JsonProperty("level")]
    public int Level { get => _level; set => _level = value; }
    /// <summary>
    ///     Amount of top gifters
    /// </summary>
    [JsonProperty("contributors")]
    public int Contributors { get => _contributors; set => _contributors = value; }
    /// <summary>
    ///     Amount of gifts until next level
    /// </summary>
    [JsonProperty("levelGoal")]
    public int LevelGoal { get => _levelGoal; set => _levelGoal = value; }
    /// <summary>
    ///     The amount of gifts in current level
    /// </summary>
    [JsonProperty("levelTotal")]
    public int LevelTotal { get => _levelTotal; set => _levelTotal = value; }
    /// <summary>
    ///     Amount of gifts until next level
    /// </summary>
    [JsonProperty("totalGoal")]
    public int TotalGoal { get => _totalGoal; set => _totalGoal = value; }
    /// <summary>
    ///     Total amount of gifts
    /// </summary>
    [JsonProperty("total")]
    public int Total { get => _total; set => _total = value; }
    [JsonProperty("percent")] public decimal Percent { get => _percent; }

    public UserLevelProgress()
    {
    }

    public UserLevelProgress(string userId, string userName, string userDisplay, int lvl, int contributors,
        int levelTotal, int levelGoal, int totalGoal, int total) : this()
    {
        UserId = userId;
        UserName = userName;
        UserDisplay = userDisplay;
        Level = lvl;
        Contributors = contributors;
        LevelGoal = levelGoal;
        LevelTotal = levelTotal;
        TotalGoal = totalGoal;
        Total = total;
        _percent = Level < 5 ? (LevelGoal == 0 ? 0 : LevelTotal / (decimal)LevelGoal) : (TotalGoal == 0 ? 0 : Total / (decimal)TotalGoal);
    }
}
