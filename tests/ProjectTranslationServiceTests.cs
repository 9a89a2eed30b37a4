/*
 * Tests for ProjectTranslationService.GenerateTranslatedProject. It copies a project folder into
 * its GeneratedProject subfolder, turning .chcs files into translated .cs files, translating .xaml
 * and copying other files as they are. It leaves out build folders, adds an Assets resource item
 * to the .csproj, and rejects bad input. Each test works in a fresh temporary folder that is
 * deleted afterwards. The template test builds and runs the output with the dotnet CLI.
 */
using System.Diagnostics;
using Xunit;

namespace CYLARA.Tests;

public sealed class ProjectTranslationServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own empty folder.
    /// </summary>
    private readonly string _project = Directory.CreateTempSubdirectory("lingcode-").FullName;

    /// <summary>
    /// The recursive delete also removes the GeneratedProject output.
    /// </summary>
    public void Dispose() => Directory.Delete(_project, true);

    /// <summary>Lays the project out as CreateConsoleProject writes it.</summary>
    private void CreateConsoleProject(string name)
    {
        // Environment.NewLine is used so the text compared later against Program.cs matches on any
        // operating system.
        File.WriteAllText(Path.Combine(_project, "Program.chcs"),
            $"使用 系统;{Environment.NewLine}{Environment.NewLine}打印(\"Hello from LingCode!\");");
        File.WriteAllText(Path.Combine(_project, $"{name}.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\">\r\n\r\n<PropertyGroup>\r\n<OutputType>Exe</OutputType>\r\n<TargetFramework>net10.0</TargetFramework>\r\n<ImplicitUsings>enable</ImplicitUsings>\r\n<Nullable>enable</Nullable>\r\n</PropertyGroup>\r\n\r\n</Project>");
    }

    private static string Run(string workingDirectory, string arguments)
    {
        // Both streams are redirected so the build and run output can be returned and shown when
        // the assertion fails.
        var start = new ProcessStartInfo("dotnet", arguments)
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";
        start.Environment["DOTNET_NOLOGO"] = "1";
        using var process = Process.Start(start)!;
        // Standard error is read in the background while standard output is read to the end. If
        // one pipe is never read, its buffer can fill and stop the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A nonzero exit code fails the test, and the message carries the captured standard output
        // and standard error.
        Assert.True(process.ExitCode == 0, output + error.Result);
        return output;
    }

    [Fact]
    public void GenerateTranslatedProject_makes_a_console_template_that_builds_and_runs()
    {
        CreateConsoleProject("HelloLingCode");

        string generated = ProjectTranslationService.GenerateTranslatedProject(_project);

        Assert.Equal(Path.Combine(_project, "GeneratedProject"), generated);
        Assert.Equal($"using System;{Environment.NewLine}{Environment.NewLine}Console.WriteLine(\"Hello from LingCode!\");",
            File.ReadAllText(Path.Combine(generated, "Program.cs")));
        Run(generated, "build HelloLingCode.csproj -c Debug --nologo");
        // The DLL path comes from the net10.0 TargetFramework and the project name written by
        // CreateConsoleProject.
        string output = Run(generated, "bin/Debug/net10.0/HelloLingCode.dll");
        Assert.Equal("Hello from LingCode!", output.Trim());
    }

    [Fact]
    public void GenerateTranslatedProject_names_scripts_translates_xaml_and_leaves_out_build_folders()
    {
        Directory.CreateDirectory(Path.Combine(_project, "Views"));
        Directory.CreateDirectory(Path.Combine(_project, "bin"));
        Directory.CreateDirectory(Path.Combine(_project, "发布"));
        File.WriteAllText(Path.Combine(_project, "Views", "MainWindow.xaml.cs.chcs"), "公共 部分类 主窗口 : 窗口 { }");
        File.WriteAllText(Path.Combine(_project, "Views", "MainWindow.xaml.cs"), "stale copy");
        File.WriteAllText(Path.Combine(_project, "Views", "MainWindow.xaml"), "<窗口 标题=\"演示\" />");
        File.WriteAllText(Path.Combine(_project, "bin", "old.dll"), "x");
        File.WriteAllText(Path.Combine(_project, "发布", "app.exe"), "x");
        // Files that are neither .chcs nor .xaml are copied unchanged, even when their content is
        // a translatable word.
        File.WriteAllText(Path.Combine(_project, "readme.txt"), "打印");

        string generated = ProjectTranslationService.GenerateTranslatedProject(_project);

        Assert.Equal("public partial class MainWindow : Window { }", File.ReadAllText(Path.Combine(generated, "Views", "MainWindow.xaml.cs")));
        Assert.Equal("<Window Title=\"演示\" />", File.ReadAllText(Path.Combine(generated, "Views", "MainWindow.xaml")));
        Assert.Equal("打印", File.ReadAllText(Path.Combine(generated, "readme.txt")));
        // The bin and 发布 folders are left out, and GeneratedProject is not copied into itself.
        Assert.False(Directory.Exists(Path.Combine(generated, "bin")));
        Assert.False(Directory.Exists(Path.Combine(generated, "发布")));
        Assert.False(Directory.Exists(Path.Combine(generated, "GeneratedProject")));
    }

    [Fact]
    public void GenerateTranslatedProject_refuses_a_xaml_chcs_file_and_keeps_the_earlier_output()
    {
        CreateConsoleProject("Demo");
        string generated = ProjectTranslationService.GenerateTranslatedProject(_project);
        // A .xaml.chcs file makes the second run throw.
        File.WriteAllText(Path.Combine(_project, "Main.xaml.chcs"), "<窗口 />");

        var error = Assert.Throws<InvalidOperationException>(() => ProjectTranslationService.GenerateTranslatedProject(_project));

        Assert.Contains("Main.xaml.chcs", error.Message);
        // The Program.cs from the first run is still there after the failed run.
        Assert.True(File.Exists(Path.Combine(generated, "Program.cs")));
    }

    [Fact]
    public void GenerateTranslatedProject_adds_the_assets_resource_item_once()
    {
        CreateConsoleProject("Demo");
        Directory.CreateDirectory(Path.Combine(_project, "Assets"));
        File.WriteAllText(Path.Combine(_project, "Assets", "app.ico"), "icon");

        string generated = ProjectTranslationService.GenerateTranslatedProject(_project);
        string project = File.ReadAllText(Path.Combine(generated, "Demo.csproj"));
        // The project already holding the item (as after saving the generated file back) gets no second one.
        File.WriteAllText(Path.Combine(_project, "Demo.csproj"), project);
        ProjectTranslationService.GenerateTranslatedProject(_project);

        Assert.Single(System.Text.RegularExpressions.Regex.Matches(project, "<Resource Include=\"Assets\\\\\\*\\*\\\\\\*\" />"));
        Assert.True(project.IndexOf("<Resource", StringComparison.Ordinal) < project.LastIndexOf("</Project>", StringComparison.Ordinal));
        Assert.Equal(project, File.ReadAllText(Path.Combine(generated, "Demo.csproj")));
    }

    [Fact]
    public void GenerateTranslatedProject_rejects_a_project_file_without_its_end_tag()
    {
        // The project file has no </Project>, and an Assets folder is present, so a resource item
        // has to be added. The run throws InvalidDataException.
        File.WriteAllText(Path.Combine(_project, "Demo.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\">");
        Directory.CreateDirectory(Path.Combine(_project, "Assets"));
        File.WriteAllText(Path.Combine(_project, "Assets", "a.png"), "png");

        Assert.Throws<InvalidDataException>(() => ProjectTranslationService.GenerateTranslatedProject(_project));
    }
}
