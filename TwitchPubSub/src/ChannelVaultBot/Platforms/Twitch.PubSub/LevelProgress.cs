using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Progress of a Bit level together with its contributors. Percent is filled in only by the
/// parameterized constructor.
/// </summary>
public class LevelProgress : ProgressEventArgsBase
{
    /// <summary>
    /// Bit level
    /// </summary>
    [JsonProperty("level")]
    public int Level { get; set; }
    /// <summary>
    /// A count of the contributors
    /// </summary>
    [JsonProperty("contributorCount")]
    public int ContributorCount { get; set; }
    /// <summary>
    /// A list of contributors
    /// </summary>
    [JsonProperty("contributors")]
    public List<UserRef> Contributors { get; set; } = new List<UserRef>();
    /// <summary>
    /// The goal required for the current level
    /// </summary>
    [JsonProperty("levelGoal")]
    public int LevelGoal { get; set; }
    /// <summary>
    /// The amount donated towards this level
    /// </summary>
    [JsonProperty("levelTotal")]
    public int LevelTotal { get; set; }
    /// <summary>
    /// The total goal required to complete all levels
    /// </summary>
    [JsonProperty("totalGoal")]
    public int TotalGoal { get; set; }
    /// <summary>
    /// The total amount donated so far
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

    /// <summary>
    /// Assigned only in the parameterized constructor; an instance built with the parameterless
    /// constructor keeps 0.
    /// </summary>
    private readonly decimal percent;

    [JsonProperty("conductor")]
    public UserRef Conductor;

    public LevelProgress() { }

    /// <summary>
    /// contributors must not be null because its Count is read directly. lastDonation may be null.
    /// </summary>
    public LevelProgress(int level,
                     int levelProgress,
                     int levelGoal,
                     int totalGoal,
                     int total,
                     Donor lastDonation,
                     HashSet<Donor> contributors)
    {
        Level = level;
        ContributorCount = contributors.Count;
        // A null lastDonation still gives a UserRef object, with Id, Name and Display all null.
        Conductor = new UserRef(lastDonation);
        Contributors.AddRange(contributors.Select(b => new UserRef(b))); 
        LevelGoal = levelGoal;
        LevelTotal = levelProgress;
        TotalGoal = totalGoal;
        Total = total;

        // Percent is a fraction, not scaled by 100. LevelGoal must be non-zero or the division
        // throws. Below level 5, LevelTotal 250 of LevelGoal 1000 gives 0.25.
        if (level < 5)
        {
            percent = (decimal)LevelTotal / LevelGoal;
        }
        else
        {
            // From level 5 on the running Total is used, so the value can pass 1: Total 1500 over
            // LevelGoal 1000 gives 1.5.
            percent = (decimal)Total / LevelGoal;
        }
    }

    public class UserRef
    {
        private readonly string id;
        private readonly string name;
        private readonly string display;

        [JsonProperty("id")]
        public string Id
        {
            get { return id; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return name; }
        }

        [JsonProperty("display")]
        public string Display
        {
            get { return display; }
        }

        public UserRef() { }

        /// <summary>
        /// A null donation leaves Id, Name and Display null, the same as the parameterless
        /// constructor.
        /// </summary>
        public UserRef(Donor donation)
        {
            if (donation == null) return;

            id = donation.Id;
            name = donation.Name;
            display = donation.Display;
        }
    }
}
