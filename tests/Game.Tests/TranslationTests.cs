/*
 * Boots to the main menu and checks that translatable texts hold the English locale strings: the
 * menu scene's own, the options menu's, and an empty text for a key the file lacks. The second
 * test swaps in its own locale text before the first frame to show that malformed entries load
 * empty while the rest still load.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Texts translated from the shipped locale files as the game loads them at start.</summary>
public class TranslationTests
{
    /// <summary>The text the shipped file gives the key (entries are "§key###text").</summary>
    static string Shipped(string file, string key) =>
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Locales", "en", file + ".txt"))
            .Split('§').Select(e => e.Split("###")).First(e => e[0].Trim() == key)[1].Trim();

    [Fact]
    public void TextsHoldTheFilesTextAndAKeyNotInTheFileLeavesThemEmpty()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WTranslatable adventure = menu.menus.title.GetComponentsInChildren<WTranslatable>(true).First(t => t.stringKey == "menu_adventure");
        // Shipped reads the file itself, so "§menu_adventure###Adventure" becomes "Adventure"
        // after trimming.
        Assert.Equal(Shipped("MainMenu", "menu_adventure"), adventure.textField.text);   // the scene's strings

        TestGame.Click(menu.menus.title, "Options");
        WTranslatable title = WGame.game.stuff.optionsMenu.menus.misc.translatables.translatables[0];
        Assert.Equal(Shipped("Game", "opt_title"), title.textField.text);               // the language's own strings

        TestGame.Click(WGame.game.stuff.optionsMenu.menu, "Back");
        // Leaving and reopening Options makes the menu look its texts up again, so the changed key
        // takes effect.
        title.stringKey = "opt_no_such_key";
        TestGame.Click(menu.menus.title, "Options");
        Assert.Equal("", title.textField.text);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void AnEntryWithNoTextOrNoSeparatorLoadsEmptyAndTheRestLoads()
    {
        // Registered in built, before the first frame, this text replaces the shipped MainMenu
        // file; menu_free has nothing after "###" and menu_quit has no separator.
        WQuatadexMainMenu menu = TestGame.Boot(built: () => UnityHost.RegisterResource("Locales/en/MainMenu",
            new TextAsset("English - MainMenu\n§menu_adventure###Adventure\n§menu_free###\n§menu_quit\n§menu_options###Options\n")));
        string Text(string key) => menu.menus.title.GetComponentsInChildren<WTranslatable>(true).First(t => t.stringKey == key).textField.text;
        Assert.Equal(("Adventure", "", "", "Options"), (Text("menu_adventure"), Text("menu_free"), Text("menu_quit"), Text("menu_options")));
        Assert.Empty(UnityHost.Errors);
    }
}
