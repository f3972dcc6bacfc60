using System.Runtime.CompilerServices;
using Zentatec;

namespace Program.Tests;

/// <summary>App's version parsing for the start's update check, in-process on an unconstructed App.</summary>
public class AppVersionTests
{
    // A one-part version is refused like a two-part one, not read past its end.
    [Fact]
    public void NormalizeVersionRefusesOnePart()
    {
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));

        Assert.Throws<ArgumentException>(() => app.NormalizeVersion("3"));
    }
}
