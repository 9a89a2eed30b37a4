namespace CYLARA;

/// <summary>
/// 中文 C#（.chcs）一键排版：按花括号层级重排缩进，每级四个空格。
/// </summary>
public static class ChineseCodeFormatter
{
    private const string IndentUnit = "    ";

    /// <summary>
    /// Re-indents each line by its brace depth (full-width ｛ ｝ count too); a line that starts
    /// with '}' or '｝' goes one level less. Braces inside comments, strings and character literals
    /// (including the full-width “…”, ‘…’, ＂…＂ and ＇…＇ quotes) do not count, and lines inside a multi-line verbatim or raw string keep their
    /// text. Trailing whitespace is removed, a run of blank lines is kept as one, and lines are
    /// joined with "\r\n". Formatting formatted code returns it unchanged.
    /// </summary>
    public static string Format(string source)
    {
        ArgumentNullException.ThrowIfNull(source);
        var lines = source.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Split('\n');
        var output = new List<string>(lines.Length);
        var depth = 0;
        var blockComment = false;
        var verbatim = false;
        var rawQuotes = 0;
        var previousBlank = false;

        foreach (var line in lines)
        {
            var startsInString = verbatim || rawQuotes > 0;
            var startsInComment = blockComment;
            // Single-line literals ("…", '…', “…”, ‘…’, ＂…＂, ＇…＇) end at the line end even when unclosed.
            var closingQuote = '\0';
            var delta = 0;
            for (var i = 0; i < line.Length; i++)
            {
                var ch = line[i];
                var next = i + 1 < line.Length ? line[i + 1] : '\0';
                if (blockComment)
                {
                    if (ch == '*' && next == '/') { blockComment = false; i++; }
                }
                else if (rawQuotes > 0)
                {
                    // A raw string closes on a quote run at least as long as the one that opened it.
                    if (ch != '"') continue;
                    var run = CountQuotes(line, i);
                    if (run >= rawQuotes) rawQuotes = 0;
                    i += run - 1;
                }
                else if (verbatim)
                {
                    // "" is an escaped quote inside a verbatim string.
                    if (ch != '"') continue;
                    if (next == '"') i++; else verbatim = false;
                }
                else if (closingQuote != '\0')
                {
                    if (ch == '\\' && closingQuote is '"' or '\'') i++;
                    else if (ch == closingQuote) closingQuote = '\0';
                }
                else if (ch == '/' && next == '/') break;
                else if (ch == '/' && next == '*') { blockComment = true; i++; }
                else if (ch == '@' && next == '"') { verbatim = true; i++; }
                else if (ch == '@' && next == '$' && i + 2 < line.Length && line[i + 2] == '"') { verbatim = true; i += 2; }
                else if (ch == '"')
                {
                    // Three or more quotes open a raw string; "" is an empty string.
                    var run = CountQuotes(line, i);
                    if (run >= 3) { rawQuotes = run; i += run - 1; }
                    else closingQuote = '"';
                }
                else if (ch == '\'') closingQuote = '\'';
                else if (ch == '“') closingQuote = '”';
                else if (ch == '‘') closingQuote = '’';
                else if (ch is '＂' or '＇') closingQuote = ch;
                else if (ch is '{' or '｛') delta++;
                else if (ch is '}' or '｝') delta--;
            }

            // A line that ends inside a multi-line string keeps its trailing characters, which
            // belong to the string's value.
            var text = verbatim || rawQuotes > 0 ? line : line.TrimEnd();
            if (startsInString)
            {
                output.Add(text);
                previousBlank = false;
            }
            else if (text.Length == 0)
            {
                if (!previousBlank) output.Add(string.Empty);
                previousBlank = true;
            }
            else
            {
                var content = text.TrimStart();
                var level = !startsInComment && content[0] is '}' or '｝' ? depth - 1 : depth;
                output.Add(string.Concat(Enumerable.Repeat(IndentUnit, Math.Max(0, level))) + content);
                previousBlank = false;
            }
            depth = Math.Max(0, depth + delta);
        }

        return string.Join("\r\n", output);
    }

    private static int CountQuotes(string line, int start)
    {
        var end = start;
        while (end < line.Length && line[end] == '"') end++;
        return end - start;
    }
}
