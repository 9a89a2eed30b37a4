/*
 * Tests for ChineseCodeTranslator. Translate turns Chinese keywords, types and calls into C#.
 * TranslateToChinese goes the other way, and its output must translate back to the same C#.
 * TranslateXaml renames WPF elements, attributes, handler names and enumeration values. Names the
 * user declares, text in strings and comments, and ordinary property text are left unchanged.
 */
using Xunit;

namespace CYLARA.Tests;

public class ChineseCodeTranslatorTests
{
    [Fact]
    public void Translate_turns_a_chinese_program_into_csharp()
    {
        // Full-width semicolons and curly quotes become ASCII. The declared names 计数器, 加一 and 数
        // pass through unchanged, and 打印 becomes Console.WriteLine.
        const string source = "使用 系统;\r\n\r\n公共 类 计数器\r\n{\r\n    公共 整数 加一(整数 数)\r\n    {\r\n        如果 (数 > 0) 返回 数 + 1;\r\n        打印(“正数”)；\r\n        返回 0；\r\n    }\r\n}";

        Assert.Equal(
            "using System;\r\n\r\npublic class 计数器\r\n{\r\n    public int 加一(int 数)\r\n    {\r\n        if (数 > 0) return 数 + 1;\r\n        Console.WriteLine(\"正数\");\r\n        return 0;\r\n    }\r\n}",
            ChineseCodeTranslator.Translate(source));
    }

    [Fact]
    public void TranslateToChinese_turns_csharp_into_chinese_that_translates_back()
    {
        const string csharp = "using System.Windows;\npublic partial class MainWindow : Window\n{\n    public MainWindow() { InitializeComponent(); }\n}";

        string chinese = ChineseCodeTranslator.TranslateToChinese(csharp);

        Assert.Equal("使用 系统.窗口系统;\n公共 部分 类 主窗口 : 窗口\n{\n    公共 主窗口() { 初始化组件(); }\n}", chinese);
        Assert.Equal(csharp, ChineseCodeTranslator.Translate(chinese));
    }

    [Fact]
    public void TranslateXaml_turns_chinese_elements_attributes_and_handlers_into_wpf()
    {
        // The xmlns URIs and the x:Name attribute name stay as they are. In x:类 the namespace part
        // 演示 is kept while 主窗口 becomes MainWindow. The handler and element names built on 按钮 are
        // translated, but the 标题 text 你好 is not.
        const string xaml = "<窗口 xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" x:类=\"演示.主窗口\" 标题=\"你好\" 启动位置=\"屏幕中央\"><画布><按钮 x:Name=\"按钮1\" 单击=\"按钮1_Click\" /></画布></窗口>";

        Assert.Equal(
            "<Window xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" x:Class=\"演示.MainWindow\" Title=\"你好\" WindowStartupLocation=\"CenterScreen\"><Canvas><Button x:Name=\"Button1\" Click=\"Button1_Click\" /></Canvas></Window>",
            ChineseCodeTranslator.TranslateXaml(xaml));
    }

    /// <summary>
    /// The cases show that a name declared in the snippet itself (旗, 数据, 行) is kept. 最大值 is not
    /// declared in its snippet, so it is translated to Maximum, and 自增 turns into ++.
    /// </summary>
    [Theory]
    [InlineData("返回 假;", "return false;")]
    [InlineData("变量 旗 = 真;\n返回 真;", "var 旗 = true;\nreturn true;")]
    [InlineData("否则 中断;", "else break;")]
    [InlineData("次数 自增;", "次数 ++;")]
    [InlineData("整数 数据 = 1; 打印(数据);", "int 数据 = 1; Console.WriteLine(数据);")]
    [InlineData("整数 行 = 3; 如果 (行 < 最大值) 打印(行);", "int 行 = 3; if (行 < Maximum) Console.WriteLine(行);")]
    [InlineData("列表<整数> 值;", "List<int> 值;")]
    public void Translate_keeps_declared_names_and_translates_keywords_and_statements(string source, string expected)
    {
        Assert.Equal(expected, ChineseCodeTranslator.Translate(source));
    }

    [Fact]
    public void Translate_gives_a_handler_read_back_from_xaml_the_csharp_name_of_its_chcs_method()
    {
        // XAML holds ToolTip1_Opened, the designer reads it back as 工具提示1_Opened, and the .chcs
        // file declares 提示1_Opened: the designer's check for an existing method compares them
        // in this C# form.
        Assert.Equal(ChineseCodeTranslator.Translate("提示1_Opened"),
            ChineseCodeTranslator.Translate(ChineseCodeTranslator.TranslateToChinese("ToolTip1_Opened")));
    }

    [Fact]
    public void Translate_writes_full_width_quotes_as_escaped_ascii_literals_and_leaves_comments()
    {
        // Inner ASCII quotes inside full-width quotes are escaped in the resulting ASCII literal.
        // Everything after // is left unchanged, including 打印 and the full-width parentheses.
        Assert.Equal("Console.WriteLine(\"他说\\\"好\\\"\"); // 打印（注释）",
            ChineseCodeTranslator.Translate("打印(“他说\"好\"”)； // 打印（注释）"));
    }

    [Fact]
    public void Translate_prefixes_bare_console_calls_once()
    {
        // The bare 写入行 and the one already qualified with 控制台 both come out with exactly one
        // Console. prefix.
        Assert.Equal("Console.WriteLine(1); Console.WriteLine(2);",
            ChineseCodeTranslator.Translate("写入行(1); 控制台.写入行(2);"));
    }

    [Theory]
    [InlineData("<按钮 名称=\"按钮1\" 单击=\"按钮1_Click\" />", "<Button Name=\"Button1\" Click=\"Button1_Click\" />")]
    [InlineData("<Button Content=\"显示\" Visibility=\"隐藏\" />", "<Button Content=\"显示\" Visibility=\"Hidden\" />")]
    [InlineData("<TextBlock Text=\"自动\" ToolTip=\"隐藏\" TextWrapping=\"自动换行\" />", "<TextBlock Text=\"自动\" ToolTip=\"隐藏\" TextWrapping=\"Wrap\" />")]
    [InlineData("<Window 标题=\"最大化\" 窗口状态=\"最大化\" />", "<Window Title=\"最大化\" WindowState=\"Maximized\" />")]
    public void TranslateXaml_translates_names_and_property_values_but_not_user_text(string xaml, string expected)
    {
        Assert.Equal(expected, ChineseCodeTranslator.TranslateXaml(xaml));
    }
}
