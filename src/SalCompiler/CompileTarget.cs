/*
 * Defines three output kinds for a build: WinForm, WPF or Library.
 */
namespace Elmerio.Sal.Compiler
{
    public enum CompileTarget { WinForm, WPF, Library };
}
