/*
 * Keeps the script editor's line-number gutter and caret status current as text and selection
 * change, and provides two toolbar actions. One reformats the open .chcs file and saves it back to
 * disk, keeping the caret and selection near where they were. The other swaps the window's shared
 * colour brushes for a named palette. Both actions rely on state set up in the constructor:
 * `_uiReady` and `_currentCodeFilePath`.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CYLARA;

public partial class LingCodeIDEWindow
{
    /// <summary>
    /// Any edit can add or remove lines and move the caret, so both the gutter and the status text
    /// are rebuilt on every change.
    /// </summary>
    private void ScriptEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateScriptLineNumbers();
        UpdateCaretStatus();
    }

    /// <summary>
    /// Selection changes include plain caret moves made with the mouse or arrow keys, so the line
    /// and column status also follows navigation.
    /// </summary>
    private void ScriptEditor_SelectionChanged(object sender, RoutedEventArgs e)
        => UpdateCaretStatus();

    private void FormatCode_Click(object sender, RoutedEventArgs e)
    {
        // Formatting is allowed only while the script tab is selected and the tracked file path
        // ends in .chcs, compared without regard to case. For example, a path ending in
        // "Main.CHCS" passes. An empty path, a different extension or the design tab only logs a
        // hint.
        if (MainTabCtrl.SelectedItem != TabScript || string.IsNullOrWhiteSpace(_currentCodeFilePath)
            || !_currentCodeFilePath.EndsWith(".chcs", StringComparison.OrdinalIgnoreCase))
        {
            AppendLog("请先打开一个中文 C# .chcs 文件，再执行一键排版。");
            return;
        }

        // The caret is measured as a character offset of the plain text from the document start,
        // with a line break counted once as in ScriptEditor.Text. It and the selection length are
        // captured before the text is replaced.
        var caret = GetEditorCaretOffset();
        // Line breaks in the selection are collapsed to '\n' so its length is counted in the same
        // units as the caret offset.
        var selectionLength = ScriptEditor.Selection.Text.Replace("\r\n", "\n").Length;
        // The whole buffer is reformatted in one pass; the formatter only receives the editor's
        // plain text.
        var formatted = ChineseCodeFormatter.Format(ScriptEditor.Text);
        // Replacing the text resets the caret, which is why the offsets were saved just before
        // this.
        ScriptEditor.Text = formatted;
        // The old offsets are clamped to the new, possibly shorter text. With caret 40, a
        // selection of 10 and formatted length 45, the selection starts at 40 and covers 5
        // characters. With caret 120 and length 100, it collapses to an empty selection at 100.
        ScriptEditor.Select(Math.Min(caret, formatted.Length), Math.Min(selectionLength, Math.Max(0, formatted.Length - caret)));
        // The formatted text is written straight to the tracked file, so formatting also saves. If
        // the write throws, the editor already shows the formatted text.
        File.WriteAllText(_currentCodeFilePath, formatted);
        AppendLog("中文代码已完成一键排版并保存。");
    }

    private void ThemeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // `_uiReady` becomes true only after InitializeComponent, so selection events raised while
        // the XAML loads are ignored. Items without a string Tag are ignored as well.
        if (!_uiReady || ThemeSelector?.SelectedItem is not ComboBoxItem { Tag: string theme }) return;
        // Each palette is a tuple of eleven hex colour strings. The Tag must match a theme name
        // exactly, including case; any other tag gets the default palette.
        var palette = theme switch
        {
            "CyberPurple" => (Main: "#D66BFF", Panel: "#171126", ToolBar: "#211633", Border: "#4B3266", EditorBg: "#100C1C",
                Dark: "#F1E7FF", Gray: "#AD9BC7", Input: "#211633", InputBorder: "#4B3266", BtnHover: "#38234C", WindowBg: "#0B0712"),
            "Hologram" => (Main: "#35FFD2", Panel: "#0D1C24", ToolBar: "#112832", Border: "#24515B", EditorBg: "#07151B",
                Dark: "#DDFEF6", Gray: "#84B9B0", Input: "#102630", InputBorder: "#24515B", BtnHover: "#1B3C43", WindowBg: "#061116"),
            "Aurora" => (Main: "#258E69", Panel: "#F4FAF6", ToolBar: "#E8F4ED", Border: "#C9DED1", EditorBg: "#F7FBF8",
                Dark: "#24372C", Gray: "#65796B", Input: "#FFFFFF", InputBorder: "#C7D9CC", BtnHover: "#DCEFE3", WindowBg: "#EDF5EF"),
            "SoftEye" => (Main: "#557D61", Panel: "#F1F5EF", ToolBar: "#E7EEE5", Border: "#CAD8C8", EditorBg: "#F5F8F2",
                Dark: "#28372D", Gray: "#69786A", Input: "#FFFFFF", InputBorder: "#C7D3C5", BtnHover: "#DDE9DA", WindowBg: "#EAF0E6"),
            "Daylight" => (Main: "#2878C8", Panel: "#FFFFFF", ToolBar: "#F1F5FA", Border: "#D1DAE5", EditorBg: "#FAFCFF",
                Dark: "#1E2937", Gray: "#64748B", Input: "#FFFFFF", InputBorder: "#CBD5E1", BtnHover: "#E5EFFA", WindowBg: "#EAF1F8"),
            "MistyBlue" => (Main: "#3B82A0", Panel: "#EFF6F7", ToolBar: "#E5EFF1", Border: "#C9DADD", EditorBg: "#F5FAFB",
                Dark: "#20353A", Gray: "#60777B", Input: "#FFFFFF", InputBorder: "#C4D7DA", BtnHover: "#DCEBED", WindowBg: "#E8F1F2"),
            "Ocean" => (Main: "#32D6C5", Panel: "#10252B", ToolBar: "#0B1C22", Border: "#28545A", EditorBg: "#07171D",
                Dark: "#DDF9F5", Gray: "#81B9B2", Input: "#10252B", InputBorder: "#28545A", BtnHover: "#1B3B42", WindowBg: "#051116"),
            "Monokai" => (Main: "#A6E22E", Panel: "#272822", ToolBar: "#1E1F1A", Border: "#49483E", EditorBg: "#1B1C17",
                Dark: "#F8F8F2", Gray: "#A6A69C", Input: "#272822", InputBorder: "#49483E", BtnHover: "#3B3C32", WindowBg: "#171813"),
            "Solarized" => (Main: "#2AA198", Panel: "#073642", ToolBar: "#002B36", Border: "#586E75", EditorBg: "#00232D",
                Dark: "#EEE8D5", Gray: "#93A1A1", Input: "#073642", InputBorder: "#586E75", BtnHover: "#174A54", WindowBg: "#001F27"),
            "Graphite" => (Main: "#86BBD8", Panel: "#252A30", ToolBar: "#1B2026", Border: "#46515C", EditorBg: "#171B20",
                Dark: "#E5E9ED", Gray: "#A0AAB3", Input: "#20262C", InputBorder: "#46515C", BtnHover: "#343C44", WindowBg: "#12161A"),
            "Rose" => (Main: "#D85B86", Panel: "#FFF5F7", ToolBar: "#F9E8ED", Border: "#E8C4D0", EditorBg: "#FFF9FA",
                Dark: "#462C37", Gray: "#8B6A77", Input: "#FFFFFF", InputBorder: "#E1C0CB", BtnHover: "#F3DCE4", WindowBg: "#F8EAF0"),
            "Lavender" => (Main: "#7964B5", Panel: "#F6F3FC", ToolBar: "#ECE7F6", Border: "#D4CBE8", EditorBg: "#FAF8FD",
                Dark: "#332D43", Gray: "#756C85", Input: "#FFFFFF", InputBorder: "#D1C8E3", BtnHover: "#E5DFF1", WindowBg: "#EEEAF6"),
            "Sakura" => (Main: "#C94F82", Panel: "#FFF7FA", ToolBar: "#FCEBF2", Border: "#EBCBD8", EditorBg: "#FFFAFC",
                Dark: "#452D37", Gray: "#8C6C78", Input: "#FFFFFF", InputBorder: "#E7C6D3", BtnHover: "#F6E0E9", WindowBg: "#F8EDF1"),
            "Sand" => (Main: "#9A6B32", Panel: "#F8F3E9", ToolBar: "#EEE5D5", Border: "#D8C8AE", EditorBg: "#FBF8F1",
                Dark: "#3D352A", Gray: "#827663", Input: "#FFFDF8", InputBorder: "#D4C5AD", BtnHover: "#E9DDC8", WindowBg: "#F1EADB"),
            "Contrast" => (Main: "#FFFF00", Panel: "#000000", ToolBar: "#101010", Border: "#FFFFFF", EditorBg: "#050505",
                Dark: "#FFFFFF", Gray: "#E0E0E0", Input: "#000000", InputBorder: "#FFFFFF", BtnHover: "#333333", WindowBg: "#000000"),
            "Midnight" => (Main: "#729CFF", Panel: "#111A32", ToolBar: "#0B1224", Border: "#34476F", EditorBg: "#070D1A",
                Dark: "#E4EBFF", Gray: "#8D9CC2", Input: "#111A32", InputBorder: "#34476F", BtnHover: "#222F51", WindowBg: "#050914"),
            "Matrix" => (Main: "#39FF14", Panel: "#07130B", ToolBar: "#040C07", Border: "#1D542A", EditorBg: "#030A05",
                Dark: "#D8FFE0", Gray: "#79B88A", Input: "#0B1A0F", InputBorder: "#286B38", BtnHover: "#153D20", WindowBg: "#020704"),
            "Glacier" => (Main: "#45B7E8", Panel: "#EDF8FC", ToolBar: "#DFF1F8", Border: "#B9DCEB", EditorBg: "#F5FBFD",
                Dark: "#1E3540", Gray: "#607D89", Input: "#FFFFFF", InputBorder: "#B9D6E2", BtnHover: "#D6EDF5", WindowBg: "#E7F4F8"),
            "Ember" => (Main: "#FF7043", Panel: "#271511", ToolBar: "#1B0E0A", Border: "#71402E", EditorBg: "#140A07",
                Dark: "#FFE8D9", Gray: "#C49A83", Input: "#2D1913", InputBorder: "#754536", BtnHover: "#4A2920", WindowBg: "#100705"),
            "Copper" => (Main: "#C9824B", Panel: "#29221D", ToolBar: "#211A16", Border: "#66503E", EditorBg: "#18130F",
                Dark: "#F4E8D8", Gray: "#B7A58F", Input: "#302720", InputBorder: "#755A43", BtnHover: "#49382B", WindowBg: "#120E0B"),
            "Forest" => (Main: "#7EB77A", Panel: "#17231A", ToolBar: "#101A13", Border: "#405A43", EditorBg: "#0D1510",
                Dark: "#E4F0E2", Gray: "#9AB09A", Input: "#1B2A1E", InputBorder: "#4A654D", BtnHover: "#2A3D2D", WindowBg: "#09110B"),
            "Nebula" => (Main: "#B58CFF", Panel: "#171329", ToolBar: "#100D1D", Border: "#4A3C72", EditorBg: "#0B0916",
                Dark: "#EEE8FF", Gray: "#A69AC8", Input: "#1B1630", InputBorder: "#55477D", BtnHover: "#33284E", WindowBg: "#080612"),
            "Sunset" => (Main: "#FF6B6B", Panel: "#2B1820", ToolBar: "#1F1019", Border: "#70404A", EditorBg: "#170C13",
                Dark: "#FFE8E8", Gray: "#C99BA4", Input: "#301B24", InputBorder: "#784651", BtnHover: "#4C2B36", WindowBg: "#10070D"),
            "Mint" => (Main: "#20A887", Panel: "#F1FBF8", ToolBar: "#E3F6F0", Border: "#B8DDD2", EditorBg: "#F8FDFC",
                Dark: "#203A34", Gray: "#66867D", Input: "#FFFFFF", InputBorder: "#BBD9D0", BtnHover: "#D9EFE8", WindowBg: "#E9F7F2"),
            "Paper" => (Main: "#556B8D", Panel: "#FBF8F0", ToolBar: "#F1EDE2", Border: "#D6D0C2", EditorBg: "#FFFDF8",
                Dark: "#34332F", Gray: "#79766E", Input: "#FFFFFF", InputBorder: "#D3CCBD", BtnHover: "#EAE5D9", WindowBg: "#F3F0E8"),
            "Ruby" => (Main: "#FF416C", Panel: "#24121B", ToolBar: "#180B12", Border: "#633044", EditorBg: "#10070C",
                Dark: "#FFE7F0", Gray: "#BF91A4", Input: "#2C1721", InputBorder: "#714052", BtnHover: "#492738", WindowBg: "#0D0509"),
            _ => (Main: "#00E5FF", Panel: "#10182A", ToolBar: "#0D1424", Border: "#263653", EditorBg: "#090F1E",
                Dark: "#E7F0FF", Gray: "#8796B8", Input: "#0B1221", InputBorder: "#2B3D5A", BtnHover: "#172847", WindowBg: "#080B18")
        };
        // New brushes replace the shared resource entries instead of changing the old ones.
        // Elements that look these keys up dynamically switch to the new colours, but brushes read
        // earlier, such as the gray text of an already built empty property panel, keep their old
        // colour.
        Resources["MainColor"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Main));
        Resources["DarkText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Dark));
        Resources["GrayText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Gray));
        Resources["BorderNormal"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Border));
        Resources["PanelBg"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Panel));
        Resources["ToolBarBg"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.ToolBar));
        // The editor background colour also serves as the design canvas background, so both
        // surfaces change together.
        Resources["DesignGridBg"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.EditorBg));
        Resources["InputBg"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Input));
        Resources["InputBorder"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.InputBorder));
        Resources["BtnHover"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.BtnHover));
        Resources["WindowBg"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.WindowBg));
        // The editor's background and caret are set directly rather than through the resource keys
        // above.
        if (ScriptEditor != null)
        {
            ScriptEditor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.EditorBg));
            ScriptEditor.CaretBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Main));
            // The completion popup receives the panel, text, border, main and hover colours, in
            // that order.
            ScriptEditor.SetCompletionTheme(
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Panel)),
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Dark)),
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Border)),
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.Main)),
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette.BtnHover)));
        }
        // The cast repeats the check above; the log shows the item's display content, not its Tag.
        AppendLog($"已切换 IDE 主题：{((ComboBoxItem)ThemeSelector.SelectedItem).Content}");
    }
}
