/*
 * Shows a message's Markdown as HTML in a resizable tool window that stays off the taskbar. The
 * constructor docks an embedded WebBrowser to fill the window. RenderDocument converts the
 * Markdown with Markdig's advanced extensions and wraps it in an HTML page. The page's head holds
 * a style block taken from a resource string. The page goes into the browser, and the form is then
 * shown as a dialog owned by the caller's form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Markdig;

internal class MarkdownPreviewForm : Form
{
    private WebBrowser _webBrowser = new();

    public MarkdownPreviewForm()
    {
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        ShowInTaskbar   = false;
        StartPosition   = FormStartPosition.CenterParent;

        Width  = 800;
        Height = 450;

        _webBrowser.Dock = DockStyle.Fill;

        Controls.Add(_webBrowser);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenderDocument(Form parent, MessageCommand message)
    {
        Text = $"{message.GetVersion()} Message Log";

        var htmlHeader = @$"
<style type=""text/css"">{LocalizedResources.StringResource}</style>";

        // A new pipeline is built on every call.
        var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

        var html = Markdown.ToHtml(message.GetMarkdown(), pipeline);

        var sb = new System.Text.StringBuilder();
        sb.AppendLine(@"<html>");
        sb.AppendLine("<head>");
        sb.Append(htmlHeader);
        sb.AppendLine("</head>");
        sb.AppendLine("<body>");
        sb.Append(html);
        sb.AppendLine("</body>");
        sb.AppendLine("</html>");
        var htmlComboBody = sb.ToString();
        _webBrowser.DocumentText = htmlComboBody;

        Owner = parent;

        // ShowDialog blocks, so RenderDocument returns only after the user closes the window.
        ShowDialog(parent);
    }
}
