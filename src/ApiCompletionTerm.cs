/*
 * Builds a one-time index of public types and extension methods, on a background task, from the
 * loaded assemblies plus several WPF and core library assemblies, then answers editor completion
 * queries against it. Member completions find the receiver's type in the source text, checking a
 * control mapping, a this/base class base, an explicit declaration, an inferred new-type
 * declaration and finally the receiver itself as a type name. They then list prefix-filtered
 * properties, events, fields, methods and applicable extension methods. Type and namespace
 * completions filter the indexed types by prefix, by imported namespaces or by the directive being
 * typed. Every query returns empty until the index task has completed successfully.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace CYLARA;

/// <summary>
/// One suggestion: Name is the visible text, Description carries the signature or full name, and
/// Category is the label string used to group and order results.
/// </summary>
internal sealed record ApiCompletionTerm(string Name, string Description, string Category);

/// <summary>
/// Reflection-based completion source for the WPF/.NET API set, linked to the local code translator.
/// </summary>
internal static class WpfApiCompletionProvider
{
    /// <summary>
    /// Lazy makes the index build once, on first access to Index.Value, and Task.Run keeps the
    /// reflection scan off the calling thread.
    /// </summary>
    private static readonly Lazy<Task<ApiIndex>> Index = new(() => Task.Run(BuildIndex));
    /// <summary>
    /// Multiline mode anchors at each line start, so every directive in the source is captured,
    /// with its dotted namespace in the namespace group.
    /// </summary>
    private static readonly Regex UsingDirective = new(@"(?m)^\s*(?:使用|引用|using)\s+(?<namespace>[\p{L}_][\p{L}\p{Nd}_.]*)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// The lookbehind stops matches from starting mid-identifier; for example "List&lt;int&gt;
    /// items = ..." yields type "List&lt;int&gt;" and name "items", and an optional array suffix
    /// such as "[]" stays part of the type.
    /// </summary>
    private static readonly Regex VariableDeclaration = new(@"(?<![\p{L}\p{Nd}_])(?<type>[\p{L}_][\p{L}\p{Nd}_.]*(?:\s*<[^;=()]+>)?(?:\s*\[\])?)\s+(?<name>[\p{L}_][\p{L}\p{Nd}_]*)\s*(?:=|;|,)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// For example "var w = new Window(...)" yields name "w" and type "Window"; only a direct new
    /// expression gives a type.
    /// </summary>
    private static readonly Regex InferredVariableDeclaration = new(@"(?<![\p{L}\p{Nd}_])(?:var|变量)\s+(?<name>[\p{L}_][\p{L}\p{Nd}_]*)\s*=\s*(?:新建|new)\s+(?<type>[\p{L}_][\p{L}\p{Nd}_.]*)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Captures only the first type after the colon, so "class Main : Window, IFoo" yields
    /// "Window".
    /// </summary>
    private static readonly Regex ClassBaseDeclaration = new(@"\bclass\s+[\p{L}_][\p{L}\p{Nd}_]*\s*:\s*(?<type>[\p{L}_][\p{L}\p{Nd}_.]*)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Callers can await this to warm the index early; queries made before it finishes return empty
    /// rather than block.
    /// </summary>
    public static Task InitializeAsync() => Index.Value;

    public static IReadOnlyList<ApiCompletionTerm> GetMemberCompletions(string source, string receiver, string prefix)
    {
        // Checking IsCompletedSuccessfully means Result never blocks here, and a faulted index
        // leaves every query empty.
        if (!Index.Value.IsCompletedSuccessfully || string.IsNullOrWhiteSpace(receiver)) return Array.Empty<ApiCompletionTerm>();
        var index = Index.Value.Result;

        var type = ResolveReceiverType(index, source, receiver);
        if (type is null) return Array.Empty<ApiCompletionTerm>();

        // Keys combine category and visible name, so overloads collapse into the first one seen.
        var terms = new Dictionary<string, ApiCompletionTerm>(StringComparer.Ordinal);
        // FlattenHierarchy adds public static members declared on base types, which reflection
        // otherwise omits.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

        foreach (var property in type.GetProperties(flags))
            AddMember(terms, property.Name, "运行时属性", $"{property.PropertyType.Name} · {type.Name}.{property.Name}", prefix);
        foreach (var @event in type.GetEvents(flags))
            AddMember(terms, @event.Name, "运行时事件", $"{@event.EventHandlerType?.Name ?? "事件"} · {type.Name}.{@event.Name}", prefix);
        foreach (var field in type.GetFields(flags))
            AddMember(terms, field.Name, "运行时字段", $"{field.FieldType.Name} · {type.Name}.{field.Name}", prefix);
        foreach (var method in type.GetMethods(flags))
        {
            // Skips accessors, operators and event methods (special names), and methods still
            // carrying open type parameters from their declaring type.
            if (method.IsSpecialName || (method.ContainsGenericParameters && !method.IsGenericMethodDefinition)) continue;
            string parameters = string.Join(", ", method.GetParameters().Select(parameter => parameter.ParameterType.Name + " " + parameter.Name));
            AddMember(terms, method.Name, "运行时方法", $"{method.ReturnType.Name} {type.Name}.{method.Name}({parameters})", prefix);
        }
        foreach (var extension in index.ExtensionMethods)
        {
            // The first parameter is the extended (this) parameter, so a method with none is
            // skipped.
            var parameters = extension.GetParameters();
            // An extension applies when its first (this) parameter accepts the receiver type, so
            // extensions on an interface or base type such as IEnumerable<T> show up for derived
            // types too. An open generic one such as IEnumerable<TSource> accepts a receiver that
            // is or implements a constructed form of the same generic type.
            if (parameters.Length == 0 || !(parameters[0].ParameterType.IsAssignableFrom(type) ||
                parameters[0].ParameterType is { IsGenericType: true, ContainsGenericParameters: true } thisType &&
                type.GetInterfaces().Prepend(type).Any(candidate => candidate.IsGenericType && candidate.GetGenericTypeDefinition() == thisType.GetGenericTypeDefinition()))) continue;

            string name = extension.Name;
            // Skip(1) drops the this parameter so the shown signature matches call syntax.
            string args = string.Join(", ", parameters.Skip(1).Select(parameter => parameter.ParameterType.Name + " " + parameter.Name));
            AddMember(terms, name, "扩展方法", $"{extension.ReturnType.Name} {name}({args}) · {extension.DeclaringType?.FullName}", prefix);
        }

        // Results are ranked by a fixed category order, then by name, and capped at 250.
        return terms.Values
            .OrderBy(term => term.Category switch {
                "运行时属性" => 0,
                "运行时事件" => 1,
                "运行时字段" => 2,
                "运行时方法" => 3,
                "扩展方法" => 4,
                _ => 5
            })
            .ThenBy(term => term.Name, StringComparer.Ordinal)
            .Take(250)
            .ToArray();
    }

    public static IReadOnlyList<ApiCompletionTerm> GetTypeCompletions(string source, string prefix)
    {
        // Fewer than two typed characters returns nothing, keeping the type list from covering the
        // whole index.
        if (!Index.Value.IsCompletedSuccessfully || prefix.Length < 2) return Array.Empty<ApiCompletionTerm>();
        var index = Index.Value.Result;
        var importedNamespaces = GetImportedNamespaces(source);
        // A dot in the prefix switches to full-name matching and ignores the imports.
        bool fullyQualified = prefix.Contains('.', StringComparison.Ordinal);

        var matches = index.Types.Where(type =>
        {
            // Nested types and generic definitions with more than four type parameters are never
            // offered.
            if (type.IsNested || (type.IsGenericTypeDefinition && type.GetGenericArguments().Length > 4)) return false;
            string fullName = type.FullName ?? type.Name;
            // Without any import directives, a type qualifies when its namespace begins with
            // "System", which already covers System.Windows.
            return fullyQualified
                ? fullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                : type.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                    (importedNamespaces.Length > 0
                        ? importedNamespaces.Any(name => string.Equals(type.Namespace, name, StringComparison.Ordinal))
                        : type.Namespace?.StartsWith("System.Windows", StringComparison.Ordinal) == true ||
                            type.Namespace?.StartsWith("System", StringComparison.Ordinal) == true);
        });

        // The kind suffix is chosen in order: interface, enum, value type, and otherwise class.
        return matches
            .OrderBy(type => type.Name, StringComparer.Ordinal)
            .ThenBy(type => type.Namespace, StringComparer.Ordinal)
            .Take(120)
            .Select(type => new ApiCompletionTerm(type.Name,
                "运行时类型：" + type.FullName + (type.IsInterface ? " · 接口" : type.IsEnum ? " · 枚举" : type.IsValueType ? " · 结构/值类型" : " · 类"), "运行时类型"))
            .ToArray();
    }

    /// <summary>
    /// Determines whether the token stands on the right-hand side of an import/reference directive.
    /// Ordinary calls such as ``输出(路径.读文本...)`` stay outside this context.
    /// </summary>
    public static bool IsNamespaceDirectiveContext(string source, int tokenStart)
    {
        // tokenStart may equal source.Length, which is the caret at the end of the text.
        if (tokenStart < 0 || tokenStart > source.Length) return false;
        string line = source[..tokenStart];
        // When there is no newline, LastIndexOf returns -1 and the slice keeps the whole prefix.
        int lineStart = line.LastIndexOf('\n');
        line = line[(lineStart + 1)..];
        // Any text may follow the keyword and its whitespace, so this is looser than the directive
        // match used for namespace completions.
        return Regex.IsMatch(line, @"^\s*(?:使用|引用|using)\s+.*$", RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Expands the completed namespace by one dot-separated segment per accepted completion.
    /// Candidates come from the namespaces of the reflected types.
    /// </summary>
    public static IReadOnlyList<ApiCompletionTerm> GetNamespaceCompletions(string source, int tokenStart, string prefix)
    {
        if (!Index.Value.IsCompletedSuccessfully || tokenStart < 0 || tokenStart > source.Length)
            return Array.Empty<ApiCompletionTerm>();
        var index = Index.Value.Result;
        string line = source[..tokenStart];
        int lineStart = line.LastIndexOf('\n');
        line = line[(lineStart + 1)..];

        // The namespace group is optional, so "using " alone still matches and yields an empty
        // prefix.
        var directive = Regex.Match(line, @"^\s*(?:使用|引用|using)\s+(?<namespace>[\p{L}_][\p{L}\p{Nd}_.]*)?$",
            RegexOptions.CultureInvariant);
        if (!directive.Success) return Array.Empty<ApiCompletionTerm>();

        string namespacePrefix = ChineseCodeTranslator.Translate(directive.Groups["namespace"].Value);
        // Trims back to the last dot, so only completed segments remain: "System.Win" becomes
        // "System.", "System" becomes empty, and "System." stays as it is.
        if (namespacePrefix.Length > 0 && !namespacePrefix.EndsWith(".", StringComparison.Ordinal))
        {
            int split = namespacePrefix.LastIndexOf('.');
            namespacePrefix = split < 0 ? string.Empty : namespacePrefix[..(split + 1)];
        }

        // A set, because many types share each namespace segment.
        var terms = new HashSet<string>(StringComparer.Ordinal);
        foreach (var type in index.Types)
        {
            string? typeNamespace = type.Namespace;
            // Types in the global namespace have no segment to offer and are skipped.
            if (string.IsNullOrEmpty(typeNamespace) || !typeNamespace.StartsWith(namespacePrefix, StringComparison.Ordinal)) continue;
            // For example prefix "System." and namespace "System.Windows.Media" give remainder
            // "Windows.Media" and segment "Windows".
            string remainder = typeNamespace[namespacePrefix.Length..];
            int dot = remainder.IndexOf('.');
            string segment = dot < 0 ? remainder : remainder[..dot];
            string translatedSegment = ChineseCodeTranslator.TranslateNamespaceSegmentToChinese(segment);
            // The English segment matches case-insensitively, the translated segment ordinally.
            if (segment.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
                translatedSegment.StartsWith(prefix, StringComparison.Ordinal))
                terms.Add(segment);
        }

        // Sorted by English segment and capped at 100; the shown name is translated, and the
        // description carries both translated and English full names.
        return terms.OrderBy(name => name, StringComparer.Ordinal).Take(100)
            .Select(name =>
            {
                string displayName = ChineseCodeTranslator.TranslateNamespaceSegmentToChinese(name);
                string fullName = namespacePrefix + name;
                string translatedFullName = ChineseCodeTranslator.TranslateNamespace(fullName);
                return new ApiCompletionTerm(displayName,
                    "命名空间：" + translatedFullName + "\n" + fullName, "命名空间");
            }).ToArray();
    }

    private static Type? ResolveReceiverType(ApiIndex index, string source, string receiver)
    {
        string normalized = ChineseCodeTranslator.Translate(receiver);
        // A known control identifier takes precedence over every other source of type information.
        string? typeName = ChineseCodeTranslator.GetControlTypeForIdentifier(receiver);

        if (typeName is null && normalized is "this" or "base")
        {
            string translatedSource = ChineseCodeTranslator.Translate(source);
            var classMatch = ClassBaseDeclaration.Match(translatedSource);
            if (classMatch.Success) typeName = classMatch.Groups["type"].Value;
        }

        if (typeName is null)
        {
            // The first declaration in source order wins, compared against the untranslated
            // receiver.
            foreach (Match match in VariableDeclaration.Matches(source))
            {
                if (match.Groups["name"].Value == receiver)
                {
                    typeName = ChineseCodeTranslator.Translate(match.Groups["type"].Value.Trim());
                    break;
                }
            }
            // A 变量/var declaration names no type, so the inferred new-type branch below resolves it.
            if (typeName == "var") typeName = null;
        }

        if (typeName is null)
        {
            // The last matching inferred declaration wins.
            var inferred = InferredVariableDeclaration.Matches(source).Cast<Match>()
                .LastOrDefault(match => match.Groups["name"].Value == receiver);
            if (inferred?.Success == true) typeName = ChineseCodeTranslator.Translate(inferred.Groups["type"].Value);
        }

        // Falls back to the receiver as a type name, so "Math" lists Math's static and instance
        // members.
        typeName ??= normalized;

        var imports = GetImportedNamespaces(source);
        // Matches on simple or full name; when several share a simple name, types in imported
        // namespaces come first, then by namespace.
        var matches = index.Types.Where(type => string.Equals(type.Name, typeName, StringComparison.Ordinal) ||
            string.Equals(type.FullName, typeName, StringComparison.Ordinal));
        return matches.OrderByDescending(type => type.Namespace != null && imports.Contains(type.Namespace, StringComparer.Ordinal))
            .ThenBy(type => type.Namespace, StringComparer.Ordinal)
            .FirstOrDefault();
    }

    /// <summary>
    /// The keyword does not matter; every namespace name is translated, and duplicates are removed
    /// ordinally.
    /// </summary>
    private static string[] GetImportedNamespaces(string source)
        => UsingDirective.Matches(source)
            .Select(match => ChineseCodeTranslator.Translate(match.Groups["namespace"].Value))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

    private static void AddMember(IDictionary<string, ApiCompletionTerm> terms, string apiName, string category,
        string description, string prefix)
    {
        // The prefix may match either the mapped name or the English API name.
        string visible = ChineseCodeTranslator.GetChineseApiMemberName(apiName) ?? apiName;
        if (visible.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
            apiName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            terms.TryAdd(category + ":" + visible,
                new ApiCompletionTerm(visible, description + " · 英文 API：" + apiName, category));
    }

    private sealed record ApiIndex(IReadOnlyList<Type> Types, IReadOnlyList<MethodInfo> ExtensionMethods);

    private static ApiIndex BuildIndex()
    {
        // The explicit assemblies make sure the WPF and core types are indexed even if they are
        // not yet loaded in the domain; Distinct removes repeats.
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().Concat(new[]
        {
            typeof(System.Windows.Window).Assembly,
            typeof(System.Windows.Media.Brush).Assembly,
            typeof(System.Windows.DependencyObject).Assembly,
            typeof(System.Windows.Markup.XamlReader).Assembly,
            typeof(string).Assembly,
            typeof(Enumerable).Assembly,
            typeof(File).Assembly,
            typeof(Task).Assembly
        }).Distinct().ToArray();

        var types = new List<Type>();
        foreach (var assembly in assemblies)
        {
            // Dynamic assemblies are skipped because GetExportedTypes throws for them.
            if (assembly.IsDynamic) continue;
            try
            {
                types.AddRange(assembly.GetExportedTypes().Where(type => type.IsPublic || type.IsNestedPublic));
            }
            catch (ReflectionTypeLoadException exception)
            {
                // On a partial load failure, the types that did load are kept and null entries are
                // filtered out.
                types.AddRange(exception.Types.OfType<Type>().Where(type => type.IsPublic || type.IsNestedPublic));
            }
        }

        var indexedTypes = types.Distinct().ToArray();
        // Abstract plus sealed identifies static classes, which are where extension methods marked
        // with ExtensionAttribute are declared.
        var extensions = indexedTypes.Where(type => type.IsAbstract && type.IsSealed)
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(method => method.IsDefined(typeof(ExtensionAttribute), inherit: false))
            .ToArray();

        return new ApiIndex(indexedTypes, extensions);
    }
}
