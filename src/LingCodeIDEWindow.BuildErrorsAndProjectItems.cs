using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using System.Text;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Linq;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        /// <summary>
        /// Opens a modal preview built from the designer surface. Its size comes from SimWindow and
        /// the other window settings come from _currentWindow. Each FrameworkElement child of
        /// SimWindowClient is cloned onto a fresh Canvas; other children, and those whose clone is
        /// null, are left out.
        /// </summary>
        private void RunPreviewWindow()
        {
            if (_currentWindow == null)
            {
                MessageBox.Show("请先创建窗口");
                return;
            }
            Window previewWindow = new Window();
            previewWindow.Title = "运行预览";
            previewWindow.Width = SimWindow.Width;
            previewWindow.Height = SimWindow.Height;

            // 继承窗口属性
            previewWindow.MinWidth = _currentWindow.MinWidth;
            previewWindow.MinHeight = _currentWindow.MinHeight;
            previewWindow.WindowStartupLocation = _currentWindow.WindowStartupLocation;
            previewWindow.WindowState = _currentWindow.WindowState;
            previewWindow.WindowStyle = _currentWindow.WindowStyle;
            previewWindow.ResizeMode = _currentWindow.ResizeMode;
            previewWindow.Background = _currentWindow.Background;
            previewWindow.Topmost = _currentWindow.Topmost;
            previewWindow.ShowInTaskbar = _currentWindow.ShowInTaskbar;

            Canvas previewCanvas = new Canvas();
            foreach (UIElement child in SimWindowClient.Children)
            {
                if (child is FrameworkElement control)
                {
                    // 创建控件副本
                    var clone = CloneControl(control);
                    if (clone != null)
                    {
                        // 复制位置
                        Canvas.SetLeft(clone, Canvas.GetLeft(control));
                        Canvas.SetTop(clone, Canvas.GetTop(control));
                        previewCanvas.Children.Add(clone);
                    }
                }
            }
            previewWindow.Content = previewCanvas;
            // Owner keeps the preview above the IDE. ShowDialog blocks here until the preview
            // closes.
            previewWindow.Owner = this;
            previewWindow.ShowDialog();
        }

        /// <summary>
        /// True for MSBuild lines such as "W.xaml.cs(3,7): error CS1002: ..." and for forms without
        /// a location like "error MC3000:", which need at least two letters before the code digits.
        /// Warning lines never match, so they are shown as plain compile info.
        /// </summary>
        private static bool IsCompilerErrorLine(string line)
            => line.Contains(": error ", StringComparison.OrdinalIgnoreCase)
                || Regex.IsMatch(line, @"\berror\s+[A-Z]{2,}\d+\s*:", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Jumps from a formatted diagnostic block to its .chcs source. It only understands the
        /// "位置：" line written by FormatBuildDiagnostic, so the two formats must change together.
        /// </summary>
        private void TxtErrors_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int index = TxtErrors.GetCharacterIndexFromPoint(e.GetPosition(TxtErrors), true);
            if (index < 0) return;

            string text = TxtErrors.Text;
            // 从点击处往后两个字符开始找，点在“位置：”本身上时也找到本行
            int lineStart = text.LastIndexOf("位置：", Math.Min(text.Length - 1, index + 2), StringComparison.Ordinal);
            if (lineStart < 0) return;
            // The location line is always followed by further lines of its block, so a line break
            // is expected here. A location with no break after it is ignored.
            int lineEnd = text.IndexOfAny(new[] { '\r', '\n' }, lineStart);
            if (lineEnd < 0) return;

            // The fullwidth punctuation and spacing must match the location line built in
            // FormatBuildDiagnostic exactly.
            var match = Regex.Match(text[lineStart..lineEnd], @"^位置：(?<file>.+)（第 (?<line>\d+) 行，第 \d+ 列）$", RegexOptions.CultureInvariant);
            if (!match.Success) return;

            string sourceFile = match.Groups["file"].Value;
            // A diagnostic that could not be mapped back shows the generated file path. That path
            // fails the .chcs test, so no jump happens.
            if (!sourceFile.EndsWith(".chcs", StringComparison.OrdinalIgnoreCase) || !File.Exists(sourceFile)) return;

            int targetLine = int.Parse(match.Groups["line"].Value, System.Globalization.CultureInfo.InvariantCulture);
            // Runs before the editor text and _currentCodeFilePath are replaced, so it still acts
            // on the document that was open before the jump.
            SaveActiveDocument();
            ScriptEditor.Text = File.ReadAllText(sourceFile);
            // 按编辑器的文本计算偏移：换行算一个字符，与 Select 使用的偏移一致
            string content = ScriptEditor.Text;
            _currentCodeFilePath = sourceFile;
            MainTabCtrl.SelectedItem = TabScript;

            int offset = 0;
            for (int current = 1; current < targetLine; current++)
            {
                int nextBreak = content.IndexOf('\n', offset);
                if (nextBreak < 0) break;
                offset = nextBreak + 1;
            }
            int end = content.IndexOf('\n', offset);
            if (end < 0) end = content.Length;
            ScriptEditor.Focus();
            ScriptEditor.ScrollToLine(targetLine - 1);
            ScriptEditor.Select(offset, Math.Max(0, end - offset));
            AppendLog($"已定位到错误行：{System.IO.Path.GetFileName(sourceFile)} 第 {targetLine} 行");
            e.Handled = true;
        }

        /// <summary>
        /// May be called from any thread; Append runs synchronously on the dispatcher. Each call
        /// rewrites the whole error box, so the cost grows with what is already shown.
        /// </summary>
        private void AppendBuildError(string message, string? generatedProjectFolder = null)
        {
            void Append()
            {
                StringBuilder updated = new StringBuilder(TxtErrors.Text);

                // TrimEntries plus the whitespace check drop blank lines. Error lines expand to a
                // multi-line block, and any other line is prefixed as compile info.
                IEnumerable<string> lines = message
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.TrimEntries)
                    .SelectMany(line => IsCompilerErrorLine(line)
                        ? new[] { FormatBuildDiagnostic(line, generatedProjectFolder) }
                        : // MSBuild 同一错误还会在下一行输出“已生成...”汇总，定位信息已包含在诊断消息本身。
                            string.IsNullOrWhiteSpace(line)
                                ? Array.Empty<string>()
                                : new[] { "编译信息：" + line });
                foreach (string line in lines)
                {
                    // A separator goes only between entries, so the box never ends with a line
                    // break.
                    if (updated.Length > 0)
                    {
                        updated.AppendLine();
                    }
                    updated.Append(line);
                }

                TxtErrors.Text = updated.ToString();
                TxtErrors.ScrollToEnd();
            }

            if (Dispatcher.CheckAccess()) Append();
            else Dispatcher.Invoke(Append);
        }

        private string FormatBuildDiagnostic(string diagnostic, string? generatedProjectFolder)
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                diagnostic,
                @"^(?<file>.+)\((?<line>\d+),(?<column>\d+)\):\s*(?<severity>error|warning)\s+(?<code>[A-Z]+\d+):\s*(?<message>.*?)(?:\s+\[.*\])?$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
                    | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            if (!match.Success) return diagnostic;

            string reportedFile = match.Groups["file"].Value.Trim();
            int line = int.Parse(match.Groups["line"].Value, System.Globalization.CultureInfo.InvariantCulture);
            int column = int.Parse(match.Groups["column"].Value, System.Globalization.CultureInfo.InvariantCulture);
            string code = match.Groups["code"].Value;
            string errorMessage = match.Groups["message"].Value.Trim();
            string sourceFile = ResolveChineseSourceFile(reportedFile, generatedProjectFolder) ?? reportedFile;
            // When sourceFile is the .chcs file, the generated line number is used on it
            // unchanged. The shown code therefore matches only where the two files line up one to
            // one.
            string source = GetSourceLine(sourceFile, line);

            var detail = new StringBuilder();
            // This line is parsed back by TxtErrors_PreviewMouseDoubleClick; keep both in step.
            detail.AppendLine($"位置：{sourceFile}（第 {line} 行，第 {column} 列）");
            detail.AppendLine($"错误：{code} - {errorMessage}");
            detail.AppendLine($"建议：{GetBuildFixSuggestion(code, errorMessage)}");
            // When the source line cannot be read, the generated file name is shown instead.
            if (!string.IsNullOrWhiteSpace(source)) detail.Append($"代码：{source.Trim()}");
            else detail.Append($"生成文件：{reportedFile}");
            return detail.ToString().TrimEnd();
        }

        /// <summary>
        /// Maps a file under the generated project folder back to its Chinese source under the
        /// project location, or returns null. For relative "Views\W.xaml.cs" it tries
        /// "Views\W.xaml.cs.chcs" first, then "Views\W.xaml.chcs".
        /// </summary>
        private string? ResolveChineseSourceFile(string generatedFile, string? generatedProjectFolder)
        {
            if (_currentProject == null || string.IsNullOrWhiteSpace(generatedProjectFolder)) return null;
            string generatedRoot = System.IO.Path.GetFullPath(generatedProjectFolder);
            string generatedPath = System.IO.Path.GetFullPath(generatedFile);
            // The trailing separator stops a sibling such as "gen2" from passing as inside "gen".
            // The root folder itself is rejected as well.
            if (!generatedPath.StartsWith(generatedRoot + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return null;

            string relative = System.IO.Path.GetRelativePath(generatedRoot, generatedPath);
            string sourceRoot = _currentProject.Location;
            string[] candidates =
            {
                System.IO.Path.Combine(sourceRoot, relative + ".chcs"),
                System.IO.Path.ChangeExtension(System.IO.Path.Combine(sourceRoot, relative), ".chcs")
            };
            return candidates.FirstOrDefault(System.IO.File.Exists);
        }

        /// <summary>
        /// Line numbers are 1-based. Returns an empty string for a missing file, a number below 1,
        /// or a number past the last line. Reading stops at the requested line.
        /// </summary>
        private static string GetSourceLine(string sourceFile, int lineNumber)
        {
            if (!File.Exists(sourceFile) || lineNumber < 1) return string.Empty;
            using var reader = File.OpenText(sourceFile);
            for (int current = 1; current <= lineNumber; current++)
            {
                string? text = reader.ReadLine();
                if (text == null) return string.Empty;
                if (current == lineNumber) return text;
            }
            return string.Empty;
        }

        private static string GetBuildFixSuggestion(string code, string message)
        {
            string lower = message.ToLowerInvariant();
            // Codes compare case-insensitively. An unknown code falls back first on an English or
            // Chinese "does not exist" message, then on a generic hint.
            return code.ToUpperInvariant() switch
            {
                "CS1002" => "语句末尾通常缺少分号；请检查本行及上一行是否以中文分号“；”或英文分号“;”结束。",
                "CS1526" => "创建窗口/对象实例需要构造调用，例如“NewWindow 新窗口 = 新建 NewWindow();”。请确认类型名后有括号，并在赋值时使用“新建”创建实例。",
                "CS0103" => "此名称在当前作用域未定义。请检查拼写、变量声明位置、控件的 XAML 名称，以及控件是否确实存在。",
                "CS0246" => "找不到该类型或命名空间。请检查类型名称拼写，并在文件顶部添加对应的“使用 ...;”或引用所需程序集。",
                "CS1061" => "该类型没有此属性或方法。请确认对象类型与成员名称匹配，并使用该控件/对象支持的成员。",
                "CS0029" or "CS0266" => "赋值两侧类型不兼容。请检查变量类型和值的类型，必要时使用正确的转换或调整声明类型。",
                "CS1503" => "方法参数类型不匹配。请根据方法提示检查调用参数的数量、顺序及类型。",
                "CS0120" => "实例成员不能直接从静态上下文调用。请通过对象实例调用，或确认成员是否应该声明为静态。",
                "CS0104" => "名称存在歧义。请使用完整命名空间限定类型，或移除冲突的“使用”声明。",
                "CS1513" => "缺少右花括号“}”。请检查类、方法和条件语句的代码块是否成对闭合。",
                "CS1514" => "缺少左花括号“{”。请检查命名空间或类型声明后的代码块。",
                "CS1022" => "文件末尾附近存在多余或缺失的花括号，或代码放在了类型声明之外。",
                "CS0106" => "此位置不允许使用该修饰符。请检查公共/私有/静态等修饰符是否写在类成员声明处。",
                "MC3000" => "XAML 格式无效。请检查引号、尖括号及属性值；属性值中的引号需正确转义。",
                "XDG0008" => "XAML 无法识别此类型。请确认类型名称、命名空间映射和程序集引用正确。",
                _ when lower.Contains("does not exist") || message.Contains("不存在", StringComparison.Ordinal)
                 => "检查名称是否拼写正确、是否已声明，以及当前文件是否能访问该成员。",
                _ => "查看上方错误码和代码行，按错误描述检查语法、名称、类型及引用；双击错误可定位到对应中文源文件。"
            };
        }

        /// <summary>
        /// The message is trimmed. The write runs synchronously on TxtOutput's dispatcher whatever
        /// thread calls this.
        /// </summary>
        private void AppendLog(string msg)
        {
            // 日志与状态栏都由 LogAppender 写入。
            var appender = new LogAppender { Window = this, msg = msg.Trim() };
            if (TxtOutput.Dispatcher.CheckAccess()) appender.AppendStatus();
            else TxtOutput.Dispatcher.Invoke(appender.AppendStatus);
        }

        private void AddWindow_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = ProjectTree.SelectedItem as TreeViewItem;
            if (currentItem == null) return;

            string targetPath = GetTargetFolderPath(currentItem);
            if (string.IsNullOrEmpty(targetPath))
                return;

            string windowName = Microsoft.VisualBasic.Interaction
                .InputBox("请输入窗口名称（不含扩展名）", "新建窗口", "NewWindow").Trim();

            if (string.IsNullOrEmpty(windowName))
                return;
            // The name becomes both file names and a class name, so it must pass as a C#
            // identifier.
            if (!NewProjectDialog.IsValidProjectName(windowName))
            {
                MessageBox.Show("窗口名称必须是有效且非关键字的 C# 标识符。", "名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string xamlPath = Path.Combine(targetPath, windowName + ".xaml");
            string codePath = Path.Combine(targetPath, windowName + ".xaml.cs.chcs");

            // Rejects the name if either file already exists in the target folder, or if any
            // registered window has that name, even one in another folder.
            if (File.Exists(xamlPath) || File.Exists(codePath) ||
                _windows.Any(window => window.Name == windowName))
            {
                MessageBox.Show("同名窗口或文件已存在。", "名称重复", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 使用翻译后的类名
            string translatedClassName = ChineseCodeTranslator.Translate($"{_currentProject.Name}.{windowName}");

            // 生成XAML文件
            string xamlContent = $@"<Window x:Class=""{translatedClassName}""
        xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
        xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
        Title=""{windowName}"" Height=""450"" Width=""800"">
    <Canvas />
</Window>";

            // x:Class holds the translated, project-qualified name. The code-behind written next
            // declares the untranslated names, so both must translate to the same class.
            File.WriteAllText(xamlPath, xamlContent);
            // 生成代码隐藏中文文件
            string sourceClassName = windowName;
            // Doubled braces are literal braces in this interpolated verbatim string.
            string codeContent = $@"使用 系统.窗口系统;

命名空间 {_currentProject.Name}
{{
    公共 部分类 {sourceClassName} : 窗口
    {{
        公共 {sourceClassName}()
        {{
            初始化组件();
        }}
    }}
}}";

            File.WriteAllText(codePath, codeContent);
            // 注册到窗口列表
            var designer = new DesignerWindow
            {
                Name = windowName,
                Title = windowName,
                FilePath = Path.GetFullPath(xamlPath),
                Width = 800,
                Height = 450,
                Background = Brushes.White,
                WindowStyle = WindowStyle.SingleBorderWindow,
                ResizeMode = ResizeMode.CanResize,
                ShowInTaskbar = true,
                Topmost = false
            };
            designer.Controls.Clear();
            // MainWindow lives only in _mainWindowDesigner; every other window goes into _windows.
            if (windowName == "MainWindow")
                _mainWindowDesigner = designer;
            else
                _windows.Add(designer);

            RefreshProjectTree();
            OpenDesignerWindow(designer);
            AppendLog("已添加窗口：" + windowName);
        }

        /// <summary>获取目标文件夹路径（文件所在文件夹、文件夹本身或项目的Views文件夹）</summary>
        private string GetTargetFolderPath(TreeViewItem item)
        {
            string path = item.Tag as string;
            if (path != null && File.Exists(path))
            {
                // 如果是文件，使用其所在文件夹
                return Path.GetDirectoryName(path);
            }
            else
            {
                string folder = item.Tag as string;
                // 如果是项目，使用Views文件夹（项目根也是文件夹，须先判断）
                if (string.Equals(folder, _currentProject?.Location, StringComparison.OrdinalIgnoreCase))
                {
                    // Creates the Views folder on first use; an existing folder is returned as is.
                    return Directory.CreateDirectory(Path.Combine(_currentProject.Location, "Views")).FullName;
                }
                else if (folder != null && Directory.Exists(folder))
                {
                    // 如果是文件夹，直接使用
                    return folder;
                }
                else return null;
            }
        }
        private void AddClass_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = ProjectTree.SelectedItem as TreeViewItem;
            if (currentItem == null) return;

            string targetPath = GetTargetFolderPath(currentItem);
            if (string.IsNullOrEmpty(targetPath))
                return;

            string className = Microsoft.VisualBasic.Interaction.
                InputBox("请输入类名", "新建C#类", "MyClass");

            if (string.IsNullOrWhiteSpace(className)) return;

            // The ".cs.chcs" suffix matches the first candidate tried by ResolveChineseSourceFile.
            string fileName = className + ".cs.chcs";
            string filePath = Path.Combine(targetPath, fileName);
            string content = $@"使用 系统;

命名空间 {_currentProject.Name}
{{
    公共 类 {className}
    {{
        公共 {className}()
        {{
        }}
    }}
}}";

            File.WriteAllText(filePath, content);
            RefreshProjectTree();
            AppendLog("已添加中文类文件：" + className + ".cs.chcs");
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ProjectTree.SelectedItem as TreeViewItem;
            if (selectedItem == null) return;

            string path = selectedItem.Tag as string;
            if (string.IsNullOrEmpty(path)) return;

            // Must be read before deletion, because afterwards the path no longer exists either
            // way.
            bool isDir = Directory.Exists(path);
            string itemType = isDir ? "文件夹" : "文件";
            string message = $"确定要删除{itemType}“{Path.GetFileName(path)}”吗？\n此操作不可恢复。";

            if (MessageBox.Show(message, "确认删除", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    if (isDir)
                    {
                        // The delete is recursive, so every file below the folder goes too.
                        Directory.Delete(path, true);
                        // 文件夹下的窗口一并从内存中移除
                        _windows.RemoveAll(w => IsAtOrUnder(GetWindowXamlPath(w), path));
                        if (_mainWindowDesigner != null && IsAtOrUnder(GetWindowXamlPath(_mainWindowDesigner), path))
                            _mainWindowDesigner = null;
                    }
                    else
                    {
                        File.Delete(path);
                    }
                    // 编辑器不再保存到已删除的路径
                    if (IsAtOrUnder(_currentCodeFilePath, path))
                        _currentCodeFilePath = string.Empty;

                    // 如果是窗口文件，需要从窗口列表中移除
                    if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".xaml.chcs", StringComparison.OrdinalIgnoreCase))
                    {
                        string fileName = Path.GetFileName(path);
                        // Both "Login.xaml.chcs" and "Login.xaml" give "Login". Windows are then
                        // removed by name alone, wherever they live.
                        string winName = fileName.EndsWith(".xaml.chcs", StringComparison.OrdinalIgnoreCase)
                            ? fileName[..^".xaml.chcs".Length]
                            : Path.GetFileNameWithoutExtension(fileName);
                        // 从MainWindow设计器或窗口列表中移除
                        if (winName == "MainWindow")
                            _mainWindowDesigner = null;
                        else
                            _windows.RemoveAll(w => w.Name == winName);
                        AppendLog("已从内存中移除窗口：" + winName);
                    }

                    RefreshProjectTree();
                    AppendLog("已删除：" + path);
                }
                catch (Exception ex)
                {
                    // Anything deleted before the exception stays deleted, and the tree is not
                    // refreshed in this case.
                    MessageBox.Show("删除失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// newName is combined with the parent folder as entered. After the move, every remembered
        /// path at or under the old path is rebased onto the new one. This includes the project
        /// location when the root itself is renamed.
        /// </summary>
        private void RenameItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ProjectTree.SelectedItem as TreeViewItem;
            if (selectedItem == null) return;

            string path = selectedItem.Tag as string;
            if (string.IsNullOrEmpty(path)) return;

            string currentName = Path.GetFileName(path);
            string newName = Microsoft.VisualBasic.Interaction.InputBox("请输入新名称", "重命名", currentName);

            if (string.IsNullOrWhiteSpace(newName) || newName == currentName)
                return;

            string directory = Path.GetDirectoryName(path);
            string newPath = Path.Combine(directory, newName);

            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Move(path, newPath);
                }
                else
                {
                    File.Move(path, newPath);
                }
                // IDE 记住的位于旧路径或其下的路径都改到新路径下（窗口路径先算，它可能依赖项目位置）
                string Moved(string p) => IsAtOrUnder(p, path) ? Path.GetFullPath(Path.Combine(newPath, Path.GetRelativePath(path, p))) : p;
                // Append may add a null main window, which OfType filters out.
                foreach (var window in _windows.Append(_mainWindowDesigner).OfType<DesignerWindow>())
                    window.FilePath = Moved(GetWindowXamlPath(window));
                _currentProject.Location = Moved(_currentProject.Location);
                _currentCodeFilePath = Moved(_currentCodeFilePath);
                RefreshProjectTree();
                AppendLog("已重命名：" + currentName + " -> " + newName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("重命名失败：" + ex.Message);
            }
        }

        /// <summary>path 是 root 本身或位于 root 之下时返回 true；空路径返回 false。</summary>
        private static bool IsAtOrUnder(string path, string root)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // With root "C:\p": "C:\p\a" gives "a" (true), "C:\pq" gives "..\pq" (false), and a
            // path on another drive comes back rooted (false).
            string relative = Path.GetRelativePath(root, path);
            return relative == "." || (relative != ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) && !Path.IsPathRooted(relative));
        }

        /// <summary>
        /// When no MainWindow was loaded, its designer is created here with defaults and no file
        /// path.
        /// </summary>
        private void ShowMainWindowDesigner()
        {
            if (_mainWindowDesigner == null)
            {
                _mainWindowDesigner = new DesignerWindow
                {
                    Name = "MainWindow",
                    Title = "MainWindow",
                    Width = 800,
                    Height = 450,
                };
            }
            OpenDesignerWindow(_mainWindowDesigner);
            AppendLog("打开MainWindow设计器");

        }

        /// <summary>WPF 元素（含窗口）的全部公共事件名，加载设计器 XAML 时据此移除事件处理器属性。</summary>
        private static readonly HashSet<string> DesignerEventNames = typeof(FrameworkElement).Assembly.GetExportedTypes()
            .Where(type => typeof(FrameworkElement).IsAssignableFrom(type))
            .SelectMany(type => type.GetEvents())
            .Select(eventInfo => eventInfo.Name)
            .ToHashSet(StringComparer.Ordinal);

        /// <summary>直接从XAML文件内容加载窗口及控件，避免调用构造函数</summary>
        private DesignerWindow LoadWindowFromXamlContent(string xamlPath)
        {
            // Declared outside the try so the finally block can close it on every path.
            Window? loadedWindow = null;
            try
            {
                // 1. 读取XAML原始内容
                string rawXaml = File.ReadAllText(xamlPath);

                // 2. 清理XAML内容：移除x:Class以便无代码的情况下加载
                string cleanedXaml = rawXaml;

                // 移除x:Class属性
                cleanedXaml = Regex.Replace(cleanedXaml, @"x:Class=""[^""]*""", "");

                // 移除mc:Ignorable属性和xmlns:mc声明
                cleanedXaml = Regex.Replace(cleanedXaml, @"\s*mc:Ignorable=""[^""]*""", "");
                cleanedXaml = Regex.Replace(cleanedXaml, @"\s*xmlns:mc=""[^""]*""", "");
                cleanedXaml = Regex.Replace(cleanedXaml, @"\s*xmlns:d=""[^""]*""", "");

                // 3. 解析Image的Source引用
                cleanedXaml = ResolveImageResourcesForDesigner(cleanedXaml, xamlPath);

                // 4. 移除事件处理器属性（无代码时 XamlReader 无法加载），保留其他属性
                cleanedXaml = Regex.Replace(cleanedXaml,
                    @"\s+([A-Z][a-zA-Z0-9]*)=\""[^\""]*\""",
                    match =>
                    {
                        // Only unprefixed, capitalised attributes with double-quoted values reach
                        // here. Names in DesignerEventNames, such as Click, are removed and
                        // others, such as Width, are kept. The bindings are restored later from
                        // the raw text, not from this copy.
                        string attrName = match.Value.Trim().Split('=')[0].Trim();
                        return DesignerEventNames.Contains(attrName) ? "" : match.Value;
                    });

                // 移除标签结束前剩余的空格
                cleanedXaml = Regex.Replace(cleanedXaml, @"\s+>", ">");

                // 5. 使用XamlReader加载无代码的XAML，实例化控件树
                using var stringReader = new StringReader(cleanedXaml);
                using var xmlReader = System.Xml.XmlReader.Create(stringReader);
                // A root that is not a Window gives null here.
                loadedWindow = XamlReader.Load(xmlReader) as Window;

                if (loadedWindow == null)
                    return null;

                // 5. 提取Canvas及子控件
                var canvas = loadedWindow.Content as Panel;
                // Any Panel passes this check, but controls are copied only when it is a Canvas.
                // Another panel type therefore yields a designer with no controls.
                if (canvas == null)
                    return null;

                // 6. 创建设计器窗口
                string fileName = Path.GetFileName(xamlPath);
                string winName = Path.GetFileNameWithoutExtension(fileName);
                // IconPath is read from the raw XAML text because the loaded window exposes Icon
                // only as an image, not as the path. A malformed document throws there and lands
                // in the catch.
                var designer = new DesignerWindow
                {
                    Name = winName,
                    FilePath = Path.GetFullPath(xamlPath),
                    Title = loadedWindow.Title,
                    IconPath = XDocument.Parse(rawXaml).Root?.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == "Icon")?.Value ?? string.Empty,
                    Width = loadedWindow.Width,
                    Height = loadedWindow.Height,
                    Background = loadedWindow.Background,
                    WindowStyle = loadedWindow.WindowStyle,
                    ResizeMode = loadedWindow.ResizeMode,
                    ShowInTaskbar = loadedWindow.ShowInTaskbar,
                    Topmost = loadedWindow.Topmost,
                    WindowStartupLocation = loadedWindow.WindowStartupLocation,
                    MinWidth = loadedWindow.MinWidth,
                    MinHeight = loadedWindow.MinHeight,
                    WindowState = loadedWindow.WindowState
                };

                designer.Controls.Clear();

                // 克隆控件树
                foreach (UIElement child in canvas.Children)
                {
                    if (child is FrameworkElement control)
                    {
                        var clone = CloneControl(control);
                        if (clone != null && canvas is Canvas)
                        {
                            double left = Canvas.GetLeft(control);
                            double top = Canvas.GetTop(control);
                            // NaN means unset, and skipping it keeps the clone's position unset on
                            // that axis too.
                            if (!double.IsNaN(left)) Canvas.SetLeft(clone, left);
                            if (!double.IsNaN(top)) Canvas.SetTop(clone, top);

                            NormalizeLoadedControlName(clone);
                            designer.Controls.Add(clone);
                        }
                    }
                }

                // 7. 重新注入事件绑定
                InjectEventBindings(designer, rawXaml);

                return designer;
            }
            catch (Exception ex)
            {
                // Every failure is logged and yields null, so callers must handle null.
                AppendLog("加载窗口文件失败：" + ex.Message);
                return null;
            }
            finally
            {
                // 读取完后关闭这个从未显示的窗口：WPF 把它计入应用程序的窗口，不关闭则关掉 IDE 后进程不退出
                loadedWindow?.Close();
            }
        }

        /// <summary>
        /// Names that are stored translated in the XAML are shown in their Chinese form. A name
        /// that translates to itself is left alone.
        /// </summary>
        private static void NormalizeLoadedControlName(FrameworkElement control)
        {
            if (string.IsNullOrWhiteSpace(control.Name)) return;
            string chineseName = ChineseCodeTranslator.TranslateToChinese(control.Name);
            if (!string.Equals(chineseName, control.Name, StringComparison.Ordinal))
                control.Name = chineseName;
        }


        // 生成默认名称（如：按钮1、按钮2）
        private string GenerateDefaultName(string baseType)
        {
            // 获取当前类型的计数器，如果没有则初始化
            if (!_controlNameCounter.ContainsKey(baseType))
                _controlNameCounter[baseType] = 0;

            // 递增计数器
            _controlNameCounter[baseType]++;

            // 使用翻译后的标识符
            string localizedType = ChineseCodeTranslator.GetDefaultControlIdentifier(baseType); // "按钮", "文本", "输入框"... 或保持英文

            // 生成最终名称
            string name = $"{localizedType}{_controlNameCounter[baseType]}";

            // 确保唯一性
            while (SimWindowClient.Children.OfType<FrameworkElement>().Any(control => control.Name == name))
            {
                // The counter for a type only grows. With 按钮3 already placed and the counter at 2,
                // the next name is 按钮4. Uniqueness is checked only against direct children of
                // SimWindowClient.
                _controlNameCounter[baseType]++;
                name = $"{localizedType}{_controlNameCounter[baseType]}";
            }

            return name;
        }
    }
}
