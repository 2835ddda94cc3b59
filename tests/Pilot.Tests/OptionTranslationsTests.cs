using Pilot.Logic;
using Xunit;

namespace Pilot.Tests;

public class OptionTranslationsTests
{
    [Fact]
    public void CommentTokensAreTranslatedOnlyWithoutAnExplicitOption()
    {
        Assert.Contains("Bagaje", OptionTranslations.ProcessComments("Bloc A [lge]", null));
        Assert.Contains("[lge]", OptionTranslations.ProcessComments("Bloc A [lge]", "Luggage"));
    }
}
