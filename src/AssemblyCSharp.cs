// The namespace that IAPAssets.cs names in its usings; it holds no types.
namespace AssemblyCSharp
{
}
