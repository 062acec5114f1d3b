/// <summary>
/// Both DescribeTarget and ToString return the inherited Target's ToString text.
/// </summary>
public class TargetDisplay : ReportBase
{
    public override string ToString()
    {
        return DescribeTarget();
    }

    public string DescribeTarget()
    {
        return Target.ToString();
    }
}
