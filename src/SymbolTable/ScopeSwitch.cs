using System.Collections.Generic;

namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// Changes of context a reference needs before its item can be loaded.
    /// </summary>
    public enum ScopeSwitchType { classThis, parentForm, childWindow, parentWindow, sqlHandle, childReport }

    public class ScopeSwitchInfo
    {
        private ScopeSwitchType mSwitchType;
        private string mScopeName;

        public ScopeSwitchInfo(ScopeSwitchType switchType, string scopeName)
        {
            mSwitchType = switchType;
            mScopeName = scopeName;
        }

        public ScopeSwitchType SwitchType
        {
            get { return mSwitchType; }
        }

        /// <summary>
        /// The window or field switched to, where the switch names one.
        /// </summary>
        public string ScopeName
        {
            get { return mScopeName; }
        }
    }

    public class ScopeSwitchList : List<ScopeSwitchInfo>
    {
        public void Add(ScopeSwitchType switchType)
        {
            Add(switchType, "");
        }

        public void Add(ScopeSwitchType switchType, string scopeName)
        {
            Add(new ScopeSwitchInfo(switchType, scopeName));
        }

        public void Insert(int index, ScopeSwitchType switchType, string scopeName)
        {
            Insert(index, new ScopeSwitchInfo(switchType, scopeName));
        }
    }
}
