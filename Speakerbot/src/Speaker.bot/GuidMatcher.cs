/*
 * Tests whether a profile snapshot carries the same Id as the stored viewer.
 */
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed class GuidMatcher
    {
        public Viewer Target;

        internal bool IsSameId(ProfileSnapshot profile)
        {
            return Target._TMHlSTBfSeWe7G6gRddbBEH5IVH == profile.Id;
        }
    }
}
