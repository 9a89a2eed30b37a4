/*
 * Builds the designer's property and event inspector rows for the selected control, and turns a
 * double-click on an event row into a handler method in the designed window's code file. Handler
 * bindings live in the control's Tag as a map from event name to method name. GetEventHandler
 * fills that map lazily by finding a method named control_event in the code, and SetEventHandler
 * edits it. GenerateEventForControl reads the code from the editor or from disk, inserts a stub
 * when the method is absent, writes the file, binds the handler, saves the window, and then shows
 * the method in the script editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.ComponentModel;
using System.Xml.Linq;
using System.Reflection;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        /// <summary>
        /// Rewrites attributes that DelegateCache.Instance.IsSourceOrIconAttribute accepts and
        /// whose value starts with /Assets/ into absolute file URIs, so the designer can load
        /// project images. When nothing is rewritten, the original string is returned, so the XAML
        /// text is not re-serialized.
        /// </summary>
        private string ResolveImageResourcesForDesigner(string xaml, string xamlPath)
        {
            var document = XDocument.Parse(xaml, LoadOptions.PreserveWhitespace);
            var documentChanged = false;
            // The root is the current project's Location. Without a project it is the parent of
            // the XAML file's folder, so for Proj/Windows/Main.xaml the root is Proj. If that
            // folder has no parent, the XAML file's own folder is used.
            var projectRootPath = _currentProject?.Location ?? Directory.GetParent(Path.GetDirectoryName(Path.GetFullPath(xamlPath))!)?.FullName ?? Path.GetDirectoryName(Path.GetFullPath(xamlPath))!;

            // Convert only resources that exist in the selected project; ordinary library URIs
            // and missing resources are left untouched.
            foreach (var attribute in (document.Root?.DescendantsAndSelf() ?? Enumerable.Empty<XElement>()).SelectMany(element => element.Attributes()).Where(DelegateCache.Instance.IsSourceOrIconAttribute))
            {
                // The prefix check ignores case, so /assets/ also matches; any other value, such
                // as a pack URI, is skipped.
                if (!attribute.Value.StartsWith("/Assets/", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Each URI segment is unescaped and joined with the platform separator, so
                // "/Assets/My%20Icons/a.png" becomes "My Icons" + separator + "a.png".
                var relativePath = string.Join(
                    Path.DirectorySeparatorChar.ToString(),
                    attribute.Value.Substring("/Assets/".Length)
                        .Split('/', StringSplitOptions.None)
                        .Select(Uri.UnescapeDataString));
                var assetsRoot = Path.GetFullPath(Path.Combine(projectRootPath, "Assets"));
                var assetPath = Path.GetFullPath(Path.Combine(assetsRoot, relativePath));
                // A value whose resolved path leaves the Assets folder, for example through "../"
                // segments, gives a relative path of ".." or one starting with "..\"; such values
                // are skipped.
                var isInsideAssets = Path.GetRelativePath(assetsRoot, assetPath) is string relative
                    && relative != ".."
                    && !relative.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal);

                if (!isInsideAssets || !File.Exists(assetPath))
                    continue;

                attribute.Value = new Uri(assetPath, UriKind.Absolute).AbsoluteUri;
                documentChanged = true;
            }

            // DisableFormatting together with the PreserveWhitespace load keeps the document's
            // original layout apart from the changed attribute values.
            return documentChanged ? document.ToString(SaveOptions.DisableFormatting) : xaml;
        }

        /// <summary>Property-panel boolean editor.</summary>
        private DockPanel CreateCheckBoxRow(string label, bool isChecked, Action<bool> onChange)
        {
            var row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            var checkBox = new CheckBox
            {
                Content = label,
                IsChecked = isChecked,
                Margin = new Thickness(4, 0, 0, 0)
            };
            // Each toggle calls RecordUndoState before onChange, in that order.
            checkBox.Checked += (s, e) => { RecordUndoState(); onChange(true); };
            checkBox.Unchecked += (s, e) => { RecordUndoState(); onChange(false); };
            row.Children.Add(checkBox);
            return row;
        }

        private void UpdateEventPanel(FrameworkElement ctrl)
        {
            // The panel is rebuilt from scratch each time, so rows from the previously selected
            // control do not remain.
            EventPanel.Children.Clear();
            AddGroupHeader($"事件处理器（{GetSupportedEvents(ctrl).Count} 项；双击可生成并绑定）", true);
            foreach (var eventName in GetSupportedEvents(ctrl))
            {
                var handler = GetEventHandler(ctrl, eventName);
                // Each row's callback captures this control and event name. A committed name goes
                // through SetEventHandler, and then the adorner is redrawn.
                EventPanel.Children.Add(CreateEventInspectorRow(eventName, handler, newValue =>
                {
                    SetEventHandler(ctrl, eventName, newValue);
                    _adorner?.InvalidateVisual();
                }, ctrl));
            }
        }

        /// <summary>
        /// Lookup order: a non-blank entry in the Tag map wins. Otherwise the window's code is
        /// searched for a method named candidate_event, where candidate is the control name in its
        /// original, translated and Chinese-translated spelling. For a control btnOk and event
        /// Click, the first check is for btnOk_Click. The first hit is stored in Tag and returned;
        /// with no window, no code or no match, the result is empty.
        /// </summary>
        private string GetEventHandler(FrameworkElement ctrl, string eventName)
        {
            if (ctrl.Tag is Dictionary<string, string> handlers && handlers.TryGetValue(eventName, out var handler)
                && !string.IsNullOrWhiteSpace(handler))
                return handler;
            if (_currentWindow == null) return string.Empty;

            var codePath = GetWindowCodePath(_currentWindow);
            // The editor text is used only while the editor holds this window's code file and the
            // script tab is selected, so unsaved edits count. Otherwise the file on disk is read,
            // and a missing file yields empty code.
            var code = !string.IsNullOrWhiteSpace(_currentCodeFilePath)
                && string.Equals(Path.GetFullPath(codePath), Path.GetFullPath(_currentCodeFilePath), StringComparison.OrdinalIgnoreCase)
                && MainTabCtrl.SelectedItem == TabScript
                ? ScriptEditor.Text : (File.Exists(codePath) ? File.ReadAllText(codePath) : string.Empty);
            if (code.Length == 0) return string.Empty;

            // Blank spellings are dropped, and duplicates keep only their first occurrence, so
            // each name is checked once in this order.
            var candidates = new[] { ctrl.Name ?? string.Empty, ChineseCodeTranslator.Translate(ctrl.Name ?? string.Empty), ChineseCodeTranslator.TranslateToChinese(ctrl.Name ?? string.Empty) };
            foreach (var candidate in candidates.Where(name => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.Ordinal))
            {
                var methodName = candidate + "_" + eventName;
                if (!ContainsMethod(code, methodName)) continue;
                // Storing the match makes later calls return it from the first branch without
                // reading the code again. A Tag that is not such a map is replaced.
                if (ctrl.Tag is Dictionary<string, string> map) map[eventName] = methodName;
                else ctrl.Tag = new Dictionary<string, string>(StringComparer.Ordinal) { [eventName] = methodName };
                return methodName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Combines the control type's public instance events with a fixed list of common inherited
        /// events and extra names chosen by control type. Distinct keeps the first occurrence of
        /// each name, so overlaps such as SelectionChanged on a TextBox-derived Selector appear
        /// once.
        /// </summary>
        private IReadOnlyList<string> GetSupportedEvents(FrameworkElement ctrl)
        {
            var names = ctrl.GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance)
                .Select(eventInfo => eventInfo.Name)
                .ToList();

            // Include the stable high-value events that are inherited multiple layers by several
            // WPF controls. Inspecting every attached event would bury the useful workbench
            // actions in obscure dependency-property notifications.
            names.AddRange(new[] { "Initialized", "Loaded", "Unloaded", "SizeChanged", "IsEnabledChanged", "IsVisibleChanged", "GotFocus", "LostFocus", "GotKeyboardFocus", "LostKeyboardFocus", "MouseEnter", "MouseLeave", "MouseMove", "MouseDown", "MouseUp", "MouseWheel", "PreviewMouseMove", "PreviewMouseDown", "PreviewMouseUp", "PreviewMouseWheel", "KeyDown", "KeyUp", "PreviewKeyDown", "PreviewKeyUp", "PreviewTextInput", "DragEnter", "DragLeave", "DragOver", "Drop" });
            // Click is inserted at the front so it heads the list. Its reflected duplicate later
            // in the list is dropped by Distinct.
            if (ctrl is ButtonBase) names.Insert(0, "Click");
            if (ctrl is Control) names.AddRange(new[] { "MouseDoubleClick", "PreviewMouseDoubleClick" });
            if (ctrl is TextBoxBase) names.AddRange(new[] { "TextChanged", "SelectionChanged" });
            if (ctrl is Selector) names.Add("SelectionChanged");
            if (ctrl is ComboBox) names.AddRange(new[] { "DropDownOpened", "DropDownClosed" });
            if (ctrl is PasswordBox) names.Add("PasswordChanged");
            if (ctrl is RangeBase) names.Add("ValueChanged");
            if (ctrl is ToggleButton) { names.Add("Checked"); names.Add("Unchecked"); names.Add("Indeterminate"); }
            // The designed window is shown as SimWindow, a Border, which stands for the Window.
            if (ctrl is Window || ctrl == SimWindow) names.AddRange(new[] { "Closing", "Closed", "ContentRendered", "Activated", "Deactivated", "LocationChanged", "StateChanged", "SourceInitialized" });
            return names.Distinct(StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The result is a CLR type name that is translated into the language before use as the
        /// handler's parameter type. Unlisted events, such as Click, DataContextChanged or
        /// LayoutUpdated, take the argument type of the event's own handler delegate, and
        /// RoutedEventArgs when the control has no such event.
        /// </summary>
        private static string GetEventArgsType(FrameworkElement ctrl, string eventName) => eventName switch
        {
            "Initialized" or "ContentRendered" or "DropDownOpened" or "DropDownClosed" or "StateChanged" or "SourceInitialized" => "System.EventArgs",
            "TextChanged" => "System.Windows.Controls.TextChangedEventArgs",
            "SelectionChanged" when ctrl is Selector => "System.Windows.Controls.SelectionChangedEventArgs",
            "SelectionChanged" => "System.Windows.RoutedEventArgs",
            "PasswordChanged" => "System.Windows.RoutedEventArgs",
            "ValueChanged" => "System.Windows.RoutedPropertyChangedEventArgs<double>",
            "KeyDown" or "KeyUp" or "PreviewKeyDown" or "PreviewKeyUp" => "System.Windows.Input.KeyEventArgs",
            "MouseDown" or "MouseUp" or "PreviewMouseDown" or "PreviewMouseUp" or "MouseDoubleClick" or "PreviewMouseDoubleClick" => "System.Windows.Input.MouseButtonEventArgs",
            "MouseEnter" or "MouseLeave" or "MouseMove" or "MouseWheel" or "PreviewMouseMove" or "PreviewMouseWheel" or "LostMouseCapture" => "System.Windows.Input.MouseEventArgs",
            "GotKeyboardFocus" or "LostKeyboardFocus" => "System.Windows.Input.KeyboardFocusChangedEventArgs",
            "PreviewTextInput" => "System.Windows.Input.TextCompositionEventArgs",
            "DragEnter" or "DragLeave" or "DragOver" or "Drop" => "System.Windows.DragEventArgs",
            "SizeChanged" => "System.Windows.SizeChangedEventArgs",
            "IsEnabledChanged" or "IsVisibleChanged" => "System.Windows.DependencyPropertyChangedEventArgs",
            "Closing" => "System.ComponentModel.CancelEventArgs",
            "Closed" or "Activated" or "Deactivated" or "LocationChanged" => "System.EventArgs",
            _ => ctrl.GetType().GetEvent(eventName)?.EventHandlerType?.GetMethod("Invoke")?.GetParameters().LastOrDefault()?.ParameterType is Type argsType
                ? FormatTypeName(argsType)
                : "System.Windows.RoutedEventArgs"
        };

        /// <summary>C# spelling of a type name, e.g. System.Windows.RoutedPropertyChangedEventArgs&lt;System.Object&gt;.</summary>
        private static string FormatTypeName(Type type) => type.IsGenericType
            ? type.FullName![..type.FullName!.IndexOf('`')] + "<" + string.Join(", ", type.GetGenericArguments().Select(FormatTypeName)) + ">"
            : type.FullName!.Replace('+', '.');

        /// <summary>
        /// Chinese one-line description shown under each event name; any unlisted event gets the
        /// generic fallback text.
        /// </summary>
        private static string GetEventMeaning(string eventName) => eventName switch
        {
            "Click" => "单击控件时触发",
            "Initialized" => "控件初始化时触发",
            "Loaded" => "控件加载完成时触发",
            "Unloaded" => "控件卸载时触发",
            "SizeChanged" => "控件大小改变时触发",
            "IsEnabledChanged" => "启用状态改变时触发",
            "IsVisibleChanged" => "可见状态改变时触发",
            "GotFocus" => "控件获得焦点时触发",
            "LostFocus" => "控件失去焦点时触发",
            "GotKeyboardFocus" => "获得键盘焦点时触发",
            "LostKeyboardFocus" => "失去键盘焦点时触发",
            "MouseEnter" => "鼠标进入控件时触发",
            "MouseLeave" => "鼠标离开控件时触发",
            "MouseMove" => "鼠标在控件上移动时触发",
            "MouseDown" => "按下鼠标按键时触发",
            "MouseUp" => "松开鼠标按键时触发",
            "MouseWheel" => "滚动鼠标滚轮时触发",
            "PreviewMouseMove" => "鼠标移动前预览时触发",
            "PreviewMouseDown" => "鼠标按下前预览时触发",
            "PreviewMouseUp" => "鼠标松开前预览时触发",
            "PreviewMouseWheel" => "鼠标滚轮操作前预览时触发",
            "MouseDoubleClick" => "鼠标双击控件时触发",
            "PreviewMouseDoubleClick" => "鼠标双击前预览时触发",
            "KeyDown" => "按下键盘按键时触发",
            "KeyUp" => "松开键盘按键时触发",
            "PreviewKeyDown" => "键盘按下前预览时触发",
            "PreviewKeyUp" => "键盘松开前预览时触发",
            "PreviewTextInput" => "输入文本前预览时触发",
            "DragEnter" => "拖动内容进入控件时触发",
            "DragLeave" => "拖动内容离开控件时触发",
            "DragOver" => "拖动内容经过控件时触发",
            "Drop" => "在控件上放下内容时触发",
            "TextChanged" => "文本内容改变时触发",
            "SelectionChanged" => "选中项或选中文本改变时触发",
            "PasswordChanged" => "密码内容改变时触发",
            "ValueChanged" => "数值改变时触发",
            "Checked" => "勾选时触发",
            "Unchecked" => "取消勾选时触发",
            "Indeterminate" => "处于不确定勾选状态时触发",
            "DropDownOpened" => "下拉列表打开时触发",
            "DropDownClosed" => "下拉列表关闭时触发",
            "Closing" => "窗口关闭前触发（可取消关闭）",
            "Closed" => "窗口关闭后触发",
            "ContentRendered" => "窗口内容呈现完成时触发",
            "Activated" => "窗口激活时触发",
            "Deactivated" => "窗口取消激活时触发",
            "LocationChanged" => "窗口位置改变时触发",
            "StateChanged" => "窗口状态改变时触发",
            "SourceInitialized" => "窗口底层句柄创建时触发",
            _ => "该事件发生时触发"
        };

        /// <summary>
        /// The handler box commits on LostFocus or on Enter. Pressing Enter and then leaving the
        /// box commits the same text twice, so an invalid name warns twice. A double-click
        /// generates and binds the control_event method.
        /// </summary>
        private DockPanel CreateEventInspectorRow(string eventName, string handlerName, Action<string> onChange, FrameworkElement targetControl)
        {
            var row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            var description = new System.Windows.Controls.StackPanel { Width = 112, VerticalAlignment = VerticalAlignment.Center };
            description.Children.Add(new TextBlock { Text = eventName, FontSize = 11, FontWeight = FontWeights.SemiBold, ToolTip = eventName });
            description.Children.Add(new TextBlock
            {
                Text = GetEventMeaning(eventName),
                FontSize = 10,
                Foreground = (Brush)Resources["GrayText"],
                TextWrapping = TextWrapping.Wrap
            });
            row.Children.Add(description);
            var editor = new TextBox { Text = handlerName, Margin = new Thickness(4, 0, 0, 0), MinWidth = 90 };
            editor.LostFocus += (_, _) => onChange(editor.Text);
            editor.KeyDown += (_, e) => { if (e.Key == Key.Enter) onChange(editor.Text); };
            editor.MouseDoubleClick += (_, _) => GenerateEventForControl(targetControl, eventName);
            row.Children.Add(editor);
            return row;
        }

        /// <summary>
        /// A blank name removes the binding. A non-blank name must pass IsValidProjectName, a valid
        /// non-keyword C# identifier; otherwise a warning is shown and the map is left as it was.
        /// </summary>
        private void SetEventHandler(FrameworkElement ctrl, string eventName, string handlerName)
        {
            if (!string.IsNullOrWhiteSpace(handlerName) && !NewProjectDialog.IsValidProjectName(handlerName))
            {
                MessageBox.Show("事件处理器名称必须是有效且非关键字的标识符。", "名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (ctrl.Tag == null) ctrl.Tag = new Dictionary<string, string>();
            var dict = (Dictionary<string, string>)ctrl.Tag;
            // Remove on an absent key is a no-op, so clearing an unbound event is harmless.
            if (string.IsNullOrWhiteSpace(handlerName)) dict.Remove(eventName); else dict[eventName] = handlerName;
        }

        /// <summary>
        /// Headers go to the event panel when forEvents is true and to the property panel
        /// otherwise.
        /// </summary>
        private void AddGroupHeader(string text, bool forEvents = false)
        {
            (forEvents ? EventPanel : PropertyPanel).Children.Add(new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11,
                Foreground = (Brush)Resources["MainColor"],
                Background = (Brush)Resources["ToolBarBg"],
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(0, 8, 0, 2)
            });
        }

        /// <summary>
        /// The row is built read-only with a no-op callback, so its value cannot be committed. The
        /// reason is shown as a tooltip.
        /// </summary>
        private DockPanel CreateReadOnlyPropertyRow(string label, string value, string reason)
        {
            var row = CreatePropertyRow(label, value, _ => { }, readOnly: true);
            row.ToolTip = reason;
            return row;
        }

        /// <summary>
        /// Editable rows commit on LostFocus or on Enter, calling RecordUndoState before onChange
        /// each time. Read-only rows or a null onChange attach no handlers.
        /// </summary>
        private DockPanel CreatePropertyRow(string label, string value, Action<string> onChange, bool readOnly = false)
        {
            var row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock { Text = label, Width = 70, VerticalAlignment = VerticalAlignment.Center });
            var txt = new TextBox { Text = value, Margin = new Thickness(4, 0, 0, 0), IsReadOnly = readOnly };
            if (!readOnly && onChange != null)
            {
                txt.LostFocus += (s, e) => { RecordUndoState(); onChange(txt.Text); };
                txt.KeyDown += (s, e) => { if (e.Key == Key.Enter) { RecordUndoState(); onChange(txt.Text); } };
            }
            row.Children.Add(txt);
            return row;
        }

        /// <summary>
        /// The label shows eventName, but a double-click generates the method for evt, so the two
        /// arguments may differ.
        /// </summary>
        private DockPanel CreateEventRow(string eventName, string handlerName, Action<string> onChange, FrameworkElement targetControl, string evt)
        {
            var row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock { Text = eventName, Width = 70, VerticalAlignment = VerticalAlignment.Center });
            var txt = new TextBox { Text = handlerName, Margin = new Thickness(4, 0, 0, 0) };
            txt.LostFocus += (s, e) => onChange(txt.Text);
            txt.KeyDown += (s, e) => { if (e.Key == Key.Enter) onChange(txt.Text); };
            txt.MouseDoubleClick += (s, e) =>
            {
                GenerateEventForControl(targetControl, evt);
            };
            row.Children.Add(txt);
            return row;
        }

        /// <summary>
        /// Uses the method name control_event, for example btnOk + Click gives btnOk_Click. An
        /// unnamed control gets a prompt and nothing changes; no open window or a missing code file
        /// also ends the call before anything is written.
        /// </summary>
        private void GenerateEventForControl(FrameworkElement ctrl, string eventName)
        {
            string ctrlName = ctrl.Name;
            if (string.IsNullOrEmpty(ctrlName))
            {
                MessageBox.Show("请先为控件设置名称（在通用属性中修改“名称”）。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string methodName = ctrlName + "_" + eventName;
            if (_currentWindow == null) return;
            var codePath = GetWindowCodePath(_currentWindow);
            if (!File.Exists(codePath)) { AppendLog("找不到代码文件：" + codePath); return; }

            // The method check and insertion start from the editor text while the editor holds this
            // file, so unsaved edits are kept, and from the file on disk otherwise.
            string codeContent = IsOpenInEditor(codePath) ? ScriptEditor.Text : File.ReadAllText(codePath);
            // An existing method is not duplicated; it is only bound and jumped to. Names are
            // compared in their C# spelling, as the build sees them.
            if (ContainsMethod(ChineseCodeTranslator.Translate(codeContent), ChineseCodeTranslator.Translate(methodName)))
            {
                // The method already exists, so nothing is inserted; the flow continues to bind
                // the handler and jump to the method.
                AppendLog("方法 " + methodName + " 已存在，跳转到定义...");
            }
            else
            {
                // 生成附加代码
            var chineseParameterType = ChineseCodeTranslator.TranslateToChinese(GetEventArgsType(ctrl, eventName));
            // The stub uses the Chinese keywords and the translated event-args type, indented
            // eight spaces, with CRLF line breaks and an empty body.
            string newMethod = $"\r\n        私有 无返回 {methodName}(对象 sender, {chineseParameterType} e)\r\n        {{\r\n        }}";
                // If insertion fails, nothing is written and the handler is not bound.
                if (TryInsertMethodIntoClass(codeContent, newMethod, out var updatedCodeContent))
                {
                    codeContent = updatedCodeContent;
                    // The code file is written before the handler is bound, so the bound name
                    // always has a method in the file.
                    File.WriteAllText(codePath, codeContent);
                    AppendLog("已添加事件方法：" + methodName);
                }
                else
                {
                    AppendLog("无法定位代码文件结构，添加失败");
                    return;
                }
            }

            // Records the binding in the control's Tag map; the generated name is a plain
            // identifier.
            SetEventHandler(ctrl, eventName, methodName);

            // 保存窗口属性
            SaveCurrentWindow();
            // SaveCurrentWindow runs first, then the window is written to its file, so the new
            // binding is persisted.
            SaveWindowToFile(_currentWindow);
            // Rebuilds the inspector when this control is still selected, so its rows show the new
            // handler name.
            if (_selectedControl == ctrl) RefreshPropertyPanel(ctrl);

            // 刷新代码编辑器
            // The editor shows the code with the inserted method. Another file that it held is
            // written first, so its unsaved edits are kept. Setting the path makes GetEventHandler
            // read the editor for this file.
            if (!IsOpenInEditor(codePath) && !string.IsNullOrWhiteSpace(_currentCodeFilePath)) File.WriteAllText(_currentCodeFilePath, ScriptEditor.Text);
            // When the editor already held this file, this text is the editor text with the method
            // inserted, so unsaved edits survive.
            ScriptEditor.Text = codeContent;
            _currentCodeFilePath = codePath;
            MainTabCtrl.SelectedItem = TabScript;
            // Searches for the Chinese spelling "无返回 name(". If that spelling is not found, the
            // caret stays where it was, but the log below still reports the jump.
            var preferredMethodLocation = ScriptEditor.Text.IndexOf("无返回 " + methodName + "(", StringComparison.Ordinal);
            if (preferredMethodLocation >= 0)
            {
                ScriptEditor.Focus();
                // The scroll is followed by a zero-length selection, which places the caret at the
                // start of the method signature.
                ScriptEditor.ScrollToLine(ScriptEditor.GetLineIndexFromCharacterIndex(preferredMethodLocation));
                ScriptEditor.Select(preferredMethodLocation, 0);
            }
            AppendLog("跳转到方法：" + methodName);
        }

        /// <summary>
        /// Returns the displayed text for the six listed control types. Null content gives "", and
        /// any other type also gives "".
        /// </summary>
        private string GetContent(FrameworkElement ctrl)
        {
            return ctrl switch
            {
                Button b => b.Content?.ToString() ?? "",
                Label l => l.Content?.ToString() ?? "",
                TextBlock tb => tb.Text,
                TextBox tb => tb.Text,
                CheckBox cb => cb.Content?.ToString() ?? "",
                RadioButton rb => rb.Content?.ToString() ?? "",
                _ => ""
            };
        }

        /// <summary>
        /// Writes the text back for the same six types. Any other control is left unchanged.
        /// </summary>
        private void SetContent(FrameworkElement ctrl, string val)
        {
            switch (ctrl)
            {
                case Button b: b.Content = val; break;
                case Label l: l.Content = val; break;
                case TextBlock tb: tb.Text = val; break;
                case TextBox tb: tb.Text = val; break;
                case CheckBox cb: cb.Content = val; break;
                case RadioButton rb: rb.Content = val; break;
            }
        }
    }
}
