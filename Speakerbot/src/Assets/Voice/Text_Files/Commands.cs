/*
 * Gathers samples from each non-null outbox message that TryGetSamples accepts for b and appends
 * one ViewerSnapshot per sample not already in the caller's list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public partial class SpeechEventHandler
{
    private void CollectMatchingViewers(string b, List<ViewerSummary> x)
    {
        var y = Stopwatch.StartNew(); // for stopping time

        foreach (var message in outbox)
        {
            if (message == null)
                continue;

            // Messages where TryGetSamples fails add nothing, and samples is only read on success.
            if (!TryGetSamples(message, b, out var samples))
                continue;

            foreach (var sample in samples)
            {
                // Each entry's Sample is compared with the raw sample across all of x, including
                // entries the caller passed in, so repeats within or across messages are skipped.
                var sampleAlreadyExists = x.FirstOrDefault(_ => _.Sample == sample) != null;
                if (sampleAlreadyExists) continue;

                var samplefs = new ViewerSnapshot(
                    GetSample(sample),
                    GetCompare(sample),
                    GetSampleFormatted(sample),
                    GetStringForComparison(sample),
                    GetIndex(sample));

                // The caller's list is changed in place and nothing is returned.
                x.Add(samplefs);
            }
        }
        y.Stop();
    }
}

public partial class SpeechEventHandler
{
    private void OnUserJoined(object sender, string userName)
    {
    }

    private void OnUserLeft(object sender, string userName)
    {
    }
}
