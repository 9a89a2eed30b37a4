/*
 * Rebuilds the designer's property grid for the selected element. It empties PropertyPanel and
 * EventPanel, then adds rows in a fixed order. Each editable row pairs a value read once at build
 * time with a callback. The callback parses the edited text and writes it straight onto the live
 * object, so the panel keeps no copy of its own. Selecting the preview window edits the window
 * model in _currentWindow and copies size and background onto SimWindow. Any other element is
 * edited directly, and runtime type checks decide which rows it gets.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;


namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        /// <summary>
        /// Values shown are snapshots taken when this method runs. A change made to the element by
        /// other means only appears after the method is called again.
        /// </summary>
        private void RefreshPropertyPanel(FrameworkElement ctrl)
        {
            // Both panels are cleared before anything is added, so rows from the previous
            // selection never mix with the new ones. Each branch ends with UpdateEventPanel, which
            // keeps both panels on the same element.
            PropertyPanel.Children.Clear();
            EventPanel.Children.Clear();

            // 如果选中的是窗体本身
            if (ctrl == SimWindow)
            {
                // Every setter in this branch tolerates a null _currentWindow: it either updates
                // only the preview or does nothing. The rows therefore still appear when no window
                // is loaded.
                AddGroupHeader("窗口", false);
                // The header uses Title when it is not null and falls back to Name only otherwise.
                // For example, with Title "Main", renaming the window to "Form2" leaves the header
                // at "Main - 可视化设计".
                PropertyPanel.Children.Add(CreatePropertyRow("名称", _currentWindow?.Name ?? "",
                    v => { if (_currentWindow != null) _currentWindow.Name = v; TabDesign.Header = (_currentWindow?.Title ?? _currentWindow?.Name) + " - 可视化设计"; }, false));
                // The title setter writes v into the tab header even when _currentWindow is null.
                PropertyPanel.Children.Add(CreatePropertyRow("标题", _currentWindow?.Title ?? "",
                    v => { if (_currentWindow != null) _currentWindow.Title = v; TabDesign.Header = v + " - 可视化设计"; }, false));
                // The model window and the preview SimWindow are kept the same size. The rows show
                // SimWindow's size, which the resize handles change too. The canvas extent is
                // recomputed so the design surface can still contain the preview. Text that
                // doesn't parse changes nothing. The 800 and 450 defaults are only what is
                // displayed when no window is loaded.
                PropertyPanel.Children.Add(CreatePropertyRow("宽度", _currentWindow == null ? "800" : SimWindow.Width.ToString(),
                    v => { if (double.TryParse(v, out double n)) { if (_currentWindow != null) _currentWindow.Width = n; SimWindow.Width = n; UpdateDesignCanvasExtent(); } }, false));
                PropertyPanel.Children.Add(CreatePropertyRow("高度", _currentWindow == null ? "450" : SimWindow.Height.ToString(),
                    v => { if (double.TryParse(v, out double n)) { if (_currentWindow != null) _currentWindow.Height = n; SimWindow.Height = n; UpdateDesignCanvasExtent(); } }, false));
                // Background is the only setting besides size that is also copied to SimWindow, so
                // colour changes show in the preview at once. The rows after the icon group write
                // only to the model.
                PropertyPanel.Children.Add(CreateColorPropertyRow("背景", _currentWindow?.Background,
                    v => { if (_currentWindow != null) _currentWindow.Background = v; SimWindow.Background = v; }));
                AddGroupHeader("图标", false);
                PropertyPanel.Children.Add(CreateWindowIconPropertyRow());
                // These combo rows write only to _currentWindow, never to SimWindow, so the
                // preview keeps its look when they change. Each list holds exact enum member
                // names, so Enum.TryParse succeeds for every option offered. The text after ?? is
                // what is shown when no window is loaded.
                PropertyPanel.Children.Add(CreateComboBoxRow("窗口样式", _currentWindow?.WindowStyle.ToString() ?? "SingleBorderWindow",
                    new[] { "None", "SingleBorderWindow", "ThreeDBorderWindow", "ToolWindow" },
                    v => { if (_currentWindow != null && Enum.TryParse(v, out WindowStyle style)) _currentWindow.WindowStyle = style; }));
                PropertyPanel.Children.Add(CreateComboBoxRow("调整大小", _currentWindow?.ResizeMode.ToString() ?? "CanResize",
                    new[] { "CanResize", "CanResizeWithGrip", "NoResize" },
                    v => { if (_currentWindow != null && Enum.TryParse(v, out ResizeMode mode)) _currentWindow.ResizeMode = mode; }));
                // As with the combos, these check boxes change only the model. The true and false
                // after ?? are just the displayed state when no window is loaded.
                PropertyPanel.Children.Add(CreateCheckBoxRow("显示在任务栏", _currentWindow?.ShowInTaskbar ?? true,
                    v => { if (_currentWindow != null) _currentWindow.ShowInTaskbar = v; }));
                PropertyPanel.Children.Add(CreateCheckBoxRow("置顶", _currentWindow?.Topmost ?? false,
                    v => { if (_currentWindow != null) _currentWindow.Topmost = v; }));
                PropertyPanel.Children.Add(CreateComboBoxRow("启动位置", _currentWindow?.WindowStartupLocation.ToString() ?? "CenterScreen",
                    new[] { "Manual", "CenterScreen", "CenterOwner" },
                    v => { if (_currentWindow != null && Enum.TryParse(v, out WindowStartupLocation location)) _currentWindow.WindowStartupLocation = location; }));
                // Non-numeric or negative text is ignored and the old minimum stays. Zero is
                // accepted. Nothing compares the minimum against the current Width or Height.
                PropertyPanel.Children.Add(CreatePropertyRow("最小宽度", _currentWindow?.MinWidth.ToString() ?? "0",
                    v => { if (_currentWindow != null && double.TryParse(v, out double n) && n >= 0) _currentWindow.MinWidth = n; }, false));
                PropertyPanel.Children.Add(CreatePropertyRow("最小高度", _currentWindow?.MinHeight.ToString() ?? "0",
                    v => { if (_currentWindow != null && double.TryParse(v, out double n) && n >= 0) _currentWindow.MinHeight = n; }, false));
                PropertyPanel.Children.Add(CreateComboBoxRow("启动状态", _currentWindow?.WindowState.ToString() ?? "Normal",
                    new[] { "Normal", "Minimized", "Maximized" },
                    v => { if (_currentWindow != null && Enum.TryParse(v, out WindowState state)) _currentWindow.WindowState = state; }));
                // The window branch refreshes the event panel but writes no log line, unlike the
                // element branch below.
                UpdateEventPanel(ctrl);
            }
            else
            {
                // Anything other than SimWindow is treated as a placed element and edited in
                // place.
                AddGroupHeader("通用", false);
                // Read-only rows take an explanation string in place of a setter.
                PropertyPanel.Children.Add(CreateReadOnlyPropertyRow("控件类型", ctrl.GetType().Name,
                    "控件类型由工具箱中的控件决定，不能在此处修改。"));
                // The "0.##" format keeps at most two decimals: an ActualWidth of 120.456 shows as
                // 120.46, and 80 shows as 80.
                PropertyPanel.Children.Add(CreateReadOnlyPropertyRow("实际宽度", ctrl.ActualWidth.ToString("0.##"),
                    "ActualWidth 由布局系统计算，只能通过宽度、容器和对齐方式间接调整。"));
                PropertyPanel.Children.Add(CreateReadOnlyPropertyRow("实际高度", ctrl.ActualHeight.ToString("0.##"),
                    "ActualHeight 由布局系统计算，只能通过高度、容器和对齐方式间接调整。"));
                PropertyPanel.Children.Add(CreatePropertyRow("名称", ctrl.Name ?? "", v =>
                {
                    // Validity reuses the project-name rule from NewProjectDialog. A rejected name
                    // shows a warning and leaves the old name in place.
                    if (!NewProjectDialog.IsValidProjectName(v))
                    {
                        MessageBox.Show("控件名称必须是有效且非关键字的标识符。",
                            "名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Uniqueness is checked only against the direct children of SimWindowClient.
                    // ReferenceEquals skips the element itself, so re-entering its current name
                    // passes instead of counting as a clash.
                    if (SimWindowClient.Children.OfType<FrameworkElement>().Any(existing =>
                            !ReferenceEquals(existing, ctrl) && existing.Name == v))
                    {
                        MessageBox.Show("控件名称不能重复。",
                            "名称重复", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    ctrl.Name = v;
                    _adorner?.InvalidateVisual();
                }, false));
                AddGroupHeader("布局", false);
                // Canvas.GetLeft returns NaN when Left was never set. The constant pattern "is
                // double.NaN" matches NaN, which an == comparison would not, so such elements show
                // 0. Typing a number sets Canvas.Left explicitly. The adorner is invalidated
                // whether or not the text parsed.
                PropertyPanel.Children.Add(CreatePropertyRow("X", Canvas.GetLeft(ctrl) is double.NaN ? "0" : Canvas.GetLeft(ctrl).ToString(),
                    v => { if (double.TryParse(v, out double n)) Canvas.SetLeft(ctrl, n); _adorner?.InvalidateVisual(); }, false));
                PropertyPanel.Children.Add(CreatePropertyRow("Y", Canvas.GetTop(ctrl) is double.NaN ? "0" : Canvas.GetTop(ctrl).ToString(),
                    v => { if (double.TryParse(v, out double n)) Canvas.SetTop(ctrl, n); _adorner?.InvalidateVisual(); }, false));
                // Width and Height are shown unformatted, so an auto-sized element displays NaN
                // here, unlike the read-only actual-size rows.
                PropertyPanel.Children.Add(CreatePropertyRow("宽度", ctrl.Width.ToString(),
                    v => { if (double.TryParse(v, out double n)) ctrl.Width = n; _adorner?.InvalidateVisual(); }, false));
                PropertyPanel.Children.Add(CreatePropertyRow("高度", ctrl.Height.ToString(),
                    v => { if (double.TryParse(v, out double n)) ctrl.Height = n; _adorner?.InvalidateVisual(); }, false));
                // ThicknessConverter accepts one, two or four numbers. "5" sets every side to 5,
                // and "5,10" sets left and right to 5 and top and bottom to 10. Text it rejects,
                // or a conversion that throws, leaves the margin unchanged with no message, unlike
                // the border thickness rows below.
                PropertyPanel.Children.Add(CreatePropertyRow("Margin", ctrl.Margin.ToString(), v =>
                {
                    try
                    {
                        var converter = new ThicknessConverter();
                        if (converter.IsValid(v))
                        {
                            ctrl.Margin = (Thickness)converter.ConvertFromString(v)!;
                        }
                    }
                    catch { }
                    _adorner?.InvalidateVisual();
                }, false));
                // Enum.Parse is used instead of TryParse. Because the choices are exact member
                // names, every offered option parses.
                PropertyPanel.Children.Add(CreateComboBoxRow("水平对齐", ctrl.HorizontalAlignment.ToString(),
                    new[] { "Left", "Center", "Right", "Stretch" },
                    v => { ctrl.HorizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), v); _adorner?.InvalidateVisual(); }));
                PropertyPanel.Children.Add(CreateComboBoxRow("垂直对齐", ctrl.VerticalAlignment.ToString(),
                    new[] { "Top", "Center", "Bottom", "Stretch" },
                    v => { ctrl.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), v); _adorner?.InvalidateVisual(); }));
                AddGroupHeader("层级", false);
                // The z-order row is built entirely by CreateLayerPropertyRow.
                PropertyPanel.Children.Add(CreateLayerPropertyRow(ctrl));
                AddGroupHeader("行为", false);
                PropertyPanel.Children.Add(CreateCheckBoxRow("启用", ctrl.IsEnabled, v => ctrl.IsEnabled = v));
                PropertyPanel.Children.Add(CreateCheckBoxRow("可聚焦", ctrl.Focusable, v => ctrl.Focusable = v));
                // IsTabStop and TabIndex are declared on Control, so panels, shapes, TextBlock and
                // Image get no tab rows. TabIndex must be a non-negative integer; any other text
                // is ignored.
                if (ctrl is Control tabStopControl)
                {
                    PropertyPanel.Children.Add(CreateCheckBoxRow("参与 Tab 键", tabStopControl.IsTabStop,
                        v => tabStopControl.IsTabStop = v));
                    PropertyPanel.Children.Add(CreatePropertyRow("Tab 顺序", tabStopControl.TabIndex.ToString(), v =>
                    {
                        if (int.TryParse(v, out int n) && n >= 0)
                            tabStopControl.TabIndex = n;
                    }, false));
                }
                // In WPF, Collapsed removes the element from layout, while Hidden keeps its space
                // but draws nothing.
                PropertyPanel.Children.Add(CreateComboBoxRow("可见性", ctrl.Visibility.ToString(),
                    new[] { "Visible", "Hidden", "Collapsed" },
                    v => { if (Enum.TryParse(v, out Visibility vis)) ctrl.Visibility = vis; }));
                // Opacity must lie between 0 and 1 inclusive. A value such as 1.5 is silently
                // ignored.
                PropertyPanel.Children.Add(CreatePropertyRow("透明度", ctrl.Opacity.ToString("0.##"),
                    v => { if (double.TryParse(v, out double n) && n >= 0 && n <= 1) ctrl.Opacity = n; }, false));
                // Blank or whitespace-only text clears the tooltip to null instead of storing an
                // empty string. The current tooltip is displayed through ToString, so any
                // non-string tooltip becomes plain text after its first edit.
                PropertyPanel.Children.Add(CreatePropertyRow("提示文本", ctrl.ToolTip?.ToString() ?? string.Empty,
                    v => ctrl.ToolTip = string.IsNullOrWhiteSpace(v) ? null : v, false));
                AddGroupHeader("外观", false);
                // Border is not a Control in WPF, so it needs its own branch with the same two
                // border rows plus corner radius. Other element types get no border rows. Unlike
                // Margin, invalid thickness text here shows a warning with an example.
                if (ctrl is Control controlBorder)
                {
                    PropertyPanel.Children.Add(CreateColorPropertyRow("边框颜色", controlBorder.BorderBrush, brush => controlBorder.BorderBrush = brush));
                    PropertyPanel.Children.Add(CreatePropertyRow("边框粗细", controlBorder.BorderThickness.ToString(), value =>
                    {
                        var converter = new ThicknessConverter();
                        if (converter.IsValid(value) && converter.ConvertFromString(value) is Thickness thickness)
                            controlBorder.BorderThickness = thickness;
                        else
                            MessageBox.Show("请输入有效的边框粗细，例如 1 或 1,2,1,2。", "属性值无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }, false));
                }
                else if (ctrl is Border borderControl)
                {
                    PropertyPanel.Children.Add(CreateColorPropertyRow("边框颜色", borderControl.BorderBrush, brush => borderControl.BorderBrush = brush));
                    PropertyPanel.Children.Add(CreatePropertyRow("边框粗细", borderControl.BorderThickness.ToString(), value =>
                    {
                        var converter = new ThicknessConverter();
                        if (converter.IsValid(value) && converter.ConvertFromString(value) is Thickness thickness)
                            borderControl.BorderThickness = thickness;
                        else
                            MessageBox.Show("请输入有效的边框粗细，例如 1 或 1,2,1,2。", "属性值无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }, false));
                    // CornerRadiusConverter accepts one or four numbers. For example, "4" rounds
                    // every corner by 4.
                    PropertyPanel.Children.Add(CreatePropertyRow("圆角", borderControl.CornerRadius.ToString(), value =>
                    {
                        var converter = new CornerRadiusConverter();
                        if (converter.IsValid(value) && converter.ConvertFromString(value) is CornerRadius radius)
                            borderControl.CornerRadius = radius;
                        else
                            MessageBox.Show("请输入有效的圆角数值。", "属性值无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }, false));
                }

                // The background chain tests Control, Panel, Border and TextBlock in that order
                // and adds at most one row. Image and Shape match none of these; shapes get a fill
                // row below instead.
                if (ctrl is Control controlWithBg)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("背景", controlWithBg.Background, v => { controlWithBg.Background = v; _adorner?.InvalidateVisual(); }));
                else if (ctrl is Panel panel)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("背景", panel.Background, v => { panel.Background = v; _adorner?.InvalidateVisual(); }));
                else if (ctrl is Border border)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("背景", border.Background, v => { border.Background = v; _adorner?.InvalidateVisual(); }));
                else if (ctrl is TextBlock backgroundTextBlock)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("背景", backgroundTextBlock.Background, v => { backgroundTextBlock.Background = v; _adorner?.InvalidateVisual(); }));

                if (ctrl is Shape shape)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("填充颜色", shape.Fill, v => { shape.Fill = v; _adorner?.InvalidateVisual(); }));

                // Foreground, font family, size and weight all follow one pattern. Only Control
                // and TextBlock get these rows, each through its own typed variable, because the
                // two types declare these properties separately.
                if (ctrl is Control controlWithFg)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("前景", controlWithFg.Foreground, v => { controlWithFg.Foreground = v; _adorner?.InvalidateVisual(); }));
                else if (ctrl is TextBlock tb)
                    PropertyPanel.Children.Add(CreateColorPropertyRow("前景", tb.Foreground, v => { tb.Foreground = v; _adorner?.InvalidateVisual(); }));

                if (ctrl is Control ctrlFont)
                    PropertyPanel.Children.Add(CreatePropertyRow("字体", ctrlFont.FontFamily?.Source ?? "", v => { ctrlFont.FontFamily = new FontFamily(v); _adorner?.InvalidateVisual(); }, false));
                else if (ctrl is TextBlock tbFont)
                    PropertyPanel.Children.Add(CreatePropertyRow("字体", tbFont.FontFamily?.Source ?? "", v => { tbFont.FontFamily = new FontFamily(v); _adorner?.InvalidateVisual(); }, false));

                if (ctrl is Control ctrlSize)
                    PropertyPanel.Children.Add(CreatePropertyRow("字号", ctrlSize.FontSize.ToString(), v => { if (double.TryParse(v, out double n)) ctrlSize.FontSize = n; _adorner?.InvalidateVisual(); }, false));
                else if (ctrl is TextBlock tbSize)
                    PropertyPanel.Children.Add(CreatePropertyRow("字号", tbSize.FontSize.ToString(), v => { if (double.TryParse(v, out double n)) tbSize.FontSize = n; _adorner?.InvalidateVisual(); }, false));

                // FontWeightConverter turns "Normal" or "Bold" into the matching weight. The combo
                // offers only these two names.
                if (ctrl is Control ctrlWeight)
                    PropertyPanel.Children.Add(CreateComboBoxRow("粗细", ctrlWeight.FontWeight.ToString(), new[] { "Normal", "Bold" }, v => { ctrlWeight.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(v)!; _adorner?.InvalidateVisual(); }));
                else if (ctrl is TextBlock tbWeight)
                    PropertyPanel.Children.Add(CreateComboBoxRow("粗细", tbWeight.FontWeight.ToString(), new[] { "Normal", "Bold" }, v => { tbWeight.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(v)!; _adorner?.InvalidateVisual(); }));

                // 文本格式（仅 TextBlock）
                if (ctrl is TextBlock textBlock)
                {
                    // This group applies only to TextBlock. TextBox has its own wrapping row in
                    // the type-specific chain below, with a shorter list.
                    AddGroupHeader("文本格式", false);
                    PropertyPanel.Children.Add(CreateComboBoxRow("自动换行", textBlock.TextWrapping.ToString(),
                        new[] { "NoWrap", "Wrap", "WrapWithOverflow" },
                        value => { if (Enum.TryParse(value, out TextWrapping wrapping)) textBlock.TextWrapping = wrapping; }));
                    PropertyPanel.Children.Add(CreateComboBoxRow("文本对齐", textBlock.TextAlignment.ToString(),
                        new[] { "Left", "Center", "Right", "Justify" },
                        value => { if (Enum.TryParse(value, out TextAlignment alignment)) textBlock.TextAlignment = alignment; }));
                }

                // 文本内容
                if (ctrl is Button || ctrl is Label || ctrl is TextBox || ctrl is TextBlock || ctrl is CheckBox || ctrl is RadioButton)
                {
                    AddGroupHeader("文本", false);
                    // Reading and writing text go through GetContent and SetContent, so all six
                    // control types share this one row.
                    PropertyPanel.Children.Add(CreatePropertyRow("内容", GetContent(ctrl), v => { SetContent(ctrl, v); _adorner?.InvalidateVisual(); }, false));
                }

                // The type-specific groups form one else-if chain, so an element gets at most one
                // of them. These WPF types do not inherit from one another: ComboBox and ListBox
                // are separate Selectors, and CheckBox and RadioButton derive from ToggleButton,
                // not Button. The order therefore hides no group.
                if (ctrl is Slider slider)
                {
                    AddGroupHeader("滑块属性", false);
                    // WPF coerces Value into the Minimum-to-Maximum range, so raising Minimum
                    // above the current value moves it. The Value row keeps its build-time text
                    // until the panel is rebuilt.
                    PropertyPanel.Children.Add(CreatePropertyRow("最小值", slider.Minimum.ToString(), v => { if (double.TryParse(v, out double n)) slider.Minimum = n; _adorner?.InvalidateVisual(); }, false));
                    PropertyPanel.Children.Add(CreatePropertyRow("最大值", slider.Maximum.ToString(), v => { if (double.TryParse(v, out double n)) slider.Maximum = n; _adorner?.InvalidateVisual(); }, false));
                    PropertyPanel.Children.Add(CreatePropertyRow("当前值", slider.Value.ToString(), v => { if (double.TryParse(v, out double n)) slider.Value = n; _adorner?.InvalidateVisual(); }, false));
                }
                else if (ctrl is ComboBox comboBox)
                {
                    AddGroupHeader("下拉框属性", false);
                    // Items are shown as their ToString text joined with commas. For example,
                    // items A, B and C display as "A,B,C".
                    string items = string.Join(",", comboBox.Items.Cast<object>().Select(x => x.ToString()!));
                    // Editing replaces every item with a string. The text is split on commas,
                    // empty pieces are dropped and each piece is trimmed, so "A, B,,C" yields A, B
                    // and C. A piece holding only spaces survives the split and becomes an empty
                    // item after trimming. An item whose text contains a comma comes back as two
                    // items.
                    PropertyPanel.Children.Add(CreatePropertyRow("项", items, v => { comboBox.Items.Clear(); foreach (var item in v.Split(',', StringSplitOptions.RemoveEmptyEntries)) comboBox.Items.Add(item.Trim()); _adorner?.InvalidateVisual(); }, false));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("允许编辑", comboBox.IsEditable, value => comboBox.IsEditable = value));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("只读", comboBox.IsReadOnly, value => comboBox.IsReadOnly = value));
                }
                else if (ctrl is TextBox textBox)
                {
                    AddGroupHeader("文本框属性", false);
                    PropertyPanel.Children.Add(CreatePropertyRow("文本", textBox.Text, v => { textBox.Text = v; _adorner?.InvalidateVisual(); }, false));
                    // In WPF a MaxLength of 0 means no limit. Negative or non-numeric text is
                    // ignored.
                    PropertyPanel.Children.Add(CreatePropertyRow("最大长度", textBox.MaxLength.ToString(), v => { if (int.TryParse(v, out int n) && n >= 0) textBox.MaxLength = n; }, false));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("只读", textBox.IsReadOnly, v => textBox.IsReadOnly = v));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("接受回车", textBox.AcceptsReturn, v => textBox.AcceptsReturn = v));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("接受 Tab", textBox.AcceptsTab, v => textBox.AcceptsTab = v));
                    PropertyPanel.Children.Add(CreateComboBoxRow("自动换行", textBox.TextWrapping.ToString(), new[] { "NoWrap", "Wrap" }, value => { if (Enum.TryParse(value, out TextWrapping wrapping)) textBox.TextWrapping = wrapping; }));
                }
                else if (ctrl is Button button)
                {
                    AddGroupHeader("按钮属性", false);
                    // IsDefault and IsCancel are stored on the element. They take effect through
                    // the Enter and Escape keys in a running window.
                    PropertyPanel.Children.Add(CreateCheckBoxRow("默认按钮", button.IsDefault, value => button.IsDefault = value));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("取消按钮", button.IsCancel, value => button.IsCancel = value));
                    PropertyPanel.Children.Add(CreateComboBoxRow("点击模式", button.ClickMode.ToString(), new[] { "Release", "Press", "Hover" }, value => { if (Enum.TryParse(value, out ClickMode mode)) button.ClickMode = mode; }));
                }
                else if (ctrl is ListBox listBox)
                {
                    AddGroupHeader("列表属性", false);
                    PropertyPanel.Children.Add(CreateComboBoxRow("选择模式", listBox.SelectionMode.ToString(), new[] { "Single", "Multiple", "Extended" }, value => { if (Enum.TryParse(value, out SelectionMode mode)) listBox.SelectionMode = mode; }));
                }
                else if (ctrl is CheckBox checkBox)
                {
                    AddGroupHeader("复选框属性", false);
                    // IsChecked is nullable. An indeterminate (null) state shows as unchecked
                    // here, and this row only ever writes true or false back.
                    PropertyPanel.Children.Add(CreateCheckBoxRow("选中", checkBox.IsChecked ?? false, v => { checkBox.IsChecked = v; _adorner?.InvalidateVisual(); }));
                    PropertyPanel.Children.Add(CreateCheckBoxRow("三态选择", checkBox.IsThreeState, v => checkBox.IsThreeState = v));
                }
                else if (ctrl is RadioButton radioButton)
                {
                    AddGroupHeader("单选框属性", false);
                    PropertyPanel.Children.Add(CreateCheckBoxRow("选中", radioButton.IsChecked ?? false, v => { radioButton.IsChecked = v; _adorner?.InvalidateVisual(); }));
                }

                // Image and ScrollViewer are tested separately from the chain above.
                // CreateImageSourcePropertyRow builds the whole source row.
                if (ctrl is Image image)
                {
                    AddGroupHeader("图像属性", false);
                    PropertyPanel.Children.Add(CreateImageSourcePropertyRow(image));
                    PropertyPanel.Children.Add(CreateComboBoxRow("拉伸方式", image.Stretch.ToString(), new[] { "None", "Fill", "Uniform", "UniformToFill" }, value => { if (Enum.TryParse(value, out Stretch stretch)) image.Stretch = stretch; }));
                }

                if (ctrl is ScrollViewer scrollViewer)
                {
                    AddGroupHeader("滚动属性", false);
                    // Enum.GetNames lists every ScrollBarVisibility member, so both combos offer
                    // the full set instead of a hand-picked list.
                    string[] values = Enum.GetNames<ScrollBarVisibility>();
                    PropertyPanel.Children.Add(CreateComboBoxRow("水平滚动条", scrollViewer.HorizontalScrollBarVisibility.ToString(), values, value => { if (Enum.TryParse(value, out ScrollBarVisibility visibility)) scrollViewer.HorizontalScrollBarVisibility = visibility; }));
                    PropertyPanel.Children.Add(CreateComboBoxRow("垂直滚动条", scrollViewer.VerticalScrollBarVisibility.ToString(), values, value => { if (Enum.TryParse(value, out ScrollBarVisibility visibility)) scrollViewer.VerticalScrollBarVisibility = visibility; }));
                }

                // Events are refreshed after all property rows are built. The selection is logged
                // by type name only, not by element name.
                UpdateEventPanel(ctrl);
                AppendLog("选中：" + ctrl.GetType().Name);
            }
        }
    }
}
