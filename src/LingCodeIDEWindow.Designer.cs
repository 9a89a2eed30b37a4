using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace CYLARA;

public partial class LingCodeIDEWindow
{
    private void DesignerScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        => UpdateDesignCanvasExtent();

    private void UpdateDesignCanvasExtent()
    {
        if (DesignCanvas == null || DesignerScrollViewer == null) return;
        var left = double.IsNaN(Canvas.GetLeft(SimWindow)) ? 0 : Canvas.GetLeft(SimWindow);
        var top = double.IsNaN(Canvas.GetTop(SimWindow)) ? 0 : Canvas.GetTop(SimWindow);
        var paddingRight = 80.0;
        var paddingBottom = 80.0;
        var viewportWidth = Math.Max(DesignerScrollViewer.ViewportWidth, DesignerScrollViewer.ActualWidth);
        var viewportHeight = Math.Max(DesignerScrollViewer.ViewportHeight, DesignerScrollViewer.ActualHeight);
        DesignCanvas.Width = Math.Max(viewportWidth, left + SimWindow.Width + paddingRight);
        DesignCanvas.Height = Math.Max(viewportHeight, top + SimWindow.Height + paddingBottom);
    }

    private void ScriptEditor_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (ScriptLineNumberScroll != null)
            ScriptLineNumberScroll.ScrollToVerticalOffset(e.VerticalOffset);
    }

    private void UpdateScriptLineNumbers()
    {
        if (ScriptLineNumbers == null || ScriptEditor == null) return;
        var lineCount = Math.Max(1, ScriptEditor.Text.Count(character => character == '\n') + 1);
        ScriptLineNumbers.Text = string.Join(Environment.NewLine,
            Enumerable.Range(1, lineCount));
    }

    private void UpdateCaretStatus()
    {
        if (CaretStatusText == null || ScriptEditor == null) return;
        var textBeforeCaret = new TextRange(ScriptEditor.Document.ContentStart,
            ScriptEditor.CaretPosition).Text;
        var line = textBeforeCaret.Count(character => character == '\n') + 1;
        var lastLineBreak = textBeforeCaret.LastIndexOf('\n');
        var column = textBeforeCaret.Length - lastLineBreak;
        CaretStatusText.Text = $"行 {line}，列 {column}";
    }

    private void LingCodeIDEWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete && MainTabCtrl.SelectedItem == TabDesign
            && Keyboard.FocusedElement is not TextBoxBase
            && _selectedControl != null && _selectedControl != SimWindow)
        {
            RecordUndoState();
            SimWindowClient.Children.Remove(_selectedControl);
            RemoveSelection();
            _selectedControl = null;
            ShowEmptyPropertyPanel();
            AppendLog("已删除控件");
            e.Handled = true;
        }

        if (Keyboard.Modifiers == ModifierKeys.Control && MainTabCtrl.SelectedItem == TabDesign
            && Keyboard.FocusedElement is not TextBoxBase)
        {
            switch (e.Key)
            {
                case Key.C:
                    CopySelectedControl(); e.Handled = true; break;
                case Key.V:
                    PasteControl(); e.Handled = true; break;
                case Key.Z:
                    Undo(); e.Handled = true; break;
                case Key.Y:
                    Redo(); e.Handled = true; break;
            }
        }

        if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
        {
            e.Handled = true;
            SaveActiveDocument();
        }
    }

    private void ShowEmptyPropertyPanel()
    {
        PropertyPanel.Children.Clear();
        EventPanel.Children.Clear();
        PropertyPanel.Children.Add(new TextBlock
        {
            Text = "请在设计画布选择控件",
            Foreground = (Brush)Resources["GrayText"],
            FontSize = 12,
            Margin = new Thickness(4)
        });
        EventPanel.Children.Add(new TextBlock
        {
            Text = "选择控件后查看可用事件；双击事件名可生成处理方法。",
            Foreground = (Brush)Resources["GrayText"],
            FontSize = 12,
            Margin = new Thickness(4),
            TextWrapping = TextWrapping.Wrap
        });
    }

    private DesignerSnapshot CaptureDesignerSnapshot()
    {
        var window = _currentWindow ?? throw new InvalidOperationException("没有可记录的设计窗口。");
        return new DesignerSnapshot
        {
            Name = window.Name,
            Title = window.Title,
            IconPath = window.IconPath,
            // The size is the one the designer shows: the resize handles change SimWindow, and
            // the window's own size is only updated when it is saved.
            Width = SimWindow.Width,
            Height = SimWindow.Height,
            Background = window.Background,
            WindowStyle = window.WindowStyle,
            ResizeMode = window.ResizeMode,
            ShowInTaskbar = window.ShowInTaskbar,
            Topmost = window.Topmost,
            WindowStartupLocation = window.WindowStartupLocation,
            MinWidth = window.MinWidth,
            MinHeight = window.MinHeight,
            WindowState = window.WindowState,
            Controls = SimWindowClient.Children.OfType<FrameworkElement>().Select(CloneControl).ToList()
        };
    }

    private void RecordUndoState()
    {
        if (_currentWindow == null || _restoringHistory) return;
        _undoStack.Push(CaptureDesignerSnapshot());
        _redoStack.Clear();
    }

    private void RestoreDesignerSnapshot(DesignerSnapshot snapshot)
    {
        if (_currentWindow == null) return;
        _restoringHistory = true;
        try
        {
            _currentWindow.Name = snapshot.Name;
            _currentWindow.Title = snapshot.Title;
            _currentWindow.IconPath = snapshot.IconPath;
            _currentWindow.Width = snapshot.Width;
            _currentWindow.Height = snapshot.Height;
            _currentWindow.Background = snapshot.Background;
            _currentWindow.WindowStyle = snapshot.WindowStyle;
            _currentWindow.ResizeMode = snapshot.ResizeMode;
            _currentWindow.ShowInTaskbar = snapshot.ShowInTaskbar;
            _currentWindow.Topmost = snapshot.Topmost;
            _currentWindow.WindowStartupLocation = snapshot.WindowStartupLocation;
            _currentWindow.MinWidth = snapshot.MinWidth;
            _currentWindow.MinHeight = snapshot.MinHeight;
            _currentWindow.WindowState = snapshot.WindowState;

            SimWindow.Width = snapshot.Width;
            SimWindow.Height = snapshot.Height;
            SimWindow.Background = snapshot.Background;
            TabDesign.Header = (string.IsNullOrEmpty(snapshot.Title) ? snapshot.Name : snapshot.Title)
                + " - 可视化设计（WPF原生控件）";
            SimWindowClient.Children.Clear();
            foreach (var control in snapshot.Controls)
            {
                var clone = CloneControl(control);
                RegisterDesignerControl(clone);
                SimWindowClient.Children.Add(clone);
            }
            _selectedControl = null;
            RemoveSelection();
            ShowEmptyPropertyPanel();
            SaveCurrentWindow();
        }
        finally
        {
            _restoringHistory = false;
        }
    }

    private void Undo()
    {
        if (_currentWindow == null || _undoStack.Count == 0) return;
        _redoStack.Push(CaptureDesignerSnapshot());
        RestoreDesignerSnapshot(_undoStack.Pop());
        AppendLog("已撤销上一步设计操作");
    }

    private void Redo()
    {
        if (_currentWindow == null || _redoStack.Count == 0) return;
        _undoStack.Push(CaptureDesignerSnapshot());
        RestoreDesignerSnapshot(_redoStack.Pop());
        AppendLog("已重做设计操作");
    }

    private void CopySelectedControl()
    {
        if (_selectedControl == null || _selectedControl == SimWindow) return;
        _clipboardControl = CloneControl(_selectedControl);
        AppendLog("已复制控件");
    }
}
