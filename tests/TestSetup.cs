using NUnit.Framework;

/// <summary>
/// Registers the game's scenes once for the whole test run, as the start does.
/// </summary>
[SetUpFixture]
public class TestSetup
{
    [OneTimeSetUp]
    public void RegisterScenes()
    {
        GameStart.RegisterScenes();
    }
}

// The match test classes import this namespace; none of their names come from it.
namespace Stores { }
