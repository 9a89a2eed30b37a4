using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace CYLARA
{
    public class DesignerWindow
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Defaults to an empty string, so an unset icon path is never null.
        /// </summary>
        public string IconPath { get; set; } = string.Empty;
        /// <summary>
        /// The designed controls in this list, along with the fields above and below, are what a
        /// designed window keeps.
        /// </summary>
        public List<FrameworkElement> Controls = new();
        /// <summary>
        /// Event name to handler name for the designed window itself; the designer surface's Tag
        /// points at this map while the window is open, and it is saved on the XAML root.
        /// </summary>
        public Dictionary<string, string> Events = new(System.StringComparer.Ordinal);

        public Brush Background { get; set; } = Brushes.White;
        public WindowStyle WindowStyle { get; set; } = WindowStyle.SingleBorderWindow;
        public ResizeMode ResizeMode { get; set; } = ResizeMode.CanResize;
        public bool ShowInTaskbar { get; set; } = true;
        public bool Topmost { get; set; } = false;
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
        /// <summary>
        /// 0 means no lower size limit.
        /// </summary>
        public double MinWidth { get; set; } = 0;
        public double MinHeight { get; set; } = 0;
        public string FilePath { get; set; }
        public WindowState WindowState { get; set; } = WindowState.Normal;
    }
}
