/*
 * Names two WPF application kinds, Desktop and Browser, valued 0 and 1.
 */
namespace Elmerio.Sal.Compiler
{
    public enum WPFApplicationType { Desktop, Browser };
}
