/// <summary>
/// Shows an entry's Markdown as an HTML page in a modal tool window. The constructor fills the form
/// with a browser control. RenderMarkdown titles the window with the entry's version and converts
/// the Markdown through a Markdig pipeline with the advanced extensions. It then wraps the result
/// with the stylesheet resource and fixed markup, loads the page into the browser and blocks in
/// ShowDialog until the window closes.
/// </summary>
internal class MarkdownViewerForm : System.Windows.Forms.Form {
    private System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser();
    public MarkdownViewerForm() {
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Width = 800;
        Height = 450;
        browser.Dock = System.Windows.Forms.DockStyle.Fill;
        Controls.Add(browser);
    }
    protected override void OnLoad(System.EventArgs e) {
        base.OnLoad(e);
    }
    public void RenderMarkdown(System.Windows.Forms.Form owner, ActionEntry entry) {
        Text = string.Format(Module.p<string>(-467814532), entry.GetVersion());
        // The stylesheet resource sits between two fixed strings and is appended whole, ahead of
        // the converted body.
        string style = Module.t<string>(-761419593) + AppResources.MarkdownStyle + Module.s<string>(-217105402);
        Markdig.MarkdownPipeline pipeline = Markdig.MarkdownExtensions.UseAdvancedExtensions(new Markdig.MarkdownPipelineBuilder()).Build();
        // Passing null supplies no parser context, so only the pipeline's extensions shape the
        // output.
        string html = Markdig.Markdown.ToHtml(entry.GetMarkdown(), pipeline, null);
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendLine(Module.r<string>(1637760464));
        builder.AppendLine(Module.p<string>(-316067537));
        builder.Append(style);
        builder.AppendLine(Module.t<string>(1643778120));
        builder.AppendLine(Module.t<string>(177450927));
        builder.Append(html);
        builder.AppendLine(Module.r<string>(1244736789));
        builder.AppendLine(Module.q<string>(-1837648357));
        // The page is assigned before ShowDialog because that call does not return until the
        // dialog is closed.
        browser.DocumentText = builder.ToString();
        // Setting Owner lets CenterParent place the window over the calling form.
        Owner = owner;
        ShowDialog(owner);
    }
}
