/*
 * Builds a compilable copy of a project folder inside its "GeneratedProject" subfolder. It gathers
 * every file outside build, IDE and generated folders and rejects any ".xaml.chcs" file. It then
 * recreates the output folder from scratch. Each ".chcs" script goes through
 * ChineseCodeTranslator.Translate, each XAML file goes through TranslateXaml, and other files are
 * copied, except plain files shadowed by a script. Last, if the generated Assets folder holds
 * files, a Resource item for them is added to the first top-level .csproj unless it already has
 * one.
 */
using System.IO;
using System.Text;

namespace CYLARA;

/// <summary>
/// 把使用中文脚本的 C# 项目翻译并复制成可编译的 GeneratedProject。
/// </summary>
public static class ProjectTranslationService
{
    public const string GeneratedProjectDirectoryName = "GeneratedProject";

    public static string GenerateTranslatedProject(string sourceProjectFolder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceProjectFolder);

        string sourceRoot = Path.GetFullPath(sourceProjectFolder);
        string generatedRoot = Path.Combine(sourceRoot, GeneratedProjectDirectoryName);
        // A file is dropped if any segment of its relative path equals, ignoring case, bin, obj,
        // 发布, .vs or the generated folder name, so earlier output is never read back in as source.
        string[] sourcePaths = Directory.EnumerateFiles(sourceRoot, "*", SearchOption.AllDirectories)
            .Where(sourcePath =>
            {
                string relativePath = Path.GetRelativePath(sourceRoot, sourcePath);
                string[] parts = relativePath.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
                return !parts.Any(part => part.Equals("bin", StringComparison.OrdinalIgnoreCase) ||
                                          part.Equals("obj", StringComparison.OrdinalIgnoreCase) ||
                                          part.Equals("发布", StringComparison.OrdinalIgnoreCase) ||
                                          part.Equals(GeneratedProjectDirectoryName, StringComparison.OrdinalIgnoreCase)) &&
                       !parts.Any(part => part.Equals(".vs", StringComparison.OrdinalIgnoreCase));
            })
            .ToArray();

        // This check runs before the output folder is deleted, so a rejected project leaves the
        // previous generated output untouched.
        string? invalidXaml = sourcePaths.FirstOrDefault(sourcePath =>
            sourcePath.EndsWith(".xaml.chcs", StringComparison.OrdinalIgnoreCase));
        if (invalidXaml is not null)
        {
            string relative = Path.GetRelativePath(sourceRoot, invalidXaml);
            throw new InvalidOperationException($"XAML 必须使用英文 .xaml 文件，不能使用中文脚本扩展名：{relative}");
        }

        if (Directory.Exists(generatedRoot))
            Directory.Delete(generatedRoot, true);
        Directory.CreateDirectory(generatedRoot);

        foreach (string sourcePath in sourcePaths)
        {
            string relativePath = Path.GetRelativePath(sourceRoot, sourcePath);
            string extension = Path.GetExtension(sourcePath);
            string targetRelativePath;
            // "Form.cs.chcs" becomes "Form.cs" by cutting the suffix. Path.GetExtension also
            // returns ".chcs" here, so this case must come first; the next branch would give
            // "Form.cs.cs".
            if (relativePath.EndsWith(".cs.chcs", StringComparison.OrdinalIgnoreCase))
            {
                targetRelativePath = relativePath[..^".chcs".Length];
            }
            else if (extension.Equals(".chcs", StringComparison.OrdinalIgnoreCase))
            {
                // A short-form script such as "Main.chcs" becomes "Main.cs".
                targetRelativePath = Path.ChangeExtension(relativePath, ".cs");
            }
            else if ((extension.Equals(".xaml", StringComparison.OrdinalIgnoreCase) ||
                      extension.Equals(".cs", StringComparison.OrdinalIgnoreCase)) &&
                     (File.Exists(Path.Combine(sourceRoot, relativePath + ".chcs")) ||
                      extension.Equals(".cs", StringComparison.OrdinalIgnoreCase) &&
                      File.Exists(Path.Combine(sourceRoot, Path.ChangeExtension(relativePath, ".chcs")))))
            {
                // A .cs or .xaml file with a sibling ".chcs" script, or a .cs file beside a
                // short-form "Main.chcs", is skipped so the script's output is not overwritten by
                // the copy.
                continue;
            }
            else
            {
                targetRelativePath = relativePath;
            }
            string targetPath = Path.Combine(generatedRoot, targetRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            // Every ".chcs" file reaching this point has been renamed above. All written text uses
            // UTF-8 without a byte order mark.
            if (relativePath.EndsWith(".chcs", StringComparison.OrdinalIgnoreCase))
            {
                string translated = ChineseCodeTranslator.Translate(File.ReadAllText(sourcePath));
                File.WriteAllText(targetPath, translated, new UTF8Encoding(false));
            }
            else if (extension.Equals(".xaml", StringComparison.OrdinalIgnoreCase))
            {
                string translated = ChineseCodeTranslator.TranslateXaml(File.ReadAllText(sourcePath));
                File.WriteAllText(targetPath, translated, new UTF8Encoding(false));
            }
            else
            {
                // Overwrite is allowed because two sources could map to one target, for example
                // "A.cs.chcs" and "A.chcs".
                File.Copy(sourcePath, targetPath, true);
            }
        }

        string assetsRoot = Path.Combine(generatedRoot, "Assets");
        string? projectFile = Directory.EnumerateFiles(generatedRoot, "*.csproj", SearchOption.TopDirectoryOnly)
            .FirstOrDefault();
        if (Directory.Exists(assetsRoot) &&
            Directory.EnumerateFiles(assetsRoot, "*", SearchOption.AllDirectories).Any() &&
            projectFile is not null)
        {
            string project = File.ReadAllText(projectFile);
            // This is a plain text match. Because the .csproj was just copied from the source,
            // this only tests whether the source project already declares the item, and reruns
            // never add it twice.
            if (!project.Contains("<Resource Include=\"Assets\\**\\*\"", StringComparison.OrdinalIgnoreCase))
            {
                // The last closing tag is used so the new ItemGroup lands inside the root Project
                // element.
                int projectEnd = project.LastIndexOf("</Project>", StringComparison.OrdinalIgnoreCase);
                if (projectEnd < 0)
                    throw new InvalidDataException($"项目文件缺少 </Project> 结束标记：{projectFile}");

                project = project.Insert(
                    projectEnd,
                    Environment.NewLine +
                    "  <ItemGroup>" + Environment.NewLine +
                    "    <Resource Include=\"Assets\\**\\*\" />" + Environment.NewLine +
                    "  </ItemGroup>" + Environment.NewLine);
                File.WriteAllText(projectFile, project, new UTF8Encoding(false));
            }
        }

        // The path is absolute because sourceRoot came from Path.GetFullPath.
        return generatedRoot;
    }
}
