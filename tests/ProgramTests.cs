/*
 * Checks the client assembly against its window markup and built resources: an Action's button
 * text, that main.xaml keeps its title and both template keys and binds only existing Action
 * properties, and that the compiled pages are embedded.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void Action_button_text_names_the_action()
    {
        var action = new solrevia.Action("7", "watches", "Часы", "Скидки на часы", "До конца акции 1 ч. 5 мин.", "0", "-40%");
        // The expected text is the fixed prefix followed by the third constructor argument.
        Assert.Equal("Перейти к акции Часы", action.perehod_text);
    }

    [Fact]
    public void Main_window_holds_what_the_template_selector_looks_up()
    {
        // Four levels up from the test output folder reaches the repository root, so this depends
        // on the build output layout.
        string path = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "main.xaml");
        string text = File.ReadAllText(path);
        XDocument xaml = XDocument.Parse(text);
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

        Assert.Equal("Jalridex.ru", (string)xaml.Root.Attribute("Title"));
        var keys = xaml.Descendants().Select(e => (string)e.Attribute(x + "Key")).ToList();
        Assert.Contains("ActionTemplate1", keys);
        Assert.Contains("ActionTemplate2", keys);

        // Only bare single-word bindings are matched, and each must name a public Action property.
        var bindings = Regex.Matches(text, @"\{Binding (\w+)\}").Select(m => m.Groups[1].Value).ToList();
        Assert.NotEmpty(bindings);
        Assert.All(bindings, name => Assert.NotNull(typeof(solrevia.Action).GetProperty(name)));
    }

    [Fact]
    public void Built_program_holds_the_pages_it_opens()
    {
        var assembly = typeof(solrevia.Action).Assembly;
        using var reader = new ResourceReader(assembly.GetManifestResourceStream("solrevia.g.resources"));
        var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
        Assert.Contains("auth.baml", names);
        Assert.Contains("main.baml", names);
        Assert.Contains("about.baml", names);
    }
}
