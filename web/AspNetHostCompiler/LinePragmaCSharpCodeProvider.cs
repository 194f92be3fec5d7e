// Part of the web host standing in for IIS (web/serve): Mono's TemplateControl.ParseControl generates "#line 0 """,
// which mcs rejects (CS1576); such lines are compiled as "#line hidden". Named in a web.config's <compilers>.
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Text.RegularExpressions;

namespace AspNetHostCompiler
{
	public class LinePragmaCSharpCodeProvider : Microsoft.CSharp.CSharpCodeProvider
	{
		static readonly Regex EmptyPragma = new Regex("^[ \\t]*#line 0 \"\"[ \\t]*\\r?$", RegexOptions.Multiline);

		public override CompilerResults CompileAssemblyFromDom(CompilerParameters options, params CodeCompileUnit[] compilationUnits)
		{
			string[] sources = new string[compilationUnits.Length];
			for (int i = 0; i < sources.Length; i++)
			{
				foreach (string reference in compilationUnits[i].ReferencedAssemblies)
					if (!options.ReferencedAssemblies.Contains(reference))
						options.ReferencedAssemblies.Add(reference);
				using (StringWriter writer = new StringWriter())
				{
					GenerateCodeFromCompileUnit(compilationUnits[i], writer, new CodeGeneratorOptions());
					sources[i] = EmptyPragma.Replace(writer.ToString(), "#line hidden");
				}
			}
			return CompileAssemblyFromSource(options, sources);
		}
	}
}
