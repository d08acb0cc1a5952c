/*
 * Compiles C# source text into an in-memory assembly and creates and invokes its types through
 * reflection. Before compiling, the constructor drops comment lines, hoists using directives to
 * the top, and puts the code under a namespace starting with "NS" plus the given id. The compile
 * references every loaded .dll assembly plus Callevio.Cache.Extension.dll from the current
 * directory. Type names passed later are prefixed with the resulting Namespace.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Callevio.Cache.Server
{
    public class Compiler
    {
		/// <summary>
		/// Each Compiler instance has its own parameters, so the references added by CopyReference
		/// do not pile up across instances.
		/// </summary>
		private CompilerParameters _parameters = new CompilerParameters
        {
            GenerateInMemory = true,
            GenerateExecutable = false,
            IncludeDebugInformation = false,
            TreatWarningsAsErrors = false,
            CompilerOptions = "/optimize"
        };

        /// <summary>
        /// Matches "using X.Y;" and alias forms such as "using A = B.C;".
        /// </summary>
        private static readonly Regex UsingDirective = new Regex(@"\busing\s+[\w.]+(\s*=\s*[\w.]+)?\s*;");

        private CodeDomProvider _provider = CodeDomProvider.CreateProvider("CSharp",
            new Dictionary<string, string> { { "CompilerVersion", "v4.0" } });  
		
		public Assembly Assembly
        {
            get;
            private set;
        }

        public string Namespace
        {
            get;
            private set;
        }

        public Compiler(string id, string code)
        {
            string str = ClearCode(code);
            str = ProcessCode(id, str);
            CopyReference();
            CompilerResults results = _provider.CompileAssemblyFromSource(_parameters, new string[] { str });
            if (results.Errors.HasErrors)
            {
                // Any compile error becomes a plain Exception with no detail, and Assembly stays
                // unset.
                throw new Exception("compile error");
            }

            Assembly = results.CompiledAssembly;
        }

        public object GetInstance(string typeName)
        {
            return Assembly.CreateInstance(FormatTypeName(typeName));
        }

        /// <summary>
        /// Creates a new instance on every call. Type lookup ignores case and throws if the type is
        /// not found.
        /// </summary>
        public T InvokeMethod<T>(string typeName, string methodName, params object[] args)
        {
            string s = FormatTypeName(typeName);
            Type type = Assembly.GetType(s, true, true);
            return (T)type.InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, 
                null, Assembly.CreateInstance(s), args);
        }

        /// <summary>
        /// Calls a public instance method on an object that already exists, such as one made by
        /// GetInstance.
        /// </summary>
        public T InvokeMethod<T>(object obj, string methodName, params object[] args)
        {
            return (T)obj.GetType().InvokeMember(methodName,
                BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, obj, args);
        }

        private void CopyReference()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                // Only assemblies loaded from a file ending in "dll" are referenced; dynamic
                // assemblies with no location are skipped.
                if (!string.IsNullOrEmpty(assembly.Location) &&
                    assembly.Location.ToLower().EndsWith("dll"))
                {
                    _parameters.ReferencedAssemblies.Add(assembly.Location);
                }
            }

            _parameters.ReferencedAssemblies.Add(
                Path.Combine(Environment.CurrentDirectory, "Callevio.Cache.Extension.dll"));
        }

        private string ClearCode(string code)
        {
            // Blank lines are dropped together with the lines starting with "//". Only
            // Environment.NewLine separates lines, so text with other line endings stays as one
            // line.
            string[] lines = code.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder();
            foreach (string line in lines)
            {
                if (!line.TrimStart().StartsWith("//"))
                {
                    builder.AppendLine(line);
                }
            }

            return builder.ToString();
        }

        private string ProcessCode(string id, string code)
        {
            List<string> usings = new List<string>();
            StringBuilder builder = new StringBuilder();
            string source = code;
            Match directive;
            // Each pass copies the text before a using directive to the builder and keeps the
            // directive, up to its first ';', once in usings. The rest of the text after the ';'
            // goes on to the next pass.
            while (source != null && (directive = UsingDirective.Match(source)).Success)
            {
                int index = directive.Index;
                builder.Append(source.Substring(0, index));
                source = source.Substring(index);
                index = source.IndexOf(";");
                string us = source.Substring(0, index + 1);
                if (!usings.Contains(us))
                {
                    usings.Add(us);
                }

                if (source.Length > index + 1)
                {
                    source = source.Substring(index + 1);
                }
                else
                {
                    source = null;
                }
            }

            if (!string.IsNullOrWhiteSpace(source))
            {
                builder.Append(source);
            }

            // With "namespace Foo {", Namespace becomes "NSx.Foo" for id "x", and every occurrence
            // of "Foo" in the code is replaced. Without a namespace, the code is wrapped as
            // "namespace NSx {...}".
            if (builder.ToString().Contains("namespace"))
            {
                source = code.Substring(code.IndexOf("namespace") + 9);
                source = source.Substring(0, source.IndexOf("{")).Trim();
                Namespace = "NS" + id + "." + source;
                builder.Replace(source, Namespace);
            }
            else
            {
                builder.Insert(0, "namespace NS" + id + " {");
                builder.Append("}");
                Namespace = "NS" + id;
            }

            // Each using is inserted at the front, so they end up in reverse order above the
            // namespace, which C# accepts.
            foreach (string us in usings)
            {
                builder.Insert(0, us);
            }

            return builder.ToString();
        }

        /// <summary>
        /// With Namespace "NSx", "MyFilter" becomes "NSx.MyFilter", and "NSx.MyFilter" is left as
        /// it is.
        /// </summary>
        private string FormatTypeName(string typeName)
        {
            if (!string.IsNullOrWhiteSpace(Namespace) && !typeName.StartsWith(Namespace))
            {
                return Namespace + "." + typeName;
            }
            else
            {
                return typeName;
            }
        }
    }
}
