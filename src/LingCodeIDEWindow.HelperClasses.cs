/*
 * Holds nested helper classes for the IDE window: plain state holders plus objects whose methods
 * serve as event handlers for dialogs, the build process and designer tools. Each handler object
 * carries references to the window (Owner), its controls and any values it needs, so the code that
 * creates it must fill those fields before wiring its methods to events. The project properties
 * handlers copy a chosen icon into the project's Assets folder, validate version text and write
 * every form field back into the project XML. Build output handlers collect process output and
 * report each distinct diagnostic once. The color and z-index handlers parse user text and call
 * RecordUndoState before changing the designer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

using MenuItem = System.Windows.Controls.MenuItem;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using Color = System.Windows.Media.Color;

namespace CYLARA;

public partial class LingCodeIDEWindow
{
    /// <summary>
    /// Immutable bundle of a designed window's settings and its control list; every value is set
    /// through init accessors at construction.
    /// </summary>
    private sealed class DesignerSnapshot
    {
        public string Name { get; init; }
        public string Title { get; init; }
        public string? IconPath { get; init; }
        public double Width { get; init; }
        public double Height { get; init; }
        public Brush Background { get; init; }
        public WindowStyle WindowStyle { get; init; }
        public ResizeMode ResizeMode { get; init; }
        public bool ShowInTaskbar { get; init; }
        public bool Topmost { get; init; }
        public WindowStartupLocation WindowStartupLocation { get; init; }
        public double MinWidth { get; init; }
        public double MinHeight { get; init; }
        public WindowState WindowState { get; init; }
        public List<FrameworkElement> Controls { get; init; }
    }

    private sealed class DelegateCache
    {
        /// <summary>
        /// Single shared instance; the class keeps no state, so one object serves every caller.
        /// </summary>
        public static readonly DelegateCache Instance = new();

        /// <summary>
        /// Identifies a menu item only by exact comparison of its header text with a fixed label; a
        /// null header never matches.
        /// </summary>
        internal bool IsXamlSourceMenuItem(MenuItem item) => item.Header?.ToString() == "以 XAML 源码打开";

        internal IEnumerable<XAttribute> GetElementAttributes(XElement element) => element.Attributes();

        internal bool IsSourceOrIconAttribute(XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            // Matching is on the local name only and is case-sensitive, so namespace-prefixed
            // Source or Icon attributes also match.
            return name == "Source" || name == "Icon";
        }
    }

    private sealed partial class ProjectPropertiesContext
    {
        internal void BrowseIconFile(object sender, RoutedEventArgs e)
        {
            var picker = new Microsoft.Win32.OpenFileDialog
            {
                Title = "选择程序图标（ICO）",
                Filter = "Windows 图标 (*.ico)|*.ico",
                CheckFileExists = true
            };
            // ShowDialog returns null or false when the user cancels, and nothing changes then.
            if (picker.ShowDialog(dialog) != true) return;

            try
            {
                // Assumes a project is open with a known Location; the Assets folder is created if
                // absent and left alone if present.
                var assetsFolder = Path.Combine(Owner._currentProject!.Location!, "Assets");
                Directory.CreateDirectory(assetsFolder);
                var target = Path.Combine(assetsFolder, Path.GetFileName(picker.FileName));
                // When the picked file already is the target path (compared case-insensitively),
                // no copy is made and its existing path is used.
                if (!string.Equals(Path.GetFullPath(picker.FileName), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    if (File.Exists(target))
                        target = Path.Combine(assetsFolder, $"{Path.GetFileNameWithoutExtension(picker.FileName)}_{Guid.NewGuid():N}.ico");
                    File.Copy(picker.FileName, target);
                }

                // Stores the path relative to the project folder, for example Assets\logo.ico,
                // which is the form SaveProjectProperties checks for.
                iconPath.Text = Path.GetRelativePath(Owner._currentProject.Location!, target);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                MessageBox.Show(dialog, "无法复制程序图标：" + ex.Message, "图标设置失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        internal void SaveProjectProperties(object sender, RoutedEventArgs e)
        {
            var assemblyVersion = fields["AssemblyVersion"].Text.Trim();
            var fileVersion = fields["FileVersion"].Text.Trim();
            // Version.TryParse needs two to four numeric parts, so "1.0" passes while "1" or
            // "1.0-beta" fails and nothing is saved.
            if (!Version.TryParse(assemblyVersion, out _) || !Version.TryParse(fileVersion, out _))
            {
                MessageBox.Show(dialog, "程序集版本和文件版本请使用数字格式，例如 1.0.0.0。", "版本格式无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var icon = iconPath.Text.Trim();
            // An empty icon path is accepted; a non-empty one is resolved against the project
            // folder and must exist.
            if (!string.IsNullOrEmpty(icon) && !File.Exists(Path.Combine(Owner._currentProject!.Location!, icon)))
            {
                MessageBox.Show(dialog, "找不到所选程序图标文件，请重新选择。", "图标不存在", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Every form field is written under its dictionary key, and ApplicationIcon is
                // written after them, even when empty.
                foreach (var field in fields)
                    SetProjectProperty(projectXml, field.Key, field.Value.Text.Trim());
                SetProjectProperty(projectXml, "ApplicationIcon", icon);
                projectXml.Save(projectFile);
                // While the editor holds the project file, it shows what was saved.
                if (Owner.IsOpenInEditor(projectFile)) Owner.ScriptEditor.Text = File.ReadAllText(projectFile);
                Owner.AppendLog("已保存程序图标和程序信息到项目文件");
                // Setting DialogResult closes the dialog, and this only happens after a successful
                // save.
                dialog.DialogResult = true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or XmlException)
            {
                MessageBox.Show(dialog, "保存项目属性失败：" + ex.Message, "保存失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        internal void CancelDialog(object sender, RoutedEventArgs e) => dialog.DialogResult = false;

        internal TextBox AddFormRow(string label, string value)
        {
            // The new row's index equals the row count before adding, so each call appends one
            // Auto-height row below the previous ones.
            var row = form.RowDefinitions.Count;
            form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var caption = new TextBlock
            {
                Text = label,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 6, 8, 6)
            };
            Grid.SetRow(caption, row);
            Grid.SetColumn(caption, 0);
            form.Children.Add(caption);

            var input = new TextBox
            {
                Text = value,
                MinWidth = 260,
                Margin = new Thickness(3),
                Padding = new Thickness(5, 3, 5, 3),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(input, row);
            Grid.SetColumn(input, 1);
            // The icon row gets only its caption in the grid; the returned text box is not added
            // to the form.
            if (label != "程序图标（ICO）")
                form.Children.Add(input);
            return input;
        }
    }

    private sealed class BuildContext
    {
        public LingCodeIDEWindow Owner = null!;
        public string generatedProjectFolder = null!;
    }

    private sealed class BuildOutputCollector
    {
        public object reportedDiagnosticsLock = null!;
        public HashSet<string> reportedDiagnostics = null!;
        public StringBuilder output = null!;
        public StringBuilder error = null!;
        public BuildContext Context = null!;

        internal void ReportDiagnostic(string diagnostic)
        {
            // Output and error events can arrive on different threads, so the set of seen
            // diagnostics is guarded by a lock.
            lock (reportedDiagnosticsLock)
            {
                // A duplicate diagnostic is dropped; AppendBuildError runs outside the lock so UI
                // reporting does not block the other stream.
                if (!reportedDiagnostics.Add(diagnostic)) return;
            }

            Context.Owner.AppendBuildError(diagnostic, Context.generatedProjectFolder);
        }

        internal void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null once the stream closes, and blank lines are skipped too.
            if (string.IsNullOrEmpty(e.Data)) return;
            output.AppendLine(e.Data);
            // Stdout lines flagged as compiler errors go to diagnostics; all other stdout lines go
            // to the ordinary log, while every stderr line is treated as a diagnostic.
            if (IsCompilerErrorLine(e.Data))
                ReportDiagnostic(e.Data);
            else
                Context.Owner.AppendLog(e.Data);
        }

        internal void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data)) return;
            error.AppendLine(e.Data);
            ReportDiagnostic(e.Data);
        }
    }

    private sealed class ColorPickerHandler
    {
        public LingCodeIDEWindow Owner = null!;
        public TextBox hexInput = null!;
        public Border colorPreview = null!;
        public Action<Brush> onChange = null!;
        public Color initialColor;

        // 更新颜色到预览和回调
        internal void ApplyColor(Color color)
        {
            // Undo is recorded before any change so the prior color can be restored.
            Owner.RecordUndoState();
            // Color.ToString gives #AARRGGBB, so typing #FF3366 shows as #FFFF3366 after applying.
            hexInput.Text = color.ToString();
            colorPreview.Background = new SolidColorBrush(color);
            // The preview and the callback each get their own brush instance.
            onChange(new SolidColorBrush(color));
        }

        internal void OnHexApplyClick(object sender, RoutedEventArgs e)
        {
            if (TryParseColor(hexInput.Text, out var color))
                ApplyColor(color);
            else
                MessageBox.Show("请输入有效颜色，例如 #FF3366 或 AliceBlue。", "颜色格式无效", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // 回车提交
        internal void OnHexKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            if (TryParseColor(hexInput.Text, out var color))
                ApplyColor(color);
            else
                MessageBox.Show("请输入有效颜色，例如 #FF3366 或 AliceBlue。", "颜色格式无效", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        internal void OnPickColorClick(object sender, RoutedEventArgs e)
        {
            // A null result means the picker was dismissed and the color stays as it was.
            var selected = Owner.ShowColorPicker(initialColor);
            if (selected.HasValue)
                ApplyColor(selected.Value);
        }
    }

    private sealed class ColorInputDialog
    {
        public TextBox colorInput = null!;
        public Window dialog = null!;
        public Color? result;

        internal void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (!TryParseColor(colorInput.Text, out var color))
            {
                MessageBox.Show(dialog, "请输入有效颜色名称或 HEX 值。", "颜色格式无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // result stays null unless OK is pressed with parsable text.
            result = color;
            dialog.DialogResult = true;
        }

        internal void OnCancelClick(object sender, RoutedEventArgs e) => dialog.DialogResult = false;
    }

    private sealed class ColorSwatchContext
    {
        public Color color;
        public ColorInputDialog Dialog = null!;

        /// <summary>
        /// A swatch only fills the input box; the color is applied when OK parses it.
        /// </summary>
        internal void OnSwatchClick(object sender, RoutedEventArgs e) => Dialog.colorInput.Text = color.ToString();
    }

    private sealed partial class ZIndexHandler
    {
        public TextBox zIndexInput = null!;
        public LingCodeIDEWindow Owner = null!;
        public FrameworkElement Target = null!;

        internal void OnZIndexApplyClick(object sender, RoutedEventArgs e)
        {
            // Non-integer text is not applied; the box is reset to the element's current z-index
            // instead.
            if (int.TryParse(zIndexInput.Text, out var zIndex))
            {
                Owner.RecordUndoState();
                Panel.SetZIndex(Target, zIndex);
            }
            else
            {
                zIndexInput.Text = Panel.GetZIndex(Target).ToString();
            }
        }

        internal void OnZIndexKeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the button, Enter with invalid text does nothing and leaves the text as
            // typed.
            if (e.Key == Key.Return && int.TryParse(zIndexInput.Text, out var zIndex))
            {
                Owner.RecordUndoState();
                Panel.SetZIndex(Target, zIndex);
            }
        }

        internal Button CreateToolButton(string text, string tip, Action action)
        {
            // Each button gets its own handler object holding this scope and the action to run.
            var handler = new ToolButtonHandler { Scope = this, action = action };
            var button = new Button
            {
                Content = text,
                ToolTip = tip,
                Margin = new Thickness(3, 0, 0, 0),
                Padding = new Thickness(4, 1, 4, 1)
            };
            button.Click += handler.HandleClick;
            return button;
        }

        /// <summary>
        /// Steps by one from the current value; these two methods do not record undo themselves.
        /// </summary>
        internal void BringForward() => Panel.SetZIndex(Target, Panel.GetZIndex(Target) + 1);

        internal void SendBackward() => Panel.SetZIndex(Target, Panel.GetZIndex(Target) - 1);

        /// <summary>
        /// Uses the highest z-index among the design surface's child elements that pass
        /// IsOtherElement, plus one; with values 2 and 5 the target gets 6, and with no such
        /// elements DefaultIfEmpty(-1) gives 0.
        /// </summary>
        internal void BringToFront() => Panel.SetZIndex(Target,
            Owner.SimWindowClient.Children.OfType<FrameworkElement>()
                .Where(IsOtherElement)
                .Select(Panel.GetZIndex)
                .DefaultIfEmpty(-1)
                .Max() + 1);
    }
}
