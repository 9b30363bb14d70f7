/*
 * Builds string tables, CSV translation files and settings assets in a test world, then checks how
 * localized text reaches the player. The areas covered are CSV rows patched into the custom
 * locale's tables, TextManager and GameText filling in variables, the options window switching
 * locale and fonts, and sorting names under Chinese. The abstract base class holds the shared
 * helpers, and each derived class arranges its data through them before calling the code under
 * test. Order matters in the tests: each one writes its translation file and installs the patcher
 * before its first lookup of a custom table, and registers tables before any LocalizedString
 * resolves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>What the text tests share: string tables, the player's translation files, the settings asset.</summary>
public abstract class TextTest : WorldTest
{
    /// <summary>Registers a table of a collection for a locale, with key/value pairs.</summary>
    protected static StringTable Table(string collection, string code, params string[] keyValues)
    {
        // StringTable is a ScriptableObject, so it is created through CreateInstance. Its locale
        // is set before registering so that the table is filed under that locale in the
        // collection.
        StringTable table = ScriptableObject.CreateInstance<StringTable>();
        table.LocaleIdentifier = code;
        LocalizationSettings.StringDatabase.RegisterTable(table, collection);
        // keyValues is read in pairs, key at the even index and value right after it. For example
        // ("START", "Start") adds one entry, so the count must be even, or the last key reads past
        // the end of the array and throws.
        for (int i = 0; i < keyValues.Length; i += 2)
        {
            table.AddEntry(keyValues[i], keyValues[i + 1]);
        }
        return table;
    }

    /// <summary>A smart entry, as the game's tables mark strings with placeholders.</summary>
    protected static void SmartEntry(StringTable table, string key, string value)
    {
        // AddEntry returns the new entry. Its IsSmart flag makes the Localization package format
        // the value as a Smart String, so placeholders such as {GOLD} are filled from arguments
        // instead of being shown literally.
        table.AddEntry(key, value).IsSmart = true;
    }

    /// <summary>The player's translation file for a table collection.</summary>
    protected static void WriteTranslation(string collection, string csv)
    {
        // The file is named after the collection, so "UI" gives CustomTranslation/UI.csv. The
        // folder is created first because File.WriteAllText creates no directories, and an
        // existing file with that name is overwritten.
        string folder = Application.dataPath + "/CustomTranslation";
        Directory.CreateDirectory(folder);
        File.WriteAllText(folder + "/" + collection + ".csv", csv);
    }

    /// <summary>The patcher registered as the first scene's Start registers it.</summary>
    protected static void UsePatcher()
    {
        // The string database passes each table it loads through its TablePostprocessor, which
        // lets tests that skip Boot.Run still get CSV rows into the custom locale's tables.
        LocalizationSettings.StringDatabase.TablePostprocessor = new CustomTablePatcher();
    }

    protected static Locale Locale(string code) => LocalizationSettings.AvailableLocales.GetLocale(code);

    protected static string Text(string collection, string key, string code = null)
    {
        // Without a code, the string resolves in the selected locale. With one, LocaleOverride
        // forces that locale for this lookup only and leaves SelectedLocale unchanged.
        LocalizedString localizedString = new LocalizedString(collection, key);
        if (code != null)
        {
            localizedString.LocaleOverride = Locale(code);
        }
        return localizedString.GetLocalizedString();
    }

    /// <summary>The GlobalVariableTable asset in Resources, with the supported language codes.</summary>
    protected static GlobalVariableTable Settings(params string[] codes)
    {
        // The asset is registered under its type name, so anything that loads GlobalVariableTable
        // as a resource receives this instance with exactly the codes passed.
        GlobalVariableTable settings = ScriptableObject.CreateInstance<GlobalVariableTable>();
        settings.SupportedLanguageCodes.AddRange(codes);
        Player.RegisterResource(nameof(GlobalVariableTable), settings);
        return settings;
    }

    protected static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale instead of its world
        // transform.
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }
}

/// <summary>The player's translation: CSV files in CustomTranslation/ patched into the "custom" locale's tables.</summary>
public class TextCustomTranslationTests : TextTest
{
    [Fact]
    public void TranslationIsShownWhenTheCustomLanguageIsSaved()
    {
        // The English table supplies the shared id of START, which the CSV's ID column repeats.
        StringTable english = Table("UI", "en", "START", "Start");
        WriteTranslation("UI", "ID,Key,String\n" + english.SharedData.GetId("START") + ",START,Los geht's\n");
        // The saved choice of the custom language is expected to survive boot because a CSV exists
        // for it.
        PlayerPrefs.SetString("LANGUAGE", "custom");

        Assert.True(Boot.Run(1000));

        Assert.Contains("custom", GlobalVariableTable.GetInstance().SupportedLanguageCodes);
        Assert.Equal("custom", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("Los geht's", Text("UI", "START"));
    }

    [Fact]
    public void SavedCustomLanguageIsNotSelectedWithoutACsvFile()
    {
        // The folder exists and holds a file, but no .csv file, so the saved custom choice is
        // expected to be dropped: custom is left out of the supported codes and another locale is
        // selected.
        Directory.CreateDirectory(Application.dataPath + "/CustomTranslation");
        File.WriteAllText(Application.dataPath + "/CustomTranslation/notes.txt", "UI.csv goes here");
        PlayerPrefs.SetString("LANGUAGE", "custom");

        Assert.True(Boot.Run(1000));

        Assert.DoesNotContain("custom", GlobalVariableTable.GetInstance().SupportedLanguageCodes);
        Assert.NotEqual("custom", LocalizationSettings.SelectedLocale.Identifier.Code);
    }

    [Fact]
    public void CsvFieldsMayHoldQuotedCommasAndLineBreaksAndAreTrimmed()
    {
        // Each row covers one parser case: a quoted field keeps its comma, another keeps its line
        // break, unquoted cells are trimmed on both sides, a two-cell row adds nothing, and the
        // row after it still loads.
        WriteTranslation("UI",
            "ID,Key,String\n" +
            "1,GREETING,\"Hello, traveller\"\n" +
            "2,LETTER,\"Dear guild,\nwe need help.\"\n" +
            "3,  PADDED  ,  spaced out  \n" +
            "4,SHORT\n" +
            "5,AFTER,still read\n");
        UsePatcher();

        Assert.Equal("Hello, traveller", Text("UI", "GREETING", "custom"));
        Assert.Equal("Dear guild,\nwe need help.", Text("UI", "LETTER", "custom"));
        Assert.Equal("spaced out", Text("UI", "PADDED", "custom"));
        Assert.Equal("still read", Text("UI", "AFTER", "custom"));
        StringTable custom = LocalizationSettings.StringDatabase.GetTable("UI", Locale("custom"));
        Assert.Null(custom.GetEntry("SHORT"));
        // The header row must not become an entry of its own.
        Assert.Null(custom.GetEntry("Key"));
    }

    [Fact]
    public void RowsMatchByKeyNotIdAndOnlyTheCustomLocaleIsPatched()
    {
        StringTable english = Table("UI", "en", "START", "Start");
        // A custom UI table already exists here, so the patch has to update its START entry rather
        // than create the table.
        Table("UI", "custom", "START", "Start");
        long startId = english.SharedData.GetId("START");
        // START's row carries an ID off by 100, and NEW_KEY's row carries START's real id. If rows
        // matched by id, Neu would replace Start; the expected results show matching by the Key
        // column instead.
        WriteTranslation("UI", "ID,Key,String\n" + (startId + 100) + ",START,Anfangen\n" + startId + ",NEW_KEY,Neu\n");
        UsePatcher();

        Assert.Equal("Anfangen", Text("UI", "START", "custom"));
        Assert.Equal("Neu", Text("UI", "NEW_KEY", "custom"));
        // English still reads Start, so only the custom locale's table was changed.
        Assert.Equal("Start", Text("UI", "START", "en"));
    }

    [Fact]
    public void TranslatedPlaceholdersAreFilledWithTheGameVariables()
    {
        // REWARD contains braces and PLAIN does not; only the braced row is expected to be marked
        // smart.
        WriteTranslation("Quests", "ID,Key,String\n1,REWARD,{CHARACTER1} bringt {GOLD} Gold.\n2,PLAIN,Nur Text\n");
        UsePatcher();
        LocalizationSettings.SelectedLocale = Locale("custom");

        // The replacers are named #CHARACTER1 and #GOLD while the CSV uses {CHARACTER1} and
        // {GOLD}. The expected text shows each # name filling its braced placeholder, with 50
        // written as 50.
        string text = UtilityClass.GetLocalizedStringTextWithVariables(new LocalizedString("Quests", "REWARD"),
            new List<VariableReplacer> { new VariableReplacer("#CHARACTER1", "Aria"), new VariableReplacer("#GOLD", 50) });

        Assert.Equal("Aria bringt 50 Gold.", text);
        StringTable custom = LocalizationSettings.StringDatabase.GetTable("Quests", Locale("custom"));
        Assert.True(custom.GetEntry("REWARD").IsSmart);
        Assert.False(custom.GetEntry("PLAIN").IsSmart);
    }

    [Fact]
    public void RowWithoutAKeyIsSkippedAndLaterRowsStillLoad()
    {
        // The second row's key is only spaces, which is empty after trimming. That row is expected
        // to be skipped without stopping the third.
        WriteTranslation("UI", "ID,Key,String\n1,START,Anfangen\n2,   ,verwaist\n3,QUIT,Beenden\n");
        UsePatcher();

        Assert.Equal("Anfangen", Text("UI", "START", "custom"));
        Assert.Equal("Beenden", Text("UI", "QUIT", "custom"));
    }

    [Fact]
    public void RowWithAnEmptyIdCellIsStillReadByItsKey()
    {
        // The ID cell is empty, and because rows match by key the row still loads.
        WriteTranslation("UI", "ID,Key,String\n,START,Anfangen\n");
        UsePatcher();

        Assert.Equal("Anfangen", Text("UI", "START", "custom"));
    }
}

/// <summary>TextManager, GameText and the localized-text helpers: texts with their variables filled in.</summary>
public class TextManagerTests : TextTest
{
    static TextManager Manager(params GameText[] texts)
    {
        // The texts are added in the order passed, which matters because the first text with a
        // matching ID is the one used.
        TextManager textManager = new GameObject("TextManager").AddComponent<TextManager>();
        textManager.AllTexts.AddRange(texts);
        return textManager;
    }

    static GameText MakeGameText(string id, string key, string text)
    {
        // ID is what GetTextByID searches for, and Text is the fallback written with # variables.
        // TextKey stays unset when key is null, so such a text has no localized entry.
        GameText gameText = ScriptableObject.CreateInstance<GameText>();
        gameText.ID = id;
        gameText.Text = text;
        if (key != null)
        {
            gameText.TextKey = new LocalizedString("Texts", key);
        }
        return gameText;
    }

    [Fact]
    public void TextByIdFillsVariablesIntoTheLocalizedText()
    {
        // The en entry is smart, so {CHARACTER1} and {GOLD} are filled; the GameText's # text only
        // serves as the fallback.
        SmartEntry(Table("Texts", "en"), "QUEST_RETURN", "{CHARACTER1} returns with {GOLD} gold.");
        TextManager textManager = Manager(MakeGameText("QUEST_RETURN", "QUEST_RETURN", "#CHARACTER1 returns with #GOLD gold."));

        string text = textManager.GetTextByID("QUEST_RETURN", new List<VariableReplacer> { new VariableReplacer("#CHARACTER1", "Aria"), new VariableReplacer("#GOLD", 120) });

        Assert.Equal("Aria returns with 120 gold.", text);
    }

    [Fact]
    public void TraitDescriptionUsesTheNameAndPronounsOfTheCharacter()
    {
        StringTable table = Table("Texts", "en", "ADVENTURER", "The adventurer");
        // choose(0|1) picks her for 0 and his for 1. The expected outputs show that no character
        // gives the adventurer text with her, and Bram, MALE, gives his name with his. Each
        // description ends with a line break.
        SmartEntry(table, "BRAVE", "{CHARACTER1} trusts {GENDER1:choose(0|1):her|his} blade.");
        TextManager textManager = Manager();
        textManager.Adventurer = new LocalizedString("Texts", "ADVENTURER");
        Trait trait = ScriptableObject.CreateInstance<Trait>();
        trait.DescriptionKey = new LocalizedString("Texts", "BRAVE");
        Character bram = ScriptableObject.CreateInstance<Character>();
        bram.Name = "Bram";
        bram.Gender = Character.Genders.MALE;

        Assert.Equal("The adventurer trusts her blade.\n", trait.GetDescription(textManager, null));
        Assert.Equal("Bram trusts his blade.\n", trait.GetDescription(textManager, bram));
    }

    [Fact]
    public void TextByIdShowsTheIdWhenNoTextHasItAndTheFirstOfTwoWins()
    {
        // Both texts have the ID NOT. The first, "not", is expected back capitalised as "Not", and
        // an unknown ID comes back unchanged.
        TextManager textManager = Manager(MakeGameText("NOT", null, "not"), MakeGameText("NOT", null, "never"));

        Assert.Equal("Not", textManager.GetTextByID("NOT"));
        Assert.Equal("NO_SUCH_TEXT", textManager.GetTextByID("NO_SUCH_TEXT"));
    }

    [Fact]
    public void UntranslatedTextFallsBackToTheGameTextWithItsVariables()
    {
        // The CSV lacks HIRED, so the GameText's own text is used. Every #NAME becomes Aria and
        // each sentence start is raised, turning "the guild hires #NAME. welcome, #NAME!" into
        // "The guild hires Aria. Welcome, Aria!".
        WriteTranslation("Texts", "ID,Key,String\n1,OTHER,Etwas\n");
        UsePatcher();
        LocalizationSettings.SelectedLocale = Locale("custom");
        TextManager textManager = Manager(MakeGameText("HIRED", "HIRED", "the guild hires #NAME. welcome, #NAME!"));

        string text = textManager.GetTextByID("HIRED", new List<VariableReplacer> { new VariableReplacer("#NAME", "Aria") });

        Assert.Equal("The guild hires Aria. Welcome, Aria!", text);
    }

    [Fact]
    public void TranslationNamingAnUnknownVariableFallsBackToTheGameText()
    {
        // The translation names {NAME}, but the only replacer is #CHARACTER1. The result expected
        // is the English GameText text with #CHARACTER1 filled in.
        WriteTranslation("Texts", "ID,Key,String\n1,HIRED,{NAME} tritt der Gilde bei.\n");
        UsePatcher();
        LocalizationSettings.SelectedLocale = Locale("custom");
        TextManager textManager = Manager(MakeGameText("HIRED", "HIRED", "#CHARACTER1 joins the guild."));

        string text = textManager.GetTextByID("HIRED", new List<VariableReplacer> { new VariableReplacer("#CHARACTER1", "Aria") });

        Assert.Equal("Aria joins the guild.", text);
    }

    [Fact]
    public void ReusedTextTakesTheNewValuesOfItsVariables()
    {
        SmartEntry(Table("Texts", "en"), "STAT_BUFF", "{BUFF} {STAT} for {DURATION}");
        TextManager textManager = Manager();
        textManager.StatBuffStatusEffectBuffLine = new LocalizedString("Texts", "STAT_BUFF");

        // The same LocalizedString is formatted twice; the second result must not keep +2 Strength
        // from the first call.
        Assert.Equal("+2 Strength for 3 turns", textManager.GetStatBuffEffectDescription("+2", "Strength", "3 turns"));
        Assert.Equal("-1 Wisdom for 1 turn", textManager.GetStatBuffEffectDescription("-1", "Wisdom", "1 turn"));
    }

    [Fact]
    public void GameTextStructPicksItsLanguageReplacesVariablesAndCapitalisesSentences()
    {
        // Text begins with a space and a line break. Capitalising is expected to skip that
        // whitespace and keep it, raising "you" and "they" after the full stop. GERMAN picks
        // GermanText, and with CaseInsensitive set only the variables are replaced.
        GameText.GameTextStruct text = new GameText.GameTextStruct { Text = " \nyou found #COUNT #ITEM. they glow.", GermanText = "du findest #COUNT #ITEM." };
        List<VariableReplacer> replacers = new List<VariableReplacer> { new VariableReplacer("#ITEM", "swords"), new VariableReplacer("#COUNT", 3) };

        Assert.Equal(" \nYou found 3 swords. They glow.", text.GetText(UtilityClass.Languages.ENGLISH, replacers));
        Assert.Equal("Du findest 3 swords.", text.GetText(UtilityClass.Languages.GERMAN, replacers));
        text.CaseInsensitive = true;
        Assert.Equal(" \nyou found 3 swords. they glow.", text.GetText(UtilityClass.Languages.ENGLISH, replacers));
    }

    [Fact]
    public void ChineseTextsUseFullWidthPunctuation()
    {
        // Under zh the separator and parentheses are full-width, and switching back to en restores
        // comma-space and ASCII parentheses. This shows that each call reads the selected locale.
        LocalizationSettings.SelectedLocale = Locale("zh");
        Assert.Equal("、", UtilityClass.GetEnumerationSeperator());
        Assert.Equal("（", UtilityClass.GetLocalizedLeftParenthese());
        Assert.Equal("）", UtilityClass.GetLocalizedRightParenthese());

        LocalizationSettings.SelectedLocale = Locale("en");
        Assert.Equal(", ", UtilityClass.GetEnumerationSeperator());
        Assert.Equal("(", UtilityClass.GetLocalizedLeftParenthese());
        Assert.Equal(")", UtilityClass.GetLocalizedRightParenthese());
    }
}

/// <summary>The language choice in the options window: locale, fonts and the localized dropdowns.</summary>
public class TextLanguageOptionsTests : TextTest
{
    /// <summary>
    /// Fonts fills these fields; the Chinese test checks their lookups and the static font's
    /// fallback order after switching language.
    /// </summary>
    TMP_FontAsset m_Latin, m_Hanzi, m_Static;

    /// <summary>The options window with its language dropdown and one more localized dropdown, opened.</summary>
    OptionsMenuUI OpenOptions(out TMP_Dropdown language, out TMP_Dropdown speed)
    {
        // en gives every option text, and zh gives only the speed texts that the Chinese test
        // reads.
        Table("UI", "en", "LANG_EN", "English", "LANG_DE", "Deutsch", "LANG_JA", "日本語", "LANG_ZH", "中文", "SPEED_SLOW", "Slow", "SPEED_FAST", "Fast");
        Table("UI", "zh", "SPEED_SLOW", "慢", "SPEED_FAST", "快");

        GameObject window = new GameObject("OptionsMenu");
        // The window is built inactive and only activated at the end, so its components' OnEnable
        // runs after all their references are assigned.
        window.SetActive(false);
        OptionsMenuUI options = window.AddComponent<OptionsMenuUI>();
        options.AcceptButton = Child<Button>(window, "AcceptButton");
        options.ControllerConfirmButto = Child<Image>(window, "ControllerConfirm");
        options.ControllerConfirmButtonText = Child<TextMeshProUGUI>(window, "ControllerConfirmText");

        language = Dropdown(window, "LanguageDropdown");
        DropDownLocalizedOptionsLanguage languageOptions = language.gameObject.AddComponent<DropDownLocalizedOptionsLanguage>();
        languageOptions.TMP_Dropdown = language;
        // The order en, de, ja, zh makes index 3 zh. CustomLanguage names the extra fifth entry,
        // index 4, offered when custom is supported.
        languageOptions.Options = new[] { "LANG_EN", "LANG_DE", "LANG_JA", "LANG_ZH" }.Select(key => new LocalizedString("UI", key)).ToList();
        languageOptions.CustomLanguage = new LocalizedString("UI", "LANG_CUSTOM");
        options.LanguageDropdown = language;
        // Setting language.value raises onValueChanged, which calls OnChangeLanguage with the new
        // index; this is the only way the tests change language.
        language.onValueChanged.AddListener(options.OnChangeLanguage);

        speed = Dropdown(window, "DialogueSpeedDropdown");
        DropDownLocalizedOptions speedOptions = speed.gameObject.AddComponent<DropDownLocalizedOptions>();
        speedOptions.TMP_Dropdown = speed;
        speedOptions.Options = new List<LocalizedString> { new LocalizedString("UI", "SPEED_SLOW"), new LocalizedString("UI", "SPEED_FAST") };
        // Both dropdowns are handed to the window, and the zh speed texts show they are expected
        // to be refreshed after a language change.
        options.DropDownLocalizedOptions = new List<DropDownLocalizedOptions> { languageOptions, speedOptions };

        window.SetActive(true);
        return options;
    }

    static TMP_Dropdown Dropdown(GameObject parent, string name)
    {
        TMP_Dropdown dropdown = Child<TMP_Dropdown>(parent, name);
        // captionText shows the chosen option, which the tests read to check the current choice.
        dropdown.captionText = Child<TextMeshProUGUI>(dropdown.gameObject, "Label");
        dropdown.itemText = Child<TextMeshProUGUI>(dropdown.gameObject, "ItemLabel");
        return dropdown;
    }

    /// <summary>A Latin font for en and de, a Chinese font, and the static font that falls back on them.</summary>
    void Fonts(GlobalVariableTable settings)
    {
        m_Latin = Font("Latin", 'A', 'b');
        m_Hanzi = Font("Hanzi", '慢', '快');
        m_Static = ScriptableObject.CreateInstance<TMP_FontAsset>();
        m_Static.fallbackFontAssetTable = new List<TMP_FontAsset> { m_Latin, m_Hanzi };
        settings.StaticFontAssets.Add(m_Static);
        // Each font's character table holds only the characters given. The Latin font serves en
        // and de, and zh gets the Chinese font; the static font falls back on Latin first.
        settings.AllFonts.Add(new GlobalVariableTable.LanguageFonts { LanguageCode = "en#de", FontAsset = m_Latin });
        settings.AllFonts.Add(new GlobalVariableTable.LanguageFonts { LanguageCode = "zh", FontAsset = m_Hanzi });
    }

    static TMP_FontAsset Font(string name, params char[] characters)
    {
        TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        font.characterTable = characters.Select(c => new TMP_Character { unicode = c }).ToList();
        return font;
    }

    /// <summary>True when the font's lookup finds each of the characters by its own code point.</summary>
    static bool Shows(TMP_FontAsset font, params char[] characters)
    {
        // characterLookupTable is keyed by code point, and a char converts to uint implicitly.
        // This tells whether the font's lookup has been filled with those characters.
        return characters.All(c => font.characterLookupTable.ContainsKey(c));
    }

    [Fact]
    public void ChoosingChineseSelectsItsLocaleFontAndOptionTexts()
    {
        Fonts(Settings("en", "de", "ja", "zh"));
        UtilityClass.UpdateFonts("en");
        OptionsMenuUI options = OpenOptions(out TMP_Dropdown language, out TMP_Dropdown speed);
        Assert.Equal(new[] { "English", "Deutsch", "日本語", "中文" }, language.options.Select(o => o.text));
        Assert.Equal("Slow", speed.captionText.text);
        // After UpdateFonts with en, the Chinese font's lookup is expected not to hold its
        // characters yet.
        Assert.False(Shows(m_Hanzi, '慢', '快'));

        // Index 3 is zh; setting it fires OnChangeLanguage.
        language.value = 3;

        Assert.Equal("zh", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(new[] { "慢", "快" }, speed.options.Select(o => o.text));
        Assert.Equal("慢", speed.captionText.text);
        Assert.True(Shows(m_Hanzi, '慢', '快'));
        // After the switch, only the Chinese font's lookup holds its characters, and that font
        // heads the static font's fallback list, so Chinese glyphs are found first.
        Assert.False(Shows(m_Latin, 'A', 'b'));
        Assert.Same(m_Hanzi, m_Static.fallbackFontAssetTable[0]);
        Assert.True(options.AcceptButton.interactable);
    }

    [Fact]
    public void TranslationIsOfferedUnderItsOwnNameAndCanBeChosen()
    {
        // custom is supported and the CSV names LANG_CUSTOM "Klingon", so a fifth option with that
        // name follows the four built-in ones.
        Settings("en", "de", "ja", "zh", "custom");
        WriteTranslation("UI", "ID,Key,String\n1,LANG_CUSTOM,Klingon\n2,START,Qapla'\n");
        UsePatcher();
        OpenOptions(out TMP_Dropdown language, out _);
        Assert.Equal(new[] { "English", "Deutsch", "日本語", "中文", "Klingon" }, language.options.Select(o => o.text));

        // Choosing index 4 selects custom, shows Klingon as the caption, and START then resolves
        // through the patched custom table.
        language.value = 4;

        Assert.Equal("custom", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("Klingon", language.captionText.text);
        Assert.Equal("Qapla'", Text("UI", "START"));
    }
}

/// <summary>Names sorted in the player's language; Chinese names by their pinyin.</summary>
public class TextNameSortingTests : TextTest
{
    [Fact]
    public void ChinesePartyNamesSortByPinyinAmongLatinNames()
    {
        LocalizationSettings.SelectedLocale = Locale("zh");
        AdventurerPartyFilter filter = new GameObject("PartyFilter").AddComponent<AdventurerPartyFilter>();
        // Sorting type 0 is the one expected to order parties by name.
        filter.SortingType = 0;
        List<AdventurerParty> parties = new[] { "张队", "Mia", "王队", "李队" }.Select(name => new AdventurerParty { Name = name }).ToList();

        List<AdventurerParty> sorted = filter.Sort(parties);

        // Under zh, Chinese names sort by pinyin among Latin names: 李 Li, 王 Wang and 张 Zhang give
        // the order Li, Mia, Wang, Zhang.
        Assert.Equal(new[] { "李队", "Mia", "王队", "张队" }, sorted.Select(p => p.Name));
    }
}
