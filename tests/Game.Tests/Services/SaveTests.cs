/*
 * Tests the save file badass.sav through SaveMgr and GameSave, with each test starting from its
 * own empty GAME_DATA folder. A file written by SaveMgr loads into GameSave, a file with another
 * SaveVersion is wiped, and a missing file leaves in-memory values as they are.
 */
using System.IO;
using GartaNix;
using UnityEngine;
using Xunit;

public class SaveTests : DataFolderTest
{
    private string SavePath { get { return Path.Combine(Application.persistentDataPath, "badass.sav"); } }

    [Fact]
    public void GameSaveValuesAreReadBackFromTheFile()
    {
        // The keys and values GameSave.Save writes; Save itself needs every manager's database tables.
        SaveMgr.Instance.ClearSaveFile();
        SaveMgr.Instance.SaveInt("SaveVersion", 38);
        SaveMgr.Instance.SaveInt("MedalAmount", 4321);
        SaveMgr.Instance.SaveInt("BoosterHelicopter", 2);
        SaveMgr.Instance.SaveString("UnlockedCharacter", "BBBFire,Yaya");
        Assert.Equal((int)ErrorCode.NO_ERROR, SaveMgr.Instance.SaveGame());

        // Clearing memory after SaveGame means the asserts below can only pass if LoadSave reads
        // the values back from the file.
        SaveMgr.Instance.ClearSaveFile();
        GameSave.Instance.LoadSave();
        GameSave.Instance.Init();

        Assert.Contains("MedalAmount=4321", File.ReadAllText(SavePath));
        Assert.Equal(4321, GameSave.Instance.MedalAmount);
        Assert.Equal(2, GameSave.Instance.BoosterHelicopterAmount);
        Assert.Equal(new[] { "BBBFire", "Yaya" }, GameSave.Instance.UnlockedCharacter);
    }

    [Fact]
    public void SaveOfAnotherVersionIsWiped()
    {
        // Version 37 differs from the 38 the game writes, so LoadSave drops every value:
        // MedalAmount reads -1 and the file is rewritten holding only SaveVersion=38.
        File.WriteAllText(SavePath, "SaveVersion=37;MedalAmount=999");

        GameSave.Instance.LoadSave();

        Assert.Equal(-1, SaveMgr.Instance.GetInt("MedalAmount"));
        Assert.Equal("SaveVersion=38", File.ReadAllText(SavePath));
    }

    [Fact]
    public void MissingSaveKeepsTheValuesInMemory()
    {
        SaveMgr.Instance.SaveInt("MedalAmount", 7);

        // The fresh folder has no save, so LoadGame reports FILE_NOT_FOUND and the 7 set in memory
        // survives.
        Assert.Equal((int)ErrorCode.FILE_NOT_FOUND, SaveMgr.Instance.LoadGame());
        Assert.Equal(7, SaveMgr.Instance.GetInt("MedalAmount"));
        Assert.Equal(string.Empty, LoopWrapper.Instance.LoadFileUnSafe("badass.sav"));
    }
}
