/*
 * Holds level progress figures and a completion fraction that only the five-argument constructor
 * computes, because Percent has no setter.
 */
using Newtonsoft.Json;

public class LevelProgress : ResponseBase
{
    [JsonProperty("level")]
    public int Level { get; set; }
    [JsonProperty("levelGoal")]
    public int LevelGoal { get; set; }
    [JsonProperty("levelTotal")]
    public int LevelTotal { get; set; }
    [JsonProperty("totalGoal")]
    public int TotalGoal { get; set; }
    [JsonProperty("total")]
    public int Total { get; set; }
    [JsonProperty("percent")]
    public decimal Percent { get; }

    public LevelProgress()
    {
    }

    public LevelProgress(int level, int levelTotal, int levelGoal, int totalGoal, int total)
    {
        Level = level;
        LevelTotal = levelTotal;
        LevelGoal = levelGoal;
        TotalGoal = totalGoal;
        Total = total;
        // From level 5 on, Total/TotalGoal is used, and below that LevelTotal/LevelGoal. For
        // example, level 2 with 30 of 120 gives 0.25, a fraction rather than a percentage. A zero
        // goal gives 0.
        if (level >= 5)
        {
            Percent = TotalGoal == 0 ? 0 : Total / (decimal)TotalGoal;
        }
        else
        {
            Percent = LevelGoal == 0 ? 0 : LevelTotal / (decimal)LevelGoal;
        }
    }
}
