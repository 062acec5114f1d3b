/*
 * Event arguments that carry a viewer count, either set directly or copied from a
 * ViewerCountMessage.
 */
using System;
using Newtonsoft.Json;

public class ViewerCountEventArgs : System.EventArgs
{
    [JsonProperty("viewers")]
    public int Viewers { get; set; }

    public ViewerCountEventArgs()
    {

    }

    public ViewerCountEventArgs(ViewerCountMessage r)
    {
        Viewers = r.Viewers;
    }
}
