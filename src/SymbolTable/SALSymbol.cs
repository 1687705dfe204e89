/*
 * Links symbols into a tree: each constructor call appends the new symbol to its parent's
 * children, and that order becomes the declaration order. FindItem searches direct children by
 * name. A function then falls back to its parent and records a classThis switch for each function
 * level it crosses. LoadArgInfo takes the parameters from the children in order, and
 * GetResolvedValue parses the Value text and resolves it as the symbol's type. The constructor
 * does not touch SALSymbolTable, so globals must be added to it separately.
 */
using System.Collections.Generic;
using Elmerio.Sal.Compiler;

namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// A symbol of the symbol table.  A parent holds its children in declaration order.
    /// </summary>
    public class SALSymbol : ISymbol
    {
        private string mSymbolName;
        private SymbolType mSymbolType;
        private DataType mDataType;
        private SALSymbol mParent;
        private List<SALSymbol> mChildren = new List<SALSymbol>();
        private string mValue;

        /// <summary>
        /// Creates a symbol and adds it to the children of its parent (null for a global).
        /// </summary>
        public SALSymbol(string name, SymbolType symbolType, DataType dataType, SALSymbol parent)
        {
            mSymbolName = name;
            mSymbolType = symbolType;
            mDataType = dataType;
            mParent = parent;
            if (parent != null)
            {
                // This is the only place children are added, and none are removed, so the order of
                // construction fixes the argument order.
                parent.mChildren.Add(this);
            }
        }

        public string SymbolName
        {
            get { return mSymbolName; }
        }

        public string FullName
        {
            // For example, CalcTotal under frmMain gives "frmMain.CalcTotal", and frmMain itself
            // gives "frmMain".
            get { return mParent == null ? mSymbolName : mParent.FullName + "." + mSymbolName; }
        }

        public DataType DataType
        {
            get { return mDataType; }
        }

        public SymbolType SymbolType
        {
            get { return mSymbolType; }
        }

        public ISymbol ParentSymbol
        {
            get { return mParent; }
        }

        /// <summary>
        /// SAL text of a constant's value, such as "10 * 2" or "'Ready'".
        /// </summary>
        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public bool FindItem(string name, ref string newReference, ref ISymbol foundItem, ScopeSwitchList scopeList)
        {
            foreach (SALSymbol child in mChildren)
            {
                // The comparison is exact and case-sensitive, and the first child with the name
                // wins.
                if (child.SymbolName == name)
                {
                    foundItem = child;
                    // Inside a function the reference is the bare name. Otherwise it is qualified,
                    // so sCustomer in frmMain gives the IL type of String followed by "
                    // frmMain::sCustomer".
                    if (mSymbolType == SymbolType.function)
                    {
                        newReference = child.SymbolName;
                    }
                    else
                    {
                        newReference = Parser.LongDataType(child.DataType, "") + " " + FullName + "::" + child.SymbolName;
                    }
                    return true;
                }
            }

            // a function of a window or class also sees the items of its parent, through 'this'
            if (mSymbolType == SymbolType.function && mParent != null &&
                mParent.FindItem(name, ref newReference, ref foundItem, scopeList))
            {
                // foundItem and newReference come from the parent's match. The switch is appended
                // after the parent's own, so the outermost function's switch comes first.
                scopeList.Add(ScopeSwitchType.classThis);
                return true;
            }
            // On failure foundItem and newReference keep whatever the caller passed in.
            return false;
        }

        public string GetResolvedValue(SALSymbolTable st)
        {
            string comment = "";
            SALReference lValue = null;
            // Only the expression is used. The comment and the lValue filled in by Parse are
            // discarded.
            SALExpression exp = new Parser().Parse(mValue, false, ref comment, ref lValue);
            return exp.ResolveConstant(mDataType, st, 0);
        }

        public virtual void LoadArgInfo(ArgInfoList argInfo)
        {
            foreach (SALSymbol child in mChildren)
            {
                // Locals are skipped, so CalcTotal yields (Number, not by ref) then (String, by
                // ref) and ignores nTotal and bOk.
                if (child.SymbolType == SymbolType.formalArg || child.SymbolType == SymbolType.byRefArg)
                {
                    argInfo.Add(new ArgInfo(child.DataType, child.SymbolType == SymbolType.byRefArg));
                }
            }
        }
    }
}
