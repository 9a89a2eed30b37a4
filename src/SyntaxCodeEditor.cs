/*
 * A WPF rich-text code editor that colours and completes source mixing English C# keywords with
 * Chinese terms. Each real edit bumps _textVersion, restarts a 300 ms timer that reapplies
 * highlighting, and queues a background completion refresh; caret moves queue a refresh too.
 * Highlighting and completion both work on the plain-text view from Text, where every line break
 * is one '\n', and map offsets in it back to TextPointers through CreatePositionMap. Completion
 * candidates come from the ChineseCodeTranslator tables, from names declared in the current text
 * and from WpfApiCompletionProvider; CreateSuggestion labels and ranks each one before the popup
 * list is shown. The _updatingText flag keeps document changes made by the code itself from
 * counting as edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;

namespace CYLARA;

/// <summary>
/// Public offsets taken by Select and GetLineIndexFromCharacterIndex are indexes into the
/// normalized Text, not raw document symbol counts.
/// </summary>
public sealed class SyntaxCodeEditor : RichTextBox
{
    /// <summary>
    /// One row of the completion popup. Name is the text inserted on accept, Translation is shown
    /// beneath it, CategoryOrder is the primary sort key and ContextOrder orders rows inside a
    /// category for the receiver type.
    /// </summary>
    private sealed record CompletionSuggestion(
        string Name,
        string Translation,
        string Category,
        Brush CategoryBrush,
        int CategoryOrder,
        int ContextOrder);

    /// <summary>
    /// Built once when the type initializes, from the translator's highlight and completion tables.
    /// </summary>
    private static readonly Regex Tokens = CreateTokenRegex();

    /// <summary>
    /// Alternation order matters: comments and string or character literals come first, so keywords
    /// inside them are not coloured on their own. Terms are sorted longest first because the regex
    /// takes the first alternative that matches at a position, so a long term beats a shorter term
    /// that is its prefix. The lookarounds require that no letter, digit or underscore touches the
    /// term. Leftover CJK runs and integer or decimal numbers are matched last.
    /// </summary>
    private static Regex CreateTokenRegex()
    {
        string keywordPattern = string.Join("|", ChineseCodeTranslator.EnglishHighlightTerms
            .OrderByDescending(term => term.Length).Select(Regex.Escape));
        string completionPattern = string.Join("|", ChineseCodeTranslator.CompletionTerms.Keys
            .OrderByDescending(term => term.Length).Select(Regex.Escape));

        // Besides ASCII literals, text in paired curly quotes “…” and ‘…’ on one line counts as a
        // string, and @"…" literals may contain doubled quotes.
        return new Regex(
            @"//[^\r\n]*|/\*[\s\S]*?\*/|“[^”\r\n]*”|‘[^’\r\n]*’|@\""(?:\""\""|[^\""])*\""|\""(?:\\.|[^\""\\])*\""|'(?:\\.|[^'\\])*'|" +
            @"(?<keyword>(?<![\p{L}\p{Nd}_])(?:" + keywordPattern + @")(?![\p{L}\p{Nd}_])|(?<![\p{L}\p{Nd}_])(?:" + completionPattern + @")(?![\p{L}\p{Nd}_]))|" +
            @"[\p{IsCJKUnifiedIdeographs}]+|\b\d+(?:\.\d+)?\b",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// The same comment and literal forms as Tokens, without the keyword parts. Matches are
    /// replaced by spaces of equal length, so offsets in the blanked text still line up with Text.
    /// </summary>
    private static readonly Regex NonCode = new(
        @"//[^\r\n]*|/\*[\s\S]*?\*/|“[^”\r\n]*”|‘[^’\r\n]*’|@""(?:""""|[^""])*""|""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*'",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// A type identifier, optional generic arguments and optional [], whitespace, then the captured
    /// name when '=', ';' or ',' follows. For "List&lt;int&gt; items;" the name is "items".
    /// </summary>
    private static readonly Regex UserDefinedVariableDeclaration = new(
        @"(?<![\p{L}\p{Nd}_])[\p{L}_][\p{L}\p{Nd}_]*(?:\s*<[^;=()]+>)?(?:\s*\[\])?\s+(?<name>[\p{L}_][\p{L}\p{Nd}_]*)\s*(?==|;|,)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// A known return type in English or Chinese, or any identifier, then the captured name
    /// directly before "(". For "void Run(" the name is "Run".
    /// </summary>
    private static readonly Regex UserDefinedMethodDeclaration = new(
        @"(?<![\p{L}\p{Nd}_])(?:无返回|void|字符串|string|整数|int|长整数|long|小数|double|单精度|float|十进制|decimal|布尔|bool|对象|object|[\p{L}_][\p{L}\p{Nd}_]*)\s+(?<name>[\p{L}_][\p{L}\p{Nd}_]*)\s*\(",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Captures the name after a class, struct, interface, enum, delegate or record keyword, in
    /// English or Chinese.
    /// </summary>
    private static readonly Regex UserDefinedTypeDeclaration = new(
        @"(?<![\p{L}\p{Nd}_])(?:类|class|结构|struct|接口|interface|枚举|enum|委托|delegate|记录|record)\s+(?<name>[\p{L}_][\p{L}\p{Nd}_]*)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Any whole identifier. Used to find each place where a collected user symbol appears.
    /// </summary>
    private static readonly Regex UserDefinedIdentifier = new(
        @"(?<![\p{L}\p{Nd}_])[\p{L}_][\p{L}\p{Nd}_]*(?![\p{L}\p{Nd}_])",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Names labelled as events by CreateSuggestion: the literal set plus the translator's console
    /// event terms, compared ordinally.
    /// </summary>
    private static readonly HashSet<string> EventTerms = new HashSet<string>(
        new HashSet<string>(StringComparer.Ordinal)
        {
            "点击", "单击", "文本更改", "选择更改", "获得焦点", "失去焦点", "加载", "关闭", "卸载",
            "初始化完成", "大小更改", "启用状态更改", "可见状态更改", "鼠标双击", "预览鼠标双击",
            "鼠标进入", "鼠标离开", "鼠标移动", "鼠标按下", "鼠标松开", "鼠标滚轮",
            "预览鼠标移动", "预览鼠标按下", "预览鼠标松开", "预览鼠标滚轮", "鼠标捕获丢失",
            "按下键", "释放键", "预览键盘按下", "预览键盘松开", "预览文本输入",
            "拖入", "拖离", "拖过", "放下", "值更改", "选中", "取消选中", "不确定选中",
            "下拉框打开", "下拉框关闭", "密码更改", "窗口激活", "窗口取消激活", "窗口内容呈现",
            "窗口状态更改", "窗口关闭中", "窗口位置更改", "鼠标捕获丢失"
        }.Concat(ChineseCodeTranslator.ConsoleEventTerms), StringComparer.Ordinal);

    /// <summary>
    /// Names labelled as methods. CreateSuggestion checks EventTerms first, so a name in both sets,
    /// such as "关闭", is labelled an event.
    /// </summary>
    private static readonly HashSet<string> MethodTerms = new HashSet<string>(
        new HashSet<string>(StringComparer.Ordinal)
        {
            "显示", "显示对话框", "初始化组件", "提示框", "聚焦", "关闭", "隐藏", "刷新", "查找名称",
            "打印", "输出", "读取行", "写入行", "写入", "添加子项", "移除子项", "清空", "是否包含",
            "获取类型", "转字符串", "比较是否相等", "捕获鼠标", "释放鼠标", "清除", "滚动到末尾",
            "滚动到起始", "选择全部", "清除选择", "选择索引", "滚动到可见区域", "设置焦点",
            "设置捕获鼠标", "释放捕获鼠标", "滚动到指定位置", "滚动到左侧", "撤销", "重做", "复制",
            "剪切", "粘贴", "开始动画", "停止动画", "更新布局", "测量", "排列", "转换为字符串",
            "解析", "尝试解析", "添加", "移除", "插入", "查找"
        }.Concat(ChineseCodeTranslator.ConsoleMethodTerms), StringComparer.Ordinal);

    /// <summary>
    /// Source text from the last user-symbol scan. GetUserDefinedCompletionTerms returns the cached
    /// map while Text is unchanged.
    /// </summary>
    private string? _cachedSymbolSource;
    private IReadOnlyDictionary<string, string> _cachedUserSymbols = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// Incremented on every edit and every Text assignment. It is part of the completion request
    /// key, so typing that ends with the same prefix still forces a fresh lookup.
    /// </summary>
    private int _textVersion;
    /// <summary>
    /// Key of the last computed completion. Setting it to empty forces the next UpdateCompletion to
    /// recompute.
    /// </summary>
    private string _lastCompletionRequest = string.Empty;

    private readonly DispatcherTimer _highlightTimer;
    private readonly Popup _completionPopup;
    private readonly ListBox _completionList;
    /// <summary>
    /// Names currently bound to the list. They are compared so that ItemsSource and the selection
    /// are reset only when the rows actually change.
    /// </summary>
    private string[] _completionSuggestionNames = [];
    /// <summary>
    /// Text offset where the word being completed begins; AcceptCompletion replaces everything from
    /// here to the caret.
    /// </summary>
    private int _completionStart;
    /// <summary>
    /// Collapses many queue requests within one dispatcher cycle into a single UpdateCompletion
    /// call.
    /// </summary>
    private bool _completionUpdateQueued;

    public SyntaxCodeEditor()
    {
        // Index building runs in the background, and the continuation runs on the thread pool
        // because of TaskScheduler.Default, so any UI work has to be posted to the Dispatcher. A
        // fault is only traced, and the refresh is still posted.
        WpfApiCompletionProvider.InitializeAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
                Trace.TraceError($"WPF/.NET API 补全索引构建失败：{task.Exception}");

            // Nothing is posted once the dispatcher is shutting down.
            if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Clearing the key makes UpdateCompletion recompute with the new index even when
                // the caret and prefix have not changed.
                _lastCompletionRequest = string.Empty;
                UpdateCompletion();
            }));
        }, TaskScheduler.Default);

        Document = new FlowDocument { PagePadding = new Thickness(0) };
        Document.Blocks.Add(new Paragraph { Margin = new Thickness(0) });
        AcceptsTab = true;
        CaretBrush = new SolidColorBrush(Color.FromRgb(0xF4, 0xFF, 0xFF));
        SelectionBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF));
        SelectionOpacity = 0.35;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        // With no horizontal scrolling and an unlimited column width, UpdateDocumentWidth sets
        // page and column width to the control width so lines wrap there.
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        Document.PagePadding = new Thickness(0);
        Document.ColumnWidth = double.PositiveInfinity;
        SizeChanged += (_, _) => UpdateDocumentWidth();
        Loaded += (_, _) => UpdateDocumentWidth();

        // The list is not focusable, so keyboard focus stays in the editor and Up, Down, Tab,
        // Enter and Escape reach Editor_PreviewKeyDown.
        _completionList = new ListBox
        {
            MaxHeight = 420,
            MinWidth = 560,
            Width = 640,
            MaxWidth = 760,
            Background = new SolidColorBrush(Color.FromRgb(0x10, 0x18, 0x2A)),
            Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0xE8, 0xFF)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF)),
            BorderThickness = new Thickness(1),
            Focusable = false,
            ItemTemplate = CreateCompletionTemplate(),
            ItemContainerStyle = CreateCompletionItemStyle()
        };
        ScrollViewer.SetHorizontalScrollBarVisibility(_completionList, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(_completionList, ScrollBarVisibility.Auto);
        // These keys are read by the DynamicResource setters in the item style; SetCompletionTheme
        // replaces them later.
        _completionList.Resources["CompletionHover"] = new SolidColorBrush(Color.FromRgb(0x1C, 0x30, 0x49));
        _completionList.Resources["CompletionSelected"] = new SolidColorBrush(Color.FromRgb(0x00, 0x5C, 0x70));
        _completionList.MouseLeftButtonUp += (_, _) => AcceptCompletion();
        // StaysOpen is true, so only this class closes the popup. The offsets are relative to the
        // editor and are set from the caret rectangle in UpdateCompletion.
        _completionPopup = new Popup
        {
            Child = _completionList,
            PlacementTarget = this,
            Placement = PlacementMode.RelativePoint,
            StaysOpen = true,
            AllowsTransparency = true
        };

        _highlightTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        // One-shot debounce: the timer stops itself, and highlighting runs under _updatingText so
        // its colour changes do not restart the timer.
        _highlightTimer.Tick += (_, _) => { _highlightTimer.Stop(); _updatingText = true; try { ApplySyntaxHighlighting(); } finally { _updatingText = false; } };
        TextChanged += (_, _) =>
        {
            // Text's setter raises TextChanged while it rebuilds the document, and a highlighting
            // pass raises it for each colour change. Neither is an edit, so the debounce and
            // completion refresh are skipped here.
            if (_updatingText) return;
            _textVersion++;
            _highlightTimer.Stop();
            _highlightTimer.Start();
            QueueCompletionUpdate();
        };
        // Caret moves with no edit also refresh completion. The request key then usually matches,
        // and the popup is only repositioned.
        SelectionChanged += (_, _) => QueueCompletionUpdate();
        PreviewKeyDown += Editor_PreviewKeyDown;
        PreviewTextInput += Editor_PreviewTextInput;
        CaretPosition = Document.ContentStart;
    }

    /// <summary>
    /// Each row shows a 78-unit coloured category badge docked left, with the bold name and the
    /// smaller wrapped translation stacked to its right.
    /// </summary>
    private static DataTemplate CreateCompletionTemplate()
    {
        var root = new FrameworkElementFactory(typeof(DockPanel));
        root.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 3, 5, 3));

        var category = new FrameworkElementFactory(typeof(TextBlock));
        category.SetValue(FrameworkElement.WidthProperty, 78d);
        category.SetValue(TextBlock.PaddingProperty, new Thickness(4, 2, 4, 2));
        category.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
        category.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        category.SetBinding(TextBlock.TextProperty, new Binding(nameof(CompletionSuggestion.Category)));
        category.SetBinding(TextBlock.BackgroundProperty, new Binding(nameof(CompletionSuggestion.CategoryBrush)));
        category.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
        category.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        category.SetValue(DockPanel.DockProperty, Dock.Left);
        root.AppendChild(category);

        var textPanel = new FrameworkElementFactory(typeof(StackPanel));
        textPanel.SetValue(FrameworkElement.MarginProperty, new Thickness(9, 0, 0, 0));
        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetBinding(TextBlock.TextProperty, new Binding(nameof(CompletionSuggestion.Name)));
        name.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        textPanel.AppendChild(name);
        var translation = new FrameworkElementFactory(typeof(TextBlock));
        translation.SetBinding(TextBlock.TextProperty, new Binding(nameof(CompletionSuggestion.Translation)));
        translation.SetValue(TextBlock.FontSizeProperty, 11d);
        translation.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        textPanel.AppendChild(translation);
        root.AppendChild(textPanel);

        return new DataTemplate { VisualTree = root };
    }

    /// <summary>
    /// Hover and selection backgrounds go through DynamicResource so theme changes apply at run
    /// time. The selected trigger is added after hover, so it wins when both are true.
    /// </summary>
    private static Style CreateCompletionItemStyle()
    {
        var style = new Style(typeof(ListBoxItem));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(2)));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));

        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension("CompletionHover")));
        style.Triggers.Add(hover);

        var selected = new Trigger { Property = ListBoxItem.IsSelectedProperty, Value = true };
        selected.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension("CompletionSelected")));
        style.Triggers.Add(selected);
        return style;
    }

    /// <summary>
    /// The accent brush becomes the selected-row background, and the hover brush the mouse-over
    /// background.
    /// </summary>
    public void SetCompletionTheme(Brush background, Brush foreground, Brush border, Brush accent, Brush hover)
    {
        _completionList.Background = background;
        _completionList.Foreground = foreground;
        _completionList.BorderBrush = border;
        _completionList.Resources["CompletionHover"] = hover;
        _completionList.Resources["CompletionSelected"] = accent;
    }

    /// <summary>
    /// Labels a raw (name, description) pair, and the first matching branch wins. Descriptions with
    /// known prefixes come first: these are provider entries and user symbols. Fixed name lists
    /// come next, then checks on rawValue, and anything left is a keyword. rawValue drops the two
    /// "对应…" prefixes, so a description whose remainder is "class" is labelled as the class
    /// declaration keyword. A lower order sorts earlier: properties 0, methods 1, events 2, and so
    /// on up to parameters at 14.
    /// </summary>
    private static CompletionSuggestion CreateSuggestion(KeyValuePair<string, string> term, string? receiverType)
    {
        string name = term.Key;
        string translation = term.Value;
        string category;
        Brush brush;
        int order;

        string rawValue = translation
            .Replace("对应 C#/WPF：", string.Empty, StringComparison.Ordinal)
            .Replace("对应 WPF 属性值：", string.Empty, StringComparison.Ordinal);

        // The category prefix stays in the displayed translation, except for namespaces, whose
        // prefix is cut off below.
        if (translation.StartsWith("运行时属性：", StringComparison.Ordinal)) { category = "WPF/.NET 属性"; brush = Brushes.DeepSkyBlue; order = 0; }
        else if (translation.StartsWith("运行时方法：", StringComparison.Ordinal)) { category = "WPF/.NET 方法"; brush = Brushes.MediumPurple; order = 1; }
        else if (translation.StartsWith("运行时事件：", StringComparison.Ordinal)) { category = "WPF/.NET 事件"; brush = Brushes.Orange; order = 2; }
        else if (translation.StartsWith("运行时字段：", StringComparison.Ordinal)) { category = "WPF/.NET 字段"; brush = Brushes.Coral; order = 12; }
        else if (translation.StartsWith("扩展方法：", StringComparison.Ordinal)) { category = "扩展方法"; brush = Brushes.MediumPurple; order = 1; }
        else if (translation.StartsWith("运行时类型：", StringComparison.Ordinal)) { category = "WPF/.NET 类型"; brush = Brushes.MediumSeaGreen; order = 9; }
        else if (translation.StartsWith("命名空间：", StringComparison.Ordinal)) { category = "命名空间"; brush = Brushes.CadetBlue; order = 8; translation = translation["命名空间：".Length..]; }
        else if (translation.StartsWith("用户定义方法：", StringComparison.Ordinal)) { category = "自定义方法"; brush = Brushes.MediumPurple; order = 1; }
        else if (translation.StartsWith("用户定义类型：", StringComparison.Ordinal)) { category = "自定义类型"; brush = Brushes.MediumSeaGreen; order = 9; }
        else if (translation.StartsWith("用户定义字段/变量：", StringComparison.Ordinal)) { category = "自定义字段/变量"; brush = Brushes.LightGreen; order = 13; }
        else if (EventTerms.Contains(name)) { category = "事件"; brush = Brushes.Orange; order = 2; }
        else if (name is "事件源" or "事件参数" or "参数名") { category = "参数"; brush = Brushes.LightSkyBlue; order = 14; }
        else if (name == "字段名") { category = "字段"; brush = Brushes.Coral; order = 12; }
        else if (name == "属性名") { category = "属性"; brush = Brushes.DeepSkyBlue; order = 0; }
        else if (name == "变量名") { category = "变量"; brush = Brushes.LightGreen; order = 13; }
        else if (MethodTerms.Contains(name)) { category = "方法"; brush = Brushes.MediumPurple; order = 1; }
        else if (new[] { "class", "struct", "interface", "enum", "delegate", "record" }.Contains(rawValue, StringComparer.Ordinal))
        {
            // Only "record" is left for the default arm, because the enclosing check admits just
            // these six values.
            category = rawValue switch
            {
                "class" => "类",
                "struct" => "结构",
                "interface" => "接口",
                "enum" => "枚举",
                "delegate" => "委托",
                _ => "记录"
            };
            brush = Brushes.MediumSeaGreen;
            // Declaration keywords sort in the order class 3, struct 4, interface 5, enum 6,
            // delegate 7, record 8.
            order = rawValue switch
            {
                "class" => 3,
                "struct" => 4,
                "interface" => 5,
                "enum" => 6,
                "delegate" => 7,
                _ => 8
            };
        }
        else if (ChineseCodeTranslator.IsTypeCompletionTerm(rawValue))
        {
            category = "类/类型";
            brush = Brushes.MediumSeaGreen;
            order = 9;
        }
        else if (ChineseCodeTranslator.IsConsoleEnumMember(null, name) || translation.StartsWith("对应 WPF 属性值：", StringComparison.Ordinal))
        {
            category = "枚举值";
            brush = Brushes.CadetBlue;
            order = 10;
        }
        else if (ChineseCodeTranslator.MemberCompletionTerms.Contains(name))
        {
            category = "属性";
            brush = Brushes.DeepSkyBlue;
            order = 0;
        }
        else
        {
            category = "关键字";
            brush = Brushes.Gold;
            order = 11;
        }
        // ContextOrder only breaks ties between rows with the same CategoryOrder.
        int contextOrder = GetContextOrder(name, category, receiverType);

        return new CompletionSuggestion(name, translation, category, brush, order, contextOrder);
    }

    /// <summary>
    /// Without a receiver, every row gets 0. Otherwise a name in the receiver's preferred list gets
    /// its index in that list, and any other name gets the list length plus a category rank. For
    /// "Slider", "最大值" gets 2, an unlisted property gets 4 + 0 = 4, an unlisted method 5, and a
    /// "WPF/.NET 属性" row 7, because only the plain categories have ranks.
    /// </summary>
    private static int GetContextOrder(string name, string category, string? receiverType)
    {
        if (receiverType == null)
            return 0;

        string[] preferred = receiverType switch
        {
            "Console" => ["打印行", "写入一行", "写入字符", "读取行", "读取一行", "读取按键", "清屏", "前景色", "背景色", "窗口标题"],
            "ConsoleColor" => ChineseCodeTranslator.ConsoleColorTerms.ToArray(),
            "ConsoleKey" => ChineseCodeTranslator.ConsoleKeyTerms.ToArray(),
            "ConsoleModifiers" => ChineseCodeTranslator.ConsoleModifierTerms.ToArray(),
            "Button" => ["内容", "点击", "是否启用", "命令", "命令参数", "是否默认按钮", "是否取消按钮", "聚焦", "工具提示"],
            "TextBox" => ["文本", "内容", "文本更改", "最大长度", "只读状态", "选中开始", "选中长度", "选中文本", "选择全部", "清除", "撤销", "重做"],
            "TextBlock" => ["文本", "换行", "字体大小", "字体族", "前景", "背景"],
            "Window" => ["标题", "宽度", "高度", "启动位置", "窗口状态", "关闭", "窗口关闭中", "窗口内容呈现"],
            "ComboBox" => ["选中项", "选中索引", "项目集合", "项目来源", "选择更改", "下拉框打开", "下拉框关闭"],
            "Slider" => ["当前值", "最小值", "最大值", "值更改"],
            "CheckBox" or "RadioButton" or "ToggleButton" => ["选中状态", "选中", "取消选中", "不确定选中", "点击", "内容"],
            _ => []
        };

        int known = Array.IndexOf(preferred, name);
        return known >= 0 ? known : preferred.Length + category switch
        {
            "属性" => 0,
            "方法" => 1,
            "事件" => 2,
            _ => 3
        };
    }

    /// <summary>
    /// Takes the identifier just before the dot, allowing whitespace between them, and maps it to a
    /// control type through the translator. A dot at offset 0, or no dot, gives null.
    /// </summary>
    private static string? GetReceiverType(string text, int dotIndex)
    {
        if (dotIndex <= 0)
            return null;

        string prefix = text[..dotIndex];
        Match match = Regex.Match(prefix, @"(?<receiver>[\p{L}_][\p{L}\p{Nd}_]*)\s*$", RegexOptions.CultureInvariant);
        return match.Success ? ChineseCodeTranslator.GetControlTypeForIdentifier(match.Groups["receiver"].Value) : null;
    }

    /// <summary>
    /// The document's TextRange ends with a CRLF for the last paragraph. One trailing CRLF is cut,
    /// and the remaining line breaks become single '\n' characters, so all offsets in this class
    /// count a break as one character.
    /// </summary>
    public string Text
    {
        get
        {
            var result = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
            if (result.EndsWith("\r\n", StringComparison.Ordinal)) result = result[..^2];
            return NormalizeLineEndings(result);
        }
        set
        {
            // Replaces the whole document with one Run and highlights it immediately. The
            // _updatingText flag keeps the rebuild from restarting the debounce timer or queueing
            // a completion refresh.
            _textVersion++;
            _updatingText = true;
            try
            {
                Document.Blocks.Clear();
                Document.Blocks.Add(new Paragraph(new Run(value ?? string.Empty)) { Margin = new Thickness(0) });
                CaretPosition = Document.ContentStart;
                ApplySyntaxHighlighting();
            }
            finally
            {
                _updatingText = false;
            }
        }
    }

    /// <summary>
    /// Offsets are clamped to the text by GetPointerAtOffset, so out-of-range values select up to
    /// the nearest end.
    /// </summary>
    public void Select(int start, int length)
    {
        TextPointer startPointer = GetPointerAtOffset(start);
        TextPointer endPointer = GetPointerAtOffset(start + length);
        Selection.Select(startPointer, endPointer);
    }

    /// <summary>
    /// Counts '\n' before the index. An index past the end counts every line break, so the last
    /// line's index is returned.
    /// </summary>
    public int GetLineIndexFromCharacterIndex(int characterIndex)
    {
        string text = Text;
        int line = 0;
        for (int i = 0; i < Math.Min(characterIndex, text.Length); i++)
            if (text[i] == '\n') line++;
        return line;
    }

    /// <summary>
    /// Walks from the document start one line start at a time. When the requested line is past the
    /// last line, it stops on the last one.
    /// </summary>
    public void ScrollToLine(int line)
    {
        TextPointer? position = GetPointerAtOffset(0);
        for (int current = 0; current < line && position != null; current++)
        {
            TextPointer? next = position.GetLineStartPosition(1);
            if (next == null) break;
            position = next;
        }

        CaretPosition = position!;
        position?.Paragraph?.BringIntoView();
    }

    /// <summary>
    /// "a\r\nb\rc" becomes "a\nb\nc".
    /// </summary>
    private static string NormalizeLineEndings(string text) => text.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');

    private void UpdateDocumentWidth()
    {
        if (Document == null || ActualWidth <= 0) return;
        // Leaves room for horizontal padding plus 4 units, with a floor of 80 so a tiny control
        // still lays out text.
        double width = Math.Max(80, ActualWidth - Padding.Left - Padding.Right - 4);
        Document.PageWidth = width;
        Document.ColumnWidth = width;
    }

    /// <summary>
    /// The caret offset is the length of the normalized text before the caret, capped at textLength
    /// so it can index the same Text snapshot.
    /// </summary>
    private int GetCaretOffset(int textLength) => Math.Min(NormalizeLineEndings(new TextRange(Document.ContentStart, CaretPosition).Text).Length, textLength);

    /// <summary>
    /// A new map is built for each call. The offset is clamped, so -3 gives the start and any
    /// offset past the end gives the last entry.
    /// </summary>
    private TextPointer GetPointerAtOffset(int offset)
    {
        TextPointer[] map = CreatePositionMap(Text.Length);
        return map[Math.Clamp(offset, 0, map.Length - 1)];
    }

    /// <summary>
    /// map[i] is the pointer just before character i of the normalized Text, and map[textLength] is
    /// the end. The walk goes one insertion position at a time, and every character of that step's
    /// normalized text is mapped to the step's end. A paragraph break reads as "\r\n", normalizes
    /// to "\n" and so takes a single entry. Any entries the walk leaves unset are filled with the
    /// last position reached, so every index up to textLength holds a pointer.
    /// </summary>
    private TextPointer[] CreatePositionMap(int textLength)
    {
        var map = new TextPointer[textLength + 1];
        TextPointer position = Document.ContentStart;
        map[0] = position;
        int textOffset = 0;

        while (position.CompareTo(Document.ContentEnd) < 0)
        {
            TextPointer? next = position.GetNextInsertionPosition(LogicalDirection.Forward);
            if (next == null) break;
            string normalized = NormalizeLineEndings(new TextRange(position, next).Text);
            foreach (char _ in normalized)
            {
                if (textOffset >= textLength) break;
                map[++textOffset] = next;
            }
            position = next;
        }

        while (textOffset < textLength) map[++textOffset] = position;
        return map;
    }

    /// <summary>
    /// Resets colour, background and decorations, then applies them in layers, and later layers
    /// override earlier ones. First come token colours, then user-declared identifiers, then
    /// bracket errors and the matching pair at the caret. The last two layers work on the blanked
    /// structural text, so identifiers and brackets inside comments or strings are ignored.
    /// </summary>
    private void ApplySyntaxHighlighting()
    {
        if (Document == null) return;
        var wholeRange = new TextRange(Document.ContentStart, Document.ContentEnd);
        wholeRange.ApplyPropertyValue(TextElement.ForegroundProperty, Foreground);
        string source = Text;
        wholeRange.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Transparent);
        wholeRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
        TextPointer[] map = CreatePositionMap(source.Length);

        foreach (Match match in Tokens.Matches(source))
        {
            // The brush is chosen from the token's leading characters: comments, then any kind of
            // string or character literal, then numbers, then keyword terms. Remaining matches,
            // which are CJK runs, get the default token colour.
            Brush brush = match.Value.StartsWith("//", StringComparison.Ordinal) || match.Value.StartsWith("/*", StringComparison.Ordinal) ? Brushes.SeaGreen :
                match.Value.StartsWith("\"", StringComparison.Ordinal) || match.Value.StartsWith("@\"", StringComparison.Ordinal) || match.Value.StartsWith("'", StringComparison.Ordinal) || match.Value.StartsWith("“", StringComparison.Ordinal) || match.Value.StartsWith("‘", StringComparison.Ordinal) ? Brushes.SandyBrown :
                char.IsDigit(match.Value[0]) ? Brushes.LightGreen :
                match.Groups["keyword"].Success ? Brushes.MediumPurple :
                Brushes.DeepSkyBlue;
            var tokenRange = new TextRange(map[match.Index], map[match.Index + match.Length]);
            tokenRange.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }

        // Spaces keep every offset equal to its offset in source, so the same map serves both
        // texts.
        string structuralSource = NonCode.Replace(source, match => new string(' ', match.Length));
        var userDefinedTerms = GetUserDefinedCompletionTerms(source);

        // Only identifiers found by the declaration scan are recoloured: methods, types, and
        // anything else as a field or variable.
        foreach (Match match in UserDefinedIdentifier.Matches(structuralSource))
        {
            if (!userDefinedTerms.TryGetValue(match.Value, out string? definition)) continue;
            Brush brush = definition.StartsWith("用户定义方法：", StringComparison.Ordinal) ? Brushes.MediumTurquoise :
                definition.StartsWith("用户定义类型：", StringComparison.Ordinal) ? Brushes.MediumSeaGreen : Brushes.Goldenrod;
            var range = new TextRange(map[match.Index], map[match.Index + match.Length]);
            range.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }

        // A stack pairs each closer with the nearest open bracket of the same kind, and matches
        // records each pair in both directions. A closer of the wrong kind, or with nothing open,
        // is invalid, and so is any opener left at the end. For "(]", both offset 1 and offset 0
        // are marked.
        var stack = new Stack<(char Character, int Offset)>();
        var matches = new Dictionary<int, int>();
        var invalid = new HashSet<int>();
        for (int i = 0; i < structuralSource.Length; i++)
        {
            char character = structuralSource[i];
            if (character is '(' or '[' or '{') stack.Push((character, i));
            else if (character is ')' or ']' or '}')
            {
                if (stack.Count > 0 && stack.Peek().Character == (character == ')' ? '(' : character == ']' ? '[' : '{'))
                {
                    int open = stack.Pop().Offset;
                    matches[open] = i;
                    matches[i] = open;
                }
                else invalid.Add(i);
            }
        }
        foreach (var item in stack) invalid.Add(item.Offset);
        foreach (int offset in invalid) MarkSyntaxError(map, offset);
        int caret = GetCaretOffset(structuralSource.Length);
        // The character right after the caret is checked first. Only at the very end of the text
        // is a bracket just before the caret used instead. In "foo()" with the caret at 5, offset
        // 4 is emphasized together with its partner at 3. When the character after the caret is
        // not paired, nothing is emphasized.
        int emphasized = caret < structuralSource.Length ? caret : caret > 0 && "()[]{}".Contains(structuralSource[caret - 1]) ? caret - 1 : -1;
        if (emphasized >= 0 && matches.TryGetValue(emphasized, out int pairedOffset))
        {
            MarkMatchingDelimiter(map, emphasized);
            MarkMatchingDelimiter(map, pairedOffset);
        }
    }

    /// <summary>
    /// Styles the single character between positions[offset] and positions[offset + 1]; the
    /// caller's offset must be below the text length.
    /// </summary>
    private static void MarkMatchingDelimiter(IReadOnlyList<TextPointer> positions, int offset)
    {
        var range = new TextRange(positions[offset], positions[offset + 1]);
        range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
        range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF)));
        range.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
    }

    private static void MarkSyntaxError(IReadOnlyList<TextPointer> positions, int offset)
    {
        var range = new TextRange(positions[offset], positions[offset + 1]);
        range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.OrangeRed);
        range.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.DarkRed);
        range.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
    }

    private bool _updatingText;
    private bool _completionRequested;

    /// <summary>
    /// While the popup is open, Up and Down move the selection; from no selection, Down selects the
    /// first row. Tab or Enter accepts only when a row is selected. Otherwise they close the popup
    /// and fall through to normal indenting or new-line handling.
    /// </summary>
    private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_completionPopup.IsOpen)
        {
            if (e.Key == Key.Down)
            {
                _completionList.SelectedIndex = Math.Min(_completionList.SelectedIndex + 1, _completionList.Items.Count - 1);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Up)
            {
                _completionList.SelectedIndex = Math.Max(0, _completionList.SelectedIndex - 1);
                e.Handled = true;
                return;
            }
            if ((e.Key == Key.Tab || e.Key == Key.Enter) && _completionList.SelectedItem is CompletionSuggestion)
            {
                AcceptCompletion();
                e.Handled = true;
                return;
            }
            if (e.Key is Key.Tab or Key.Enter) _completionPopup.IsOpen = false;
            if (e.Key == Key.Escape)
            {
                _completionPopup.IsOpen = false;
                e.Handled = true;
                return;
            }
        }

        // The flag is set only for this synchronous call, so UpdateCompletion skips its modifier
        // check and shows all candidates even with an empty prefix.
        if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
        {
            _completionRequested = true;
            UpdateCompletion();
            _completionRequested = false;
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Enter)
        {
            InsertNewLineWithIndent();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Tab)
        {
            // Tab replaces any selection with four spaces instead of a tab character.
            Selection.Text = "    ";
            CaretPosition = Selection.End;
            e.Handled = true;
        }
    }

    private void Editor_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only a single typed character with no modifier but Shift is handled, since brackets and
        // quotes need Shift on common layouts. IME strings and shortcut input pass through unchanged.
        if (string.IsNullOrEmpty(e.Text) || e.Text.Length != 1 || (Keyboard.Modifiers & ~ModifierKeys.Shift) != ModifierKeys.None) return;

        char typed = e.Text[0];
        string? closing = typed switch
        {
            '(' => ")", '[' => "]", '{' => "}", '"' => "\"", '\'' => "'", '“' => "”", '‘' => "’", _ => null
        };

        // Typing a closer or quote that already sits at the caret steps over it, so auto-inserted
        // pairs are not doubled. This runs before pairing, since quotes are paired too.
        if (Selection.IsEmpty && typed is '"' or '\'' or ')' or ']' or '}' or '”' or '’')
        {
            string text = Text;
            int caret = GetCaretOffset(text.Length);
            // Steps over only when the same character is right after the caret in Text.
            if (caret < text.Length && text[caret] == typed)
            {
                CaretPosition = GetPointerAtOffset(caret + 1);
                e.Handled = true;
                return;
            }
        }

        if (closing == null) return;

        string selected = Selection.Text;
        Selection.Text = typed + selected + closing;
        // With nothing selected, the caret moves back one position so it ends up between the
        // opener and the closer.
        if (selected.Length == 0) CaretPosition = Selection.End.GetNextInsertionPosition(LogicalDirection.Backward) ?? Selection.End;
        else
        {
            string text = Text;
            // A line break counts as one character in the editor's offsets.
            int selectedLength = NormalizeLineEndings(selected).Length;
            int insertionOffset = GetCaretOffset(text.Length) - selectedLength - closing.Length;
            Selection.Select(GetPointerAtOffset(insertionOffset + 1), GetPointerAtOffset(insertionOffset + 1 + selectedLength));
        }
        e.Handled = true;
    }

    private void InsertNewLineWithIndent()
    {
        string text = Text;
        int caret = GetCaretOffset(text.Length);
        // The search starts at caret - 1, so a newline right at the caret is not taken as the
        // start of the current line. At offset 0 the line starts at 0.
        int lineStart = caret == 0 ? -1 : text.LastIndexOf('\n', caret - 1);
        lineStart = lineStart < 0 ? 0 : lineStart + 1;
        string linePrefix = text[lineStart..caret];
        // The new line keeps the current line's leading spaces and tabs, taken only from the part
        // before the caret.
        string indent = new(linePrefix.TakeWhile(character => character == '\t' || character == ' ').ToArray());
        string tokenPrefix = linePrefix.TrimEnd();
        // Only spaces and tabs are skipped, so a "}" counts only when it is on the same line.
        string nextToken = caret < text.Length ? text[caret..].TrimStart(' ', '\t') : string.Empty;

        // When the caret sits between "{" and "}", three lines are produced: the brace line, an
        // indented empty line, and the closer at the old indent. The caret is then moved back over
        // the last line break (one character in Text) and indent onto the middle line.
        if (tokenPrefix.EndsWith('{') && nextToken.StartsWith('}'))
        {
            string innerIndent = indent + "    ";
            string inserted = Environment.NewLine + innerIndent + Environment.NewLine + indent;
            Selection.Text = inserted;
            string updatedText = Text;
            CaretPosition = GetPointerAtOffset(Math.Max(0, GetCaretOffset(updatedText.Length) - 1 - indent.Length));
            return;
        }

        // After a line ending in "{", the new line is indented four more spaces. For "    if (x)
        // {" it starts with eight spaces.
        if (tokenPrefix.EndsWith('{')) indent += "    ";
        Selection.Text = Environment.NewLine + indent;
        CaretPosition = Selection.End;
    }

    /// <summary>
    /// Results are cached by exact source text. Variables are added first with TryAdd, then methods
    /// and types overwrite, so a name caught by several patterns is labelled type over method over
    /// variable. Comments and strings are blanked first, so names inside them are not collected.
    /// </summary>
    private IReadOnlyDictionary<string, string> GetUserDefinedCompletionTerms(string source)
    {
        if (string.Equals(_cachedSymbolSource, source, StringComparison.Ordinal)) return _cachedUserSymbols;

        string structuralSource = NonCode.Replace(source, match => new string(' ', match.Length));
        var symbols = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (Match match in UserDefinedVariableDeclaration.Matches(structuralSource)) symbols.TryAdd(match.Groups["name"].Value, "用户定义字段/变量：当前文件中声明的字段或变量");
        foreach (Match match in UserDefinedMethodDeclaration.Matches(structuralSource)) symbols[match.Groups["name"].Value] = "用户定义方法：当前文件中声明的方法";
        foreach (Match match in UserDefinedTypeDeclaration.Matches(structuralSource)) symbols[match.Groups["name"].Value] = "用户定义类型：当前文件中声明的类型";

        _cachedSymbolSource = source;
        _cachedUserSymbols = symbols;
        return _cachedUserSymbols;
    }

    /// <summary>
    /// Background priority lets pending input and rendering run first, and the flag keeps at most
    /// one refresh pending.
    /// </summary>
    private void QueueCompletionUpdate()
    {
        if (_completionUpdateQueued) return;
        _completionUpdateQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _completionUpdateQueued = false;
            UpdateCompletion();
        }));
    }

    private void UpdateCompletion()
    {
        // Completion closes while a modifier key is held, unless the refresh came from Ctrl+Space,
        // and whenever text is selected.
        if ((!_completionRequested && Keyboard.Modifiers != ModifierKeys.None) || !Selection.IsEmpty)
        {
            _completionPopup.IsOpen = false;
            return;
        }

        string text = Text;
        int caret = GetCaretOffset(text.Length);
        int index = caret;
        while (index > 0 && (char.IsLetterOrDigit(text[index - 1]) || text[index - 1] == '_')) index--;
        string prefix = text[index..caret];
        bool memberContext = index > 0 && text[index - 1] == '.';
        // An empty prefix not after a dot closes the popup and clears the key, unless Ctrl+Space
        // asked for the full list.
        if (prefix.Length == 0 && !memberContext && !_completionRequested)
        {
            _lastCompletionRequest = string.Empty;
            _completionPopup.IsOpen = false;
            return;
        }

        // The receiver is the identifier just before the dot, allowing whitespace between them.
        Match receiverMatch = memberContext
            ? Regex.Match(text[..(index - 1)], @"(?<receiver>[\p{L}_][\p{L}\p{Nd}_]*)\s*$", RegexOptions.CultureInvariant)
            : Match.Empty;
        string? receiverName = receiverMatch.Success ? receiverMatch.Groups["receiver"].Value : null;
        string? receiverType = receiverName == null ? null : ChineseCodeTranslator.GetCompletionTypeForIdentifier(receiverName);

        // An identical key means neither the text nor the context changed, so only the popup
        // position is updated.
        string completionRequest = $"{_textVersion}:{prefix}:{memberContext}:{receiverType}:{receiverName}:{_completionRequested}";
        if (completionRequest == _lastCompletionRequest)
        {
            if (_completionPopup.IsOpen)
            {
                var contextCaretRect = CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                _completionPopup.HorizontalOffset = Math.Max(0, contextCaretRect.X);
                _completionPopup.VerticalOffset = Math.Max(0, contextCaretRect.Bottom + 2);
            }
            return;
        }
        _lastCompletionRequest = completionRequest;

        var userSymbols = GetUserDefinedCompletionTerms(text);
        bool namespaceContext = WpfApiCompletionProvider.IsNamespaceDirectiveContext(text, index);
        // In a namespace directive, only namespace entries survive the category filter below.
        // After a dot, only the provider's members for the receiver are offered. Otherwise
        // translator terms, user symbols and provider types are offered.
        IReadOnlyList<ApiCompletionTerm> namespaceTerms = namespaceContext
            ? WpfApiCompletionProvider.GetNamespaceCompletions(text, index, prefix)
            : Array.Empty<ApiCompletionTerm>();
        IReadOnlyList<ApiCompletionTerm> memberTerms = !memberContext || namespaceContext || receiverName == null
            ? Array.Empty<ApiCompletionTerm>()
            : WpfApiCompletionProvider.GetMemberCompletions(text, receiverName, prefix);
        IReadOnlyList<ApiCompletionTerm> typeTerms = memberContext || namespaceContext
            ? Array.Empty<ApiCompletionTerm>()
            : WpfApiCompletionProvider.GetTypeCompletions(text, prefix);
        System.Collections.Generic.IEnumerable<KeyValuePair<string, string>> examples = memberContext && !namespaceContext
            ? memberTerms.Select(term => new KeyValuePair<string, string>(term.Name, term.Category + "：" + term.Description))
            : ChineseCodeTranslator.CompletionTerms.Concat(userSymbols)
                .Concat(namespaceTerms.Select(term => new KeyValuePair<string, string>(term.Name, term.Description)))
                .Concat(typeTerms.Select(term => new KeyValuePair<string, string>(term.Name, "运行时类型：" + term.Description)));
        // With a prefix, provider entries and user symbols pass unfiltered. Translator terms stay
        // only when CompletionTermMatches accepts them or they start with the prefix, ignoring
        // case.
        if (prefix.Length > 0) examples = examples.Where(item => userSymbols.ContainsKey(item.Key) || item.Value.StartsWith("运行时", StringComparison.Ordinal) || item.Value.StartsWith("扩展方法：", StringComparison.Ordinal) || item.Value.StartsWith("命名空间：", StringComparison.Ordinal) || ChineseCodeTranslator.CompletionTermMatches(item.Key, prefix) || item.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        // An entry equal to the typed word is dropped, so a fully typed name does not keep
        // suggesting itself.
        examples = examples.Where(item => !item.Key.Equals(prefix, StringComparison.Ordinal));

        // Exact duplicate pairs are collapsed, and after a dot only member-like categories remain.
        // Rows are sorted by category order, then context order, then ordinal name.
        var suggestions = examples
            .GroupBy(item => (item.Key, item.Value))
            .Select(group => group.First())
            .Select(item => CreateSuggestion(item, receiverType))
            .Where(item => namespaceContext
                ? item.Category == "命名空间"
                : !memberContext || item.Category is "属性" or "方法" or "事件" or "枚举值" or "WPF/.NET 属性" or "WPF/.NET 方法" or "WPF/.NET 事件" or "WPF/.NET 字段" or "扩展方法")
            .OrderBy(item => item.CategoryOrder)
            .ThenBy(item => item.ContextOrder)
            .ThenBy(item => item.Name, StringComparer.Ordinal)
            .ToArray();
        if (suggestions.Length == 0)
        {
            _completionPopup.IsOpen = false;
            _completionSuggestionNames = [];
            return;
        }

        _completionStart = index;
        string[] suggestionNames = suggestions.Select(item => item.Name).ToArray();
        // Rebinding only when the names change keeps the user's highlighted row while the caret
        // moves and the list stays the same.
        if (!_completionSuggestionNames.SequenceEqual(suggestionNames, StringComparer.Ordinal))
        {
            _completionList.ItemsSource = suggestions;
            _completionList.SelectedIndex = -1;
            _completionSuggestionNames = suggestionNames;
        }
        var caretRect = CaretPosition.GetCharacterRect(LogicalDirection.Forward);
        _completionPopup.HorizontalOffset = Math.Max(0, caretRect.X);
        _completionPopup.VerticalOffset = Math.Max(0, caretRect.Bottom + 2);
        _completionPopup.IsOpen = true;
    }

    /// <summary>
    /// Replaces the text from the recorded word start to the caret with the chosen name. Focus
    /// returns to the editor, because a mouse click on the list can start the accept.
    /// </summary>
    private void AcceptCompletion()
    {
        if (_completionList.SelectedItem is not CompletionSuggestion selected) return;
        string completion = selected.Name;
        TextPointer start = GetPointerAtOffset(_completionStart);
        Selection.Select(start, CaretPosition);
        Selection.Text = completion;
        CaretPosition = Selection.End;
        _completionPopup.IsOpen = false;
        Focus();
    }
}
