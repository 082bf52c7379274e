using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using User = Common.User;

#pragma warning disable 1591
#pragma warning disable 8618

public class LevelStatus : ResponseBase
{
    private int _level;

    [JsonProperty("conductor")] public ContributorRef Conductor = null!;
    private int _contributorCount;

    private List<ContributorRef> _contributors = [];

    private int _levelGoal;
    private int _levelTotal;
    private int _totalGoal;
    private int _total;
    [JsonProperty("percent")] public decimal Percent { get; }

    /// <summary>
    ///     The sub bombing/gifting level
    /// </summary>
    [JsonProperty("level")]
    public int Level { get => _level; set => _level = value; }

    /// <summary>
    ///     Amount of top gifters
    /// </summary>
    [JsonProperty("contributorCount")]
    public int ContributorCount { get => _contributorCount; set => _contributorCount = value; }

    /// <summary>
    ///     The top gifters overall.
    /// </summary>
    [JsonProperty("contributors")]
    public List<ContributorRef> Contributors { get => _contributors; set => _contributors = value; }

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

    public LevelStatus()
    {
    }

    public LevelStatus(int level, int levelTotal, int levelGoal, int totalGoal, int total, User conductor,
        HashSet<User> contributors)
    {
        Level = level;
        ContributorCount = contributors.Count;
        Conductor = new ContributorRef(conductor);
        _contributors.AddRange(contributors.Select(x => new ContributorRef(x)));
        LevelGoal = levelGoal;
        LevelTotal = levelTotal;
        TotalGoal = totalGoal;
        Total = total;
        Percent = Level < 5 ? (LevelGoal == 0 ? 0 : LevelTotal / (decimal)LevelGoal) : (TotalGoal == 0 ? 0 : Total / (decimal)TotalGoal);
    }

    public class ContributorRef
    {
        private readonly string _id;
        private readonly string _name;
        private readonly string _display;

        /// <summary>
        ///     The user's ID
        /// </summary>
        [JsonProperty("id")]
        public string Id => _id;

        /// <summary>
        ///     The user's name
        /// </summary>
        [JsonProperty("name")]
        public string Name => _name;

        /// <summary>
        ///     The user's display name
        /// </summary>
        [JsonProperty("display")]
        public string Display => _display;

        public ContributorRef()
        {
        }

        public ContributorRef(User user)
        {
            if (user == null)
                return;
            _id = user.Id;
            _name = user.Login;
            _display = user.DisplayName;
        }
    }
}
