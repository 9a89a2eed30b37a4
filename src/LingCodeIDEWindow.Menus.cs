/*
 * Handles the main window's menu commands: opening a .csproj project and loading its XAML windows
 * into designers, saving, creating Chinese script files, editor commands (undo, find, zoom), help,
 * and switching between the design and script tabs. It also adds empty event-handler methods to a
 * window's code-behind. GenerateEventHandlers walks each control's event map, uses ContainsMethod
 * to skip handlers that are already there, and calls TryInsertMethodIntoClass to place a stub
 * before the closing brace of the first class. Both scanners rely on MaskCommentsAndStrings, which
 * blanks comments and literals in place without changing the text's length, so a regex index in
 * the masked text is also a valid index in the original. The shared state is _currentProject,
 * _currentCodeFilePath, the window list, the main designer and the ScriptEditor text, and opening
 * a project resets all of it before reloading.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;

namespace CYLARA
{
    /// <summary>
    /// CYLARA 主窗口
    /// </summary>
    public partial class LingCodeIDEWindow : System.Windows.Window
    {
        #region 事件处理器生成

        /// <summary>
        /// True only when the script tab is active and the open file is a .xaml whose full path
        /// equals the given window's XAML path, compared case-insensitively; a relative
        /// _currentCodeFilePath is resolved against the process's current directory before the
        /// comparison.
        /// </summary>
        private bool IsEditingXamlSource(DesignerWindow window)
        {
            return MainTabCtrl.SelectedItem == TabScript
                && !string.IsNullOrWhiteSpace(_currentCodeFilePath)
                && _currentCodeFilePath.EndsWith(".xaml", System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(
                    Path.GetFullPath(_currentCodeFilePath),
                    GetWindowXamlPath(window),
                    System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// On failure updatedCode is the unchanged input and the result is false; this happens when
        /// no class declaration is found or its braces never balance. On success the method text
        /// sits just before the class's closing brace and the whole file is passed through
        /// ChineseCodeFormatter.
        /// </summary>
        private static bool TryInsertMethodIntoClass(string code, string method, out string updatedCode)
        {
            var masked = code.ToCharArray();
            MaskCommentsAndStrings(masked);
            var maskedText = new string(masked);
            // Finds the first class keyword (部分类, 类 or class) that is not preceded by a letter,
            // digit or underscore, then a name, then any text without braces up to the first '{',
            // so modifiers and base lists after the name are accepted. The search runs on masked
            // text, so a keyword inside a comment or string cannot match.
            var declaration = System.Text.RegularExpressions.Regex.Match(
                maskedText,
                @"(?<![\p{L}\p{Nd}_])(?:部分类|类|class)\s+[\p{L}_][\p{L}\p{Nd}_]*[^{}]*\{",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            if (!declaration.Success)
            {
                updatedCode = code;
                return false;
            }

            // The match ends on its '{', so searching from the match's last character returns that
            // same brace.
            var opening = maskedText.IndexOf('{', declaration.Index + declaration.Length - 1);
            var depth = 0;
            var closing = -1;
            // Counts brace depth from the class's opening brace. For example, in "class A { void
            // M() { } }" the depth goes 1, 2, 1, 0 and closing lands on the final '}'. Braces
            // inside comments and strings are already spaces, so they are not counted.
            for (var i = opening; i < maskedText.Length; i++)
            {
                if (maskedText[i] == '{') depth++;
                else if (maskedText[i] == '}' && --depth == 0)
                {
                    closing = i;
                    break;
                }
            }
            if (closing < 0)
            {
                updatedCode = code;
                return false;
            }

            // The index was found in the masked copy but the insert goes into the original code;
            // this works because masking never changes character positions.
            var insert = "\n\n" + method + "\n";
            updatedCode = ChineseCodeFormatter.Format(code.Insert(closing, insert));
            return true;
        }

        private static void MaskCommentsAndStrings(char[] code)
        {
            var lineComment = false;
            var blockComment = false;
            // Holds the character that will end the current literal, or '\0' when the scan is
            // outside any literal.
            var stringQuote = '\0';
            var verbatim = false;
            var escaped = false;
            // The number of quotes that opened the current raw string; a later run of at least
            // that many quotes closes it.
            var rawQuoteCount = 0;
            for (var i = 0; i < code.Length; i++)
            {
                var ch = code[i];
                var next = i + 1 < code.Length ? code[i + 1] : '\0';
                // Inside a raw string opened with three quotes, a run of two quotes is blanked and
                // the string continues, while a run of three or more is blanked and ends it.
                if (rawQuoteCount > 0)
                {
                    if (ch == '"')
                    {
                        var run = 1;
                        while (i + run < code.Length && code[i + run] == '"') run++;
                        System.Array.Fill(code, ' ', i, run);
                        if (run >= rawQuoteCount) rawQuoteCount = 0;
                        i += run - 1;
                    }
                    else if (ch != '\n')
                    {
                        code[i] = ' ';
                    }
                    continue;
                }
                // A line comment ends at the newline, which is kept so the line structure
                // survives.
                if (lineComment)
                {
                    if (ch == '\n') lineComment = false; else code[i] = ' ';
                    continue;
                }
                if (blockComment)
                {
                    if (ch == '*' && next == '/') { code[i] = ' '; code[i + 1] = ' '; i++; blockComment = false; }
                    else if (ch != '\n') code[i] = ' ';
                    continue;
                }
                if (stringQuote != '\0')
                {
                    if (ch != '\n') code[i] = ' ';
                    // In a verbatim string a doubled quote is an escaped quote, not the end, so
                    // both characters are blanked and skipped together.
                    if (verbatim && ch == '"' && next == '"')
                    {
                        code[i + 1] = ' '; i++; continue;
                    }
                    // A regular literal ends at its closing character unless that character
                    // follows an unpaired backslash; verbatim strings ignore backslashes.
                    if (ch == stringQuote && (verbatim || !escaped)) { stringQuote = '\0'; verbatim = false; }
                    // The flag toggles, so paired backslashes cancel out. In "a\\" the second
                    // backslash clears the flag, and the final quote then closes the string.
                    escaped = ch == '\\' && !escaped;
                    continue;
                }
                if (ch == '/' && next == '/') { code[i] = ' '; code[i + 1] = ' '; i++; lineComment = true; continue; }
                if (ch == '/' && next == '*') { code[i] = ' '; code[i + 1] = ' '; i++; blockComment = true; continue; }
                // @" opens a verbatim string, and both of its opening characters are blanked.
                if (ch == '@' && next == '"') { code[i] = ' '; code[i + 1] = ' '; i++; stringQuote = '"'; verbatim = true; escaped = false; continue; }
                if (ch == '"')
                {
                    var quoteCount = 1;
                    while (i + quoteCount < code.Length && code[i + quoteCount] == '"') quoteCount++;
                    // A run of three or more quotes opens a raw string. One or two quotes start a
                    // regular string, so in "" the second quote closes the string on the next
                    // pass.
                    if (quoteCount >= 3)
                    {
                        System.Array.Fill(code, ' ', i, quoteCount);
                        rawQuoteCount = quoteCount;
                        i += quoteCount - 1;
                    }
                    else
                    {
                        stringQuote = '"';
                        code[i] = ' ';
                        escaped = false;
                    }
                    continue;
                }
                // A single quote opens a character literal that ends at the next unescaped single
                // quote. A full-width opening quote opens a literal that ends only at its matching
                // full-width closing quote.
                if (ch == '\'' || ch == '‘' || ch == '“')
                {
                    var closing = ch == '“' ? '”' : ch == '‘' ? '’' : ch;
                    stringQuote = closing;
                    code[i] = ' ';
                    escaped = false;
                    continue;
                }
                // Stray closing quote from a full-width Chinese input method.
                if (ch == '’' || ch == '”') { code[i] = ' '; stringQuote = '\0'; }
            }
        }

        /// <summary>
        /// True when the name, taken literally through Regex.Escape, appears outside comments and
        /// strings as a whole word followed by optional whitespace and '('. A call such as Name(x)
        /// therefore counts as well as a declaration.
        /// </summary>
        private static bool ContainsMethod(string sourceCode, string methodName)
        {
            var masked = sourceCode.ToCharArray();
            MaskCommentsAndStrings(masked);
            var pattern = @"(?<![\p{L}\p{Nd}_])" +
                System.Text.RegularExpressions.Regex.Escape(methodName) + @"\s*\(";
            return System.Text.RegularExpressions.Regex.IsMatch(new string(masked), pattern,
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        /// <summary>首次保存事件时，为缺失的事件处理器同步生成正确参数类型的方法骨架。</summary>
        private void GenerateEventHandlers(DesignerWindow win)
        {
            // Nothing is generated when the code-behind file is missing. The file is written once
            // at the end and only if some stub was added. While the editor holds the file, its
            // text (with unsaved edits) is the starting point, and it shows what was written.
            var codePath = GetWindowCodePath(win);
            if (!File.Exists(codePath)) return;
            var code = IsOpenInEditor(codePath) ? ScriptEditor.Text : File.ReadAllText(codePath);
            // Handler names are compared in their C# spelling, as the build sees them. The code is
            // translated when a handler is first checked, and again after each insertion.
            string? translatedCode = null;
            // This flag controls the single write at the end, so a file that needs no stubs is
            // never rewritten.
            var changed = false;
            // SimWindow is appended so that the window's own events go through the same loop as
            // the controls' events.
            foreach (var control in win.Controls.Append(SimWindow))
            {
                // Only controls whose Tag is a dictionary of event name to handler name take part;
                // the window's own events come from its map, with SimWindow standing for it.
                if ((control == SimWindow ? win.Events : control.Tag) is not System.Collections.Generic.Dictionary<string, string> events) continue;
                foreach (var evt in events)
                {
                    var handler = evt.Value;
                    // A blank handler name means no handler is bound to that event, so it is
                    // skipped without a log entry.
                    if (string.IsNullOrWhiteSpace(handler)) continue;
                    // Handler names must pass the same identifier rule used for project names; a
                    // name that fails is logged and is never inserted.
                    if (!NewProjectDialog.IsValidProjectName(handler))
                    {
                        AppendLog("事件处理器名称无效：" + handler);
                        continue;
                    }
                    if (ContainsMethod(translatedCode ??= ChineseCodeTranslator.Translate(code), ChineseCodeTranslator.Translate(handler))) continue;
                    // The event-args type is looked up from the control and the event name, then
                    // turned into its Chinese spelling so the stub matches the .chcs source style.
                    var argsType = GetEventArgsType(control, evt.Key);
                    var translatedArgsType = ChineseCodeTranslator.TranslateToChinese(argsType);
                    // The stub is a private void method with the handler's name, a sender of type
                    // object, the resolved args type and an empty body. It uses the Chinese
                    // keywords 私有, 无返回 and 对象 and CRLF line breaks.
                    var method = $"\r\n        私有 无返回 {handler}(对象 sender, {translatedArgsType} e)\r\n        {{\r\n        }}";
                    if (TryInsertMethodIntoClass(code, method, out var updated))
                    {
                        code = updated;
                        // Clearing the cached translation makes the next check see the code that
                        // now holds this stub, so two events that share one handler name produce a
                        // single method.
                        translatedCode = null;
                        changed = true;
                    }
                    else
                    {
                        // When no insertion point is found, code is left as it was and the loop
                        // moves on to the remaining handlers.
                        AppendLog("无法为窗口 " + win.Name + " 定位事件方法的插入位置");
                    }
                }
            }
            if (!changed) return;
            File.WriteAllText(codePath, code);
            // The editor text is replaced only when this file is the one open, and only after the
            // file has been written.
            if (IsOpenInEditor(codePath)) ScriptEditor.Text = code;
        }

        #endregion

        #region 项目菜单事件

        /// <summary>
        /// 保存项目菜单点击事件
        /// </summary>
        private void MenuSaveProject_Click(object sender, RoutedEventArgs e)
        {
            SaveActiveDocument();
        }

        /// <summary>
        /// 打开项目菜单点击事件
        /// </summary>
        private void MenuOpenProject_Click(object sender, RoutedEventArgs e)
        {
            // The dialog only lets the user pick an existing file; OpenProjectFile still checks
            // the path and the extension itself.
            var dlg = new OpenFileDialog
            {
                Title = "打开 LingCode / .NET 项目",
                Filter = "项目文件 (*.csproj)|*.csproj|所有文件 (*.*)|*.*",
                CheckFileExists = true
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    OpenProjectFile(dlg.FileName);
                }
                catch (System.Exception ex)
                {
                    // Any exception from OpenProjectFile, including its own argument and file
                    // checks, is shown in an error box instead of being thrown further.
                    MessageBox.Show("打开项目失败：" + ex.Message, "打开失败", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Preconditions: a non-blank path to an existing file ending in .csproj. A path that fails
        /// these throws ArgumentException or FileNotFoundException before any project state
        /// changes.
        /// </summary>
        public void OpenProjectFile(string projectFilePath)
        {
            if (string.IsNullOrWhiteSpace(projectFilePath))
                throw new System.ArgumentException("项目文件路径不能为空。", nameof(projectFilePath));
            if (!File.Exists(projectFilePath) || !projectFilePath.EndsWith(".csproj", System.StringComparison.OrdinalIgnoreCase))
                throw new FileNotFoundException("请选择存在的 .csproj 项目文件。", projectFilePath);

            // The previous project's active document is saved first, because its state is
            // discarded just below.
            if (_currentProject is not null) SaveActiveDocument();

            var projectDir = Path.GetDirectoryName(Path.GetFullPath(projectFilePath))!;
            var projectText = File.ReadAllText(projectFilePath);
            // The project type comes from plain substring checks on the project file. Without
            // <UseWPF>true</UseWPF> it is a console application; with that tag,
            // <OutputType>WinExe</OutputType> marks a WPF application, and its absence marks a WPF
            // class library. Each tag must appear exactly as written to be detected.
            var isWpfProject = projectText.Contains("<UseWPF>true</UseWPF>", System.StringComparison.OrdinalIgnoreCase);
            var isWpfApplication = projectText.Contains("<OutputType>WinExe</OutputType>", System.StringComparison.OrdinalIgnoreCase);
            _currentProject = new LingCodeProject
            {
                Name = Path.GetFileNameWithoutExtension(projectFilePath),
                Location = projectDir,
                ProjectType = !isWpfProject ? "Console Application" : isWpfApplication ? "WPF Desktop Application" : "WPF Class Library"
            };

            // Clears the previous project's windows, the open file and the undo/redo history, so
            // no undo step refers to the old project.
            _windows.Clear();
            _mainWindowDesigner = null;
            _currentWindow = null;
            _currentCodeFilePath = string.Empty;
            _undoStack.Clear();
            _redoStack.Clear();

            RefreshProjectTree();
            // Loading may set _mainWindowDesigner and fill _windows, and the branch below reads
            // both.
            LoadAllWindowsFromFolder();

            // The designer opened is MainWindow if it was found, otherwise the first other window.
            // If the project has no windows, a default code file is opened in the script tab
            // instead.
            if (_mainWindowDesigner is not null)
            {
                OpenDesignerWindow(_mainWindowDesigner);
            }
            else if (_windows.Count > 0)
            {
                OpenDesignerWindow(_windows[0]);
            }
            else
            {
                // .chcs is tried before .cs. A WPF application with no windows has no candidates,
                // so only the project tree and the log change.
                var defaultCandidates = _currentProject.ProjectType switch
                {
                    "Console Application" => new[] { Path.Combine(projectDir, "Program.chcs"), Path.Combine(projectDir, "Program.cs") },
                    "WPF Class Library" => new[] { Path.Combine(projectDir, "Controls", "CustomControl.chcs"), Path.Combine(projectDir, "Controls", "CustomControl.cs") },
                    _ => System.Array.Empty<string>()
                };
                // When no candidate exists, FirstOrDefault returns null, which becomes an empty
                // string so that the File.Exists check below fails.
                var defaultFile = defaultCandidates.FirstOrDefault(File.Exists) ?? string.Empty;
                if (File.Exists(defaultFile))
                {
                    ScriptEditor.Text = File.ReadAllText(defaultFile);
                    _currentCodeFilePath = defaultFile;
                    MainTabCtrl.SelectedItem = TabScript;
                }
            }

            AppendLog("打开项目：" + _currentProject.Name);
        }

        /// <summary>
        /// 从项目文件夹加载所有窗口
        /// </summary>
        private void LoadAllWindowsFromFolder()
        {
            // Only .xaml files are scanned, through every subfolder of the project directory.
            var extensions = new[] { "*.xaml" };
            foreach (var ext in extensions)
            {
                var files = Directory.EnumerateFiles(_currentProject!.Location, ext, SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    var relativePath = Path.GetRelativePath(_currentProject.Location, file);
                    // Skips any file that has a bin, obj, .vs or generated-project folder anywhere
                    // in its relative path, compared case-insensitively.
                    if (relativePath.Split('\\', '/').Any(part => part.Equals("bin", System.StringComparison.OrdinalIgnoreCase) ||
                                                               part.Equals("obj", System.StringComparison.OrdinalIgnoreCase) ||
                                                               part.Equals(ProjectTranslationService.GeneratedProjectDirectoryName, System.StringComparison.OrdinalIgnoreCase) ||
                                                               part.Equals(".vs", System.StringComparison.OrdinalIgnoreCase)))
                        continue;

                    var windowName = Path.GetFileNameWithoutExtension(file);
                    try
                    {
                        // Each file is parsed as XML first, and only files whose root element's
                        // local name is Window are loaded; a root of Application or UserControl,
                        // for example, is skipped.
                        var document = XDocument.Load(file);
                        if (document.Root?.Name.LocalName != "Window") continue;
                        var win = LoadWindowFromXamlContent(file);
                        if (win is not null)
                        {
                            // A file named MainWindow.xaml in any folder becomes the main
                            // designer; if there are several, the last one enumerated wins.
                            if (windowName == "MainWindow")
                                _mainWindowDesigner = win;
                            else
                                _windows.Add(win);
                            AppendLog("加载窗口：" + windowName);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure in one file, such as bad XML or a failed load, is logged and
                        // scanning continues with the next file.
                        AppendLog("加载窗口 " + windowName + " 失败：" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 加载主窗口 XAML 文件
        /// </summary>
        private void LoadMainWindowXaml()
        {
            // Looks only at Views/MainWindow.xaml under the project folder. If that file is
            // missing it logs and returns, leaving _mainWindowDesigner unchanged.
            string mainXamlPath = Path.Combine(
                _currentProject!.Location,
                "Views", "MainWindow.xaml");

            if (!File.Exists(mainXamlPath))
            {
                AppendLog("未找到 MainWindow.xaml，将创建默认窗口");
                return;
            }

            try
            {
                string xamlContent = File.ReadAllText(mainXamlPath);

                // 移除 x:Class 属性以便 XamlReader 解析
                xamlContent = System.Text.RegularExpressions.Regex.Replace(
                    xamlContent,
                    @"x:Class=""[^""]*""",
                    "");

                // 移除 mc:Ignorable 和相关命名空间（XamlReader 不支持）
                xamlContent = System.Text.RegularExpressions.Regex.Replace(
                    xamlContent,
                    @"\s*mc:Ignorable=""[^""]*""",
                    "");

                xamlContent = System.Text.RegularExpressions.Regex.Replace(
                    xamlContent,
                    @"\s*xmlns:mc=""[^""]*""",
                    "");

                xamlContent = System.Text.RegularExpressions.Regex.Replace(
                    xamlContent,
                    @"\s*xmlns:d=""[^""]*""",
                    "");

                using var reader = new StringReader(xamlContent);
                using var xmlReader = XmlReader.Create(reader);
                // The root must load as a Window whose Content is a Panel. If either check fails,
                // the reason is logged and the existing designer is kept.
                if (System.Windows.Markup.XamlReader.Load(xmlReader) is not Window loadedWindow)
                {
                    AppendLog("加载失败：文件内容不是有效的 Window");
                    return;
                }

                if (loadedWindow.Content is not Panel loadedContent)
                {
                    AppendLog("加载失败：窗口内容不是面板容器");
                    return;
                }

                // 创建新的 DesignerWindow 实例
                _mainWindowDesigner = new DesignerWindow
                {
                    Name = "MainWindow",
                    FilePath = System.IO.Path.GetFullPath(mainXamlPath),
                    Title = loadedWindow.Title,
                    Width = loadedWindow.Width,
                    Height = loadedWindow.Height
                };

                _mainWindowDesigner.Controls.Clear();

                // Only FrameworkElement children whose clone is not null are copied, and they keep
                // their original order.
                foreach (UIElement child in loadedContent.Children)
                {
                    if (child is not FrameworkElement feChild) continue;
                    var clone = CloneControl(feChild);
                    if (clone is null) continue;

                    // Canvas coordinates are copied only when they are set; an unset Left or Top
                    // reads as NaN and is left unset on the clone.
                    if (loadedContent is Canvas && feChild is not null)
                    {
                        double x = Canvas.GetLeft(feChild);
                        double y = Canvas.GetTop(feChild);
                        if (!double.IsNaN(x)) Canvas.SetLeft(clone, x);
                        if (!double.IsNaN(y)) Canvas.SetTop(clone, y);
                    }

                    NormalizeLoadedControlName(clone);
                    _mainWindowDesigner.Controls.Add(clone);
                }

                AppendLog($"成功加载 MainWindow.xaml，共 {_mainWindowDesigner.Controls.Count} 个控件");
            }
            catch (System.Exception ex)
            {
                AppendLog("加载 MainWindow.xaml 时出错：" + ex.Message);
                // On any exception, a blank 800×450 designer named MainWindow replaces the
                // previous one; it has no FilePath and no controls.
                _mainWindowDesigner = new DesignerWindow
                {
                    Name = "MainWindow",
                    Title = "MainWindow",
                    Width = 800,
                    Height = 450
                };
            }
        }

        /// <summary>
        /// Reads the first textual occurrence of attr="…". Returns 0 when the attribute is absent
        /// or its value does not parse; XAML numbers are parsed in the invariant culture.
        /// </summary>
        private double GetDoubleAttribute(string text, string attr)
        {
            // The value is the text between attr=" and the next quote. For example, Left="12.5"
            // gives 12.5 under any system locale, and a value of abc gives 0 because TryParse sets
            // its output to 0 when it fails.
            string pattern = attr + "=\"";
            int start = text.IndexOf(pattern);
            if (start < 0) return 0;
            start += pattern.Length;
            int end = text.IndexOf("\"", start);
            string value = text.Substring(start, end - start);
            double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result);
            return result;
        }

        /// <summary>
        /// The string version returns "" when the attribute is absent. The value is returned as raw
        /// text with no XML entity decoding, so A&amp;amp;B stays as written.
        /// </summary>
        private string GetStringAttribute(string text, string attr)
        {
            string pattern = attr + "=\"";
            int start = text.IndexOf(pattern);
            if (start < 0) return "";
            start += pattern.Length;
            int end = text.IndexOf("\"", start);
            return text.Substring(start, end - start);
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e) => Close();

        #endregion

        #region 编辑菜单事件

        /// <summary>
        /// Requires an open project. The name from the input box is trimmed, and a cancelled box
        /// returns an empty string, which fails validation silently.
        /// </summary>
        private void MenuNewChineseScript_Click(object sender, RoutedEventArgs e)
        {
            if (_currentProject is null)
            {
                System.Windows.MessageBox.Show("请先创建或打开项目。", "新建中文脚本", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var input = Interaction.InputBox("请输入脚本名称（不含扩展名）", "新建中文脚本", "NewScript").Trim();
            if (!NewProjectDialog.IsValidProjectName(input))
            {
                // A warning is shown only for text that is not empty and not a valid identifier;
                // an empty entry just returns.
                if (!string.IsNullOrEmpty(input)) System.Windows.MessageBox.Show("脚本名称必须是有效标识符。", "名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var scripts = Path.Combine(_currentProject.Location, "Scripts");
            Directory.CreateDirectory(scripts);
            // Scripts go into the project's Scripts folder with the .chcs extension, and an
            // existing file with the same name is never overwritten.
            var path = Path.Combine(scripts, input + ".chcs");
            if (File.Exists(path)) { System.Windows.MessageBox.Show("同名中文脚本已存在。", "文件已存在", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // The new file contains only a single comment line.
            File.WriteAllText(path, "// 中文脚本：构建前自动翻译为 C#。\r\n");
            RefreshProjectTree();
            // The open document is saved before the editor text is replaced.
            SaveActiveDocument();
            ScriptEditor.Text = File.ReadAllText(path);
            _currentCodeFilePath = path;
            MainTabCtrl.SelectedItem = TabScript;
            AppendLog("新建中文脚本：" + path);
        }

        private void SaveAll_Click(object sender, RoutedEventArgs e)
        {
            // The script tab's text is written directly to its file first, and then the project is
            // saved if one is open.
            if (MainTabCtrl.SelectedItem == TabScript && !string.IsNullOrWhiteSpace(_currentCodeFilePath))
                File.WriteAllText(_currentCodeFilePath, ScriptEditor.Text);
            if (_currentProject is not null) SaveProject(); else AppendLog("没有打开的项目可保存。");
        }

        /// <summary>
        /// In the script tab the command runs on the editor when it can execute. Outside that tab
        /// only Copy and Paste do anything, and they act on designer controls; Undo, Redo and Cut
        /// do nothing there.
        /// </summary>
        private void ExecuteEditorCommand(System.Windows.Input.RoutedUICommand command)
        {
            if (MainTabCtrl.SelectedItem == TabScript)
            {
                if (command.CanExecute(null, ScriptEditor)) command.Execute(null, ScriptEditor);
            }
            else if (command == System.Windows.Input.ApplicationCommands.Copy) CopySelectedControl();
            else if (command == System.Windows.Input.ApplicationCommands.Paste) PasteControl();
        }

        private void EditorUndo_Click(object sender, RoutedEventArgs e) => ExecuteEditorCommand(System.Windows.Input.ApplicationCommands.Undo);
        private void EditorRedo_Click(object sender, RoutedEventArgs e) => ExecuteEditorCommand(System.Windows.Input.ApplicationCommands.Redo);
        private void EditorCut_Click(object sender, RoutedEventArgs e) => ExecuteEditorCommand(System.Windows.Input.ApplicationCommands.Cut);
        private void EditorCopy_Click(object sender, RoutedEventArgs e) => ExecuteEditorCommand(System.Windows.Input.ApplicationCommands.Copy);
        private void EditorPaste_Click(object sender, RoutedEventArgs e) => ExecuteEditorCommand(System.Windows.Input.ApplicationCommands.Paste);

        private void FindInEditor_Click(object sender, RoutedEventArgs e)
        {
            if (MainTabCtrl.SelectedItem != TabScript) { AppendLog("查找功能需要先切换到脚本视图。"); return; }
            var query = Interaction.InputBox("请输入要查找的文字", "查找", ScriptEditor.Selection.Text);
            if (string.IsNullOrEmpty(query)) return;
            // The search starts one character past the caret so a repeated search moves forward,
            // and it wraps to the start when nothing follows. For example, in "abab" with the
            // caret at 0, searching "ab" finds index 2; searching again starts at 3, finds
            // nothing, and wraps to 0.
            var text = ScriptEditor.Text; var start = System.Math.Min(GetEditorCaretOffset() + 1, text.Length);
            var index = text.IndexOf(query, start, System.StringComparison.OrdinalIgnoreCase);
            if (index < 0 && start > 0) index = text.IndexOf(query, 0, System.StringComparison.OrdinalIgnoreCase);
            if (index < 0) { AppendLog("未找到：" + query); return; }
            // ScrollToLine moves the caret to the line start, so the match is selected after it.
            ScriptEditor.Focus(); ScriptEditor.ScrollToLine(ScriptEditor.GetLineIndexFromCharacterIndex(index)); ScriptEditor.Select(index, query.Length);
        }

        // Line breaks count as one character, as in ScriptEditor.Text.
        private int GetEditorCaretOffset() => new System.Windows.Documents.TextRange(ScriptEditor.Document.ContentStart, ScriptEditor.Selection.Start).Text.Replace("\r\n", "\n").Length;
        /// <summary>
        /// The editor font size stays between 8 and 28 points, and the reset sets it back to 13.
        /// </summary>
        private void ZoomIn_Click(object sender, RoutedEventArgs e) => ScriptEditor.FontSize = System.Math.Min(28, ScriptEditor.FontSize + 1);
        private void ZoomOut_Click(object sender, RoutedEventArgs e) => ScriptEditor.FontSize = System.Math.Max(8, ScriptEditor.FontSize - 1);
        private void ZoomReset_Click(object sender, RoutedEventArgs e) => ScriptEditor.FontSize = 13;
        
        /// <summary>
        /// These menu items call the designer-level Undo, Redo, Copy and Paste directly; they do
        /// not check the active tab the way the Editor* handlers do.
        /// </summary>
        private void MenuUndo_Click(object sender, RoutedEventArgs e) => Undo();

        private void MenuRedo_Click(object sender, RoutedEventArgs e) => Redo();

        private void MenuCopy_Click(object sender, RoutedEventArgs e) => CopySelectedControl();

        private void MenuPaste_Click(object sender, RoutedEventArgs e) => PasteControl();

        #endregion

        #region 运行菜单事件

        /// <summary>
        /// Runs the preview window for the current design.
        /// </summary>
        private void MenuDebug_Click(object sender, RoutedEventArgs e)
            => RunPreviewWindow();

        #endregion

        #region 帮助菜单事件

        /// <summary>
        /// Shows fixed about text; no project or editor state is read or changed.
        /// </summary>
        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                "LingCode IDE\n" +
                "C# 中文源文件使用 .chcs；XAML 保持标准英文 .xaml，可在项目树右键以源码方式打开。\n\n" +
                "运行菜单提供编译并运行、项目属性/程序图标设置、独立发布和单文件发布。Native AOT 静态编译仅支持控制台项目，WPF 不支持 Native AOT。\n\n" +
                "快捷键：Ctrl+S 保存，Ctrl+C/V 复制粘贴，Ctrl+Z/Y 撤销重做。" +
                "购买或售后咨询请联系开发者微信devcontact1 或 devcontact2 官网：http://ide.example/",
                "关于 LingCode",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        #endregion

        #region 视图切换事件

        /// <summary>
        /// From the script tab, with a project open and a .xaml file other than App.xaml in the
        /// editor, the text is saved and reloaded as a designer. In every other case the handler
        /// only selects the design tab. If the reload returns null, the handler returns without
        /// logging the switch.
        /// </summary>
        private void SwitchDesignView_Click(object sender, RoutedEventArgs e)
        {
            if (_currentProject is not null &&
                MainTabCtrl.SelectedItem == TabScript &&
                !string.IsNullOrWhiteSpace(_currentCodeFilePath) &&
                _currentCodeFilePath.EndsWith(".xaml", System.StringComparison.OrdinalIgnoreCase) &&
                !Path.GetFileName(_currentCodeFilePath).Equals("App.xaml", System.StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllText(_currentCodeFilePath, ScriptEditor.Text);
                var loadedWindow = LoadWindowFromXamlContent(_currentCodeFilePath);
                if (loadedWindow is null) return;
                if (loadedWindow.Name == "MainWindow") _mainWindowDesigner = loadedWindow;
                else
                {
                    // Removing by name before adding keeps a single designer entry for each window
                    // name.
                    _windows.RemoveAll(window => window.Name == loadedWindow.Name);
                    _windows.Add(loadedWindow);
                }
                OpenDesignerWindow(loadedWindow);
            }
            else
            {
                MainTabCtrl.SelectedItem = TabDesign;
            }
            AppendLog("切换设计视图");
        }

        /// <summary>
        /// Only selects the script tab; the editor content and the current file stay as they are.
        /// </summary>
        private void SwitchScriptView_Click(object sender, RoutedEventArgs e)
        {
            MainTabCtrl.SelectedItem = TabScript;
            AppendLog("切换脚本视图");
        }

        #endregion
    }
}
