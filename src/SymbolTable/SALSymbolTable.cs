/*
 * Holds the global symbols of an application in a dictionary keyed by exact, case-sensitive name.
 * FindItem looks only at these globals and never at their children.
 */
using System.Collections.Generic;

namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// The global symbols of an application: variables, constants, functions, windows and classes.
    /// </summary>
    public class SALSymbolTable
    {
        private string mAppName;
        private string mAppNamespace;
        private Dictionary<string, ISymbol> mGlobals = new Dictionary<string, ISymbol>();

        public string AppName
        {
            get { return mAppName; }
            set { mAppName = value; }
        }

        public string AppNamespace
        {
            get { return mAppNamespace; }
            set { mAppNamespace = value; }
        }

        public void Add(ISymbol symbol)
        {
            // A second symbol with the same name replaces the first instead of throwing.
            mGlobals[symbol.SymbolName] = symbol;
        }

        public bool FindItem(string name, ref ISymbol foundItem)
        {
            ISymbol item;
            if (mGlobals.TryGetValue(name, out item))
            {
                foundItem = item;
                return true;
            }
            return false;
        }
    }
}
