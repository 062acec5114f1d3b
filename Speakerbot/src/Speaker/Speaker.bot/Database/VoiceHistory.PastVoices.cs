using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The past voices of one viewer, as the main window's viewer tab lists, counts and clears them (missing from the first
/// commit; written from those callers).
/// </summary>
public partial class VoiceHistory
{
    public List<VoiceEntry> GetPastVoicesFor(Viewer viewer)
    {
        return db.GetCollection<VoiceEntry>(PastVoicesCollection).Find(entry => entry.UserId == viewer.Id).OrderBy(entry => entry.Timestamp).ToList();
    }

    public int GetPastVoicesCountFor(Viewer viewer)
    {
        return db.GetCollection<VoiceEntry>(PastVoicesCollection).Count(entry => entry.UserId == viewer.Id);
    }

    public void ClearPastVoicesFor(Viewer viewer)
    {
        db.GetCollection<VoiceEntry>(PastVoicesCollection).DeleteMany(entry => entry.UserId == viewer.Id);
    }
}
