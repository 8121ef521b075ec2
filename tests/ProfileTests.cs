/*
 * Checks that ProfileMgr saves, restores, deletes and wipes profile slots. Reload stands in for a
 * new run by destroying and recreating the singleton, so it reads PlayerPrefs again. Stored shows
 * the raw text of a slot by decoding its Base64 value from PlayerPrefs. The constructor and
 * Dispose both destroy the singleton around each test.
 */
using System;
using System.Text;
using OBDEZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ProfileTests : EngineTest, IDisposable
{
    // no manager is left over from another run, whatever the test did
    public ProfileTests() { NonBehaviourSingleton<ProfileMgr>.Destroy(); }

    void IDisposable.Dispose()
    {
        NonBehaviourSingleton<ProfileMgr>.Destroy();
        // Runs the harness's own cleanup after the manager is destroyed.
        Dispose();
    }

    // a new run of the game reads the prefs again
    static ProfileMgr Reload()
    {
        NonBehaviourSingleton<ProfileMgr>.Destroy();
        NonBehaviourSingleton<ProfileMgr>.Create();
        return ProfileMgr.Instance;
    }

    static string Stored(int idx)
    {
        // Slots are kept under GenKey(idx) as Base64 of UTF-8 JSON text.
        return Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString(ProfileMgr.GenKey(idx))));
    }

    [Fact]
    public void MainCtrlKeepsThreeSlotsAndEnablingOneIsStored()
    {
        var gs = Game.GlobalScript();
        EngineLoop.AddScene("Title", () => Game.Watcher(gs));
        SceneManager.LoadScene(0);
        Frames(1);

        var pm = ProfileMgr.Instance;
        // On a first run slot 0 is selected, and every slot is invalid and named Unnamed.
        Assert.True(pm.FirstTime);
        Assert.Equal(0, pm.CurrentDataIdx);
        for (int i = 0; i < ProfileMgr.S_MAXDATACNT; ++i)
        {
            Assert.False(pm.GetData(i).valid);
            Assert.Equal("Unnamed", pm.GetData(i).profName);
        }

        pm.EnableProfile(1);
        Assert.True(pm.GetData(1).valid);
        Assert.Contains("\"valid\":true", Stored(1));

        // Quitting drops the manager. The next load no longer counts as a first run and still
        // shows slot 1 as enabled.
        EngineLoop.Quit();
        Assert.Null(ProfileMgr.Instance);
        pm = Reload();
        Assert.False(pm.FirstTime);
        Assert.True(pm.GetData(1).valid);
        Assert.False(pm.GetData(0).valid);
    }

    [Fact]
    public void SavedSelectedSlotComesBackAndDeletingClearsIt()
    {
        var pm = Reload();
        var prof = pm.GetData(2);
        prof.profName = "Ann";
        pm.EnableProfile(2);    // an enabled slot starts over
        Assert.Equal("Unnamed", prof.profName);
        prof.profName = "Ann";
        prof.difficulty = SOUserProfile.EDifficulty.Hard;
        prof.dirty = true;
        pm.SelectData(2);
        // Saving clears the dirty flag in the stored text and records slot 2 as the default.
        pm.SaveData();
        Assert.Contains("\"dirty\":false", Stored(2));
        Assert.Equal(2, PlayerPrefs.GetInt(ProfileMgr.DefaultData));

        pm = Reload();
        // On reload the saved default slot is selected again, with its name and difficulty.
        Assert.Equal(2, pm.CurrentDataIdx);
        Assert.True(pm.CurrentData.valid);
        Assert.Equal("Ann", pm.CurrentData.profName);
        Assert.Equal(SOUserProfile.EDifficulty.Hard, pm.CurrentData.difficulty);

        pm.DeleteProfile(2);
        pm = Reload();
        Assert.False(pm.GetData(2).valid);
        Assert.Equal("Unnamed", pm.GetData(2).profName);
        Assert.Equal(SOUserProfile.EDifficulty.Hard, pm.GetData(2).difficulty);   // Clear keeps it
    }

    [Fact]
    public void OnlyAnOlderStoredFormatWipesThePrefs()
    {
        Reload().EnableProfile(0);
        // A stored version of 2, above the 1 written after a wipe, keeps the data.
        PlayerPrefs.SetInt(ProfileMgr.ProfileFormatVer, 2);
        var pm = Reload();
        Assert.True(pm.GetData(0).valid);
        Assert.False(pm.FirstTime);

        // Version 0 wipes every slot, and the default slot of 1 is ignored. The load counts as a
        // first run on slot 0 and stores version 1.
        PlayerPrefs.SetInt(ProfileMgr.ProfileFormatVer, 0);
        PlayerPrefs.SetInt(ProfileMgr.DefaultData, 1);
        pm = Reload();
        Assert.False(pm.GetData(0).valid);
        Assert.True(pm.FirstTime);
        Assert.Equal(0, pm.CurrentDataIdx);
        Assert.Equal(1, PlayerPrefs.GetInt(ProfileMgr.ProfileFormatVer));
    }
}
