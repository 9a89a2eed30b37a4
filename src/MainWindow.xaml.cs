/*
 * Start window that either creates a project through a NewProjectDialog or opens an existing
 * .csproj, then hands off to a LingCodeIDEWindow. Both paths build the workbench, show it and only
 * then close this window. If either path throws, this window stays open and a message box reports
 * the error. The remaining handlers let the user drag, minimize and close the window.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CYLARA
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            LoadTip.Text = "选择一个版本以创建项目并进入工作台";
            LoadTip.Visibility = Visibility.Visible;
        }

        private void OpenNewProject()
        {
            var dialog = new NewProjectDialog { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The workbench is built from the dialog's name, location and template. If
                    // construction throws, Show and Close are skipped.
                    var ide = new LingCodeIDEWindow(dialog.ProjectName, dialog.ProjectLocation, dialog.SelectedTemplate);
                    ide.Show();
                    // Closing only after Show means a window is open throughout the handoff.
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("项目创建失败：" + ex.Message, "创建失败", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void DragPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so the handler checks that first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "打开 LingCode / .NET 项目",
                Filter = "项目文件 (*.csproj)|*.csproj|所有文件 (*.*)|*.*",
                CheckFileExists = true
            };

            // Both Cancel (false) and null return here.
            if (dialog.ShowDialog(this) != true)
                return;

            LingCodeIDEWindow? ide = null;
            try
            {
                // Loading happens before Show, so a file that fails to open never shows a
                // half-loaded workbench; it is closed instead.
                ide = new LingCodeIDEWindow();
                ide.OpenProjectFile(dialog.FileName);
                ide.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                // The variable is still null if the constructor threw. Otherwise this closes the
                // workbench, which was never shown.
                ide?.Close();
                MessageBox.Show("打开项目失败：" + ex.Message, "打开失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The border and the button start the same create-project flow.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e) => OpenNewProject();

        private void Button_Click(object sender, RoutedEventArgs e) => OpenNewProject();
    }
}
