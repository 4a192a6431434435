// Stand-in for Xamarin.Forms' XAML build task: for each .xaml, the partial class with one field per
// x:Name (typed by its element) and InitializeComponent(), which loads the embedded .xaml at run time.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace Xamarin.Forms.Generator
{
    /// <summary>
    /// Generates each XAML page's partial class; element types are taken from the local name in the
    /// Xamarin.Forms namespace, ignoring the element's XML namespace.
    /// </summary>
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider.Where(file => file.Path.EndsWith(".xaml"));
            context.RegisterSourceOutput(pages, (output, file) =>
            {
                var root = XDocument.Parse(file.GetText()!.ToString()).Root!;
                var fullName = root.Attribute(XName.Get("Class", XamlNamespace))!.Value;
                var dot = fullName.LastIndexOf('.');
                var named = root.Descendants().Select(e => (type: "global::Xamarin.Forms." + e.Name.LocalName, name: e.Attribute(XName.Get("Name", XamlNamespace))?.Value))
                    .Where(e => e.name != null).ToList();
                var code = new StringBuilder();
                code.AppendLine("namespace " + fullName.Substring(0, dot) + " {");
                code.AppendLine("partial class " + fullName.Substring(dot + 1) + " {");
                foreach (var (type, name) in named)
                    code.AppendLine("private " + type + " " + name + ";");
                code.AppendLine("private void InitializeComponent() {");
                code.AppendLine("global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + fullName.Substring(dot + 1) + "));");
                foreach (var (type, name) in named)
                    code.AppendLine(name + " = FindByName<" + type + ">(\"" + name + "\");");
                code.AppendLine("}}}");
                output.AddSource(fullName + ".xaml.g.cs", code.ToString());
            });
        }
    }
}
