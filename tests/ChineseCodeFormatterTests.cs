/*
 * Tests for ChineseCodeFormatter.Format. It re-indents lines by four spaces per open brace,
 * counting both ASCII and full-width braces, and writes CRLF line breaks. Braces inside comments,
 * string and character literals do not count, and the lines inside multi-line verbatim and raw
 * strings are left as they are. It trims trailing whitespace, keeps one blank line out of each
 * run, and gives the same result when run again on its own output.
 */
using Xunit;

namespace CYLARA.Tests;

public class ChineseCodeFormatterTests
{
    [Fact]
    public void Format_indents_by_brace_depth_with_closing_lines_one_level_less()
    {
        // The input has uneven indentation. The closing brace of a block is printed at the level
        // of its opening line, and a line such as 如果 (真) { 打印(1); } holds a brace pair that
        // balances, so the next line stays at the same depth.
        const string source = "命名空间 演示\n{\n公共 类 甲\n{\n   公共 无返回 乙()\n  {\n如果 (真) { 打印(1); }\n        }\n}\n}";

        Assert.Equal(
            "命名空间 演示\r\n{\r\n    公共 类 甲\r\n    {\r\n        公共 无返回 乙()\r\n        {\r\n            如果 (真) { 打印(1); }\r\n        }\r\n    }\r\n}",
            ChineseCodeFormatter.Format(source));
        // Full-width ｛ and ｝ change the depth just as ASCII braces do: the line that ends in ｛
        // stays at column 0, and the line after it is indented four spaces.
        Assert.Equal("类 甲｛\r\n    整数 乙；\r\n｝", ChineseCodeFormatter.Format("类 甲｛\n整数 乙；\n｝"));
    }

    [Fact]
    public void Format_ignores_braces_in_comments_strings_and_char_literals()
    {
        // Each literal and comment form here holds an opening brace that must not raise the depth:
        // ASCII, curly and full-width double and single quotes, line and block comments, and an
        // escaped quote. The final 打印(1); comes back at column 0, which shows the depth returned
        // to zero.
        const string source = "类 甲\n{\n字符串 a = \"{\";\n字符 b = '{';\n字符串 c = “{”;\n字符串 d = ‘{’;\n字符串 f = ＂{＂ + ＇{＇;\n// {\n/* { */\n字符串 e = \"\\\"{\";\n}\n打印(1);";

        Assert.Equal(
            "类 甲\r\n{\r\n    字符串 a = \"{\";\r\n    字符 b = '{';\r\n    字符串 c = “{”;\r\n    字符串 d = ‘{’;\r\n    字符串 f = ＂{＂ + ＇{＇;\r\n    // {\r\n    /* { */\r\n    字符串 e = \"\\\"{\";\r\n}\r\n打印(1);",
            ChineseCodeFormatter.Format(source));
    }

    [Fact]
    public void Format_keeps_the_lines_inside_multi_line_verbatim_and_raw_strings()
    {
        // The continuation lines of the @ string and the """ raw string keep their leading spaces,
        // the two trailing spaces after 第一行 { and their blank line. Their braces do not change the
        // depth.
        const string source = "类 甲\n{\n字符串 a = @\"第一行 {  \n  \"\"引号\"\" }\n\n   结束\";\n字符串 b = \"\"\"\n      {原样}\n      \"\"\";\n}";

        Assert.Equal(
            "类 甲\r\n{\r\n    字符串 a = @\"第一行 {  \r\n  \"\"引号\"\" }\r\n\r\n   结束\";\r\n    字符串 b = \"\"\"\r\n      {原样}\r\n      \"\"\";\r\n}",
            ChineseCodeFormatter.Format(source));
    }

    [Fact]
    public void Format_drops_trailing_whitespace_and_keeps_one_blank_line_of_a_run()
    {
        // The whitespace-only line counts as blank, so three blank lines shrink to one. The two
        // line breaks at the end also shrink to one, which leaves a single trailing CRLF.
        Assert.Equal("甲();\r\n\r\n乙();\r\n", ChineseCodeFormatter.Format("甲();   \r\n\r\n  \n\n乙();\t\n\n"));
    }

    [Fact]
    public void Format_returns_formatted_code_unchanged()
    {
        const string formatted = "使用 系统.窗口系统;\r\n\r\n命名空间 演示\r\n{\r\n    公共 部分类 主窗口 : 窗口\r\n    {\r\n        公共 主窗口()\r\n        {\r\n            初始化组件();\r\n        }\r\n\r\n        私有 无返回 按钮1_Click(对象 sender, 路由事件参数 e)\r\n        {\r\n        }\r\n    }\r\n}";

        Assert.Equal(formatted, ChineseCodeFormatter.Format(formatted));
        // Tabs and stray leading spaces make the messy text. This check asks only that formatting
        // is stable on a second pass, not that it gives back the original text.
        string messy = formatted.Replace("        ", "\t").Replace("\r\n", "\n  ");
        Assert.Equal(ChineseCodeFormatter.Format(messy), ChineseCodeFormatter.Format(ChineseCodeFormatter.Format(messy)));
    }
}
