/*
 * Helper objects that carry state for this window's event handlers. ZIndexHandler moves its Target
 * behind the other children of SimWindowClient. ToolButtonHandler wraps a tool button's action
 * with an undo snapshot and then refreshes the Z-index box. BuildDiagnosticsWriter and LogAppender
 * add timestamped lines to the error and output logs. FuncCache holds static delegate slots, such
 * as the Z-index selector, which are filled on first use so that one delegate instance is reused.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYLARA
{
    public partial class LingCodeIDEWindow : Window
    {
        private sealed partial class ZIndexHandler
        {
            /// <summary>
            /// True for every element except Target, compared by reference.
            /// </summary>
            internal bool IsOtherElement(FrameworkElement item) => !ReferenceEquals(item, Target);

            // Child filter slot for SendToBack, filled on first use like the FuncCache slots.
            internal Func<FrameworkElement, bool>? ChildFilter;

            /// <summary>
            /// Sets Target one below the lowest Z-index among the other children, so it ends up
            /// behind all of them. With siblings at 2 and -1 it gets -2; with no other children
            /// DefaultIfEmpty(1) gives 0.
            /// </summary>
            internal void SendToBack()
            {
                Panel.SetZIndex(
                    Target,
                    Owner.SimWindowClient.Children
                        .OfType<FrameworkElement>()
                        .Where(ChildFilter ?? (ChildFilter = IsOtherChild))
                        .Select(FuncCache.ZIndexSelector ?? (FuncCache.ZIndexSelector = Panel.GetZIndex))
                        .DefaultIfEmpty(1)
                        .Min() - 1);
            }

            internal bool IsOtherChild(FrameworkElement item) => !ReferenceEquals(item, Target);
        }

        /// <summary>
        /// Scope and action are dereferenced directly in HandleClick, so both must be set before
        /// the handler is attached.
        /// </summary>
        private sealed class ToolButtonHandler
        {
            public Action action;
            public ZIndexHandler Scope;

            internal void HandleClick(object c, RoutedEventArgs e)
            {
                // The undo state is recorded before the action runs, so the snapshot holds the
                // layout from before the click.
                Scope.Owner.RecordUndoState();
                action();
                // Reads the Z-index back after the action, so the box shows the new value, e.g. -2
                // after SendToBack with siblings at 2 and -1.
                Scope.zIndexInput.Text = Panel.GetZIndex(Scope.Target).ToString();
            }
        }

        private sealed class BuildDiagnosticsWriter
        {
            public string message;
            public LingCodeIDEWindow Window;
            public string generatedProjectFolder;

            internal void AppendDiagnostics()
            {
                // Splitting on CRLF and LF handles either line ending, and RemoveEmptyEntries
                // drops blank lines: "a\r\n\r\nb" yields "a" and "b".
                foreach (string line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string formatted = Window.FormatBuildDiagnostic(line, generatedProjectFolder);
                    // Lines the formatter turns into null or whitespace are skipped; each kept
                    // line gets a timestamp and a trailing blank line.
                    if (!string.IsNullOrWhiteSpace(formatted))
                        Window.TxtErrors.AppendText($"[{DateTime.Now:HH:mm:ss}] {formatted}\r\n\r\n");
                }
                Window.TxtErrors.ScrollToEnd();
            }
        }

        private sealed class LogAppender
        {
            public LingCodeIDEWindow Window;
            public string msg;

            internal void AppendStatus()
            {
                Window.TxtOutput.AppendText($"[{DateTime.Now:HH:mm:ss}] {msg}\r\n");
                Window.TxtOutput.ScrollToEnd();
                // A 30-character message shows its first 24 characters plus "…", while a
                // 24-character message is shown whole.
                string shortText = msg.Length > 24 ? msg.Substring(0, 24) + "…" : msg;
                Window.StatusText.Text = "状态：" + shortText;
            }
        }

        private static class FuncCache
        {
            public static Func<string, bool> StringFilter;
            public static Func<FrameworkElement, int> ZIndexSelector;
            public static Func<string, string> TextFormatter;
            public static Func<string, string> TextNormalizer;
        }
    }
}
