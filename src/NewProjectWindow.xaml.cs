/*
 * A dialog that collects a project name, save folder, edition and start mode, then opens the IDE
 * window for the new project. The selected edition's Tag decides whether the compile panel is
 * shown, both at construction and on each selection change. BtnCreate_Click checks the name, the
 * folder, the target directory and the edition in that order. It stops at the first failure with a
 * warning. It then builds the IDE window, optionally writes a README, and closes this dialog only
 * if every step succeeded.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CYLARA
{
    public partial class NewProjectWindow : Window
    {
        public NewProjectWindow()
        {
            InitializeComponent();

            // The save path defaults to the process's current working directory.
            TxtSavePath.Text = Environment.CurrentDirectory;
            RdoBlock.IsChecked = true;

            CmbProjectType.SelectionChanged += CmbProjectType_SelectionChanged;
            // Sets the panel once for the item already selected, because the handler attached
            // above only reacts to later changes.
            PanelCompile.Visibility = (CmbProjectType.SelectedItem is ComboBoxItem sel && sel.Tag?.ToString() == "Pro")
                ? Visibility.Visible : Visibility.Collapsed;
        }

        #region 窗口拖拽与控制
        private void DragBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 浏览保存位置
        private void BtnBrowsePath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog
            {
                Title = "选择项目保存文件夹"
            };
            // ShowDialog returns bool?; a cancelled or closed dialog leaves the previous path in
            // place.
            if (dialog.ShowDialog() == true)
                TxtSavePath.Text = dialog.FolderName;
        }
        #endregion

        #region 版本切换（显示/隐藏 EXE 选项）
        private void CmbProjectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no ComboBoxItem selected, the panel keeps its current visibility.
            if (!(CmbProjectType.SelectedItem is ComboBoxItem sel)) return;
            PanelCompile.Visibility = sel.Tag?.ToString() == "Pro" ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region 创建项目
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtProjectName.Text.Trim();
            string loc = TxtSavePath.Text.Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("请输入项目名称。", "项目名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            // Besides being non-blank, the name must pass IsValidProjectName, because it must be a
            // valid C# identifier.
            if (!NewProjectDialog.IsValidProjectName(name))
            {
                MessageBox.Show("项目名称需为有效的 C# 标识符。", "项目名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            // The save folder must already exist; it is never created here.
            if (!Directory.Exists(loc))
            {
                MessageBox.Show("保存路径不存在，请重新选择。", "保存位置无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtSavePath.Focus();
                return;
            }

            string projectPath = System.IO.Path.Combine(loc, name);
            // An existing project folder is accepted only if it is empty.
            if (Directory.Exists(projectPath) && Directory.EnumerateFileSystemEntries(projectPath).Any())
            {
                MessageBox.Show("目标项目目录已存在且不为空。", "目标目录已存在", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            var selectedType = CmbProjectType.SelectedItem as ComboBoxItem;
            if (selectedType == null)
            {
                MessageBox.Show("请选择一个版本。", "版本无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            bool isPro = selectedType.Tag?.ToString() == "Pro";
            // Only a Pro selection lets the checkbox count: a box ticked while Pro was selected is
            // ignored after switching to another edition.
            bool exeChecked = isPro && ChkCreateExe.IsChecked == true;

            // Declared outside the try block so the catch can close a window that was only partly
            // set up.
            LingCodeIDEWindow? mainIdeWindow = null;
            try
            {
                // The project type is passed as this fixed string whatever edition is chosen.
                mainIdeWindow = new LingCodeIDEWindow(name, loc, "WPF Desktop Application");
                mainIdeWindow.SetBuildAvailability(exeChecked);

                // Script mode opens the main window's code right away; block mode skips this call.
                if (RdoScript.IsChecked == true)
                    mainIdeWindow.OpenMainWindowCode();

                string remark = TxtRemark.Text.Trim();
                if (!string.IsNullOrEmpty(remark))
                {
                    // The README is written after the IDE window is built. A failed write falls
                    // into the catch, which closes that window, and this dialog stays open.
                    string notePath = System.IO.Path.Combine(projectPath, "README.md");
                    // The README holds a heading with the project name, a blank line and the
                    // remark. It goes into loc/name, so that folder must exist by this point.
                    File.WriteAllText(notePath, $"# {name}\r\n\r\n{remark}\r\n");
                }
                
                mainIdeWindow.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                // Closes the IDE window if it was constructed, so a failed creation leaves no
                // stray window open.
                mainIdeWindow?.Close();
                MessageBox.Show("项目创建失败：" + ex.Message, "创建失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
