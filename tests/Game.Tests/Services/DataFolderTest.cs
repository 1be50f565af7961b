using System;
using System.IO;

/// <summary>
/// Gives each test its own empty data folder (GAME_DATA), then removes it and puts the old GAME_DATA back.
/// </summary>
public abstract class DataFolderTest : IDisposable
{
    private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    private readonly string m_oldDataFolder = Environment.GetEnvironmentVariable("GAME_DATA");

    protected DataFolderTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA", m_dataFolder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DATA", m_oldDataFolder);
        if (Directory.Exists(m_dataFolder))
        {
            Directory.Delete(m_dataFolder, true);
        }
    }
}
