using System.IO;
using Xunit;

public class OptionsLauncherTests
{
    static string Launch(params string[] args)
    {
        string dir = Programs.NewFolder();
        File.Copy(Path.Combine(Programs.Dir, "Options.exe"), Path.Combine(dir, "Options.exe"));
        Programs.Run("TVToolsOptions.exe", dir, args);
        string record = Path.Combine(dir, "options-args.txt");
        return File.Exists(record) ? File.ReadAllText(record).Trim() : null;
    }

    [Fact]
    public void StartsOptionsWithTheTabIndex()
    {
        Assert.Equal("Options.exe started with [3]", Launch("3"));
    }

    [Fact]
    public void TabZeroOrNoArgumentPassesNothing()
    {
        Assert.Equal("Options.exe started with []", Launch("0"));
        Assert.Equal("Options.exe started with []", Launch());
    }

    [Fact]
    public void NonNumericArgumentLaunchesNothing()
    {
        Assert.Null(Launch("abc"));
    }
}
