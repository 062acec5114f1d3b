using Xunit;

public class TemplateFormatterTests
{
    [Fact]
    public void TokensAreFilledFromPropertiesAndThePrefixShowsOnlyBeforeAValue()
    {
        var args = new { User = "Alice", Amount = 5, Message = "" };

        Assert.Equal("Alice cheered 5 bits",
            TemplateFormatter.Format("%user% cheered %amount% bits%message: and says %", args));
        Assert.Equal("Alice cheered 5: hi",
            TemplateFormatter.Format("%USER% cheered %amount%%message:: %", new { User = "Alice", Amount = 5, Message = "hi" }));
    }

    [Fact]
    public void UnknownTokensAreDroppedAndLonePercentSignsStay()
    {
        Assert.Equal(" left 100%", TemplateFormatter.Format("%nobody% left 100%", new { User = "x" }));
    }

    [Fact]
    public void BuiltInNewlineTokenIsFilled()
    {
        Assert.Equal("a" + System.Environment.NewLine + "b", TemplateFormatter.Format("a%newline%b"));
    }
}
