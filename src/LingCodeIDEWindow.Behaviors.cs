/*
 * Backs the designer and project side of the IDE window: it moves controls between the live design
 * canvas and the stored DesignerWindow models, builds the project tree from disk, opens tree
 * entries by file type, scaffolds new projects from three templates and saves work. The fields
 * _currentWindow, _windows, _mainWindowDesigner, _currentProject and _currentCodeFilePath are
 * shared by all of these paths. The canvas only ever holds clones: OpenDesignerWindow loads copies
 * of a model's controls, and SaveCurrentWindow copies the canvas back. Before the editor text or
 * the current window is replaced, the code first calls SaveActiveDocument or SaveCurrentWindow, so
 * the outgoing content is written under its own path or model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace CYLARA;

public partial class LingCodeIDEWindow
{
    /// <summary>
    /// Puts a copy of _clipboardControl on the canvas, offset 16 units right and down from the
    /// copied control's position. An unset Canvas coordinate reads as NaN and counts as 0, so Left
    /// NaN and Top 40 place the copy at (16, 56). The copy is selected afterwards, so the next
    /// property edits apply to it.
    /// </summary>
    private void PasteControl()
    {
        if (_clipboardControl is null || _currentWindow is null)
            return;
        // The snapshot is taken before the canvas changes, so an undo returns the canvas to its
        // state without the pasted copy.
        RecordUndoState();

        FrameworkElement clone = CloneControl(_clipboardControl);
        // The runtime type name is passed in, such as "Button" for a Button, so the new name comes
        // from the control's kind and not from the copied control's own name.
        clone.Name = GenerateDefaultName(clone.GetType().Name);
        double offset = Canvas.GetLeft(_clipboardControl);
        double top = Canvas.GetTop(_clipboardControl);
        Canvas.SetLeft(clone, (double.IsNaN(offset) ? 0 : offset) + 16);
        Canvas.SetTop(clone, (double.IsNaN(top) ? 0 : top) + 16);
        // The copy is registered with the designer before it joins the canvas, and it is selected
        // only after it is on the canvas.
        RegisterDesignerControl(clone);
        SimWindowClient.Children.Add(clone);
        SelectControl(clone);
        AppendLog("已粘贴控件");
    }

    /// <summary>
    /// WPF's DragMove throws unless the left mouse button is down, so the state is checked before
    /// calling it.
    /// </summary>
    private void DragBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
            DragMove();
    }

    private void BtnMin_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    /// <summary>
    /// Toggles between maximized and normal. A minimized window also goes to maximized, because
    /// only Maximized is tested.
    /// </summary>
    private void BtnMax_Click(object sender, RoutedEventArgs e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    /// <summary>
    /// Ends the whole process with exit code 0 through Environment.Exit instead of closing just
    /// this window. This handler does not save anything first.
    /// </summary>
    private void BtnClose_Click(object sender, RoutedEventArgs e) => Environment.Exit(0);

    /// <summary>
    /// Makes an empty 520 by 380 window model, lists it under the project root in the tree and
    /// opens it in the designer. The name comes from a post-incremented counter: with _windowIndex
    /// at 3 the window is "Window3" and the counter becomes 4.
    /// </summary>
    private void CreateNewWindow()
    {
        string windowName = $"Window{_windowIndex++}";
        DesignerWindow window = new()
        {
            Name = windowName,
            Width = 520,
            Height = 380
        };
        _windows.Add(window);
        
        // Items[0] requires the tree to have at least one item. RefreshProjectTree puts the
        // project root there, so the new node goes under the root only when that root is a
        // TreeViewItem.
        if (ProjectTree.Items[0] is TreeViewItem projectNode)
        {
            // This node's Tag holds the DesignerWindow object rather than a path string.
            // ProjectTree_MouseDoubleClick reads Tag as a string, so double-clicking this node
            // gets null and returns.
            TreeViewItem treeItem = new()
            {
                Header = windowName + ".lwpf",
                Tag = window
            };
            projectNode.Items.Add(treeItem);
            projectNode.IsExpanded = true;
        }
        
        OpenDesignerWindow(window);
        AppendLog($"创建窗口：{windowName}");
    }

    /// <summary>
    /// Copies the canvas state back into _currentWindow: size, background, and fresh clones of each
    /// canvas child with their Canvas Left and Top. Children that are not FrameworkElements are
    /// skipped, as are those for which CloneControl gives null. The stored list therefore holds no
    /// reference to the live controls.
    /// </summary>
    private void SaveCurrentWindow()
    {
        if (_currentWindow is null)
            return;
        _currentWindow.Width = SimWindow.Width;
        _currentWindow.Height = SimWindow.Height;
        _currentWindow.Background = SimWindow.Background;
        // The list is emptied before it is rebuilt, so a control deleted from the canvas also
        // leaves the model.
        _currentWindow.Controls.Clear();
        foreach (UIElement item in SimWindowClient.Children)
        {
            if (item is not FrameworkElement original)
                continue;
            FrameworkElement clone = CloneControl(original);
            if (clone is null)
                continue;
            // The Canvas positions are set on each clone from the original's attached values.
            Canvas.SetLeft(clone, Canvas.GetLeft(original));
            Canvas.SetTop(clone, Canvas.GetTop(original));
            _currentWindow.Controls.Add(clone);
        }
    }

    /// <summary>
    /// Switches the designer to win: it saves the outgoing window, resets per-window state, then
    /// rebuilds the canvas from clones of win.Controls. Edits on the canvas do not reach win until
    /// the next SaveCurrentWindow.
    /// </summary>
    private void OpenDesignerWindow(DesignerWindow win)
    {
        if (_currentWindow is not null)
        {
            // This must come before _currentWindow is reassigned, because SaveCurrentWindow writes
            // into whatever _currentWindow is at that moment.
            SaveCurrentWindow();
        }
        _currentWindow = win;
        // The undo and redo history belongs to the previous window's canvas, so it is dropped at
        // each switch.
        _undoStack.Clear();
        _redoStack.Clear();
        // The tab header falls back to Name only when Title is null or empty, but the title bar
        // text below falls back when Title is whitespace. With Title "  " and Name "Window2", the
        // tab shows the blank title and the title bar shows "Window2".
        string displayName = string.IsNullOrEmpty(win.Title) ? win.Name : win.Title;
        TabDesign.Header = $"{displayName} - 可视化设计（WPF原生控件）";
        SimWindow.Visibility = Visibility.Visible;
        SimWindow.Width = win.Width;
        SimWindow.Height = win.Height;
        SimWindow.Background = win.Background;
        // Window events are edited through SimWindow's Tag, so it shares this window's map.
        SimWindow.Tag = win.Events;
        // FindName returns null when no element has that name, and then the icon step is skipped.
        // The icon is collapsed whenever LoadWindowIcon gives no image.
        if (FindName("SimWindowIcon") is Image windowIcon)
        {
            windowIcon.Source = LoadWindowIcon(win.IconPath);
            windowIcon.Visibility = windowIcon.Source is null ? Visibility.Collapsed : Visibility.Visible;
        }
        if (FindName("SimWindowTitle") is TextBlock windowTitle)
            windowTitle.Text = string.IsNullOrWhiteSpace(win.Title) ? win.Name : win.Title;
        UpdateDesignCanvasExtent();
        // The previous window's controls are removed before this window's clones are added, so no
        // control from the outgoing window stays on the canvas.
        SimWindowClient.Children.Clear();
        foreach (FrameworkElement ctrl in win.Controls)
        {
            FrameworkElement clone = CloneControl(ctrl);
            if (clone is null)
                continue;
            // Each clone is registered before it joins the canvas, the same order PasteControl
            // uses.
            RegisterDesignerControl(clone);
            Canvas.SetLeft(clone, Canvas.GetLeft(ctrl));
            Canvas.SetTop(clone, Canvas.GetTop(ctrl));
            SimWindowClient.Children.Add(clone);
        }
        MainTabCtrl.SelectedItem = TabDesign;
        // No control is selected after a switch, so the selection adorner and the property panel
        // cannot still point at a control from the previous window.
        _selectedControl = null;
        RemoveSelection();
        // The panels still hold the old window's control rows, so they are cleared too.
        ShowEmptyPropertyPanel();
    }

    /// <summary>
    /// Selects the tree item under the mouse on a right-click. It walks up the visual tree from the
    /// element that was hit until it reaches a TreeViewItem. Because this is a preview handler, it
    /// runs before the context menu opens, so the menu handlers read the clicked node and not the
    /// earlier selection.
    /// </summary>
    private void ProjectTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        DependencyObject? dependencyObject = e.OriginalSource as DependencyObject;
        while (dependencyObject is not null && dependencyObject is not TreeViewItem)
        {
            dependencyObject = System.Windows.Media.VisualTreeHelper.GetParent(dependencyObject);
        }
        if (dependencyObject is TreeViewItem treeViewItem)
        {
            treeViewItem.IsSelected = true;
            treeViewItem.Focus();
        }
    }

    /// <summary>
    /// Shows the "open as XAML source" entry only when the selected node's Tag is the path of an
    /// existing .xaml file. The entry is found by its exact header text, so if that text changes in
    /// the markup, the lookup finds nothing and the entry's visibility is never set.
    /// </summary>
    private void ProjectTreeContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        string? path = (ProjectTree.SelectedItem as TreeViewItem)?.Tag as string;
        if (ProjectTree.ContextMenu is not ContextMenu menu)
            return;
        MenuItem? openAsXaml = menu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Header?.ToString() == "以 XAML 源码打开");
        if (openAsXaml is not null)
            openAsXaml.Visibility = path is not null && File.Exists(path) && path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)
                ? Visibility.Visible
                : Visibility.Collapsed;
    }

    /// <summary>
    /// The menu's checks are repeated here, so the handler does nothing unless the selection is an
    /// existing .xaml file. The open document is saved before its text is replaced, and the path is
    /// stored in full form.
    /// </summary>
    private void OpenXamlSource_Click(object sender, RoutedEventArgs e)
    {
        string? path = (ProjectTree.SelectedItem as TreeViewItem)?.Tag as string;
        if (path is null || !File.Exists(path) || !path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            return;
        SaveActiveDocument();
        ScriptEditor.Text = File.ReadAllText(path);
        _currentCodeFilePath = Path.GetFullPath(path);
        MainTabCtrl.SelectedItem = TabScript;
        AppendLog($"以 XAML 源码方式打开：{Path.GetFileName(path)}");
    }

    /// <summary>
    /// Opens the double-clicked tree entry by extension. Folders are only logged, .xaml and
    /// .xaml.chcs files go to the designer, .chcs and .cs files open as script, and .csproj and
    /// other files open as plain text. "Login.xaml.chcs" enters the first branch, but
    /// "MainWindow.xaml.cs.chcs" does not end in ".xaml.chcs" and falls to the script branch.
    /// </summary>
    private void ProjectTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ProjectTree.SelectedItem is not TreeViewItem item)
            return;
        string? path = item.Tag as string;

        if (string.IsNullOrEmpty(path))
            return;

        // The project root and folder nodes carry a directory path in Tag, so double-clicking them
        // only writes a log line.
        if (Directory.Exists(path))
        {
            AppendLog($"项目文件夹：{Path.GetFileName(path)}");
        }
        else
        {
            string fileName = Path.GetFileName(path);
            if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".xaml.chcs", StringComparison.OrdinalIgnoreCase))
            {
                // Strips the trailing ".chcs" so both forms lead to the same designer name:
                // "Login.xaml.chcs" becomes "Login.xaml", while "Login.xaml" stays unchanged.
                string designerName = path.EndsWith(".xaml.chcs", StringComparison.OrdinalIgnoreCase) ? fileName[..^".chcs".Length] : fileName;
                // App.xaml, case-insensitive, is always opened as text and never loaded into the
                // designer.
                if (designerName.Equals("App.xaml", StringComparison.OrdinalIgnoreCase))
                {
                    SaveActiveDocument();
                    ScriptEditor.Text = File.ReadAllText(path);
                    _currentCodeFilePath = path;
                    MainTabCtrl.SelectedItem = TabScript;
                    AppendLog($"打开应用程序定义：{fileName}");
                    return;
                }

                // "Login.xaml" gives "Login". "MainWindow" maps to the dedicated
                // _mainWindowDesigner field, and any other name is looked up by Name in _windows,
                // where the first match wins.
                string windowName = Path.GetFileNameWithoutExtension(designerName);
                DesignerWindow? existingWindow = windowName == "MainWindow"
                    ? _mainWindowDesigner
                    : _windows.FirstOrDefault(window => window.Name == windowName);
                // A window already held in memory is reopened from its model, not reread from
                // disk, so unsaved designer edits survive the switch.
                if (existingWindow is not null)
                {
                    OpenDesignerWindow(existingWindow);
                    AppendLog($"切换到已打开的窗口：{windowName}");
                    return;
                }

                // The loaded window is kept (as _mainWindowDesigner or in _windows) so the next
                // double-click finds it through the lookup above. A null result falls back to
                // showing the file as source text.
                DesignerWindow? loaded = LoadWindowFromXamlContent(path);
                if (loaded is not null)
                {
                    if (windowName == "MainWindow")
                        _mainWindowDesigner = loaded;
                    else
                        _windows.Add(loaded);
                    OpenDesignerWindow(loaded);
                    AppendLog($"打开设计器：{windowName}");
                }
                else
                {
                    SaveActiveDocument();
                    ScriptEditor.Text = File.ReadAllText(path);
                    _currentCodeFilePath = path;
                    MainTabCtrl.SelectedItem = TabScript;
                    AppendLog($"以 XAML 源码方式打开：{fileName}");
                }
            }
            else if (path.EndsWith(".chcs", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
            {
                // Each branch that puts another file into the editor saves the open document
                // first, as OpenXamlSource_Click does.
                SaveActiveDocument();
                // The text is read before any translation, so sourceText starts as the file's own
                // content for both extensions.
                string sourceText = File.ReadAllText(path);
                string scriptPath = path;
                // A plain .cs file is translated and written next to itself as "<name>.cs.chcs".
                // From then on the editor saves to the .chcs file, not to the .cs file, and the
                // refreshed tree lists only the .chcs file, so the .cs file is not opened again.
                if (path.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                {
                    // For a .cs file, the translated text is both written to the new .chcs file
                    // and shown in the editor, so the editor and that file start with the same
                    // content.
                    sourceText = ChineseCodeTranslator.TranslateToChinese(sourceText);
                    scriptPath = path + ".chcs";
                    File.WriteAllText(scriptPath, sourceText);
                    RefreshProjectTree();
                }
                ScriptEditor.Text = sourceText;
                _currentCodeFilePath = scriptPath;
                MainTabCtrl.SelectedItem = TabScript;
                AppendLog($"打开中文源文件：{fileName}");
            }
            else if (path.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
            {
                // 显示项目文件信息
                SaveActiveDocument();
                // Project files are shown as raw text, and saving writes the editor text straight
                // back to the .csproj path.
                var content = File.ReadAllText(path);
                ScriptEditor.Text = content;
                _currentCodeFilePath = path;
                MainTabCtrl.SelectedItem = TabScript;
                AppendLog($"打开项目文件：{fileName}");
            }
            else
            {
                // 尝试作为文本文件打开
                SaveActiveDocument();
                // Any failure here, whether an IO error or the NUL check below, ends in the catch,
                // which only logs. The editor text and _currentCodeFilePath stay as they were,
                // though the previous document has already been saved.
                try
                {
                    string content = File.ReadAllText(path);
                    // ReadAllText 读二进制文件不会抛出异常，含 NUL 字符的文件按二进制文件拒绝
                    if (content.Contains('\0')) throw new InvalidDataException();
                    ScriptEditor.Text = content;
                    _currentCodeFilePath = path;
                    MainTabCtrl.SelectedItem = TabScript;
                    AppendLog($"打开文件：{fileName}");
                }
                catch
                {
                    AppendLog($"无法以文本方式打开文件：{fileName}（可能是二进制文件）");
                }
            }
        }
    }

    #region 菜单事件处理

    /// <summary>
    /// Asks for name, location and template, then builds the project. Cancelling the dialog changes
    /// nothing. The open document is saved only when a project is already loaded. Any exception
    /// from CreateNewProject, including its validation errors, is shown both in the log and in a
    /// message box.
    /// </summary>
    private void MenuNewProj_Click(object sender, RoutedEventArgs e)
    {
        NewProjectDialog dialog = new() { Owner = this };
        if (dialog.ShowDialog() != true)
            return;

        try
        {
            if (_currentProject is not null)
            {
                SaveActiveDocument();
            }
            CreateNewProject(dialog.ProjectName, dialog.ProjectLocation, dialog.SelectedTemplate);
        }
        catch (Exception ex)
        {
            AppendLog($"项目创建失败：{ex.Message}");
            System.Windows.MessageBox.Show($"项目创建失败：{ex.Message}", "创建失败", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Checks run before any state changes: the name must pass IsValidProjectName, the parent
    /// folder must exist, the template must be one of three exact strings, and the target folder
    /// must be missing or empty. With path "D:\Work" and name "Demo", the root is "D:\Work\Demo",
    /// and an existing empty "Demo" folder is accepted. If a file write fails after the checks, the
    /// new _currentProject and the reset fields below remain in place.
    /// </summary>
    private void CreateNewProject(string projectName, string path, string template)
    {
        if (!NewProjectDialog.IsValidProjectName(projectName))
            throw new ArgumentException("项目名称不是有效的 C# 标识符。", nameof(projectName));
        if (!Directory.Exists(path))
            throw new DirectoryNotFoundException($"保存目录不存在：{path}");
        if (template is not ("WPF Desktop Application" or "WPF Class Library" or "Console Application"))
            throw new ArgumentException("不支持的项目模板。", nameof(template));
        string projectRoot = Path.GetFullPath(Path.Combine(path, projectName));
        if (Directory.Exists(projectRoot) && Directory.EnumerateFileSystemEntries(projectRoot).Any())
            throw new IOException($"目标项目目录已存在且不为空：{projectRoot}");

        // 设置当前项目
        _currentProject = new LingCodeProject
        {
            Name = projectName,
            Location = projectRoot,
            ProjectType = template
        };
        // Drops every window of the previous project. Setting _currentWindow to null also keeps
        // OpenDesignerWindow from saving the old canvas into a window that belonged to the
        // previous project.
        _windows.Clear();
        _mainWindowDesigner = null;
        _currentWindow = null;
        _currentCodeFilePath = string.Empty;
        _undoStack.Clear();
        _redoStack.Clear();

        // 创建项目结构
        CreateProjectFolders();

        // 加载项目树
        RefreshProjectTree();

        // Only the desktop template opens a designer. The other two open the script their scaffold
        // method just wrote, so the paths here must match the ones written in CreateConsoleProject
        // and CreateWpfLibraryProject, or ReadAllText throws.
        if (template == "WPF Desktop Application")
        {
            ShowMainWindowDesigner();
        }
        else
        {
            string scriptPath = template == "Console Application"
                ? Path.Combine(_currentProject.Location, "Program.chcs")
                : Path.Combine(_currentProject.Location, "Controls", "CustomControl.chcs");
            ScriptEditor.Text = File.ReadAllText(scriptPath);
            _currentCodeFilePath = scriptPath;
            MainTabCtrl.SelectedItem = TabScript;
        }

        AppendLog($"创建项目：{projectName}");
        AppendLog($"模板：{template}");
    }
    #endregion

    #region  项目文件夹创建

    /// <summary>
    /// Runs the scaffold that matches ProjectType. Any other value writes nothing, though
    /// CreateNewProject already limits the template to these three.
    /// </summary>
    private void CreateProjectFolders()
    {
        if (_currentProject is null)
            return;

        switch (_currentProject.ProjectType)
        {
            case "WPF Desktop Application":
                CreateWpfDesktopProject();
                break;
            case "WPF Class Library":
                CreateWpfLibraryProject();
                break;
            case "Console Application":
                CreateConsoleProject();
                break;
        }
    }

    /// <summary>
    /// The Views folder is created here because CreateMainWindowFiles writes into it without
    /// creating it. The rest follows in order: the script sample, the App files, AssemblyInfo, the
    /// main window files and finally the .csproj.
    /// </summary>
    private void CreateWpfDesktopProject()
    {
        string path = _currentProject!.Location;
        Directory.CreateDirectory(path);
        Directory.CreateDirectory(Path.Combine(path, "Views"));
        Directory.CreateDirectory(Path.Combine(path, "Models"));
        Directory.CreateDirectory(Path.Combine(path, "Assets"));
        Directory.CreateDirectory(Path.Combine(path, "Resources"));
        Directory.CreateDirectory(Path.Combine(path, "Scripts"));

        // 创建脚本示例
        File.WriteAllText(Path.Combine(path, "Scripts", "Main.chcs"),
            "// 中文脚本会在构建前翻译为 C#。\r\n// 可在此定义业务类、方法或事件逻辑。\r\n");

        // 创建 App.xaml
        CreateAppFiles();

        // 创建 AssemblyInfo.cs
        CreateAssemblyInfo();

        // 创建 MainWindow
        CreateMainWindowFiles();

        // 创建 .csproj
        CreateCsproj();
    }

    /// <summary>
    /// Writes a library project: a root .csproj without an OutputType and a script file at
    /// Controls/CustomControl.chcs, the path CreateNewProject opens afterwards.
    /// </summary>
    private void CreateWpfLibraryProject()
    {
        string path = _currentProject!.Location;

        Directory.CreateDirectory(path);
        Directory.CreateDirectory(Path.Combine(path, "Controls"));

        // 创建 .csproj
        File.WriteAllText(Path.Combine(path, $"{_currentProject.Name}.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\">\r\n\r\n<PropertyGroup>\r\n<TargetFramework>net10.0-windows</TargetFramework>\r\n<UseWPF>true</UseWPF>\r\n<ImplicitUsings>enable</ImplicitUsings>\r\n<Nullable>enable</Nullable>\r\n</PropertyGroup>\r\n\r\n</Project>");

        // 创建 CustomControl.cs
        string source = "命名空间 " + _currentProject.Name + ".Controls;\r\n\r\n" +
            "公共 类 CustomControl : 系统.窗口系统.控件集.控件\r\n" +
            "{\r\n" +
            "}";
        // The Controls folder created above must exist before this write.
        File.WriteAllText(Path.Combine(path, "Controls", "CustomControl.chcs"), source);
    }

    /// <summary>
    /// Writes Program.chcs and a .csproj with OutputType Exe into the project root.
    /// CreateNewProject then opens Program.chcs in the editor.
    /// </summary>
    private void CreateConsoleProject()
    {
        string path = _currentProject!.Location;

        Directory.CreateDirectory(path);

        // 创建 .csproj
        File.WriteAllText(Path.Combine(path, "Program.chcs"),
            $"使用 系统;{Environment.NewLine}{Environment.NewLine}打印(\"Hello from LingCode!\");");
        File.WriteAllText(Path.Combine(path, $"{_currentProject.Name}.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\">\r\n\r\n<PropertyGroup>\r\n<OutputType>Exe</OutputType>\r\n<TargetFramework>net10.0</TargetFramework>\r\n<ImplicitUsings>enable</ImplicitUsings>\r\n<Nullable>enable</Nullable>\r\n</PropertyGroup>\r\n\r\n</Project>");
    }

    /// <summary>
    /// Writes the desktop project file, named after the project, with WinExe output and WPF turned
    /// on.
    /// </summary>
    private void CreateCsproj()
    {
        string csprojPath = Path.Combine(_currentProject!.Location, $"{_currentProject.Name}.csproj");
        string csprojContent = "<Project Sdk=\"Microsoft.NET.Sdk\">\r\n\r\n<PropertyGroup>\r\n<OutputType>WinExe</OutputType>\r\n<TargetFramework>net10.0-windows</TargetFramework>\r\n<UseWPF>true</UseWPF>\r\n<ImplicitUsings>enable</ImplicitUsings>\r\n<Nullable>enable</Nullable>\r\n</PropertyGroup>\r\n\r\n</Project>";
        File.WriteAllText(csprojPath, csprojContent);
    }

    /// <summary>
    /// Creates bin and obj, which AddDirectoryNode leaves out of the tree, then writes App.xaml and
    /// its script code-behind. The x:Class name is produced by ChineseCodeTranslator.Translate from
    /// the project name. StartupUri points at Views/MainWindow.xaml, which CreateMainWindowFiles
    /// writes afterwards.
    /// </summary>
    private void CreateAppFiles()
    {
        string path = _currentProject!.Location;
        Directory.CreateDirectory(Path.Combine(path, "bin"));
        Directory.CreateDirectory(Path.Combine(path, "obj"));

        // 创建 App.xaml
        string appClassName = ChineseCodeTranslator.Translate($"{_currentProject.Name}.应用");
        string appXamlContent = $"<Application x:Class=\"{appClassName}\"\r\n" +
              "             xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n" +
              "             xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\r\n" +
              $"             xmlns:local=\"clr-namespace:{_currentProject.Name}\"\r\n" +
              "             StartupUri=\"Views/MainWindow.xaml\">\r\n" +
              "    <Application.Resources>\r\n" +
              "    </Application.Resources>\r\n" +
              "</Application>";
        File.WriteAllText(Path.Combine(path, "App.xaml"), appXamlContent);

        // 创建 App.xaml.cs
        string appCsContent = "使用 系统.窗口系统;\r\n\r\n" +
              "命名空间 " + _currentProject.Name + "\r\n" +
              "{\r\n" +
              "    公共 部分类 应用 : 应用程序\r\n" +
              "    {\r\n" +
              "    }\r\n" +
              "}";
        // The code-behind exists only as "App.xaml.cs.chcs". A double-click sends it to the script
        // branch, because the name does not end in ".xaml.chcs".
        File.WriteAllText(Path.Combine(path, "App.xaml.cs.chcs"), appCsContent);
    }

    /// <summary>
    /// Writes AssemblyInfo as script: the fixed C# source is passed through TranslateToChinese and
    /// saved as "AssemblyInfo.cs.chcs" in a Properties folder created here. This is the same naming
    /// a .cs file gets when it is opened from the tree.
    /// </summary>
    private void CreateAssemblyInfo()
    {
        string propertiesPath = Path.Combine(_currentProject!.Location, "Properties");
        Directory.CreateDirectory(propertiesPath);

        string assemblyContent = @"using System.Windows;

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None,            // where theme specific resource dictionaries are located
                                                // (used if a resource is not found in the page,
                                                // or application resource dictionaries)
    ResourceDictionaryLocation.SourceAssembly   // where the generic resource dictionary is located
                                                // (used if a resource is not found in the page,
                                                // app, or any theme specific resource dictionaries)
)]";
        File.WriteAllText(Path.Combine(propertiesPath, "AssemblyInfo.cs.chcs"), ChineseCodeTranslator.TranslateToChinese(assemblyContent));
    }

    /// <summary>
    /// Writes an 800 by 450 window with an empty Canvas root, plus its script code-behind, into
    /// Views. The x:Class value comes from translating the project name joined with the main window
    /// class name. Double-clicking Views/MainWindow.xaml later maps to _mainWindowDesigner.
    /// </summary>
    private void CreateMainWindowFiles()
    {
        string path = _currentProject!.Location;
        string viewsPath = Path.Combine(path, "Views");

        // 创建 MainWindow.xaml
        string mainWindowClassName = ChineseCodeTranslator.Translate($"{_currentProject.Name}.主窗口");
        string mainWindowXamlContent = "<Window x:Class=\"" + mainWindowClassName + "\"\r\n" +
            "        xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n" +
            "        xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\r\n" +
            "        Title=\"MainWindow\" Width=\"800\" Height=\"450\">\r\n" +
            "    <Canvas>\r\n" +
            "    </Canvas>\r\n" +
            "</Window>";
        File.WriteAllText(Path.Combine(viewsPath, "MainWindow.xaml"), mainWindowXamlContent);

        // 创建 MainWindow.xaml.cs
        string mainWindowCs = "使用 系统.窗口系统;\r\n\r\n" +
            "命名空间 " + _currentProject.Name + "\r\n" +
            "{\r\n" +
            "    公共 部分类 主窗口 : 窗口\r\n" +
            "    {\r\n" +
            "        公共 主窗口()\r\n" +
            "        {\r\n" +
            "            初始化组件();\r\n" +
            "        }\r\n" +
            "    }\r\n" +
            "}";
        File.WriteAllText(Path.Combine(viewsPath, "MainWindow.xaml.cs.chcs"), mainWindowCs);
    }
    #endregion

    #region 项目树相关操作

    /// <summary>
    /// Rebuilds the whole tree from disk. The project root becomes Items[0], which CreateNewWindow
    /// relies on, and its Tag is the project folder. Without a project, the tree is left empty.
    /// </summary>
    private void RefreshProjectTree()
    {
        ProjectTree.Items.Clear();
        if (_currentProject is null)
            return;

        TreeViewItem root = new()
        {
            Header = CreateProjectTreeHeader(_currentProject.Name, _currentProject.Location, true),
            Tag = _currentProject.Location,
            IsExpanded = true
        };

        // 添加项目内容
        AddDirectoryNode(root, _currentProject.Location);

        ProjectTree.Items.Add(root);
    }

    /// <summary>
    /// Adds each subfolder recursively, then the files of directoryPath, so folders are listed
    /// before files at every level. "bin" and "obj" are matched exactly; "发布" and the
    /// generated-project folder name are matched ignoring case.
    /// </summary>
    private void AddDirectoryNode(TreeViewItem parentNode, string directoryPath)
    {
        // 添加子目录
        foreach (string subDir in Directory.GetDirectories(directoryPath))
        {
            string folderName = System.IO.Path.GetFileName(subDir);
            if (folderName == "bin" || folderName == "obj" || folderName.Equals("发布", StringComparison.OrdinalIgnoreCase) || folderName.Equals(ProjectTranslationService.GeneratedProjectDirectoryName, StringComparison.OrdinalIgnoreCase))
                continue; // 跳过构建目录

            TreeViewItem folderNode = new()
            {
                Header = CreateProjectTreeHeader(folderName, subDir, true),
                Tag = subDir,
                IsExpanded = true
            };
            parentNode.Items.Add(folderNode);

            // 递归添加子目录
            AddDirectoryNode(folderNode, subDir);
        }

        // 添加文件
        foreach (string file in Directory.GetFiles(directoryPath))
        {
            string fileName = System.IO.Path.GetFileName(file);
            // Hides a .xaml or .cs file when a sibling named the same plus ".chcs" exists.
            // "App.xaml.cs" is hidden next to "App.xaml.cs.chcs", and "Login.xaml" is hidden next
            // to "Login.xaml.chcs".
            if ((file.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)) && File.Exists(file + ".chcs"))
                continue;
            TreeViewItem fileNode = new()
            {
                Header = CreateProjectTreeHeader(fileName, file, false),
                Tag = file
            };
            parentNode.Items.Add(fileNode);
        }
    }

    /// <summary>
    /// Builds a tree header from an icon glyph and the name, coloured by file kind. Folders always
    /// get the folder glyph and MainColor. Files are matched by their last extension, ignoring
    /// case, so "App.xaml.cs.chcs" is treated as ".chcs".
    /// </summary>
    private StackPanel CreateProjectTreeHeader(string name, string path, bool isDirectory)
    {
        string extension = System.IO.Path.GetExtension(name);
        string icon = isDirectory ? "\uE8B7" : extension.ToLowerInvariant() switch
        {
            ".xaml" => "\uE943",
            ".chcs" => "\uE943",
            ".cs" => "\uE943",
            ".csproj" or ".sln" => "\uE8A5",
            ".json" or ".xml" or ".config" => "\uE8A5",
            ".png" or ".jpg" or ".jpeg" or ".ico" => "\uEB9F",
            ".dll" or ".exe" => "\uE8D7",
            _ => "\uE8A5"
        };
        string colorKey = isDirectory ? "MainColor" : extension.ToLowerInvariant() switch
        {
            ".xaml" => "MainColor",
            ".chcs" or ".cs" => "MutedPurple",
            ".csproj" or ".sln" => "ProjectGold",
            ".png" or ".jpg" or ".jpeg" or ".ico" => "ImageGreen",
            _ => "GrayText"
        };
        // Resources.Contains checks only this window's own resource dictionary, and a key missing
        // there falls back to GrayText.
        Brush foreground = Resources.Contains(colorKey) ? (Brush)Resources[colorKey] : (Brush)Resources["GrayText"];

        StackPanel header = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        header.Children.Add(new TextBlock
        {
            Text = icon,
            FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
            FontSize = 14,
            Foreground = foreground,
            Width = 21,
            VerticalAlignment = VerticalAlignment.Center
        });
        header.Children.Add(new TextBlock
        {
            Text = name,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        // The tooltip shows the full path, since the visible name may be cut off with an ellipsis.
        header.ToolTip = path;
        return header;
    }

    /// <summary>
    /// Adds a single node for a folder under the project root, creating the folder on disk if
    /// needed, with one level of .chcs, .xaml and .cs files. Unlike AddDirectoryNode, it neither
    /// recurses nor hides .xaml or .cs files that have a .chcs sibling. It requires _currentProject
    /// to be set.
    /// </summary>
    private void AddFolderNode(TreeViewItem parent, string folderName)
    {
        string folderPath = Path.Combine(_currentProject!.Location, folderName);
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        TreeViewItem folderNode = new()
        {
            Header = CreateProjectTreeHeader(folderName, folderPath, true),
            Tag = folderPath,
            IsExpanded = true
        };

        // 添加子项
        foreach (var file in Directory.GetFiles(folderPath))
        {
            var ext = Path.GetExtension(file).ToLower();
            if (ext is ".chcs" or ".xaml" or ".cs")
            {
                TreeViewItem fileNode = new()
                {
                    Header = CreateProjectTreeHeader(Path.GetFileName(file), file, false),
                    Tag = file
                };
                folderNode.Items.Add(fileNode);
            }
        }

        parent.Items.Add(folderNode);
    }

    /// <summary>
    /// Saves according to the selected tab. On the script tab, the editor text is written to
    /// _currentCodeFilePath; on any other tab, the whole project is saved instead. The callers in
    /// this class call it before replacing ScriptEditor.Text, so the outgoing text goes to its own
    /// path.
    /// </summary>
    private void SaveActiveDocument()
    {
        if (MainTabCtrl.SelectedItem == TabScript)
        {
            // A blank path, as left by CreateNewProject, only logs a message. Nothing is written
            // and no exception is thrown.
            if (string.IsNullOrWhiteSpace(_currentCodeFilePath))
            {
                AppendLog("当前脚本未关联文件，无法保存。");
                return;
            }
            File.WriteAllText(_currentCodeFilePath, ScriptEditor.Text);
            AppendLog($"已保存代码文件：{Path.GetFileName(_currentCodeFilePath)}");
            return;
        }

        SaveProject();
    }

    /// <summary>
    /// Copies the canvas into _currentWindow first, so the files reflect the latest edits. It then
    /// handles the main window followed by the other windows. A window for which
    /// IsEditingXamlSource is true is not written by SaveWindowToFile, but its event handlers are
    /// still generated.
    /// </summary>
    private void SaveProject()
    {
        if (_currentProject is null)
            return;

        SaveCurrentWindow();
        if (_mainWindowDesigner is not null)
        {
            if (!IsEditingXamlSource(_mainWindowDesigner))
                SaveWindowToFile(_mainWindowDesigner);
            GenerateEventHandlers(_mainWindowDesigner);
        }

        foreach (DesignerWindow window in _windows)
        {
            if (!IsEditingXamlSource(window))
                SaveWindowToFile(window);
            GenerateEventHandlers(window);
        }

        // The count includes every window the loop visited, including skipped ones: a main window
        // plus two others logs 3.
        AppendLog($"项目已保存：{_currentProject.Name}，共保存 {(_mainWindowDesigner is null ? 0 : 1) + _windows.Count} 个窗口");
    }

    /// <summary>
    /// A window without a FilePath goes to Views under the project root: "Window3" becomes
    /// "&lt;root&gt;\Views\Window3.xaml". Otherwise its FilePath is used in full form.
    /// </summary>
    private string GetWindowXamlPath(DesignerWindow window)
    {
        return string.IsNullOrWhiteSpace(window.FilePath)
            ? Path.Combine(_currentProject!.Location, "Views", $"{window.Name}.xaml")
            : Path.GetFullPath(window.FilePath);
    }

    /// <summary>
    /// ChangeExtension replaces only the last extension: "Views\Window3.xaml" becomes
    /// "Views\Window3.xaml.cs.chcs", the same scheme CreateMainWindowFiles uses. A FilePath of
    /// "Foo.txt" gives "Foo.xaml.cs.chcs".
    /// </summary>
    private string GetWindowCodePath(DesignerWindow window)
    {
        return Path.ChangeExtension(GetWindowXamlPath(window), ".xaml.cs.chcs");
    }
    #endregion
}
