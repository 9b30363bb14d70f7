/*
 * Seeds saved screen and language settings plus one English UI string, runs the boot once, then
 * checks that the settings took effect, that a translation template was written and which scene is
 * active.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using Xunit;

// The boot from the first scene to the main menu, in a fresh data folder.
public class BootTests : WorldTest
{
    [Fact]
    public void BootAppliesSavedSettingsExportsTemplatesAndLoadsMainMenu()
    {
        // These are stored before Boot.Run, which the assertions below expect to read them back.
        PlayerPrefs.SetInt("SCREEN_WIDTH", 1600);
        PlayerPrefs.SetInt("SCREEN_HEIGHT", 900);
        PlayerPrefs.SetInt("FULLSCREEN", 0);
        PlayerPrefs.SetString("LANGUAGE", "de");
        StringTable table = ScriptableObject.CreateInstance<StringTable>();
        table.LocaleIdentifier = "en";
        LocalizationSettings.StringDatabase.RegisterTable(table, "UI");
        // The comma in this value is what makes the exported CSV row quote it.
        table.AddEntry("START", "Start, now");

        Assert.True(Boot.Run(1000));

        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
        Assert.False(Screen.fullScreen);
        Assert.Equal("de", LocalizationSettings.SelectedLocale.Identifier.Code);
        string[] csv = File.ReadAllLines(Application.dataPath + "/CustomTranslationTemplate/UI.csv");
        // The template holds a header, then one row as id, key and string, for example "Start,
        // now" written as "\"Start, now\"".
        Assert.Equal(new[] { "ID,Key,String", table.SharedData.GetId("START") + ",START,\"Start, now\"" }, csv);
        Assert.Equal(Boot.MainMenuScene, SceneManager.GetActiveScene().name);
    }
}
