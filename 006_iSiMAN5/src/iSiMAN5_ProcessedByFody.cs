using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Fody", "6.6.0.0"), ExcludeFromCodeCoverage]
internal class iSiMAN5_ProcessedByFody
{
    internal const string FodyVersion = "6.6.0.0";
    internal const string PropertyChanged = "4.0.0.0";
}
