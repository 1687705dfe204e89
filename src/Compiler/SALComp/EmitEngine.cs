using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.IO;
using Elmerio.Sal.SymbolTable;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// Writes IL assembly text one method at a time. Raw strings from Add go straight to the file.
    /// Code lines are queued from BeginMethod until EndMethod or Close, and are written only after
    /// their branch targets are resolved. Open must succeed before anything is written.
    /// </summary>
    public class EmitEngine
    {
        /// <summary>
        /// These are sentinel branch targets for AddCodeBranch. END_OF_FUNCTION resolves to the
        /// final Ret, so a value already on the stack is returned as it is.
        /// END_OF_FUNCTION_WITH_RETURN resolves to the default return value pushed before that Ret.
        /// Real hItems must never take these values.
        /// </summary>
        public const int END_OF_FUNCTION = -1;
        public const int END_OF_FUNCTION_WITH_RETURN = -2;

        /// <summary>
        /// Counts code lines, line tags and raw strings alike, including the markers added by
        /// BeginMethod and SaveQueuedCodeLines.
        /// </summary>
        private int mCount = 0;
        private string mFileName = "";
        private bool mEnableLineTags = true;
        private List<EmitItem> mCodeLines;
        private StreamWriter mWriter;
        private int mLineNumber;
        private DataType mFcnRetType;
        private List<string> mLocalVars;
        private int mReturnValueIndex;

        /// <summary>
        /// Number of things emitted via Add or AddLineTag.
        /// </summary>
        public int Count
        {
            get { return mCount; }
        }

        /// <summary>
        /// Determines whether this engine will emit line-tags.
        /// </summary>
        public bool EnableLineTags
        {
            get { return mEnableLineTags; }
            set { mEnableLineTags = value; }
        }

        #region "Save/close"

        /// <summary>
        /// Opens the save file.  Returns true on success and false on failure.
        /// </summary>
        /// <param name="savePath">Fully qualified filename.</param>
        /// <returns>Indicates whether the open succeeded.</returns>
       
        public bool Open(String savePath)
        {
            try
            {
                // Drops the last three characters, so "C:\out\App.il" becomes "C:\out\App", which
                // BeginMethod later turns into "App.app". A path shorter than three characters
                // throws here, and Open returns false.
                mFileName = savePath.Substring(0, savePath.Length - 3);
                mWriter = new StreamWriter(savePath);
                return true;
            }
            catch
            {
                // Any failure, including a null path or an unwritable file, is reported only as
                // false, and mWriter is not assigned.
                return false;
            }
        }

        /// <summary>
        /// Closes the save file, if open.
        /// </summary>
        public void Close()
        {
            if (mWriter != null)
            {
                if (mCodeLines != null)
                {
                    // A method that was begun but never ended is still written, with its default
                    // return and Ret. Its local declarations are not written, since only EndMethod
                    // writes them.
                    SaveQueuedCodeLines();
                }

                mWriter.Close();
                // Cleared so that a second Close does nothing.
                mWriter = null;
            }
        }
        #endregion

        #region "Add statements"

        /// <summary>
        /// String-based emit.  This doesn't support any code-line
        /// resolution, so use this when you need to emit raw strings.
        /// </summary>
        /// <param name="newCmd"></param>
        public void Add(string newCmd)
        {
            mCount++;

            if (CompilationContext.CompileTarget == CompileTarget.WPF)
            {
                if (newCmd.Contains("[SalWindowsM]") || newCmd.Contains("SalReportM"))
                {
                    // for SAL for WPF, the addInfo xml file puts the references as being required 
                    // under the project path. Therefore,
                    // when calls are made to be passed to these references we need to stop
                    // using the project path and instead use the global assembly cache portion of
                    // the path.
                    newCmd = newCmd.Replace("[SalWindowsM]", "[Elmerio.Cougar.SalWindows]");
                    newCmd = newCmd.Replace("[SalReportM]", "[Elmerio.TD.Wpf.SalReport]");
                }
            }

            // Written immediately. Inside a method, any raw string therefore lands in the file
            // before that method's queued code lines, which wait for EndMethod.
            mWriter.WriteLine(newCmd);
        }

        /// <summary>
        /// Adds an op-code to the queued code-line data.
        /// </summary>
        public void AddCodeLine(OpCode opCode)
        {
            AddCodeLine(opCode, 0);
        }

        /// <summary>
        /// Adds an op-code to the list of emitted code lines, including the
        /// token in the codebase that generated the code.
        /// </summary>
        /// <param name="opCode">Op-code from System.Reflection.Emit.OpCodes</param>
        /// <param name="associatedhItem">Token associated with this IL code.</param>
        public void AddCodeLine(OpCode opCode, int associatedhItem)
        {
            AddCodeLine(opCode, "", associatedhItem);
        }

        /// <summary>
        /// Adds an op-code to the list of emitted code lines, including the
        /// token in the codebase that generated the code.
        /// </summary>
        /// <param name="opCode">Op-code from System.Reflection.Emit.OpCodes</param>
        /// <param name="data">Data associated with the op-code.</param>
        /// <param name="associatedhItem">Token associated with this IL code.</param>
        public void AddCodeLine(OpCode opCode, string data, int associatedhItem)
        {
            mCount++;
            // Code lines are numbered from 0 within each method. The number becomes the IL label
            // (see GetLineNumber) and counts items, not byte offsets. BeginMethod must run first,
            // since it creates the queue.
            mCodeLines.Add(new EmitItem(opCode, data, associatedhItem, mLineNumber));
            mLineNumber++;
        }

        /// <summary>
        /// Emits a line of code that contains a branching operator.
        /// </summary>
        /// <param name="opBranchCode">Any op-code from System.Reflection.OpCodes that
        /// branches.  (The operator sets an internal variable to indicate that it
        /// will branch.)</param>
        /// <param name="branchhItem">hItem where the operator will branch.  (The hItem
        /// is necessary to be able to branch-set at a later time.)</param>
        /// <param name="associatedhItem">hItem identifying language code that is associated
        /// with this op-code.</param>
        public void AddCodeBranch(OpCode opBranchCode, int branchhItem, int associatedhItem)
        {
            mCount++;
            // The target is kept as an hItem and becomes a label only in
            // ResolveBranchDestinations, so the target statement may be emitted after this branch.
            mCodeLines.Add(new EmitItem(opBranchCode, branchhItem, associatedhItem, mLineNumber));
            mLineNumber++;
        }

        /// <summary>
        /// Emits a line tag that indicates to the debug engine which line in the 
        /// codebase is about to execute.
        /// </summary>
        /// <param name="hItem"></param>
        public void AddLineTag(int hItem)
        {
            if (mEnableLineTags)
            {
                mCount++;
                // Markers take no line number and are skipped by FindILLine, so a branch to this
                // hItem lands on the statement's first instruction, not on the marker.
                mCodeLines.Add(new EmitItem(hItem, ""));
            }
        }

        /// <summary>
        /// Adds a local variable to the head of the saved function.
        /// </summary>
        /// <param name="varType">The type of variable to declared.</param>
        /// <param name="name">Name of the variable - can be either a SAL-style
        /// variable name (e.g., SAL$0001) or a user-specified variable name.</param>
        public void AddLocalVar(DataType varType, string name)
        {
            // The declaration text is "[index] type name", with the index taken from the list
            // position. For example, the third variable becomes "[2] <type> name".
            mLocalVars.Add("[" + mLocalVars.Count.ToString() + "] " + Parser.LongDataType(varType, "") + " " + name);
        }
        /// <summary>
        /// Adds a local variable to the head of the saved function.
        /// </summary>
        /// <param name="varType">The type of variable to declared.</param>
        /// <param name="location">Reference that will contain the ordinal position
        /// (0-indexed) in the LocalVar stack.</param>
        public void AddLocalVar(DataType varType, ref int location)
        {
            // The number in the generated name equals the slot index: with 7 entries already
            // listed, the name is "SAL$0007" in slot 7. Beyond 9999 the name grows past four
            // digits.
            string name = "SAL$" + mLocalVars.Count.ToString().PadLeft(4, '0');
            this.AddLocalVar(varType, name);
            location = mLocalVars.Count - 1;
        }
        #endregion

        #region "Method emission"

        /// <summary>
        /// Starts a new method and sets up method-related styles.
        /// </summary>
        public void BeginMethod(DataType returnType)
        {
            // Only backslashes count as directory separators. The result is the bare file name
            // used in the opening line marker.
            string fileName = mFileName;
            if (fileName.IndexOf("\\") >= 0) 
            {
                fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
            }

            mFcnRetType = returnType;

            // Resets all per-method state. AddCodeLine and AddLocalVar fail on null lists until
            // this runs.
            mCodeLines = new List<EmitItem>(20);
            mLineNumber = 0;
            mLocalVars = new List<string>(5);

            if (mEnableLineTags)
            {
                mCount++;
                // The opening marker is the only one that carries the source file name; later
                // markers have an empty source.
                mCodeLines.Add(new EmitItem(0, fileName + ".app"));
            }
            // The first code line is always a Nop labelled IL_0000 with hItem 0, so a branch
            // resolved to hItem 0 lands here.
            this.AddCodeLine(OpCodes.Nop, 0);
        }

        /// <summary>
        /// Writes the local variables and the queued code lines of the current method.
        /// </summary>
        /// <param name="numLines">Receives the number of queued code lines.</param>
        public void EndMethod(ref int numLines)
        {
            numLines = 0;
            // Local declarations go straight to the file ahead of the queued code lines, so
            // .locals always precedes the method's instructions.
            SaveLocalVariables();
            if (mCodeLines != null)
            {
                // Taken before the closing marker, default return value and Ret are appended, so
                // those are not included.
                numLines = mCodeLines.Count;
                SaveQueuedCodeLines();
            }
        }

        /// <summary>
        /// Saves the queued code lines, including the return statement,
        /// and prepares for new saving.
        /// </summary>
        private void SaveQueuedCodeLines()
        {
            int i;

            //Always add the ret line.
            if (mEnableLineTags)
            {
                mCount++;
                // The closing marker has hItem 0 and no source.
                mCodeLines.Add(new EmitItem(0, ""));
            }
            // This is the index of the first default-return instruction; for Void it is the Ret
            // itself. END_OF_FUNCTION_WITH_RETURN branches here.
            mReturnValueIndex = mCodeLines.Count;
            // Pushes a default matching the return type: 0 as SalDecimal for Number, an empty
            // string literal for String, and 0 for Boolean. Types not listed push nothing.
            switch (mFcnRetType)
            {
                case DataType.Number:
                    AddCodeLine(OpCodes.Ldc_I4_0);
                    AddCodeLine(OpCodes.Newobj,
                                "instance void [mscorlib]System.Decimal::.ctor(int32)", 0);
                    AddCodeLine(OpCodes.Call,
                                "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Implicit(valuetype [mscorlib]System.Decimal)", 0);
                    break;
                    
                case DataType.String:
                    AddCodeLine(OpCodes.Ldstr, "\"\"", 0);
                    break;

                case DataType.Boolean:
                    AddCodeLine(OpCodes.Ldc_I4_0);
                    break;

                case DataType.Void:
                    break;

                case DataType.Unknown:
                    AddCodeLine(OpCodes.Nop);
                    break;
            }
            this.AddCodeLine(OpCodes.Ret);
            // Must run after Ret is queued, because END_OF_FUNCTION resolves to the last queued
            // line.
            ResolveBranchDestinations();

            for (i = 0; i < mCodeLines.Count; i++)
            {
                mCodeLines[i].Write(mWriter);
            }
            mCodeLines.Clear();
            // Null marks that no method is open. Close tests it so the same lines are not written
            // twice, and AddCodeLine throws until the next BeginMethod.
            mCodeLines = null;
        }


        private void SaveLocalVariables()
        {
            // Emits one .locals init directive spread over several lines, with commas after every
            // entry but the last. Two variables give "    .locals init ([0] ...," followed by "
            // [1] ...)". With no locals nothing is written. Each line goes through Add, so it is
            // counted and gets the WPF rewrite.
            if (mLocalVars.Count > 0)
            {
                if (mLocalVars.Count == 1)
                {
                    Add("    .locals init (" + mLocalVars[0] + ")");
                }
                else
                {
                    Add("    .locals init (" + mLocalVars[0] + ",");
                }
                for (int i = 1; i < mLocalVars.Count; i++)
                {
                    if (i < mLocalVars.Count - 1)
                    {
                        Add("              " + mLocalVars[i] + ",");
                    }
                    else
                    {
                        Add("              " + mLocalVars[i] + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Parses the queued code lines looking for branches.  When it finds
        /// a branch, it replaces the destination token with an IL target so
        /// the branch code will run.
        /// </summary>
        private void ResolveBranchDestinations()
        {
            int i;
            string label;

            // Each branch item is replaced by a plain item whose operand is the label text. The
            // new item keeps only code, label, hItem and line number, and IsBranch becomes false.
            for (i = 0; i < mCodeLines.Count; i++)
            {
                if (mCodeLines[i].IsBranch)
                {
                    if (mCodeLines[i].BranchhItem == END_OF_FUNCTION)
                    {
                        label = mCodeLines[mCodeLines.Count - 1].GetLineNumber();
                    }
                    else if (mCodeLines[i].BranchhItem == END_OF_FUNCTION_WITH_RETURN)
                    {
                        label = mCodeLines[mReturnValueIndex].GetLineNumber();
                    }
                    else
                    {
                        // The first non-marker line with the target hItem wins. When there is
                        // none, the label is empty, and Write then prints the opcode with no
                        // operand.
                        label = FindILLine(mCodeLines[i].BranchhItem);
                    }
                    mCodeLines[i] = new EmitItem(mCodeLines[i].Code, label, mCodeLines[i].hItem, mCodeLines[i].LineNum);
                }
            }
        }

        /// <summary>
        /// Locates the assigned IL-destination associated with the hItem
        /// destination provided.
        /// </summary>
        /// <param name="hItem">Original language-token destination for this assigned
        /// IL code.</param>
        /// <returns></returns>
        private string FindILLine(long hItem)
        {
            int i;

            for (i = 0; i < mCodeLines.Count; i++)
            {
                // Markers are skipped because they all carry line number 0 and have no label of
                // their own.
                if (!mCodeLines[i].IsLineMarker)
                {
                    if (mCodeLines[i].hItem == hItem)
                    {
                        return mCodeLines[i].GetLineNumber();
                    }
                }
            }

            return "";
        }

        #endregion
    }

    /// <summary>
    /// Emit structure that describes what should be placed into output.
    /// </summary>
    public struct EmitItem
    {
        public OpCode Code;
        public string Data;
        public long BranchhItem;
        public bool IsBranch;
        public int hItem;
        public bool IsLineMarker;
        public string Source;
        public int LineNum;
        public List<SelectCaseInfo> SelectItemList;

        /// <summary>
        /// Normal opcode emitting, including debug information to associate
        /// this emit-item with a source element in the codebase.
        /// </summary>
        /// <param name="newOpCode">Op-code from System.Reflection.Emit.OpCodes.</param>
        /// <param name="newData">Operand associated with this line of code.</param>
        /// <param name="associatedhItem">hItem in the codebase associated with
        /// this op-code.  (This is used to search for statement breakpoints
        /// in the code.)</param>
        public EmitItem(OpCode newOpCode, string newData, int associatedhItem, int newLineNum)
        {
            Code = newOpCode;
            Data = newData;
            BranchhItem = 0;
            hItem = associatedhItem;
            IsBranch = false;
            IsLineMarker = false;
            Source = "";
            LineNum = newLineNum;
            SelectItemList = null;
        }

        /// <summary>
        /// Opcode that jumps to elsewhere in the codebase, and should be marked
        /// as such.
        /// </summary>
        /// <param name="newOpCode">Op-code from System.Reflection.Emit.OpCodes.</param>
        /// <param name="newBranchhItem">hItem, as a long, where the system should
        /// branch to when this op-code executes.</param>
        /// <param name="associatedhItem">hItem in the codebase that generated this
        /// op-code.</param>
        public EmitItem(OpCode newOpCode, long newBranchhItem, int associatedhItem, int newLineNum)
        {
            Code = newOpCode;
            BranchhItem = newBranchhItem;
            Data = "";
            IsBranch = true;
            IsLineMarker = false;
            hItem = associatedhItem;
            Source = "";
            LineNum = newLineNum;
            SelectItemList = null;
        }

        /// <summary>
        /// Language line marker, to enter information for the VS debugger.
        /// </summary>
        /// <param name="associatedhItem">hItem in the codebase representing this
        /// code being emitted.</param>
        /// <param name="file">Filename containing the code.</param>
        public EmitItem(int associatedhItem, string file)
        {
            Code = OpCodes.Nop;
            Data = "";
            IsBranch = false;
            IsLineMarker = true;        // This will reject code item
            hItem = associatedhItem;
            BranchhItem = 0;
            Source = file;
            // All markers share line number 0. Write prints a .line directive for them instead of
            // an instruction.
            LineNum = 0;
            SelectItemList = null;
        }

        public EmitItem(OpCode newOpCode, List<SelectCaseInfo> listBranchItems, int associatedhItem, int newLineNum)
        {
            Code = newOpCode;
            Data = "";
            IsBranch = true;
            IsLineMarker = false;
            hItem = associatedhItem;
            BranchhItem = 0;
            Source = "";
            LineNum = newLineNum;
            SelectItemList = listBranchItems;
        }

        /// <summary>
        /// Writes this code item to the file provided.
        /// </summary>
        /// <param name="sw">Stream that saves the file.</param>
        public void Write(StreamWriter sw)
        {
            if (!string.IsNullOrEmpty(Data))
            {
                if (CompilationContext.CompileTarget == CompileTarget.WPF)
                {
                    if (Data.Contains("[SalWindowsM]") || Data.Contains("SalReportM"))
                    {
                        // for SAL for WPF, the addInfo xml file puts the references as being required 
                        // under the project path. Therefore,
                        // when calls are made to be passed to these references we need to stop
                        // using the project path and instead use the global assembly cache portion of
                        // the path.
                        Data = Data.Replace("[SalWindowsM]", "[Elmerio.Cougar.SalWindows]");
                        Data = Data.Replace("[SalReportM]", "[Elmerio.TD.Wpf.SalReport]");
                    }
                }
            }

            if (IsLineMarker)
            {
                sw.WriteLine("    .line " + hItem + "," + hItem + ":0,0 '" + Source + "'");
            }
            else if (Data == "")
            {
                sw.WriteLine("    " + GetLineNumber() + ": " + Code.ToString());
            }
            else if (Code == OpCodes.Call || Code == OpCodes.Newobj)
            {
                // Call and newobj operands are split after every comma onto indented continuation
                // lines: "M(int32,string)" prints "M(int32," and then "string)". Other opcodes
                // always print on one line.
                if (Data.IndexOf(",") >= 0)
                {
                    string tmpData = Data;
                    sw.WriteLine("    " + GetLineNumber() + ": " + Code.ToString() + "   " + tmpData.Substring(0, tmpData.IndexOf(",") + 1));
                    tmpData = tmpData.Substring(tmpData.IndexOf(",") + 1);
                    while (tmpData.IndexOf(",") >= 0)
                    {
                        sw.WriteLine("                                                   " + tmpData.Substring(0, tmpData.IndexOf(",") + 1));
                        tmpData = tmpData.Substring(tmpData.IndexOf(",") + 1);
                    }
                    sw.WriteLine("                                                   " + tmpData);
                }
                else
                {
                    sw.WriteLine("    " + GetLineNumber() + ": " + Code.ToString() + "   " + Data);
                }
            }
            else
            {
                sw.WriteLine("    " + GetLineNumber() + ": " + Code.ToString() + "   " + Data);
            }
        }

        public string GetLineNumber()
        {
            // Uses lower-case hex padded to four digits: 26 becomes "IL_001a" and 255 becomes
            // "IL_00ff". Past 0xffff the label grows to five digits.
            return "IL_" + LineNum.ToString("x").PadLeft(4, '0');
        }
    }
}
