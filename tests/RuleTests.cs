/*
 * Uses xUnit facts to check the messages a Device shows when no master is found, and the
 * phone-number and elapsed-time formatting rules.
 */
using Xunit;

namespace BrareVia.Tests;

public class NoMasterTests
{
    [Fact]
    public void SaysWhenNoMasterIsFound()
    {
        using var device = new Device();
        Assert.Contains("label lblMaster: No BrareVia Master found on local network", device.Screen);
        // Tapping cmdLogin is expected to return text that includes the alert.
        Assert.Contains("alert: BrareVia: An BrareVia Master could not be found on the local network", device.Do("tap cmdLogin"));
    }
}

public class RuleTests
{
    [Fact]
    public void FormatsPhoneNumbersByLength()
    {
        // The expected results are chosen by digit count after separators are stripped: 7 and 10
        // digits get dashes and brackets, 11 gets a leading 1, 5 stays bare, and null gives empty.
        Assert.Equal("555-9876", GlobalClass.FormatPhoneNumber("555 9876"));
        Assert.Equal("(555) 123-4567", GlobalClass.FormatPhoneNumber("555.123.4567"));
        Assert.Equal("1 (555) 222-3333", GlobalClass.FormatPhoneNumber("15552223333"));
        Assert.Equal("12345", GlobalClass.FormatPhoneNumber("12-345"));
        Assert.Equal("", GlobalClass.FormatPhoneNumber(null));
    }

    [Fact]
    public void GivesTheTimeSinceACallInSteps()
    {
        // Subtracts the span from now, formats the result as timestamp text for CallViewModel, and
        // reads back DisplayTime.
        string Since(TimeSpan span) => new CallViewModel((DateTime.Now - span).ToString("yyyy-MM-dd HH:mm:ss.fff")).DisplayTime;
        // One second is expected to use the singular word.
        Assert.Equal("1 second ago", Since(TimeSpan.FromSeconds(1)));
        Assert.Equal("30 seconds ago", Since(TimeSpan.FromSeconds(30)));
        Assert.Equal("5 minutes ago", Since(TimeSpan.FromMinutes(5)));
        Assert.Equal("3 hours ago", Since(TimeSpan.FromHours(3)));
    }
}
