/*
 * Checks the rules below the jobs without running the host program: typed getters over MiniJSON
 * dictionaries, parsing style strings, ordering markup versions and a bare lobby's defaults, and
 * English texts for the string ids.
 */
using Elbevan.Zion;
using UnityEngine;
using Xunit;

namespace Zion.Tests;

/// <summary>The rules the jobs rest on: reading the server's documents, layout versions, strings.</summary>
public class RulesTests
{
    [Fact]
    public void DocumentGettersCopeWithJsonNumbersAndDefaults()
    {
        var doc = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
            "{\"i\":3,\"f\":2.5,\"s\":\"x\",\"b\":true,\"l\":[1,2],\"d\":{\"k\":\"v\"}}");
        Assert.Equal(3, doc.GetInt("i"));
        Assert.Equal(2.5f, doc.GetFloat("f"));
        // JSON integer 3 still reads as 3f, so whole numbers are accepted where a float is asked
        // for.
        Assert.Equal(3f, doc.GetFloat("i"));
        Assert.Equal("x", doc.GetString("s"));
        Assert.Equal("fallback", doc.GetString("missing", "fallback"));
        Assert.Equal(7, doc.GetInt("missing", 7));
        Assert.True(doc.GetBoolean("b"));
        Assert.Equal(2, doc.GetList("l").Count);
        Assert.Equal("v", doc.GetDictionary("d")["k"]);
        // True only when every listed key is present; one missing key makes it false.
        Assert.True(doc.ContainsKeys("i", "s"));
        Assert.False(doc.ContainsKeys("i", "nope"));
    }

    [Fact]
    public void StyleStringsParseToVectorsAndColors()
    {
        Assert.Equal(new Vector3(1, -2, 3.5f), "1 -2 3.5".StringToVector3());
        Assert.Equal(new Color(1, 0, 0, 1), "#FF0000".HexToColor());
    }

    [Fact]
    public void LayoutVersionsCompareByNumberNotText()
    {
        // Compared part by part as numbers, 2 < 10, whereas a text comparison would put "1.10"
        // before "1.2".
        Assert.True(new MarkupVersion("1.2").IsLessThan(new MarkupVersion("1.10")));
        Assert.True(new MarkupVersion("1.2.1").IsGreaterThan(MarkupVersion.v1d2));
        Assert.False(new MarkupVersion("1.2").IsLessThan(MarkupVersion.v1d2));
        // This lobby document names no layout version, so the next checks see the defaults.
        var lobby = RenderableObject.Lobby.Create((Dictionary<string, object>)MiniJSON.Json.Deserialize(
            "{\"id\":\"home\",\"lobby_groups\":[],\"display\":{\"environment_assets\":[],\"layout\":{}}}"));
        Assert.Equal("1.0", lobby.layoutVersion);
        Assert.True(lobby.markupVersion.IsLessThan(MarkupVersion.v1d2));
    }

    [Fact]
    public void EveryScreenStringHasAnEnglishText()
    {
        var strings = new GameObject("strings").AddComponent<StringsManager>();
        // An id whose text comes back as its own enum name counts as having no English text; none
        // is skipped.
        foreach (ZionStrings id in Enum.GetValues(typeof(ZionStrings)))
            if (id != ZionStrings.none)
                Assert.NotEqual(id.ToString(), strings.GetLocalizedString(id, false));
    }
}
