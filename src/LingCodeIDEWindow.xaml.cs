/*
 * Builds the IDE window and holds the fields that the designer, editor and project code share. The
 * constructor marks the UI ready after XAML loading, hooks keyboard shortcuts, toolbox drag-over
 * and editor scrolling, then draws the initial line numbers and caret status. A second constructor
 * creates a project on top of that setup. Opening the main code file loads it into the editor and
 * records its path for later formatting and saving.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        // 当前正在设计的窗口对象
        private DesignerWindow _currentWindow;
        // 当前打开的项目
        private LingCodeProject _currentProject;
        private DesignerWindow _mainWindowDesigner;
        /// <summary>
        /// Stays false until InitializeComponent returns, so the theme handler ignores events
        /// raised during XAML loading.
        /// </summary>
        private bool _uiReady;
        /// <summary>
        /// A null value or SimWindow means there is nothing to delete or copy.
        /// </summary>
        private FrameworkElement _selectedControl;
        private DesignerAdorner _adorner;
        private string _dragControlType = string.Empty;
        private bool _moveMode;
        private Point _lastPoint;
        private bool _windowCreated = false;
        private List<DesignerWindow> _windows = new List<DesignerWindow>();
        private Dictionary<string, int> _controlNameCounter =
        new Dictionary<string, int>();
        private int _windowIndex = 1;
        /// <summary>
        /// Holds a clone made at copy time, so later edits to the original control do not change
        /// what is pasted.
        /// </summary>
        private FrameworkElement _clipboardControl;
        /// <summary>
        /// Every recorded snapshot clears the redo stack, so redo only works directly after an
        /// undo.
        /// </summary>
        private readonly Stack<DesignerSnapshot> _undoStack = new();
        private readonly Stack<DesignerSnapshot> _redoStack = new();
        /// <summary>
        /// True while a snapshot is being applied, which stops RecordUndoState from pushing history
        /// for changes made during the restore.
        /// </summary>
        private bool _restoringHistory;
        /// <summary>
        /// Empty means no code file is open; formatting refuses to run in that case.
        /// </summary>
        private string _currentCodeFilePath = "";

        public LingCodeIDEWindow()
        {
            // 初始化控件
            InitializeComponent();
            _uiReady = true;
            AppendLog("请先创建窗口");
            PreviewKeyDown += LingCodeIDEWindow_PreviewKeyDown;
            // A text box on the canvas refuses the toolbox's control type and marks DragOver
            // handled; the canvas still accepts it, so the drop reaches SimWindowClient_Drop.
            SimWindowClient.AddHandler(DragDrop.DragOverEvent, new DragEventHandler((_, e) =>
            {
                if (e.Data.GetDataPresent(ToolBoxDataFormat)) e.Effects = DragDropEffects.Copy;
            }), true);
            // Scrolling comes from the editor's inner ScrollViewer, so the handler is attached by
            // routed event to keep the gutter aligned.
            ScriptEditor.AddHandler(
                ScrollViewer.ScrollChangedEvent,
                new ScrollChangedEventHandler(ScriptEditor_ScrollChanged));
            UpdateScriptLineNumbers();
            UpdateCaretStatus();
        }

        // 带新建项目参数的构造重载

        public LingCodeIDEWindow(string projectName, string projectParentPath, string template)
        : this()
        {
            // this() has already run, so the UI and handlers exist before the project is created.
            CreateNewProject(projectName, projectParentPath, template);
        }

        public void SetBuildAvailability(bool enabled)
        {
            MenuBuildExeItem.IsEnabled = enabled;
            ToolbarBuildExeButton.IsEnabled = enabled;
        }

        // =======================================
        // 打开当前项目的主代码文件
        // =======================================
        /// <summary>
        /// WPF 工程打开 MainWindow.xaml.cs.chcs；其他项目打开 Main.chcs。
        /// </summary>
        public void OpenMainWindowCode()
        {
            if (_currentProject == null) return;
            // The project type must equal this string exactly; any other type falls back to
            // Scripts/Main.chcs.
            string codePath = _currentProject.ProjectType ==
                "WPF Desktop Application"
                ? Path.Combine(_currentProject.Location, "Views",
                "MainWindow.xaml.cs.chcs")
                : Path.Combine(_currentProject.Location, "Scripts",
                "Main.chcs");

            // If the file is missing, the editor text, the tracked path and the selected tab are
            // all left unchanged.
            if (!File.Exists(codePath))
            {
                AppendLog("项目中尚无中文源文件，请先新建 .chcs 文件。");
                return;
            }

            ScriptEditor.Text = File.ReadAllText(codePath);
            _currentCodeFilePath = codePath;
            MainTabCtrl.SelectedItem = TabScript;
        }
    }
}
