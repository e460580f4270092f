// Stand-in for Unity's UNet weaver, as a source generator. It routes every call of a [Command] or [ClientRpc]
// method in the game's code through UnityEngine.Networking.NetworkWeaver (C# interceptors), except inside the
// receive path (InvokeRpc…/InvokeCmd… methods), and adds the weaver-named members the game calls as C# 14
// extension members: CallCmdX and CallRpcX (where the class lacks them) and Network<field> for each [SyncVar].
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Weaver
{
    [Generator]
    public sealed class UNetWeaver : IIncrementalGenerator
    {
        const string Runtime = "global::UnityEngine.Networking.NetworkWeaver";
        static readonly SymbolDisplayFormat Full = SymbolDisplayFormat.FullyQualifiedFormat;

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            context.RegisterSourceOutput(context.CompilationProvider, (spc, compilation) =>
            {
                INamedTypeSymbol cmd = compilation.GetTypeByMetadataName("UnityEngine.Networking.CommandAttribute");
                INamedTypeSymbol rpc = compilation.GetTypeByMetadataName("UnityEngine.Networking.ClientRpcAttribute");
                INamedTypeSymbol sync = compilation.GetTypeByMetadataName("UnityEngine.Networking.SyncVarAttribute");
                if (cmd == null || rpc == null || sync == null)
                    return;
                Weave w = new Weave { cmd = cmd, rpc = rpc, sync = sync };
                spc.AddSource("UNetInterceptors.g.cs", w.Interceptors(compilation));
                spc.AddSource("UNetMembers.g.cs", w.Members(compilation));
            });
        }

        sealed class Weave
        {
            internal INamedTypeSymbol cmd, rpc, sync;

            static bool Has(ISymbol s, INamedTypeSymbol attribute)
            {
                return s.GetAttributes().Any(a => SymbolEqualityComparer.Default.Equals(a.AttributeClass, attribute));
            }

            // "Command" or "ClientRpc": the NetworkWeaver method that routes calls of m; null for other methods.
            string Kind(IMethodSymbol m)
            {
                return m.IsStatic ? null : Has(m, cmd) ? "Command" : Has(m, rpc) ? "ClientRpc" : null;
            }

            static bool Accessible(INamedTypeSymbol t)
            {
                for (; t != null; t = t.ContainingType)
                    if (t.DeclaredAccessibility != Accessibility.Public && t.DeclaredAccessibility != Accessibility.Internal)
                        return false;
                return true;
            }

            static string Params(IMethodSymbol m)
            {
                return string.Join(", ", m.Parameters.Select(p => p.Type.ToDisplayString(Full) + " @" + p.Name));
            }

            static string Route(string kind, INamedTypeSymbol type, IMethodSymbol m)
            {
                return Runtime + "." + kind + "(__self, typeof(" + type.ToDisplayString(Full) + "), \"" + m.Name + "\", new object[] { "
                    + string.Join(", ", m.Parameters.Select(p => "@" + p.Name)) + " });";
            }

            internal string Interceptors(Compilation compilation)
            {
                // One interceptor per method, with the locations of all its calls.
                Dictionary<string, List<string>> calls = new Dictionary<string, List<string>>();
                foreach (SyntaxTree tree in compilation.SyntaxTrees)
                {
                    SemanticModel model = compilation.GetSemanticModel(tree);
                    foreach (InvocationExpressionSyntax inv in tree.GetRoot().DescendantNodes().OfType<InvocationExpressionSyntax>())
                    {
                        string name = inv.Expression is MemberAccessExpressionSyntax ma ? ma.Name.Identifier.Text
                            : inv.Expression is IdentifierNameSyntax id ? id.Identifier.Text : "";
                        if (!name.StartsWith("Cmd") && !name.StartsWith("Rpc"))
                            continue;
                        if (!(model.GetSymbolInfo(inv).Symbol is IMethodSymbol m) || Kind(m) == null || !Accessible(m.ContainingType))
                            continue;
                        string caller = inv.Ancestors().OfType<MethodDeclarationSyntax>().FirstOrDefault()?.Identifier.Text ?? "";
                        if (caller.StartsWith("InvokeRpc") || caller.StartsWith("InvokeCmd"))
                            continue;
                        var location = model.GetInterceptableLocation(inv);
                        if (location == null)
                            continue;
                        string target = "(this " + m.ContainingType.ToDisplayString(Full) + " __self" + (m.Parameters.Length > 0 ? ", " : "") + Params(m) + ") => "
                            + Route(Kind(m), m.ContainingType, m);
                        if (!calls.TryGetValue(target, out List<string> at))
                            calls[target] = at = new List<string>();
                        at.Add(location.GetInterceptsLocationAttributeSyntax());
                    }
                }
                StringBuilder sb = new StringBuilder("// <auto-generated/> UNet weaver stand-in: calls of [Command] and [ClientRpc] methods.\n");
                sb.Append("namespace UNetWeaver\n{\n    file static class Interceptors\n    {\n");
                int n = 0;
                foreach (var c in calls)
                {
                    foreach (string a in c.Value)
                        sb.Append("        ").Append(a).Append('\n');
                    sb.Append("        internal static void Call").Append(n++).Append(c.Key).Append("\n\n");
                }
                sb.Append("    }\n}\n\nnamespace System.Runtime.CompilerServices\n{\n");
                sb.Append("    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true)]\n");
                sb.Append("    file sealed class InterceptsLocationAttribute : global::System.Attribute\n    {\n");
                sb.Append("        public InterceptsLocationAttribute(int version, string data) { }\n    }\n}\n");
                return sb.ToString();
            }

            internal string Members(Compilation compilation)
            {
                StringBuilder sb = new StringBuilder("// <auto-generated/> UNet weaver stand-in: the members the weaver adds to networked classes.\n");
                sb.Append("internal static class UNetWeaverMembers\n{\n");
                foreach (INamedTypeSymbol t in Types(compilation.Assembly.GlobalNamespace).Where(Accessible))
                {
                    string type = t.ToDisplayString(Full);
                    List<string> lines = new List<string>();
                    foreach (ISymbol s in t.GetMembers())
                    {
                        if (s is IMethodSymbol m && Kind(m) != null && !t.GetMembers("Call" + m.Name).Any())
                            lines.Add("public void Call" + m.Name + "(" + Params(m) + ") => " + Route(Kind(m), t, m));
                        else if (s is IFieldSymbol f && Has(f, sync) && !t.GetMembers("Network" + f.Name).Any())
                        {
                            string ft = f.Type.ToDisplayString(Full), args = "(__self, typeof(" + type + "), \"" + f.Name + "\"";
                            lines.Add("public " + ft + " Network" + f.Name + " { get => " + Runtime + ".GetSyncVar<" + ft + ">" + args
                                + "); set => " + Runtime + ".SetSyncVar<" + ft + ">" + args + ", value); }");
                        }
                    }
                    if (lines.Count == 0)
                        continue;
                    sb.Append("    extension(").Append(type).Append(" __self)\n    {\n");
                    foreach (string l in lines)
                        sb.Append("        ").Append(l).Append('\n');
                    sb.Append("    }\n");
                }
                return sb.Append("}\n").ToString();
            }

            static IEnumerable<INamedTypeSymbol> Types(INamespaceOrTypeSymbol scope)
            {
                foreach (INamespaceOrTypeSymbol s in scope.GetMembers().OfType<INamespaceOrTypeSymbol>())
                {
                    if (s is INamedTypeSymbol t)
                        yield return t;
                    foreach (INamedTypeSymbol inner in Types(s))
                        yield return inner;
                }
            }
        }
    }
}
