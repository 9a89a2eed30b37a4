/*
 * Builds the editor rows of the designer's property panel and the file and colour helpers behind
 * them. Each row is a DockPanel with a 70-wide label and an editor that reports changes through a
 * callback or writes them straight onto the target control, the designed window or its preview
 * icon. The handlers here call RecordUndoState just before they apply a change; failed parses and
 * cancelled dialogs record nothing. The icon and image rows copy chosen files into the project's
 * Assets folder and load them through LoadBitmapFromFile. NormalizeImageResourceForProject
 * rewrites absolute file URIs in XAML into the same "/Assets/..." form that LoadWindowIcon
 * resolves back to disk paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Win32;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        /// <summary>
        /// Builds a row whose ComboBox lists the given items; each user selection records undo and
        /// then passes the selected item's text to onChange, or "" when the selection is cleared.
        /// </summary>
        private DockPanel CreateComboBoxRow(string label, string selectedValue, string[] items, Action<string> onChange)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock
            {
                Text = label,
                Width = 70,
                VerticalAlignment = VerticalAlignment.Center
            });

            ComboBox combo = new ComboBox
            {
                ItemsSource = items,
                SelectedItem = selectedValue,
                Margin = new Thickness(4, 0, 0, 0)
            };
            // The handler is attached after SelectedItem is set in the initializer, so building
            // the row neither records undo nor calls onChange.
            combo.SelectionChanged += (s, e) =>
            {
                RecordUndoState();
                onChange(combo.SelectedItem?.ToString() ?? "");
            };
            row.Children.Add(combo);
            return row;
        }

        private DockPanel CreateColorPropertyRow(string label, Brush brush, Action<Brush> onChange)
        {
            // Only a SolidColorBrush has a single colour to show; any other brush, or null, starts
            // as Transparent, and the first edit replaces it with a solid brush.
            Color initialColor = brush is SolidColorBrush scb ? scb.Color : Colors.Transparent;

            DockPanel row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock
            {
                Text = label,
                Width = 70,
                VerticalAlignment = VerticalAlignment.Center
            });

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

            Border colorPreview = new Border
            {
                Width = 24,
                Height = 22,
                Margin = new Thickness(0, 0, 4, 0),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(initialColor)
            };

            // Color.ToString gives the #AARRGGBB form, so Colors.Red shows as "#FFFF0000", which
            // TryParseColor reads back.
            TextBox hexInput = new TextBox
            {
                Width = 76,
                Text = initialColor.ToString(),
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(3, 1, 3, 1)
            };

            // Leaving the box applies the text; text that does not parse stays in the box and
            // changes nothing, neither the preview nor the property.
            hexInput.LostFocus += (s, e) =>
            {
                if (TryParseColor(hexInput.Text, out Color c))
                {
                    RecordUndoState();
                    colorPreview.Background = new SolidColorBrush(c);
                    onChange(new SolidColorBrush(c));
                }
            };

            hexInput.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    if (TryParseColor(hexInput.Text, out Color c))
                    {
                        RecordUndoState();
                        colorPreview.Background = new SolidColorBrush(c);
                        onChange(new SolidColorBrush(c));
                    }
                    // Enter is marked handled whether or not the text parsed, so the key does not
                    // reach parent elements.
                    e.Handled = true;
                }
            };

            Button pickBtn = new Button
            {
                Content = "选择…",
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(4, 0, 0, 0)
            };
            pickBtn.Click += (s, e) =>
            {
                // The picker starts from the colour shown now, which the hex box may have changed.
                var result = ShowColorPicker(((SolidColorBrush)colorPreview.Background).Color);
                // A null result means the picker was cancelled or closed, and then nothing changes
                // and no undo state is recorded.
                if (result.HasValue)
                {
                    RecordUndoState();
                    colorPreview.Background = new SolidColorBrush(result.Value);
                    // The hex box is updated as well, so a later LostFocus parses the picked
                    // colour rather than the older text.
                    hexInput.Text = result.Value.ToString();
                    onChange(new SolidColorBrush(result.Value));
                }
            };

            panel.Children.Add(colorPreview);
            panel.Children.Add(hexInput);
            panel.Children.Add(pickBtn);
            row.Children.Add(panel);
            return row;
        }

        /// <summary>
        /// Shows a modal picker owned by this window and returns the colour only when OK is pressed
        /// with text that parses; Cancel or closing the window returns null.
        /// </summary>
        private Color? ShowColorPicker(Color initialColor)
        {
            Window dialog = new Window
            {
                Title = "选择颜色",
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Background = (Brush)Resources["PanelBg"],
                Foreground = (Brush)Resources["DarkText"]
            };

            StackPanel panel = new StackPanel { Width = 330, Margin = new Thickness(14) };
            TextBox input = new TextBox { Text = initialColor.ToString(), Margin = new Thickness(0, 0, 0, 8) };

            UniformGrid grid = new UniformGrid { Columns = 8, Margin = new Thickness(0, 0, 0, 10) };
            // Each public static property of Colors becomes one swatch, laid out eight per row by
            // the UniformGrid.
            foreach (PropertyInfo prop in typeof(Colors).GetProperties())
            {
                // Properties whose value is not a Color are skipped, so the grid holds named
                // colours only.
                if (prop.GetValue(null) is not Color c) continue;
                Button swatch = new Button
                {
                    Width = 30,
                    Height = 24,
                    Margin = new Thickness(2),
                    Background = new SolidColorBrush(c),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    ToolTip = $"{prop.Name} {c}"
                };
                // Each swatch's handler keeps its own copy of the colour for its click.
                Color captured = c;
                // A swatch only fills the text box; the colour is taken from that text when OK is
                // pressed, so the user can still edit it.
                swatch.Click += (s, e) => input.Text = captured.ToString();
                grid.Children.Add(swatch);
            }

            panel.Children.Add(new TextBlock { Text = "输入颜色名称或 HEX（例如 #FF3366）：", Margin = new Thickness(0, 0, 0, 4) });
            panel.Children.Add(input);
            panel.Children.Add(grid);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = "确定", MinWidth = 72, Margin = new Thickness(4) };
            Button cancel = new Button { Content = "取消", MinWidth = 72, Margin = new Thickness(4) };
            Color? result = null;

            // When the text does not parse, DialogResult stays unset, so the dialog stays open
            // behind the warning.
            ok.Click += (s, e) =>
            {
                if (TryParseColor(input.Text, out Color c))
                {
                    result = c;
                    // Setting DialogResult closes the modal dialog and makes ShowDialog return
                    // true.
                    dialog.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(dialog, "颜色格式无效。请使用名称或 HEX，例如 Tomato 或 #FF3366。", "无法解析颜色", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            };
            cancel.Click += (s, e) => dialog.DialogResult = false;

            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            dialog.Content = panel;
            // result is returned only for a true result; Cancel gives false and the title-bar
            // close gives false too, and both yield null.
            return dialog.ShowDialog() == true ? result : null;
        }

        /// <summary>
        /// Builds the Z-order row: the box shows the control's current Panel.ZIndex, and a
        /// ZIndexHandler holding the box, this window and the target handles typed values on lost
        /// focus or key press and backs the four step and extreme buttons.
        /// </summary>
        private DockPanel CreateLayerPropertyRow(FrameworkElement ctrl)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock
            {
                Text = "Z 顺序",
                Width = 70,
                VerticalAlignment = VerticalAlignment.Center
            });

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            TextBox zIndexInput = new TextBox
            {
                Width = 52,
                Text = Panel.GetZIndex(ctrl).ToString(),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            ZIndexHandler zIndex = new ZIndexHandler { zIndexInput = zIndexInput, Owner = this, Target = ctrl };
            zIndexInput.LostFocus += zIndex.OnZIndexApplyClick;
            zIndexInput.KeyDown += zIndex.OnZIndexKeyDown;

            panel.Children.Add(zIndexInput);
            panel.Children.Add(zIndex.CreateToolButton("上移", "向上调整一层", zIndex.BringForward));
            panel.Children.Add(zIndex.CreateToolButton("下移", "向下调整一层", zIndex.SendBackward));
            panel.Children.Add(zIndex.CreateToolButton("置顶", "放到所有控件上方", zIndex.BringToFront));
            panel.Children.Add(zIndex.CreateToolButton("置底", "放到所有控件下方", zIndex.SendToBack));
            row.Children.Add(panel);
            return row;
        }

        /// <summary>
        /// Builds the row for the designed window's icon: a trimmed file-name label with the stored
        /// path as tooltip, a browse button and a clear button.
        /// </summary>
        private DockPanel CreateWindowIconPropertyRow()
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock
            {
                Text = "窗口图标",
                Width = 70,
                VerticalAlignment = VerticalAlignment.Center
            });

            // With no current window the row shows the "not set" text and an empty tooltip.
            string currentPath = _currentWindow?.IconPath ?? string.Empty;
            TextBlock path = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(currentPath) ? "未设置" : Path.GetFileName(currentPath),
                Width = 105,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = currentPath
            };

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            Button choose = new Button
            {
                Content = "浏览…",
                Margin = new Thickness(3, 0, 0, 0),
                Padding = new Thickness(4, 1, 4, 1)
            };
            // The label is passed along so ChooseWindowIcon can show the new file name after a
            // successful choice.
            choose.Click += (_, _) => ChooseWindowIcon(path);

            Button clear = new Button
            {
                Content = "清除",
                Margin = new Thickness(3, 0, 0, 0),
                Padding = new Thickness(4, 1, 4, 1)
            };
            clear.Click += (_, _) =>
            {
                // Without a current window there is nothing to clear, so no undo state is recorded
                // either.
                if (_currentWindow == null) return;
                RecordUndoState();
                _currentWindow.IconPath = string.Empty;
                path.Text = "未设置";
                path.ToolTip = null;
                // SimWindowIcon is looked up by name in this window; when found, its preview is
                // emptied and collapsed so it takes no space.
                if (FindName("SimWindowIcon") is Image icon)
                {
                    icon.Source = null;
                    icon.Visibility = Visibility.Collapsed;
                }
            };

            panel.Children.Add(choose);
            panel.Children.Add(clear);
            row.Children.Add(path);
            row.Children.Add(panel);
            return row;
        }

        /// <summary>
        /// Needs both a current window and a project, because the icon is copied into the project's
        /// Assets folder and stored as an "/Assets/..." path.
        /// </summary>
        private void ChooseWindowIcon(TextBlock pathDisplay)
        {
            if (_currentWindow == null || _currentProject == null) return;
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择窗口图标（ICO）",
                Filter = "Windows 图标 (*.ico)|*.ico",
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true) return;

            try
            {
                string assetsFolder = Path.Combine(_currentProject.Location, "Assets");
                Directory.CreateDirectory(assetsFolder);
                string fileName = Path.GetFileName(dialog.FileName);
                string projectPath = Path.Combine(assetsFolder, fileName);
                // If the chosen file already is Assets\<name>, compared by full path without
                // regard to case, no copy is made, so File.Copy is never asked to copy a file onto
                // itself.
                if (!string.Equals(Path.GetFullPath(dialog.FileName), Path.GetFullPath(projectPath), StringComparison.OrdinalIgnoreCase))
                {
                    // A name clash gets a 32-hex-digit GUID suffix, so app.ico becomes app_<32 hex
                    // digits>.ico; the extension is always .ico here.
                    if (File.Exists(projectPath))
                        projectPath = Path.Combine(assetsFolder, $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}.ico");
                    File.Copy(dialog.FileName, projectPath);
                }

                // Undo is recorded only after the copy succeeded, so a failed copy leaves no undo
                // entry and no changed IconPath.
                RecordUndoState();
                string relative = Path.GetRelativePath(assetsFolder, projectPath);
                // projectPath lies directly in Assets, so relative is the bare file name; each
                // segment is escaped, so "my icon.ico" is stored as "/Assets/my%20icon.ico".
                _currentWindow.IconPath = "/Assets/" + string.Join("/", relative.Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
                pathDisplay.Text = Path.GetFileName(projectPath);
                pathDisplay.ToolTip = _currentWindow.IconPath;

                if (FindName("SimWindowIcon") is Image icon)
                {
                    // The preview is loaded through LoadWindowIcon from the stored path, so it
                    // shows what that path resolves to; a missing file collapses the preview.
                    icon.Source = LoadWindowIcon(_currentWindow.IconPath);
                    icon.Visibility = icon.Source == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                // The listed file, path and format errors are shown in a message box owned by this
                // window instead of propagating.
                MessageBox.Show(this, "窗口图标加载失败：" + ex.Message, "无法加载图标", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resolves a stored icon path to a file: "/Assets/..." paths are unescaped per segment
        /// under the project's Assets folder, rooted paths are used as they are, and other paths
        /// are taken relative to the project folder; returns null when the path is blank, there is
        /// no project or the file does not exist.
        /// </summary>
        private ImageSource LoadWindowIcon(string iconPath)
        {
            if (string.IsNullOrWhiteSpace(iconPath) || _currentProject == null) return null;
            // Substring(8) drops the eight characters of "/Assets/", so "/Assets/my%20icon.ico"
            // becomes <project>\Assets\my icon.ico.
            string filePath = iconPath.StartsWith("/Assets/", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(_currentProject.Location, "Assets", string.Join(Path.DirectorySeparatorChar.ToString(), iconPath.Substring(8).Split('/').Select(Uri.UnescapeDataString)))
                : Path.IsPathRooted(iconPath) ? iconPath : Path.Combine(_currentProject.Location, iconPath);
            return File.Exists(filePath) ? LoadBitmapFromFile(filePath) : null;
        }

        /// <summary>
        /// Builds the image row: a BitmapImage source shows its file name, and any other source,
        /// such as the DrawingImage placeholder, shows the "no image chosen" text.
        /// </summary>
        private DockPanel CreateImageSourcePropertyRow(Image image)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2, 3, 2, 3) };
            row.Children.Add(new TextBlock
            {
                Text = "图片文件",
                Width = 70,
                VerticalAlignment = VerticalAlignment.Center
            });

            TextBlock path = new TextBlock
            {
                Text = image.Source is System.Windows.Media.Imaging.BitmapImage existing
                    ? Path.GetFileName(existing.UriSource?.LocalPath ?? string.Empty)
                    : "尚未选择图片",
                Width = 100,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = image.Source?.ToString()
            };

            Button choose = new Button
            {
                Content = "浏览…",
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(5, 1, 5, 1)
            };
            choose.Click += (_, _) => ChooseImageFile(image, path);
            row.Children.Add(path);
            row.Children.Add(choose);
            return row;
        }

        /// <summary>
        /// Lets the user pick an image for the control; with a project open the file is copied into
        /// Assets first, and without one the selected file is used where it is.
        /// </summary>
        private void ChooseImageFile(Image image, TextBlock pathDisplay)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择要显示的图片",
                Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|所有文件|*.*",
                CheckFileExists = true
            };
            if (dialog.ShowDialog(this) != true) return;

            try
            {
                string selectedPath = dialog.FileName;
                if (_currentProject != null)
                {
                    string projectAssets = Path.Combine(_currentProject.Location, "Assets");
                    Directory.CreateDirectory(projectAssets);
                    string fileName = Path.GetFileName(selectedPath);
                    string projectPath = Path.Combine(projectAssets, fileName);
                    if (!string.Equals(Path.GetFullPath(selectedPath), Path.GetFullPath(projectPath), StringComparison.OrdinalIgnoreCase))
                    {
                        if (File.Exists(projectPath))
                        {
                            // The unique name keeps the original extension, so photo.png becomes
                            // photo_<32 hex digits>.png.
                            string uniqueName = $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}{Path.GetExtension(fileName)}";
                            projectPath = Path.Combine(projectAssets, uniqueName);
                        }
                        File.Copy(selectedPath, projectPath);
                    }
                    // The Image keeps an absolute path; NormalizeImageResourceForProject later
                    // turns its file URI into an "/Assets/..." path.
                    selectedPath = projectPath;
                }

                // Undo is recorded after any copy but before the source changes; a decode failure
                // thrown by LoadBitmapFromFile falls into the catch below.
                RecordUndoState();
                image.Source = LoadBitmapFromFile(selectedPath);
                pathDisplay.Text = Path.GetFileName(selectedPath);
                pathDisplay.ToolTip = selectedPath;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException or FormatException)
            {
                MessageBox.Show(this, "图片加载失败：" + ex.Message, "无法加载图片", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads and freezes a bitmap from a file path; relative paths are made absolute against
        /// the process's current directory first.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage LoadBitmapFromFile(string filePath)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit and releases it, so the file can later be
            // replaced or deleted while the image stays shown.
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(Path.GetFullPath(filePath), UriKind.Absolute);
            bitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from other threads.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Draws a frozen placeholder picture: a rounded frame of about 80 by 60 units, a green
        /// hill shape and an orange sun.
        /// </summary>
        private static ImageSource CreateImagePlaceholder()
        {
            DrawingGroup drawing = new DrawingGroup();
            // The 2-unit pen is centred on a 76 by 56 rectangle that starts at (2, 2), so the
            // drawing spans about 1 to 79 across and 1 to 59 down.
            drawing.Children.Add(new GeometryDrawing(
                new SolidColorBrush(Color.FromRgb(238, 243, 248)),
                new Pen(new SolidColorBrush(Color.FromRgb(95, 116, 139)), 2),
                new RectangleGeometry(new Rect(2, 2, 76, 56), 3, 3)));
            drawing.Children.Add(new GeometryDrawing(
                new SolidColorBrush(Color.FromRgb(124, 177, 154)),
                null,
                Geometry.Parse("M 10,49 L 27,30 L 39,42 L 51,25 L 70,49 Z")));
            drawing.Children.Add(new GeometryDrawing(
                new SolidColorBrush(Color.FromRgb(245, 190, 96)),
                null,
                new EllipseGeometry(new Point(58, 16), 5, 5)));
            drawing.Freeze();
            DrawingImage imageSource = new DrawingImage(drawing);
            imageSource.Freeze();
            return imageSource;
        }

        /// <summary>
        /// Parses colour names such as "Tomato" and hex forms such as "#FF3366" through WPF's
        /// ColorConverter; on failure it returns false with Transparent as the output.
        /// </summary>
        private static bool TryParseColor(string text, out Color color)
        {
            try
            {
                if (ColorConverter.ConvertFromString(text) is Color c)
                {
                    color = c;
                    return true;
                }
            }
            catch (FormatException)
            {
            }

            color = Colors.Transparent;
            return false;
        }

        /// <summary>
        /// Rewrites absolute file URIs in XAML that point inside the project's Assets folder into
        /// "/Assets/..." paths, for the root element's Icon attribute and every Image element's
        /// Source, matching names by local name in any namespace.
        /// </summary>
        private string NormalizeImageResourceForProject(string xaml)
        {
            // Without a project there is no Assets folder to be relative to, so the text is
            // returned as it came.
            if (_currentProject == null) return xaml;

            XDocument document = XDocument.Parse(xaml, LoadOptions.PreserveWhitespace);
            bool changed = false;
            string assetsFolder = Path.GetFullPath(Path.Combine(_currentProject.Location, "Assets"));

            XAttribute? iconAttribute = document.Root?.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == "Icon");
            // Only attributes that parse as absolute file URIs are rewritten; other URI schemes
            // and values that are not absolute URIs are left unchanged.
            if (iconAttribute != null && Uri.TryCreate(iconAttribute.Value, UriKind.Absolute, out Uri? windowIconUri) && windowIconUri.IsFile)
            {
                string fullIconPath = Path.GetFullPath(windowIconUri.LocalPath);
                string relative = Path.GetRelativePath(assetsFolder, fullIconPath);
                // A relative result of ".." or one starting with "..\" means the icon lies above
                // the Assets folder, and a rooted one that it lies on another drive. Such a path is
                // left as an absolute file URI.
                if (relative != ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) && !Path.IsPathRooted(relative))
                {
                    iconAttribute.Value = "/Assets/" + string.Join("/", relative.Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
                    changed = true;
                }
            }

            foreach (XElement element in document.Descendants().Where(element => element.Name.LocalName == "Image"))
            {
                XAttribute? sourceAttribute = element.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == "Source");
                if (sourceAttribute == null || !Uri.TryCreate(sourceAttribute.Value, UriKind.Absolute, out Uri? uri) || !uri.IsFile)
                    continue;

                string fullImagePath = Path.GetFullPath(uri.LocalPath);
                string relative = Path.GetRelativePath(assetsFolder, fullImagePath);
                // Images above the Assets folder or on another drive keep their absolute file URI,
                // as the window icon does.
                if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
                    continue;

                // Segments are joined with "/" and escaped again, so sub\a b.png is written as
                // "/Assets/sub/a%20b.png".
                sourceAttribute.Value = "/Assets/" + string.Join("/", relative.Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
                changed = true;
            }

            // When nothing changed, the original string is returned untouched; otherwise the
            // whitespace kept by PreserveWhitespace is written back without added indentation.
            return changed ? document.ToString(SaveOptions.DisableFormatting) : xaml;
        }
    }
}
