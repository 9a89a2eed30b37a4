/*
 * Handles the IDE window's project commands and its visual designer surface. Project properties
 * are read from the project's .csproj into a dialog whose state and handlers live on a
 * ProjectPropertiesContext. Build, run and publish first save the open code and designer, then
 * translate the project into a generated folder and run dotnet on that copy, with process output
 * passed to a BuildOutputCollector. The designer takes toolbox drags into the simulated window,
 * selects controls with an adorner and moves them under mouse capture. It also serializes controls
 * through XamlWriter, either to clone one or to rewrite Views/MainWindow.xaml from the canvas
 * children.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        // =========================
        // ★★★ 项目属性 ★★★
        // =========================
        private void ProjectProperties_Click(object sender, RoutedEventArgs e)
        {
            // The context is built before the project check; it only carries state for this one
            // dialog and is dropped if a check below returns early.
            var context = new ProjectPropertiesContext { Owner = this };
            if (_currentProject == null)
            {
                MessageBox.Show(this, "请先打开或创建项目。", "项目属性", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The project file is looked up as Location\Name.csproj, so a project file with any
            // other name is reported as not found.
            context.projectFile = Path.Combine(_currentProject.Location, _currentProject.Name + ".csproj");
            if (!File.Exists(context.projectFile))
            {
                MessageBox.Show(this, "找不到项目文件：" + context.projectFile, "项目属性", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Loaded once into the context, so every GetProjectValue call below reads from this
            // same in-memory document.
            context.projectXml = XDocument.Load(context.projectFile);

            // Both brushes come from this window's resources, so the dialog uses the IDE's own
            // panel colours.
            context.dialog = new Window
            {
                Title = "项目属性与程序信息",
                Owner = this,
                Width = 560,
                Height = 540,
                MinWidth = 500,
                MinHeight = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.CanResize,
                Background = (Brush)Resources["PanelBg"],
                Foreground = (Brush)Resources["DarkText"]
            };

            var root = new DockPanel { Margin = new Thickness(18) };
            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var save = new Button { Content = "保存", MinWidth = 90, Margin = new Thickness(5), Padding = new Thickness(8, 4, 8, 4) };
            var cancel = new Button { Content = "取消", MinWidth = 90, Margin = new Thickness(5), Padding = new Thickness(8, 4, 8, 4) };
            // The button bar is docked and added before the scroll viewer because a DockPanel
            // stretches its last child over the remaining space, which must be the form.
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);

            context.form = new Grid();
            // Column 0 is a fixed 135-pixel label column; column 1 takes all remaining width for
            // the editable values.
            context.form.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(135) });
            context.form.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            root.Children.Add(new ScrollViewer { Content = context.form, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            context.dialog.Content = root;

            // Keys are the MSBuild property names, compared ordinally. Each value is the TextBox
            // from AddFormRow, prefilled with the current property or a fallback such as the
            // project name or 1.0.0.
            context.fields = new Dictionary<string, TextBox>(StringComparer.Ordinal)
            {
                ["AssemblyTitle"] = context.AddFormRow("程序标题", context.GetProjectValue("AssemblyTitle", _currentProject.Name)),
                ["Description"] = context.AddFormRow("程序说明", context.GetProjectValue("Description", "")),
                ["Company"] = context.AddFormRow("公司/作者", context.GetProjectValue("Company", "")),
                ["Product"] = context.AddFormRow("产品名称", context.GetProjectValue("Product", _currentProject.Name)),
                ["Copyright"] = context.AddFormRow("版权信息", context.GetProjectValue("Copyright", "")),
                ["Version"] = context.AddFormRow("程序版本", context.GetProjectValue("Version", "1.0.0")),
                ["AssemblyVersion"] = context.AddFormRow("程序集版本", context.GetProjectValue("AssemblyVersion", "1.0.0.0")),
                ["FileVersion"] = context.AddFormRow("文件版本", context.GetProjectValue("FileVersion", "1.0.0.0"))
            };

            // The icon has an empty fallback, so a project without ApplicationIcon shows an empty
            // icon field.
            string initialIcon = context.GetProjectValue("ApplicationIcon", "");
            context.iconPath = context.AddFormRow("程序图标（ICO）", initialIcon);
            var browse = new Button { Content = "选择 ICO…", Margin = new Thickness(5, 3, 0, 3), Padding = new Thickness(5, 2, 5, 2) };
            browse.Click += context.BrowseIconFile;
            var iconRow = new DockPanel();
            iconRow.Children.Add(context.iconPath);
            iconRow.Children.Add(browse);
            // Targets the last row definition of the form, so the icon text box and its browse
            // button sit in the value column of that row.
            Grid.SetRow(iconRow, context.form.RowDefinitions.Count - 1);
            Grid.SetColumn(iconRow, 1);
            context.form.Children.Add(iconRow);

            buttons.Children.Add(save);
            buttons.Children.Add(cancel);
            // Save and cancel are handled on the context, so they work on the same XML document,
            // field map and dialog that were built here.
            save.Click += context.SaveProjectProperties;
            cancel.Click += context.CancelDialog;
            // ShowDialog blocks until the dialog closes, which keeps this handler's context alive
            // for the whole editing session.
            context.dialog.ShowDialog();
        }

        private sealed partial class ProjectPropertiesContext
        {
            /// <summary>
            /// The null! fields are placeholders that ProjectProperties_Click fills in before the
            /// dialog is shown; Owner is set at construction.
            /// </summary>
            public LingCodeIDEWindow Owner = null!;
            public string projectFile = string.Empty;
            public XDocument projectXml = null!;
            public Window dialog = null!;
            public Grid form = null!;
            public Dictionary<string, TextBox> fields = null!;
            public TextBox iconPath = null!;

            /// <summary>
            /// Searches every descendant of the project root by local name, so a match in any
            /// PropertyGroup and in any XML namespace counts, and the first match wins. A missing
            /// root, a missing element, a blank value or a value containing an MSBuild $(
            /// expression returns the fallback. For example, Version $(BaseVersion).1 yields the
            /// fallback 1.0.0.
            /// </summary>
            public string GetProjectValue(string name, string fallback) =>
                projectXml.Root?.Descendants()
                    .FirstOrDefault(element => element.Name.LocalName == name)
                    ?.Value.Trim() is { Length: > 0 } value && !value.Contains("$(")
                        ? value
                        : fallback;
        }

        /// <summary>
        /// Writes into the first PropertyGroup directly under Project. If there is none, one is
        /// created as the root's first child, and new elements use the root's namespace. Only that
        /// first group is searched for an existing element of the given name.
        /// </summary>
        private static void SetProjectProperty(XDocument projectXml, string name, string value)
        {
            XElement root = projectXml.Root ?? throw new InvalidDataException("项目文件缺少根 Project 元素。");
            XElement group = root.Elements().FirstOrDefault(element => element.Name.LocalName == "PropertyGroup")
                ?? new XElement(root.Name.Namespace + "PropertyGroup");
            // A newly created group or element has no parent yet, which is how these checks tell a
            // new node from a found one before attaching it.
            if (group.Parent == null) root.AddFirst(group);
            XElement element = group.Elements().FirstOrDefault(item => item.Name.LocalName == name)
                ?? new XElement(root.Name.Namespace + name);
            if (element.Parent == null) group.Add(element);
            // Setting Value replaces the element's whole content with the given text.
            element.Value = value;
        }

        // =========================
        // ★★★ 菜单构建 ★★★
        // =========================
        private async void BuildAndRun_Click(object sender, RoutedEventArgs e)
        {
            // Both checks show their own message box, so the handler only needs to return when
            // either one refuses.
            if (!IsProjectOpen("编译并运行") || IsClassLibraryRefused()) return;
            await BuildAndStartProject();
        }

        private async void PublishStandalone_Click(object sender, RoutedEventArgs e)
        {
            // Folder output: self-contained, but not packed into a single file.
            await PublishProjectAsync(singleFile: false, nativeAot: false);
        }

        private async void PublishSingleFile_Click(object sender, RoutedEventArgs e)
        {
            await PublishProjectAsync(singleFile: true, nativeAot: false);
        }

        private async void PublishAot_Click(object sender, RoutedEventArgs e)
        {
            // AOT is always paired with single-file; PublishProjectAsync refuses it for any
            // project type other than Console Application.
            await PublishProjectAsync(singleFile: true, nativeAot: true);
        }

        private async Task PublishProjectAsync(bool singleFile, bool nativeAot)
        {
            if (!IsProjectOpen("发布")) return;
            // _currentProject is non-null here because IsProjectOpen returned true above.
            if (nativeAot && _currentProject.ProjectType != "Console Application")
            {
                MessageBox.Show(this, "Native AOT 静态编译仅支持控制台项目，WPF 不支持 Native AOT。", "发布", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Saving comes first so the translated copy built below includes the unsaved editor
            // and designer changes.
            SaveOpenCodeFile();
            // 发布到项目下的“发布”文件夹（项目树和翻译服务都会跳过它），自包含且面向本机运行时。
            string publishFolder = Path.Combine(_currentProject.Location, "发布");
            // RuntimeIdentifier is the identifier of the runtime hosting the IDE, for example
            // win-x64, so the output targets this machine's OS and architecture. An AOT publish
            // then reads -c Release -r win-x64 --self-contained true -o "…\发布" --nologo
            // -p:PublishSingleFile=true -p:PublishAot=true.
            string options = $"-c Release -r {System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier} --self-contained true -o \"{publishFolder}\" --nologo"
                + (singleFile ? " -p:PublishSingleFile=true" : "")
                + (nativeAot ? " -p:PublishAot=true" : "");
            // The publish verb replaces BuildProject's default build command and Debug options;
            // failures are already logged inside BuildProject.
            if (await BuildProject(_currentProject.Location, _currentProject.Name, "publish", options))
                AppendLog("发布完成，输出目录：" + publishFolder);
        }

        /// <summary>
        /// 没有打开的项目时给出与“项目属性”相同的提示。
        /// </summary>
        private bool IsProjectOpen(string caption)
        {
            // Returns true without any UI whenever a project is loaded.
            if (_currentProject != null) return true;
            MessageBox.Show(this, "请先打开或创建项目。", caption, MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }

        private bool IsClassLibraryRefused()
        {
            // Only the exact type string WPF Class Library is refused. With no project, null
            // differs from that string, so the method returns false and callers that need a
            // project must call IsProjectOpen first.
            if (_currentProject?.ProjectType != "WPF Class Library") return false;
            MessageBox.Show("WPF 控件库不能直接运行，请使用“编译为 EXE”以外的构建流程。", "无法运行", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        /// <summary>
        /// 构建前保存编辑器中的文件，再保存设计器中的窗口及其事件方法。
        /// </summary>
        private void SaveOpenCodeFile()
        {
            // The editor text is written only when a code file is open, while the designer is
            // saved through SaveProject in every case.
            if (!string.IsNullOrEmpty(_currentCodeFilePath))
                File.WriteAllText(_currentCodeFilePath, ScriptEditor.Text);
            SaveProject();
        }

        /// <summary>
        /// 编辑器打开的正是该文件时返回 true（按完整路径比较，不区分大小写）。
        /// </summary>
        private bool IsOpenInEditor(string path) => !string.IsNullOrWhiteSpace(_currentCodeFilePath)
            && string.Equals(Path.GetFullPath(path), Path.GetFullPath(_currentCodeFilePath), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// 构建后启动程序：控制台项目用 dotnet 运行 net10.0 下的 dll，WPF 桌面项目启动 net10.0-windows 下的 exe。
        /// </summary>
        private async Task BuildAndStartProject()
        {
            // Relies on a current project: BuildAndRun_Click checks IsProjectOpen first, and
            // MenuRun_Click only gets here when the project type equals Console Application, which
            // requires a project.
            SaveOpenCodeFile();
            AppendLog("正在构建项目...");
            // No command or options are passed, so this is a Debug build, which matches the
            // bin\Debug path used below.
            bool built = await BuildProject(_currentProject.Location, _currentProject.Name);
            if (!built)
            {
                MessageBox.Show("构建失败，请查看下方右侧的“错误信息”栏。", "运行失败", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Every project type other than Console Application is treated as a Windows desktop
            // app.
            bool isConsole = _currentProject.ProjectType == "Console Application";
            // For a console project named Demo, this gives Location\<generated
            // folder>\bin\Debug\net10.0\Demo.dll; for a desktop project it gives
            // …\net10.0-windows\Demo.exe.
            string assemblyPath = Path.Combine(
                _currentProject.Location,
                ProjectTranslationService.GeneratedProjectDirectoryName,
                "bin",
                "Debug",
                isConsole ? "net10.0" : "net10.0-windows",
                _currentProject.Name + (isConsole ? ".dll" : ".exe"));
            // A successful build without the expected file throws here instead of starting
            // anything.
            if (!File.Exists(assemblyPath))
                throw new FileNotFoundException("构建完成但未找到程序集。", assemblyPath);

            // A console app is started as dotnet "path.dll" with shell execute, so it opens in its
            // own console window; a desktop app starts its exe directly. The working directory is
            // the generated folder, so relative paths in the program resolve there rather than in
            // the source project.
            Process.Start(new ProcessStartInfo
            {
                FileName = isConsole ? "dotnet" : assemblyPath,
                Arguments = isConsole ? "\"" + assemblyPath + "\"" : string.Empty,
                WorkingDirectory = Path.Combine(_currentProject.Location, ProjectTranslationService.GeneratedProjectDirectoryName),
                UseShellExecute = true
            });
            AppendLog(isConsole ? "控制台程序已启动。" : "程序已启动。");
        }

        // =========================
        // ★★★ 菜单运行 ★★★
        // =========================
        private async void MenuRun_Click(object sender, RoutedEventArgs e)
        {
            AppendLog("请联系微信客服：example_support 购买编译 年费49。永久编译授权129！");

            // Console projects are really built and started; any other type, apart from a refused
            // class library, goes to RunPreviewWindow. This path has no IsProjectOpen check.
            if (_currentProject?.ProjectType == "Console Application")
            {
                await BuildAndStartProject();
                return;
            }

            if (IsClassLibraryRefused()) return;

            RunPreviewWindow();
        }

        private async void MenuBuildExe_Click(object sender, RoutedEventArgs e)
        {
            AppendLog("请联系微信客服：example_support 购买编译 年费49。永久编译授权129！");
            if (!IsProjectOpen("编译为 EXE") || IsClassLibraryRefused()) return;

            SaveOpenCodeFile();
            // Release options replace the Debug default. On failure, the errors have already been
            // reported by BuildProject.
            if (!await BuildProject(_currentProject.Location, _currentProject.Name, "build", "-c Release --nologo"))
                return;
            // The folder mirrors BuildAndStartProject's layout with Release in place of Debug; the
            // logged file name uses .exe for both project types.
            string outputFolder = Path.Combine(
                _currentProject.Location,
                ProjectTranslationService.GeneratedProjectDirectoryName,
                "bin",
                "Release",
                _currentProject.ProjectType == "Console Application" ? "net10.0" : "net10.0-windows");
            AppendLog("程序已生成：" + Path.Combine(outputFolder, _currentProject.Name + ".exe"));
        }

        /// <summary>
        /// Returns true only when dotnet exits with code 0. The steps run in a fixed order: clear
        /// the error pane, translate the project into a generated folder, check for the .csproj
        /// there, then run dotnet with redirected streams while BuildOutputCollector gathers text
        /// and diagnostics.
        /// </summary>
        private async Task<bool> BuildProject(
            string projectFolder,
            string projectName,
            string command = "build",
            string? commandOptions = null)
        {
            AppendLog("请联系微信客服：example_support 购买编译 年费49。永久编译授权129！");
            // Cleared first, so the check after exit can tell whether this run reported any
            // diagnostic.
            TxtErrors.Clear();

            // 先将中文业务代码翻译成临时副本，再用该副本执行 dotnet 构建。
            string generatedProjectFolder;
            try
            {
                // Translation failures are caught and reported as an ordinary build failure rather
                // than thrown to the menu handler.
                generatedProjectFolder = ProjectTranslationService.GenerateTranslatedProject(projectFolder);
                AppendLog("已生成英文项目：" + generatedProjectFolder);
            }
            catch (Exception ex)
            {
                AppendLog("中文项目翻译失败：" + ex.Message);
                AppendBuildError("中文项目翻译失败：" + ex.Message, null);
                return false;
            }

            // The generated project must keep the source project's name for this path to match.
            string csprojPath = Path.Combine(generatedProjectFolder, projectName + ".csproj");
            if (!File.Exists(csprojPath))
            {
                AppendLog("找不到项目文件：" + csprojPath);
                AppendBuildError("找不到项目文件：" + csprojPath, null);
                return false;
            }
            // Any given options replace the whole default, including the configuration; without
            // them this gives, for example, build "…\Demo.csproj" -c Debug --nologo.
            string args = $"{command} \"{csprojPath}\" {commandOptions ?? "-c Debug --nologo"}";
            AppendLog("执行命令：dotnet " + args);
            using var p = new Process();
            p.StartInfo.FileName = "dotnet";
            p.StartInfo.Arguments = args;
            p.StartInfo.WorkingDirectory = generatedProjectFolder;
            // Redirecting the streams requires UseShellExecute to be false; UTF-8 decoding keeps
            // Chinese text in compiler messages intact.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
            p.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;
            // These variables stop dotnet from printing its banner, telemetry notice and first-run
            // text, so the collector receives mostly build output.
            p.StartInfo.Environment["DOTNET_NOLOGO"] = "1";
            p.StartInfo.Environment["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";
            p.StartInfo.Environment["DOTNET_SKIP_FIRST_TIME_EXPERIENCE"] = "1";
            var output = new System.Text.StringBuilder();
            var error = new System.Text.StringBuilder();
            // The set and its lock are handed to the collector because output and error events can
            // fire on separate thread-pool threads at the same time.
            var reportedDiagnostics = new HashSet<string>(StringComparer.Ordinal);
            var reportedDiagnosticsLock = new object();
            var collector = new BuildOutputCollector
            {
                output = output,
                error = error,
                reportedDiagnostics = reportedDiagnostics,
                reportedDiagnosticsLock = reportedDiagnosticsLock,
                Context = new BuildContext { Owner = this, generatedProjectFolder = generatedProjectFolder }
            };
            p.OutputDataReceived += collector.OnOutputDataReceived;
            p.ErrorDataReceived += collector.OnErrorDataReceived;

            p.Start();
            // Both asynchronous reads start only after Start. Reading both streams this way keeps
            // dotnet from stalling on a full pipe buffer.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // WaitForExitAsync also waits for the redirected streams to finish, so the collected
            // output is complete when the exit code is read.
            await p.WaitForExitAsync();

            if (p.ExitCode == 0)
            {
                AppendLog("编译命令执行成功。");
                return true;
            }

            AppendLog($"编译命令返回退出代码 {p.ExitCode}");
            // If the collector reported nothing, raw stderr, or a message with only the exit code,
            // goes to AppendBuildError, so a failed build still reports something.
            if (TxtErrors.Text.Length == 0)
                AppendBuildError(error.Length > 0 ? error.ToString() : $"dotnet build 失败，退出代码：{p.ExitCode}，未收到详细诊断信息。", null);
            return false;
        }

        // =========================
        // ★ 预览 MouseDown：记住控件类型，但不启动拖动
        // 这样正常点击列表项仍会选中，只有真正拖动时才启动 DragDrop
        // =========================
        private void ToolBoxList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reset on every press, so a press outside any item can never start a drag with an
            // earlier type.
            _dragControlType = string.Empty;
            // The element under the mouse is usually a text block or border inside an item. The
            // loop climbs the visual tree until it reaches a ListBoxItem, and stops early when a
            // parent is not a FrameworkElement.
            FrameworkElement? source = Mouse.DirectlyOver as FrameworkElement;
            while (source is not null && source is not ListBoxItem)
                source = VisualTreeHelper.GetParent(source) as FrameworkElement;

            if (source is ListBoxItem item)
                _dragControlType = item.Tag?.ToString();
        }

        // 工具箱拖放数据的格式，只有设计画布接收
        private const string ToolBoxDataFormat = "CYLARA.ToolBoxControlType";

        // =========================
        // ★ MouseMove：按住左键移动时才启动拖动
        // =========================
        private void ToolBoxList_MouseMove(object sender, MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop ends; the type is then cleared so further moves
            // with the button held do not start a second drag.
            if (e.LeftButton == MouseButtonState.Pressed && !string.IsNullOrEmpty(_dragControlType))
            {
                // 以设计器专用格式携带控件类型，文本框不会把它当作文本接收
                DragDrop.DoDragDrop(ToolBoxList, new DataObject(ToolBoxDataFormat, _dragControlType), DragDropEffects.Copy);
                _dragControlType = string.Empty;
            }
        }

        // =========================
        // ★ 核心：拖放控件
        // =========================
        private void DesignCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // The simulated window's rectangle comes from its Canvas position on DesignCanvas and
            // its Width and Height. Copy is offered only when the pointer enters inside it, and
            // this is checked on enter only.
            var pos = e.GetPosition(DesignCanvas);
            var rect = new Rect(
                Canvas.GetLeft(SimWindow), Canvas.GetTop(SimWindow),
                SimWindow.Width, SimWindow.Height);

            e.Effects = rect.Contains(pos) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void DesignCanvas_Drop(object sender, DragEventArgs e)
        {
            // SimWindowClient_Drop marks the drops it accepts as handled; any other drop that
            // reaches the canvas, including ones the client ignored, is logged as misplaced.
            if (e.Handled) return;
            AppendLog("❌ 请拖到模拟窗口内部");
        }

        // =========================
        // ★ 放在窗口中的控件 —— 进入编辑状态
        // =========================
        private void SimWindowClient_Drop(object sender, DragEventArgs e)
        {
            if (_currentWindow == null)
            {
                MessageBox.Show("请先创建窗口");
                return;
            }

            // Only data in the toolbox format is read; text or file drags give null here and are
            // ignored.
            string? type = e.Data.GetData(ToolBoxDataFormat) as string;
            if (string.IsNullOrEmpty(type)) return;

            // 创建 第一层控件
            FrameworkElement? newCtrl = CreateWpfControl(type);
            if (newCtrl == null) return;

            Point pos = e.GetPosition(SimWindowClient);
            // Undo is recorded before any change, so undoing returns the canvas to its state
            // without this control.
            RecordUndoState();
            // The drop point in client coordinates becomes the new control's top-left corner.
            Canvas.SetLeft(newCtrl, pos.X);
            Canvas.SetTop(newCtrl, pos.Y);

            // Registering attaches the selection handler, so the control can be clicked and moved
            // as soon as it is on the canvas.
            RegisterDesignerControl(newCtrl);
            SimWindowClient.Children.Add(newCtrl);
            AppendLog("添加控件：" + type);
            e.Handled = true;
        }

        // =========================
        // ★ 选中控件
        // =========================
        private void RegisterDesignerControl(FrameworkElement ctrl)
        {
            // Passing true for handledEventsToo makes the handler run even when an element earlier
            // on the tunnelling route has already marked the event handled.
            ctrl.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Control_PreviewMouseDown), true);
        }

        private void Control_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled also marks the bubbling mouse-down, so the
            // control's own click handling does not run in the designer.
            e.Handled = true;
            if (sender is not FrameworkElement ctrl) return;
            // An undo state is recorded on every press, even a click that then moves nothing.
            RecordUndoState();
            SelectControl(ctrl);
            _moveMode = true;
            _lastPoint = e.GetPosition(SimWindowClient);
            // Capture goes to SimWindowClient, so its MouseMove and MouseLeftButtonUp handlers
            // keep getting events after the pointer leaves the control.
            SimWindowClient.CaptureMouse();
        }

        private void SelectControl(FrameworkElement ctrl)
        {
            // The previous adorner is removed first, so only one selection frame is ever shown.
            RemoveSelection();
            _selectedControl = ctrl;

            // The layer is null when no AdornerDecorator is above the control; the control is then
            // selected without handles, and the property panel is still refreshed.
            var layer = AdornerLayer.GetAdornerLayer(ctrl);
            if (layer != null)
            {
                // The adorner gets RecordUndoState as a callback, and the DragCompleted events
                // from its thumbs bubble to this handler after each resize.
                _adorner = new DesignerAdorner(ctrl, RecordUndoState);
                // 手柄调整大小结束后，属性行按控件的新尺寸和位置重建
                _adorner.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler((_, _) => RefreshPropertyPanel(ctrl)));
                layer.Add(_adorner);
            }

            RefreshPropertyPanel(ctrl);
        }

        private void RemoveSelection()
        {
            // Calling this with no adorner does nothing, so it is safe to repeat.
            if (_adorner == null) return;
            // The layer is looked up from the adorned element, because that is where SelectControl
            // added the adorner.
            var layer = AdornerLayer.GetAdornerLayer(_adorner.AdornedElement);
            layer?.Remove(_adorner);
            _adorner = null;
        }

        // =========================
        // ★★★ 画布点击 取消选中
        // =========================
        private void SimWindowClient_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 点击的不是控件 → 取消选中
            if (e.OriginalSource != SimWindowClient) return;

            // Deselection happens only when the press lands on the empty client area itself, not
            // on one of its children.
            RemoveSelection();
            _selectedControl = null;
            _moveMode = false;
            SimWindowClient.ReleaseMouseCapture();

            // 清空属性面板
            ShowEmptyPropertyPanel();
        }
        private void SimWindowClient_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_moveMode) return;
            if (_selectedControl == null) return;

            Point p = e.GetPosition(SimWindowClient);
            // Movement is incremental: moving from (10,10) to (14,7) shifts the control by +4 and
            // −3, and (14,7) becomes the next reference point.
            double dx = p.X - _lastPoint.X;
            double dy = p.Y - _lastPoint.Y;

            double left = Canvas.GetLeft(_selectedControl);
            double top = Canvas.GetTop(_selectedControl);
            // Left or Top that was never set reads as NaN and is treated as 0, so the first move
            // starts from the client's corner.
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            Canvas.SetLeft(_selectedControl, left + dx);
            Canvas.SetTop(_selectedControl, top + dy);
            _lastPoint = p;
        }

        private void SimWindowClient_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 移动结束后，属性行按控件的新位置重建
            if (_moveMode && _selectedControl != null) RefreshPropertyPanel(_selectedControl);
            // Move mode and capture are always cleared, even for a press that never moved.
            _moveMode = false;
            SimWindowClient.ReleaseMouseCapture();
        }

        /// <summary>
        /// A press on the canvas outside the simulated window clears the selection and shows a
        /// placeholder prompt in the property panel.
        /// </summary>
        private void DesignCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RemoveSelection();
            _selectedControl = null;
            _moveMode = false;
            SimWindowClient.ReleaseMouseCapture();
            PropertyPanel.Children.Clear();
            PropertyPanel.Children.Add(new TextBlock
            {
                Text = "请在设计画布选择控件",
                Foreground = (SolidColorBrush)Resources["GrayText"],
                FontSize = 12,
                Margin = new Thickness(4)
            });
        }

        private void SimWindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the title bar selects the whole simulated window and cancels any control
            // move still in progress.
            e.Handled = true;
            _moveMode = false;
            SimWindowClient.ReleaseMouseCapture();
            SelectControl(SimWindow);
        }

        private void SimWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps it from bubbling on to
            // DesignCanvas_MouseLeftButtonDown, which would clear the selection again.
            e.Handled = true;
            SelectControl(SimWindow);
        }

        // =========================
        // 复制控件与保存 XAML
        // =========================
        private void CopyPosition(FrameworkElement source, FrameworkElement target)
        {
            // Unset positions are copied as NaN, so the target stays unpositioned as well.
            Canvas.SetLeft(target, Canvas.GetLeft(source));
            Canvas.SetTop(target, Canvas.GetTop(source));
        }

        /// <summary>
        /// Round-trips the control through XamlWriter and XamlReader. An unnamed source briefly
        /// gets a generated name, which therefore ends up on the clone, while the source is
        /// restored to unnamed. A dictionary Tag is copied into a new dictionary, so edits to one
        /// control's tag do not affect the other.
        /// </summary>
        private FrameworkElement? CloneControl(FrameworkElement source)
        {
            // 借助 XAML 序列化复制整棵视觉树和依赖属性，避免逐类型补丁复制。
            string? originalName = source.Name;
            object? originalTag = source.Tag;
            if (string.IsNullOrEmpty(originalName))
            {
                source.Name = GenerateDefaultName(source.GetType().Name);
            }
            // An empty name is set to null, so no empty Name value reaches the writer.
            if (string.IsNullOrEmpty(source.Name)) source.Name = null;
            // Dictionary tags are kept out of the serialized XAML and copied separately below.
            if (source.Tag is Dictionary<string, string>) source.Tag = null;

            // Event handlers, including the designer's selection handler, are not written to XAML,
            // so the clone has none of them.
            string xaml = XamlWriter.Save(source);
            var clone = XamlReader.Parse(xaml) as FrameworkElement;
            source.Name = originalName;
            source.Tag = originalTag;
            if (clone is null) return null;
            if (!string.IsNullOrEmpty(originalName)) clone.Name = originalName;
            if (originalTag is Dictionary<string, string> oldTag)
                clone.Tag = new Dictionary<string, string>(oldTag);
            else
                clone.Tag = originalTag;

            // Position is reapplied only where the source actually has one, and the z-order is
            // copied so the clone stacks at the same level.
            double left = Canvas.GetLeft(source);
            double top = Canvas.GetTop(source);
            if (!double.IsNaN(left)) Canvas.SetLeft(clone, left);
            if (!double.IsNaN(top)) Canvas.SetTop(clone, top);
            Panel.SetZIndex(clone, Panel.GetZIndex(source));
            return clone;
        }

        /// <summary>
        /// Builds the markup for one control to embed in the window file, with names and tags
        /// stripped. For example, &lt;Button Name="btn1" Tag="a" Content="OK" /&gt; becomes
        /// &lt;Button Content="OK" /&gt;; x:Name is kept because its Name is not preceded by
        /// whitespace.
        /// </summary>
        private string ConvertControlToXaml(FrameworkElement ctrl)
        {
            string? originalName = ctrl.Name;
            object? originalTag = ctrl.Tag;
            // The control's name and tag are changed only for the Save call and restored straight
            // after.
            if (string.IsNullOrEmpty(ctrl.Name)) ctrl.Name = null;
            if (ctrl.Tag is Dictionary<string, string>) ctrl.Tag = null;
            string xaml = XamlWriter.Save(ctrl);
            ctrl.Name = originalName;
            ctrl.Tag = originalTag;
            // 只去掉默认和 x: 命名空间声明；其他前缀（如 ComboBox 字符串项的 xmlns:s）须保留。
            xaml = Regex.Replace(xaml, @"\s*xmlns(?::x)?=""[^""]*""", "");
            xaml = Regex.Replace(xaml, @"\s+Tag=""[^""]*""", "");
            xaml = Regex.Replace(xaml, @"\s+Name=""[^""]*""", "");
            return xaml;
        }

        private void SaveXamlToFile()
        {
            if (_currentProject == null) return;
            // The path is fixed, so WriteAllText below throws if the Views folder does not exist.
            string xamlPath = Path.Combine(_currentProject.Location, "Views", "MainWindow.xaml");
            // 【重要】Views/MainWindow.xaml 由 IDE 按窗口画布自动重新生成，
            // 任何手动增删/修改都会被覆盖。请在 IDE 窗口画布中调整界面。

            var xamlSb = new StringBuilder();
            // The title is escaped for use in an attribute, so A&B becomes A&amp;B.
            string title = System.Security.SecurityElement.Escape(_currentWindow?.Title ?? "MainWindow");
            xamlSb.AppendLine($"<Window x:Class=\"{_currentProject.Name}.MainWindow\"");
            xamlSb.AppendLine("        xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"");
            xamlSb.AppendLine("        xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"");
            xamlSb.AppendLine("        xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"");
            xamlSb.AppendLine("        xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"");
            xamlSb.AppendLine("        xmlns:local=\"clr-namespace:" + _currentProject.Name + "\"");
            xamlSb.AppendLine("        mc:Ignorable=\"d\"");
            // Invariant formatting keeps the decimal point as ".", so a height of 450.5 is never
            // written as 450,5 under a comma culture.
            xamlSb.AppendLine(FormattableString.Invariant($"        Title=\"{title}\" Height=\"{SimWindow.Height}\" Width=\"{SimWindow.Width}\">"));
            xamlSb.AppendLine("    <Canvas>");

            // Children are written in collection order, which keeps their stacking order for equal
            // ZIndex values.
            foreach (FrameworkElement child in SimWindowClient.Children)
            {
                string xaml = ConvertControlToXaml(child);
                if (!string.IsNullOrEmpty(xaml))
                {
                    xaml = xaml.Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "")
                              .Replace("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"", "");
                    xamlSb.AppendLine("        " + xaml);
                }
            }

            xamlSb.AppendLine("    </Canvas>");
            xamlSb.AppendLine("</Window>");

            // The whole file is overwritten on every save.
            File.WriteAllText(xamlPath, xamlSb.ToString());
            AppendLog("保存成功：" + xamlPath);
        }
    }
}
