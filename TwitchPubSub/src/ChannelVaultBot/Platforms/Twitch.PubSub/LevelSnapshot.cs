using Newtonsoft.Json;

public class LevelSnapshot : ProgressEventArgsBase
{
    /// <summary>
    /// Previously completed Bit level. One level is completed each time someone reaches the levelGoal.
    /// </summary>
    [JsonProperty("prevLevel")]
    public int PrevLevel { get; set; }
    /// <summary>
    /// The next upcoming Bit level
    /// </summary>
    [JsonProperty("level")]
    public int Level { get; set; }
    /// <summary>
    /// The number of contributors toward the goal
    /// </summary>
    [JsonProperty("contributors")]
    public int Contributors { get; set; }
    /// <summary>
    /// The amount of bits needed to complete the next level
    /// </summary>
    [JsonProperty("levelGoal")]
    public int LevelGoal { get; set; }
    /// <summary>
    /// The total amount of bits contributed since receiving the previous level - e.g. for a previous level of 5 and goal of 1000 bits, this field refresh back to 0 when a viewer gives 1000+ bits. This number always starts at 0.
    /// </summary>
    [JsonProperty("levelTotal")]
    public int LevelTotal { get; set; }
    /// <summary>
    /// The total amount of bits required to reach the next level
    /// </summary>
    [JsonProperty("totalGoal")]
    public int TotalGoal { get; set; }
    /// <summary>
    /// The total amount of bits contributed over all level. For the last/highest level - e.g. 270000 to 300000 bits - this number will keep growing - e.g. 300001.
    /// </summary>
    [JsonProperty("total")]
    public int Total { get; set; }
    /// <summary>
    /// The percentage completed of the current level
    /// </summary>
    [JsonProperty("percent")]
    public decimal Percent
    {
        get { return percent; }
    }

    private readonly decimal percent;

    public LevelSnapshot() { }

    /// <summary>
    /// Percent and PrevLevel are set only here; the parameterless constructor leaves both at 0.
    /// </summary>
    public LevelSnapshot(int level,
                    int contributors,
                    int levelTotal,
                    int levelGoal,
                    int totalGoal,
                    int total)
    {
        // PrevLevel is always one below level: level 1 gives 0, and level 0 gives -1.
        PrevLevel = level - 1;
        Level = level;
        Contributors = contributors;
        LevelGoal = levelGoal;
        LevelTotal = levelTotal;
        TotalGoal = totalGoal;
        Total = total;

        // Fraction, not scaled by 100. A levelGoal of 0 throws DivideByZeroException. LevelTotal
        // 300 of LevelGoal 1000 gives 0.3.
        if (level < 5)
        {
            percent = (decimal)LevelTotal / (decimal)LevelGoal;
        }
        else
        {
            // From level 5 the running Total is used instead, so the value can exceed 1.
            percent = (decimal)Total / (decimal)LevelGoal;
        }
    }
}
