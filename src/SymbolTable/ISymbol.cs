namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// What a symbol is.  globalCode is a named constant.
    /// </summary>
    public enum SymbolType { globalCode, localdata, formalArg, byRefArg, function, window, @class }

    /// <summary>
    /// A named item of a SAL program: a variable, constant, parameter, function, window or class.
    /// </summary>
    public interface ISymbol
    {
        string SymbolName { get; }

        /// <summary>
        /// The name qualified by the names of the parents.
        /// </summary>
        string FullName { get; }

        DataType DataType { get; }

        SymbolType SymbolType { get; }

        ISymbol ParentSymbol { get; }

        /// <summary>
        /// Looks for name inside this symbol.  On success foundItem is the item and newReference
        /// the text that loads it; scope switches the load needs are added to scopeList.
        /// </summary>
        bool FindItem(string name, ref string newReference, ref ISymbol foundItem, ScopeSwitchList scopeList);

        /// <summary>
        /// The value of a constant, with the constants it uses resolved.
        /// </summary>
        string GetResolvedValue(SALSymbolTable st);

        /// <summary>
        /// Appends the arguments of this function or window to argInfo.
        /// </summary>
        void LoadArgInfo(ArgInfoList argInfo);
    }
}
