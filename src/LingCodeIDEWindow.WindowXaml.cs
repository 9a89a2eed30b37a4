/*
 * Turns a designer window into a XAML file and reads event bindings back from that XAML.
 * SaveWindowToFile writes the root Window element with only the properties that differ from WPF
 * defaults, then writes each control inside a Canvas, adding Panel.ZIndex, x:Name and
 * event-handler attributes. It checks that the text parses as XML before writing it.
 * InjectEventBindings reverses the event part: root attributes go into win.Events, and control
 * attributes go into each control's Tag, which is used as a dictionary from event name to handler
 * name. Both methods also search the window's code file for handlers named control_event, and
 * CreateWpfControl builds default-sized controls for palette type names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
		/// <summary>
		/// 将指定的设计器窗口保存为XAML文件，包括窗口属性和控件定义。
		/// </summary>
		private void SaveWindowToFile(DesignerWindow win)
		{
			// A null window returns at once and nothing is written.
			if (win == null) return;
			string xamlPath = GetWindowXamlPath(win);
			// FilePath is updated before the XAML is built, so it holds the new path even if the
			// parse check below throws.
			win.FilePath = xamlPath;

			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(xamlPath)!);

			StringBuilder sb = new StringBuilder();
			string title = win.Title ?? win.Name;
			// 获取窗口的后台代码文件
			string windowCodePath = GetWindowCodePath(win);
			// A missing code file gives empty source, so no handler can be found by the scan
			// below.
			string sourceCode = File.Exists(windowCodePath) ? File.ReadAllText(windowCodePath) : string.Empty;
			char[] maskedSourceChars = sourceCode.ToCharArray();
			// The array is changed in place, and the handler search below runs on this masked text
			// rather than the raw source.
			MaskCommentsAndStrings(maskedSourceChars);
			string searchableCode = new string(maskedSourceChars);
			// 拼接窗口根元素和属性
			string windowTypeName = ChineseCodeTranslator.Translate(_currentProject.Name + "." + win.Name);
			sb.AppendLine($"<Window x:Class=\"{EscapeXmlAttribute(windowTypeName)}\"");
			sb.AppendLine($"        xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"");
			sb.AppendLine($"        xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"");
			sb.AppendLine($"        xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"");
			sb.AppendLine($"        xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"");
			sb.AppendLine($"        xmlns:local=\"clr-namespace:{_currentProject.Name}\"");
			sb.AppendLine($"        mc:Ignorable=\"d\"");
			// XAML 数值按固定区域格式写出，小数点不随系统区域变成逗号
			sb.Append(FormattableString.Invariant($"        Title=\"{EscapeXmlAttribute(title)}\" Height=\"{win.Height}\" Width=\"{win.Width}\""));
			// Each optional attribute is written only when it differs from the WPF default, so a
			// missing attribute reads back as that default.
			if (!string.IsNullOrWhiteSpace(win.IconPath))
				sb.Append($" Icon=\"{EscapeXmlAttribute(win.IconPath)}\"");
			// The brush is written through its ToString form, for example "#FFFF0000" for a solid
			// red brush.
			if (win.Background != null && win.Background != Brushes.White) // 只有设置了非默认颜色时输出
				sb.Append($" Background=\"{win.Background}\"");
			if (win.WindowStyle != System.Windows.WindowStyle.SingleBorderWindow)
				sb.Append($" WindowStyle=\"{win.WindowStyle}\"");
			if (win.ResizeMode != System.Windows.ResizeMode.CanResize)
				sb.Append($" ResizeMode=\"{win.ResizeMode}\"");
			if (!win.ShowInTaskbar)
				sb.Append($" ShowInTaskbar=\"False\"");
			if (win.Topmost)
				sb.Append($" Topmost=\"True\"");
			if (win.WindowStartupLocation != System.Windows.WindowStartupLocation.Manual)
				sb.Append($" WindowStartupLocation=\"{win.WindowStartupLocation}\"");
			if (win.MinWidth > 0)
				sb.Append(FormattableString.Invariant($" MinWidth=\"{win.MinWidth}\""));
			if (win.MinHeight > 0)
				sb.Append(FormattableString.Invariant($" MinHeight=\"{win.MinHeight}\""));
			if (win.WindowState != System.Windows.WindowState.Normal)
				sb.Append($" WindowState=\"{win.WindowState}\"");
			// 窗口自身的事件绑定写在根元素上
			foreach (var kv in win.Events.Where(kv => !string.IsNullOrWhiteSpace(kv.Value)))
				sb.Append($" {kv.Key}=\"{EscapeXmlAttribute(ChineseCodeTranslator.Translate(kv.Value))}\"");
			sb.AppendLine(">");
			sb.AppendLine("    <Canvas>");

			// 拼接所有控件节点
			foreach (var ctrl in win.Controls)
			{
				string controlXaml = ConvertControlToXaml(ctrl);
				// Controls that convert to empty text are left out of the file.
				if (string.IsNullOrEmpty(controlXaml))
					continue;

				controlXaml = NormalizeImageResourceForProject(controlXaml);

				// 添加 Panel.ZIndex 属性
				string extraAttributes = System.Text.RegularExpressions.Regex.IsMatch(controlXaml, @"\sPanel\.ZIndex=") ? string.Empty : $" Panel.ZIndex=\"{System.Windows.Controls.Panel.GetZIndex(ctrl)}\"";
				var controlName = ctrl.Name ?? string.Empty;
				var translatedControlName = ChineseCodeTranslator.Translate(controlName);
				if (!string.IsNullOrEmpty(controlName))
				{
					// x:Name keeps the untranslated control name, while handler values are
					// translated.
					extraAttributes += " x:Name=\"" + EscapeXmlAttribute(controlName) + "\"";
				}
				// Tag is copied, so handlers found below never change the control's own
				// dictionary.
				var preservedTags = ctrl.Tag is System.Collections.Generic.Dictionary<string, string> existingTags
					? new Dictionary<string, string>(existingTags, StringComparer.Ordinal)
					: new Dictionary<string, string>(StringComparer.Ordinal);
				var liveSupportedEvents = GetSupportedEvents(ctrl);
				// 按 控件名_事件名 写法扫描控件事件绑定（匹配新旧两种命名）
				foreach (string guiEventName in liveSupportedEvents)
				{
					string candidate1 = ctrl.Name + "_" + guiEventName;
					string candidate2 = translatedControlName + "_" + guiEventName;
					// The lookbehind rejects a name that follows a letter, digit or underscore,
					// and the name must be followed by optional spaces and "(". For Button1_Click,
					// "MyButton1_Click(" fails and "Button1_Click (" matches. The raw-name
					// candidate is tried before the translated one.
					string? handlerName = new[] { candidate1, candidate2 }.FirstOrDefault(handlerName => System.Text.RegularExpressions.Regex.IsMatch(searchableCode, @"(?<![\p{L}\p{Nd}_])" + System.Text.RegularExpressions.Regex.Escape(handlerName) + @"\s*\(", System.Text.RegularExpressions.RegexOptions.CultureInvariant));
					if (handlerName != null)
						preservedTags.TryAdd(guiEventName, handlerName);
				}
				foreach (var kv in preservedTags)
				{
					string value = ChineseCodeTranslator.Translate(kv.Value);
					// An event already written by the converter, checked as the text ` Key="`, is
					// not written twice.
					if (!string.IsNullOrWhiteSpace(value) && !controlXaml.Contains(" " + kv.Key + "=\""))
						extraAttributes += $" {kv.Key}=\"{EscapeXmlAttribute(value)}\"";
				}

				// 将属性插入到控件开始标签中（确保插入正确位置：在 '>' 前，且避免放到自闭合标签或子元素之后）
				if (!string.IsNullOrEmpty(extraAttributes))
				{
					// Attributes go into the first start tag, so a missing '>' or one at index 0
					// leaves the XAML unchanged.
					int gt = controlXaml.IndexOf('>');
					if (gt > 0)
					{
						int insertPos = gt;
						// 如果是自闭合标签（形如 "/>"），将属性插入到 '/' 之前
						int p = gt - 1;
						while (p >= 0 && char.IsWhiteSpace(controlXaml[p])) p--;
						// Example: for `<Button Content="A" />`, p lands on '/', so the text goes
						// before "/>" rather than after it.
						if (p >= 0 && controlXaml[p] == '/')
							insertPos = p;

						controlXaml = controlXaml.Insert(insertPos, extraAttributes);
					}
				}

				sb.AppendLine("        " + controlXaml);
			}

			sb.AppendLine("    </Canvas>");
			sb.AppendLine("</Window>");

			// 验证XAML格式
			string xamlContent = sb.ToString();
			// Malformed XML throws here, before WriteAllText, so the existing file on disk stays
			// as it was.
			System.Xml.Linq.XDocument.Parse(xamlContent);

			File.WriteAllText(xamlPath, xamlContent);
			// 编辑器以源码打开该 XAML 时，显示刚保存的内容，避免旧文本在下次保存时覆盖它
			if (IsOpenInEditor(xamlPath)) ScriptEditor.Text = xamlContent;
			AppendLog("保存窗口：" + win.Name + " -> " + xamlPath);
		}

		/// <summary>
		/// Escapes &amp;, &lt;, &gt;, " and ' for attribute values, and turns null into an empty
		/// string.
		/// </summary>
		private static string EscapeXmlAttribute(string? value) => SecurityElement.Escape(value) ?? string.Empty;

		/// <summary>
		/// 从保存的XAML字符串中读取事件绑定，恢复到当前窗口的控件上
		/// </summary>
		private void InjectEventBindings(DesignerWindow win, string xamlContent)
		{
			// Any failure is only logged, and controls handled before the failure keep their new
			// Tag.
			try
			{
				// 解析保存的XAML内容来获取事件绑定
				var doc = new System.Xml.XmlDocument();
				doc.LoadXml(xamlContent);
				var root = doc.DocumentElement;
				// 根元素上的事件属于窗口本身
				foreach (System.Xml.XmlAttribute attr in root.Attributes)
					if (!attr.Name.Contains(':') && typeof(Window).GetEvent(attr.Name) != null)
						win.Events[attr.Name] = ChineseCodeTranslator.TranslateToChinese(attr.Value);
				// Matching on local-name() ignores the default XAML namespace, and "//" takes the
				// first Canvas anywhere in the document.
				var canvas = root.SelectSingleNode("//*[local-name()='Canvas']");
				
				if (canvas == null) return;

				foreach (System.Xml.XmlNode controlNode in canvas.ChildNodes)
				{
					// Whitespace and comment nodes under the Canvas are skipped.
					if (controlNode.NodeType != System.Xml.XmlNodeType.Element) continue;

					// 获取控件名称
					string? ctrlName = null;
					if (controlNode.Attributes["x:Name"] != null)
						ctrlName = controlNode.Attributes["x:Name"].Value;
					else if (controlNode.Attributes["Name"] != null)
						ctrlName = controlNode.Attributes["Name"].Value;

					if (string.IsNullOrEmpty(ctrlName)) {
						continue;
					}

					// 查找对应的设计器控件
					var designerCtrl = win.Controls.FirstOrDefault(c =>
						string.Equals(c.Name, ctrlName, StringComparison.Ordinal) ||
						string.Equals(ChineseCodeTranslator.Translate(c.Name ?? string.Empty), ctrlName, StringComparison.Ordinal) ||
						string.Equals(ChineseCodeTranslator.TranslateToChinese(ctrlName), c.Name, StringComparison.Ordinal));
					if (designerCtrl == null)
					{
						AppendLog($"注入事件：未找到控件 {ctrlName}（设计器控件：{string.Join(", ", win.Controls.Select(control => control.Name))}）");
						continue;
					}
					
					// 收集事件绑定属性
					var eventBindings = new Dictionary<string, string>();
					foreach (System.Xml.XmlAttribute attr in controlNode.Attributes)
					{
						// 跳过命名空间属性
						string attrName = attr.Name;
						// Prefixed attributes other than x: are skipped, and the x: prefix is
						// removed before the checks below.
						if (attrName.Contains(":") && !attrName.StartsWith("x:"))
							continue;

						// 移除可能的命名空间前缀
						string localName = attrName.Contains(":") ? 
							attrName.Substring(attrName.IndexOf(':') + 1) : attrName;

						// 跳过标准属性和已知的WPF属性
						if (IsStandardProperty(localName) || designerCtrl.GetType().GetEvent(localName) == null)
							continue;

						// 仅当可能是事件绑定时才处理
						if (string.IsNullOrEmpty(localName) || !char.IsUpper(localName[0]))
							continue;

						// 记录事件绑定：XAML 中是翻译后的英文名，按 .chcs 中的中文名记录
						eventBindings[localName] = ChineseCodeTranslator.TranslateToChinese(attr.Value);
					}

					// If Tag holds something other than a string dictionary, the merge starts
					// empty and that Tag is replaced only when a binding is found.
					var existingTags = designerCtrl.Tag as System.Collections.Generic.Dictionary<string, string>;
					var preservedTags = existingTags != null
						? new Dictionary<string, string>(existingTags, StringComparer.Ordinal)
						: new Dictionary<string, string>(StringComparer.Ordinal);
					foreach (var kv in eventBindings)
					{
						// Bindings from XAML overwrite any entry of the same event already in Tag.
						preservedTags[kv.Key] = kv.Value;
						AppendLog($"注入事件：{designerCtrl.Name}.{kv.Key} = {kv.Value}");
					}

					// 按下划线写法补回被误判为普通属性的事件绑定。
					var windowCodePath = GetWindowCodePath(win);
					if (File.Exists(windowCodePath))
					{
						// This scan reads the raw source through ContainsMethod rather than the
						// masked text used when saving.
						var sourceCode = File.ReadAllText(windowCodePath);
						var translatedCtrlName = ChineseCodeTranslator.Translate(designerCtrl.Name ?? string.Empty);
						foreach (var guiEventName in GetSupportedEvents(designerCtrl))
						{
							// Events already bound, from XAML or Tag, are not looked up again.
							if (preservedTags.ContainsKey(guiEventName))
								continue;

							string candidate1 = designerCtrl.Name + "_" + guiEventName;
							string candidate2 = translatedCtrlName + "_" + guiEventName;
							string? handlerName = new[] { candidate1, candidate2 }
								.FirstOrDefault(name => ContainsMethod(sourceCode, name));
							if (handlerName != null)
								preservedTags[guiEventName] = handlerName;
						}
					}

					// With no bindings at all, Tag is left unchanged instead of being set to an
					// empty dictionary.
					designerCtrl.Tag = preservedTags.Count > 0 ? preservedTags : designerCtrl.Tag;
				}
			}
			catch (Exception ex)
			{
				AppendLog("注入事件绑定时出错：" + ex.Message);
			}
		}

		/// <summary>
		/// 检查属性是否为标准属性
		/// </summary>
		private bool IsStandardProperty(string propName)
		{
			string[] standardProps = { "Width", "Height", "Margin", "HorizontalAlignment", "VerticalAlignment", 
				"Background", "Foreground", "FontSize", "FontFamily", "FontWeight", "Content", "Text", 
				"Name", "x:Name", "Tag", "Style", "ToolTip", "Canvas.Left", "Canvas.Top", 
				"Panel.ZIndex", "Opacity", "Visibility" };
			// The check is a case-sensitive, exact match against the list.
			return standardProps.Contains(propName);
		}

		/// <summary>
		/// 根据组件类型创建WPF控件
		/// </summary>
		private FrameworkElement CreateWpfControl(string type)
		{
			// Each known type gets fixed default size, content and colours, and an unknown type
			// name yields null.
			FrameworkElement? ctrl = type switch
			{
				"Button" => new Button { Content = "按钮", Width = 80, Height = 30 },
				"TextBox" => new TextBox { Text = "文本框", Width = 120, Height = 28 },
				"TextBlock" => new TextBlock { Text = "文本标签", Width = 90, Height = 24 },
				"Label" => new Label { Content = "标签", Width = 80, Height = 28 },
				"PasswordBox" => new PasswordBox { Width = 120, Height = 28 },
				"CheckBox" => new CheckBox { Content = "复选框", Width = 80, Height = 24 },
				"RadioButton" => new RadioButton { Content = "单选框", Width = 80, Height = 24 },
				"ComboBox" => new ComboBox { Width = 100, Height = 28 },
				"ListBox" => new ListBox { Width = 120, Height = 80 },
				"ListView" => new ListView { Width = 120, Height = 80 },
				"ProgressBar" => new ProgressBar { Width = 120, Height = 20, Value = 50 },
				"Slider" => new Slider { Width = 120, Height = 20, Value = 50 },
				"DatePicker" => new DatePicker { Width = 120, Height = 28 },
				"Image" => new System.Windows.Controls.Image { Width = 80, Height = 60, Stretch = Stretch.Uniform, Source = CreateImagePlaceholder() },
				"Rectangle" => new Rectangle { Width = 80, Height = 40, Fill = Brushes.LightBlue },
				"Ellipse" => new Ellipse { Width = 60, Height = 60, Fill = Brushes.LightGreen },
				"Line" => new Line { X1 = 0, Y1 = 0, X2 = 60, Y2 = 40, Stroke = Brushes.Black, StrokeThickness = 2, Width = 60, Height = 40 },
				"Border" => new Border { Width = 100, Height = 60, Background = Brushes.LightGray },
				"StackPanel" => new StackPanel { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"Grid" => new Grid { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"DockPanel" => new DockPanel { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"WrapPanel" => new WrapPanel { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"UniformGrid" => new UniformGrid { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"Canvas" => new Canvas { Width = 120, Height = 80, Background = Brushes.WhiteSmoke },
				"TabControl" => new TabControl { Width = 150, Height = 100 },
				"TabPanel" => new TabPanel { Width = 150, Height = 30 },
				"ScrollViewer" => new ScrollViewer { Width = 120, Height = 80, Content = new TextBlock { Text = "滚动内容" } },
				"Separator" => new Separator { Width = 100, Height = 2, Background = Brushes.Gray },
				"ToolTip" => new ToolTip { Content = "提示文字" },
				_ => null
			};

			// Only created controls get a generated name, and a null result is returned to the
			// caller as is.
			if (ctrl != null)
			{
				// 统一设置控件名称
				ctrl.Name = GenerateDefaultName(type);
			}

			return ctrl;
		}
	}
}
