// The values that the Twitch events fill their templates with (%user%, %amount% …): the compiler's anonymous types,
// which were lost with their names; the generic names are those the files use, each property a template token.

/// <summary>The template values of a follow.</summary>
public class TemplateValue<T1>
{
    public TemplateValue(T1 user)
    {
        User = user;
    }

    public T1 User { get; }
}

/// <summary>The template values of a raid.</summary>
public class Audience<T1, T2>
{
    public Audience(T1 user, T2 amount)
    {
        User = user;
        Amount = amount;
    }

    public T1 User { get; }
    public T2 Amount { get; }
}

/// <summary>The template values of an anonymous cheer.</summary>
public class BitMessage<T1, T2>
{
    public BitMessage(T1 amount, T2 message)
    {
        Amount = amount;
        Message = message;
    }

    public T1 Amount { get; }
    public T2 Message { get; }
}

/// <summary>The template values of a cheer.</summary>
public class NamedBitMessage<T1, T2, T3>
{
    public NamedBitMessage(T1 user, T2 amount, T3 message)
    {
        User = user;
        Amount = amount;
        Message = message;
    }

    public T1 User { get; }
    public T2 Amount { get; }
    public T3 Message { get; }
}

/// <summary>The template values of a subscription.</summary>
public class TierMessageRecord<T1, T2, T3>
{
    public TierMessageRecord(T1 user, T2 tier, T3 message)
    {
        User = user;
        Tier = tier;
        Message = message;
    }

    public T1 User { get; }
    public T2 Tier { get; }
    public T3 Message { get; }
}

/// <summary>The template values of a resubscription.</summary>
public class ResubRecord<T1, T2, T3, T4, T5>
{
    public ResubRecord(T1 user, T2 months, T3 streak, T4 tier, T5 message)
    {
        User = user;
        Months = months;
        Streak = streak;
        Tier = tier;
        Message = message;
    }

    public T1 User { get; }
    public T2 Months { get; }
    public T3 Streak { get; }
    public T4 Tier { get; }
    public T5 Message { get; }
}

/// <summary>The template values of a gifted subscription.</summary>
public class TierAward<T1, T2, T3, T4>
{
    public TierAward(T1 user, T2 tier, T3 plan, T4 recipient)
    {
        User = user;
        Tier = tier;
        Plan = plan;
        Recipient = recipient;
    }

    public T1 User { get; }
    public T2 Tier { get; }
    public T3 Plan { get; }
    public T4 Recipient { get; }
}

/// <summary>The template values of a gift bomb.</summary>
public class DonorTier<T1, T2, T3, T4>
{
    public DonorTier(T1 user, T2 amount, T3 total, T4 tier)
    {
        User = user;
        Amount = amount;
        Total = total;
        Tier = tier;
    }

    public T1 User { get; }
    public T2 Amount { get; }
    public T3 Total { get; }
    public T4 Tier { get; }
}

/// <summary>The template values of a channel-point redemption.</summary>
public class CostedItem<T1, T2, T3, T4>
{
    public CostedItem(T1 amount, T2 user, T3 item, T4 message)
    {
        Amount = amount;
        User = user;
        Item = item;
        Message = message;
    }

    public T1 Amount { get; }
    public T2 User { get; }
    public T3 Item { get; }
    public T4 Message { get; }
}

/// <summary>The template values of a hype train start or level.</summary>
public class LevelPercent<T1, T2>
{
    public LevelPercent(T1 level, T2 percent)
    {
        Level = level;
        Percent = percent;
    }

    public T1 Level { get; }
    public T2 Percent { get; }
}

/// <summary>The template values of the end of a hype train.</summary>
public class LevelStats<T1, T2, T3>
{
    public LevelStats(T1 level, T2 contributors, T3 percent)
    {
        Level = level;
        Contributors = contributors;
        Percent = percent;
    }

    public T1 Level { get; }
    public T2 Contributors { get; }
    public T3 Percent { get; }
}

/// <summary>The template values of a goal contribution.</summary>
public class PledgeRecord<T1, T2, T3, T4, T5, T6>
{
    public PledgeRecord(T1 user, T2 amount, T3 type, T4 contributed, T5 goal, T6 percent)
    {
        User = user;
        Amount = amount;
        Type = type;
        Contributed = contributed;
        Goal = goal;
        Percent = percent;
    }

    public T1 User { get; }
    public T2 Amount { get; }
    public T3 Type { get; }
    public T4 Contributed { get; }
    public T5 Goal { get; }
    public T6 Percent { get; }
}

/// <summary>The template values of a finished goal.</summary>
public class CampaignRecord<T1, T2, T3>
{
    public CampaignRecord(T1 type, T2 amount, T3 contributed)
    {
        Type = type;
        Amount = amount;
        Contributed = contributed;
    }

    public T1 Type { get; }
    public T2 Amount { get; }
    public T3 Contributed { get; }
}
