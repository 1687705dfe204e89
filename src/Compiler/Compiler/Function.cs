using System;
using System.Reflection.Emit;
using Elmerio.Sal.SymbolTable;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// Analyze must run before Emit. Emit relies on mArgInfo and on the converted values that
    /// Analyze fills in.
    /// </summary>
    public class SALFunctionCall
    {
        private SALReference mobjFunctionRef;
        private SalExpressionList mcArgs;
        private DataType mConvertedType;
        private ArgInfoList mArgInfo;
        private int mhItem;

        public SalExpressionList args
        {
            get { return mcArgs;}
            set { mcArgs = value;}
        }

        public DataType ConvertedType
        {
            get { return mConvertedType; }
        }

        // This is the reference to the function to be called.
        public SALReference FunctionRef
        {
            get { return mobjFunctionRef;}
            set { mobjFunctionRef = value;}
        }


        public void Analyze(ISymbol hostFcn, SALSymbolTable st, int hItem)
        {
          
            // The first thing to do is to get the arg info for the function.  This means
            // actually resolving the function reference to the signature.
            mhItem = hItem;
            // A fresh list per Analyze call. The function reference appends the callee's parameter
            // info to it.
            mArgInfo = new ArgInfoList();
            mobjFunctionRef.Analyze(hostFcn, st, mArgInfo, hItem);


            // WACHTUNG -  I changed the semantics of this stuff..  it used to be that
            // the function call could have a converted type different from what
            // the item was converted.  This got set from the symbol.  Now, it
            // should just be the same
            mConvertedType = mobjFunctionRef.ConvertedType;


            // This runs after the reference is resolved and before AnalyzeArguments, so that the
            // arg info loaded from the first argument's symbol is counted and checked with the
            // rest.
            if (mobjFunctionRef.FcnNeedsFormArgs)
            {
                // If this item needs form args, then we need to slip in the name
                // of the current form/module as an implicit argument.
                AddFormArguments(st);
            }

            AnalyzeArguments(hostFcn, st, hItem);
        }

        // This function will add the form name as an implicit first argument right before
        // the arg analysis starts.
        private void AddFormArguments(SALSymbolTable st)
        {
            string strArg = "";
            ISymbol objItem = null;

            // If there aren't at least 1 parameters, this isn't going to work..
            if (mcArgs.Count < 1)
            {
                CompilationContext.ErrorEngine.Add(ErrorCode.CompileWrongNumberOfArguments, ErrorSeverity.Error, mhItem, "");
                return;
            }

            // First, get the string value of the first parameter passed..
            strArg = ((SALReference)mcArgs[0].Singleton).BaseText;
            // Now, search for this symbol..
            if (!st.FindItem(strArg, ref objItem))
            {
                CompilationContext.ErrorEngine.Add(ErrorCode.CompileReferenceUnknown, ErrorSeverity.Error, mhItem, strArg);
                return;
            }

            // Now, actually load the argument info.  This will cause the args to the '*_GetLocals' function to be
            // the same as they are for the first argument.  This is important, because the args to '*_GetControlHwnd'
            // need to be similar.
            objItem.LoadArgInfo(mArgInfo);
        }

        
        // For each of the arguments, we need to analyze them, making sure that they
        // can be converted into the correct type for their respective function arg.
        private void AnalyzeArguments(ISymbol hostFcn, SALSymbolTable st, int hItem)
        {
            int iLoop;
            int nNumFcnArgs;


            nNumFcnArgs = mArgInfo.Count;
            // A trailing Context parameter is not supplied by the caller. Dropping it from the
            // count lets, say, 2 passed args match 3 declared args whose last one is Context.
            if (nNumFcnArgs > 0)
            {
                // If the function ends with an implicit Context argument, we ignore that item.  This 
                // makes the compiler behave in a backwards compatible way.
                if (mArgInfo[nNumFcnArgs - 1].ArgType == DataType.Context) nNumFcnArgs--;
            }

            // A count mismatch is severe and stops the analysis before any argument is analyzed.
            // The later loops index mArgInfo by argument position and assume the counts match.
            if (mcArgs.Count != nNumFcnArgs)
            {
                CompilationContext.ErrorEngine.Add(ErrorCode.CompileWrongNumberOfArguments, ErrorSeverity.SevereError, hItem, "");
                return;
            }

            // For each of the non-null passed in arguments,
            // run analyze..
            for (iLoop = 0; iLoop < mcArgs.Count; iLoop++)
            {
                mcArgs[iLoop].Analyze(hostFcn, st, hItem);


                // User defined functions can pass args by reference ("var"), which
                // means the item must also be a reference.
                if (mArgInfo[iLoop].IsByRef)
                {
                    // EmitArgLoad casts a by-ref argument's Singleton to SALReference, so only
                    // reference expressions are accepted here.
                    if (mcArgs[iLoop].ExpressionType != SALExpression.ExpType.ExpTypeReference)
                        CompilationContext.ErrorEngine.Add(ErrorCode.CompileNonReferencePassedByRef, ErrorSeverity.SevereError, hItem, "");
                }

                // Make sure that the input type can be converted to the
                // expected type.
                if (!Parser.AssignmentLegal(mArgInfo[iLoop].ArgType, mcArgs[iLoop].ConvertedType))
                {
                    // The reported argument position is 1-based.
                    CompilationContext.ErrorEngine.Add(ErrorCode.CompileInvalidArgType, ErrorSeverity.Error, hItem, (iLoop + 1).ToString());
                }
            }
        }


        public void Emit()
        {
            string strArgList = "";

            // Calls whose converted value is "HARDCODE" are emitted by name in EmitHardCoded
            // instead of as a normal call.
            if ((mobjFunctionRef.ConvertedValue != "HARDCODE"))
            {
                // This stuff makes sure that the 'Context' argument is loaded, and the stack is setup right
                // for a function call..
                EmitArgLoad(0);

                // Figure the arglist for a possible internal SALFunction call, and to verify parity..
                BuildArgList(ref strArgList, 0);

                // This actually emits the finishing touches on the call.
                mobjFunctionRef.EmitLoad(false,false);

                // Create the actual function call (of the external function).  This needs to be different
                // depending on whether it is a static call or a module call..
                if (mobjFunctionRef.ConvertedReferenceType == SALReference.ConvertedRefType.globalFunction)
                {
                    // Global functions are called as static methods. Any other reference is
                    // emitted as an "instance" call on the current class.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, mobjFunctionRef.ConvertedValue + "(" + strArgList + ")", mhItem);
                }
                else
                {
                    // This is a callback to a generated code method.  Scope it to "instance", which will
                    // cause it to be assumed to be within the current class.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, "instance " + mobjFunctionRef.ConvertedValue + "(" + strArgList + ")", mhItem);
                }
            }
            else
                EmitHardCoded();
        }


        private void EmitHardCoded()
        {
            string strArgList = "";
            String strClass = "", strPassedClass;
            
            strPassedClass = mobjFunctionRef.BaseText;
            
            // Switch on the hard-coded value
            if (strPassedClass == "SalModalDialog")
            {
                // Don't load the first argument..
                // This stuff makes sure that the 'Context' argument is loaded, and the stack is setup right
                // for a function call..
                EmitArgLoad(1);

                // Figure the arglist for a possible internal SALFunction call, and to verify parity..
                BuildArgList(ref strArgList, 1);

                // This figures the name of the of the referenced object..
                strClass = ((SALReference)mcArgs[0].Singleton).ConvertedValue;


                // For example, a first argument converted to "frmMain" yields "int64
                // frmMain::ShowDialog(...)".
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, "int64 " + strClass + "::ShowDialog(" + strArgList + ")", mhItem);
            }
        }


        // This method emits all the arg loads.
        private void EmitArgLoad(int startArg)
        {
            // The first order of business is to load all the args.
            for (int i = startArg; i < mcArgs.Count; i++)
            {
                // By-ref arguments load an address, and they get no type conversion.
                if (mArgInfo[i].IsByRef)
                {
                    // User defined functions can pass by reference (var),
                    // which means that the ref needs to be dealt with
                    // in a special manner.
                    ((SALReference)mcArgs[i].Singleton).EmitLoad(true, false);
                }
                else
                {
                    // Emit each of the args, and possibly the implicit
                    // conversion method that needs to be called.
                    mcArgs[i].Emit(mArgInfo[i].ArgType == DataType.Variant);
                    mcArgs[i].EmitTypeConversion(mArgInfo[i].ArgType);
                }
            }


            // If there is another arg for the context, and we didn't specify any other args,
            // then we must have a Context arg..
            if (mArgInfo.Count > mcArgs.Count && mArgInfo[mcArgs.Count].ArgType == DataType.Context)
                EmitContextLoad();

            // This needs to load a NULL for the SalWindow arg.  This kind of sucks architecturally, but there isn't
            // any other way to do it..
            if (mArgInfo.NeedsWincontextArg)
            {
                // This is pushed last to match the trailing ISalWindow that BuildArgList appends
                // to the signature.
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldnull, mhItem);
            }
        }

        // Just what it sez.
        private void EmitContextLoad()
        {
            // Passes the current instance (arg 0) to the SalContext constructor as its
            // IVariableLookup.
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg_0, mhItem);
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj, "instance void [SalSystem3]AppConverters.SalCompatibility.SalSystem.SalContext::.ctor(class [SalSystem3]AppConverters.SalCompatibility.SalSystem.IVariableLookup)", mhItem);
        }

        // Build the arglist for this function call.  This may be used to construct the function
        // call.
        private void BuildArgList(ref string argList, int startArg)
        {
            // This walks all of mArgInfo, including a trailing Context entry, so the signature
            // lists parameters that are not in mcArgs.
            for (int i = startArg; i < mArgInfo.Count; i++)
            {
                if (argList == "")
                    argList = Parser.LongDataType(mArgInfo[i].ArgType, "");
                else
                {
                    // The first entry always takes the plain branch above. The WindowsApp
                    // substitution therefore applies only from the second entry onward, and it
                    // uses the passed argument's own type.
                    if (mArgInfo[i].ArgType != DataType.WindowsApp)
                        argList = argList + ", " + Parser.LongDataType(mArgInfo[i].ArgType, "");
                    else
                        // If this arg is a 'wincontext', then we want to explicitly pass that type instead of the
                        // corresponding 'SalWindow', so that we can pass a NULL correctly.
                        argList = argList + ", " + Parser.LongDataType(mcArgs[i].ConvertedType, "");
                }

                // By-ref parameters are written as managed pointer types, for example "int64&".
                if (mArgInfo[i].IsByRef) argList = argList + "&";
            }

            if (mArgInfo.NeedsWincontextArg)
            {
                if (argList == "")
                    argList = "class [SalWindowsM]AppConverters.SalCompatibility.Windows.ISalWindow";
                else
                    argList = argList + ", class [SalWindowsM]AppConverters.SalCompatibility.Windows.ISalWindow";
            }
        }

    }
}
