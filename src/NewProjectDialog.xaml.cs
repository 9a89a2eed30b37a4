/*
 * A modal dialog that collects a project name, a save location and a template tag. The Create
 * button checks the inputs in order, and when one fails it warns and keeps the dialog open. The
 * dialog sets DialogResult to true only after every check passes, and the caller then reads the
 * trimmed properties. IsValidProjectName is static and is also used elsewhere to check event
 * handler names.
 */
using Microsoft.CSharp;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYLARA
{
    /// <summary>
    /// 新建项目对话框：输入项目名称、保存位置并选择模板。
    /// </summary>
    public partial class NewProjectDialog : Window
    {
        /// <summary>
        /// One shared provider, used only for identifier validation.
        /// </summary>
        private static readonly CSharpCodeProvider CSharpProvider = new();

        /// <summary>
        /// The save path starts as the process working directory, which the user can change.
        /// </summary>
        public NewProjectDialog()
        {
            InitializeComponent();
            // 默认保存到进程工作目录。
            TxtSavePath.Text = Environment.CurrentDirectory;
        }

        /// <summary>
        /// The name is trimmed, so surrounding spaces neither fail validation nor reach the project
        /// path.
        /// </summary>
        public string ProjectName => TxtProjectName.Text.Trim();

        public string ProjectLocation => TxtSavePath.Text.Trim();

        /// <summary>
        /// CreateNewProject 接受的模板字符串之一。
        /// </summary>
        public string SelectedTemplate => (CmbTemplate.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty;

        /// <summary>
        /// 名称须为有效且非关键字的 C# 标识符（允许中文等 Unicode 字母）。
        /// </summary>
        public static bool IsValidProjectName(string name) =>
            !string.IsNullOrWhiteSpace(name) && CSharpProvider.IsValidIdentifier(name);

        /// <summary>
        /// If the folder picker is cancelled, the current path is kept.
        /// </summary>
        private void BtnBrowsePath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog
            {
                Title = "选择项目保存文件夹"
            };
            if (dialog.ShowDialog() == true)
                TxtSavePath.Text = dialog.FolderName;
        }

        /// <summary>
        /// Checks in order: blank name, invalid identifier, missing location, and a target folder
        /// that is not empty. Each failure focuses the relevant box.
        /// </summary>
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // 与 CreateNewProject 的检查一致，失败时提示并保持对话框打开。
            if (string.IsNullOrWhiteSpace(ProjectName))
            {
                MessageBox.Show(this, "请输入项目名称。", "项目名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            if (!IsValidProjectName(ProjectName))
            {
                MessageBox.Show(this, "项目名称需为有效且非关键字的 C# 标识符。", "项目名称无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            if (!Directory.Exists(ProjectLocation))
            {
                MessageBox.Show(this, "保存路径不存在，请重新选择。", "保存位置无效", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtSavePath.Focus();
                return;
            }

            string projectPath = Path.Combine(ProjectLocation, ProjectName);
            // An existing but empty target folder is accepted.
            if (Directory.Exists(projectPath) && Directory.EnumerateFileSystemEntries(projectPath).Any())
            {
                MessageBox.Show(this, "目标项目目录已存在且不为空。", "目标目录已存在", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtProjectName.Focus();
                return;
            }

            // Setting DialogResult closes the modal dialog and returns true to the caller.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
