using System;
using System.Collections;
using System.Reflection.Emit;
using Elmerio.Sal.SymbolTable;

namespace Elmerio.Sal.Compiler
{
	/// <summary>
	/// Resolves one identifier reference, possibly dotted, against the symbol table. It records how
	/// the reference converts (ConvertedReferenceType, ConvertedType, ConvertedValue) and emits the
	/// matching load or store lines. Call Analyze before EmitLoad, because EmitLoad reads the scope
	/// list that Analyze creates.
	/// </summary>
	public class SALReference
	{
		public enum ConvertedRefType { functionParameter, functionByRefParameter, functionVariable, propertyCall, staticPropertyCall, instancefunction, globalFunction, literal,  template, thisself, classfield, staticField, instanceField};
		private DotType meRefDotType;
		private string mstrBaseText;
		private ArrayList mcArrayExpressions;
		private SALReference mobjBeforeDot;
		private SALReference mobjAfterDot;
		private int mintColumnNumber;
		private SALFunctionCall mobjFunctionCall;
		private ConvertedRefType meConvertedRefType;
		private string mConvertedValue;
		private DataType mConvertedType;
		/// <summary>
		/// The hItem from the latest Analyze, FindReference or ResolveConstant call. Every emitted
		/// code line and every error is tagged with it.
		/// </summary>
		private int mhItem;
		private ScopeSwitchList mScopeList;
		/// <summary>
		/// Set only when a language function's AddFormArgs is true and argInfo was supplied.
		/// Nothing in this class ever clears it.
		/// </summary>
		private bool mFcnNeedsFormArgs = false;

		public bool FcnNeedsFormArgs
		{
			get { return mFcnNeedsFormArgs;}
		}

		public DotType RefDotType 
		{ 
			get{ return meRefDotType;} 
			set{ meRefDotType = value;}
		}

		public string BaseText 
		{ 
			get{ return mstrBaseText;} 
			set{ mstrBaseText = value;}
		}

		public SALReference BeforeDot 
		{ 
			get{ return mobjBeforeDot;} 
			set{ mobjBeforeDot = value;}
		}

		public SALReference AfterDot 
		{ 
			get{ return mobjAfterDot;} 
			set{ mobjAfterDot = value;}
		}

		public ArrayList ArrayExpressions 
		{ 
			get{ return mcArrayExpressions;} 
			set{ mcArrayExpressions = value;}
		}

		public int ColumnNumber 
		{ 
			get{ return mintColumnNumber;} 
			set{ mintColumnNumber = value;}
		}

		public ConvertedRefType ConvertedReferenceType
		{
			get{ return meConvertedRefType;}
			set{ meConvertedRefType = value;}

		}


		public DataType ConvertedType
		{
			get{return mConvertedType;}
		}

		public string ConvertedValue
		{
			get{return mConvertedValue;}
		}

		public SALFunctionCall FunctionCall
		{
			get{ return mobjFunctionCall;}
			set{ mobjFunctionCall = value;}
		}

		/// <summary>
		/// Starts a fresh scope switch list on each call, so switches from an earlier analysis
		/// never leak into EmitLoad.
		/// </summary>
		public void Analyze(ISymbol searchScope, SALSymbolTable st, ArgInfoList argInfo, int hItem)
		{
			mScopeList = new ScopeSwitchList();
			ISymbol foundItem = null;
			string newReference = "";

			// Built-in keywords return true while leaving foundItem null. The null check keeps the
			// conversion made by FindAndAnalyzeBuiltInKeyWord instead of overwriting it.
			if(FindReference(searchScope, st, argInfo, hItem, mScopeList, ref foundItem, ref newReference))
				if(foundItem != null)
					AnalyzeFoundReference(foundItem, newReference, argInfo, st); 
		}


		/// <summary>
		/// Search order is built-in keywords first, then searchScope, then the global symbol table,
		/// so built-ins shadow user names. For a dotted reference only the part before the dot goes
		/// through FindSimpleReference. The part after the dot recurses, so chains longer than one
		/// dot resolve from left to right.
		/// </summary>
		public bool FindReference( ISymbol searchScope, SALSymbolTable st, ArgInfoList argInfo, int hItem, ScopeSwitchList scopeList, ref ISymbol foundItem, ref string newReference)
		{
			mhItem = hItem;
			if(meRefDotType == DotType.NoDot)
				return FindSimpleReference(searchScope, st, argInfo, hItem, scopeList, ref foundItem, ref  newReference);

			else if(meRefDotType == DotType.DoubleDot)
			{
				CompilationContext.ErrorEngine.Add(ErrorCode.CompileTempNoDoubleDot,
					ErrorSeverity.Default, hItem, "");
				return false;
			}
			else if(mobjBeforeDot.FindSimpleReference(searchScope, st, argInfo, hItem, scopeList, ref foundItem, ref  newReference))
			{
				// Add a scope switch for the dot reference because we are
				// changing the searchScope before we search the next item
				if(foundItem.DataType == DataType.sqlhandle)
					scopeList.Insert(0, ScopeSwitchType.sqlHandle, newReference);

				// The symbol found before the dot becomes the scope for the name after it.
				searchScope = foundItem;
				
				return mobjAfterDot.FindReference(searchScope, st, argInfo, hItem, scopeList, ref foundItem, ref newReference);
			}

			return false;
		}


		/// <summary>
		/// Emission order is scope switch loads, then the primary load, then the array index
		/// expressions. Template loads skip the scope switches and push only the template name.
		/// </summary>
		public void EmitLoad(bool loadAsReference, bool loadAsTemplate)
		{
			// Instructions for a field load are
			// Emit a load for the object that the field is on.  Then emit a load for the field
			// If the field is a reference, then emit an address load instead of field
			int		index;
			long	longVal;
			string	tplFile = "";

			//	If this reference required a scope switches, emit them
			if (mScopeList.Count > 0 && !loadAsTemplate)
				EmitScopeSwitchesLoads();

			// Load the primary reference
			switch(meConvertedRefType)
			{
				case ConvertedRefType.staticField:
					if(!loadAsReference)
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldsfld, mConvertedValue, mhItem);
					else
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldsflda, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.classfield:
				case ConvertedRefType.instanceField:
					if(!loadAsReference)
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldfld, mConvertedValue, mhItem);
					else
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldflda, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.functionParameter: 
					if(!loadAsReference)
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg, mConvertedValue, mhItem);
					else
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarga, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.functionByRefParameter:
						// A by-ref argument arrives as an address. With loadAsReference the
						// address is left on the stack as is. Otherwise an indirect load follows
						// for boolean, integer, date_time, number, short_string and none; any
						// other type gets no indirect load.
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg_S, mConvertedValue, mhItem);

						// Cast the type as needed.
						// the refor vars are passed as objects, so this is NOT a cast operation, just a connversion
						if(!loadAsReference)
						{
							if(mConvertedType == DataType.boolean || mConvertedType == DataType.integer)
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldind_I1, mhItem);

							else if(mConvertedType == DataType.date_time || mConvertedType == DataType.number)
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldobj, 
									Parser.LongDataType(mConvertedType, ""), mhItem);

							else if (mConvertedType == DataType.short_string || mConvertedType == DataType.none)
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldind_Ref, mhItem);
						}
					break;

				case ConvertedRefType.instancefunction: 
					break;

				case ConvertedRefType.globalFunction:
					break;

				// the value contains the name of the local variable
				case ConvertedRefType.functionVariable:
					if (loadAsReference)
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldloca, mConvertedValue, mhItem);
					else
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldloc, mConvertedValue, mhItem);
					break;
			
				// Using the converted value, create the line for loading the data
				case ConvertedRefType.literal:

					switch(mConvertedType)
					{
						case DataType.integer:
							// TRUE and FALSE are pushed as 32-bit constants, while every other
							// integer literal is pushed as a 64-bit constant.
							if (mstrBaseText == "FALSE" || mstrBaseText == "TRUE")
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, mConvertedValue, mhItem);
							else
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I8, mConvertedValue, mhItem);
							break;

						case DataType.currency:
							// Builds a System.Decimal from the literal text, and the text must
							// contain a '.'. A dotless currency constant is already retyped to
							// integer in AnalyzeFoundConstantReference. Example: "12.34" gives
							// scale 5 - 2 - 1 = 2 and longVal 1234, which pushes lo 0x4d2, mid
							// 0x0, hi 0, sign 0 and scale 2, producing 12.34. The hi word is
							// always zero, so the magnitude must fit in 64 bits.
							index = mConvertedValue.Length - mConvertedValue.IndexOf(".") - 1;
							longVal =  Convert.ToInt64(mConvertedValue.Replace(".", ""));
							//Load lo value
							CompilationContext.EmitEngine.AddCodeLine(
								OpCodes.Ldc_I4, "0x" +  ((int)Math.Abs(longVal)).ToString("x"), mhItem);
							//Load mid value
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, "0x" + ((int)(Math.Abs(longVal) >> 32)).ToString("x"), mhItem);
							//Load hi value
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);
							//Load the sign value
							CompilationContext.EmitEngine.AddCodeLine(longVal < 0 ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0, mhItem);
							//Load the scale
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_S, index.ToString(), mhItem);
							// Call the decimal constructor
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj,
											"instance void [mscorlib]System.Decimal::.ctor(int32, int32, int32, bool, uint8)", mhItem);
							break;

						// Some of the back end implementations require string quoting
						case DataType.short_string:
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldstr, "\"" + mConvertedValue + "\"", mhItem);
							break;
						
						case DataType.boolean:
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_S, mConvertedValue, mhItem);
							break;
						case DataType.window_handle:
							// Only the "null" value emits anything. Any other window_handle or
							// binary literal pushes nothing.
							if(mConvertedValue == "null")
							{
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldnull, mhItem);
							}
							break;
						case DataType.binary:
							if(mConvertedValue == "null")
							{
								CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldnull, mhItem);
							}
							break;
						default:
							break;

					}
					break;

				case ConvertedRefType.staticPropertyCall:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, mConvertedValue, mhItem);
					break;
				
				case ConvertedRefType.propertyCall:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldfld, mConvertedValue, mhItem);
					break;
				
				case ConvertedRefType.thisself:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg_0, mhItem);
					break;

				case ConvertedRefType.template:
					if (loadAsTemplate)
					{
						// Keeps only the text after the last '.', so "A.B.frmMain" becomes
						// "frmMain". A name with no dot is used whole. Without loadAsTemplate, a
						// template reference emits nothing.
						tplFile = mConvertedValue; 
						if (tplFile.IndexOf(".") >= 0)
							tplFile = tplFile.Substring(tplFile.LastIndexOf(".") + 1);
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldstr, "\"" + tplFile + "\"", mhItem);
					}
					break;
			}


			// Emit any converted array references
			if(mcArrayExpressions != null  &&  mcArrayExpressions.Count > 0)
			{
				// Index values are pushed after the object, in list order, ready for an indexed
				// accessor.
				for(index = 0; index < mcArrayExpressions.Count; index++)
					((SALExpression) mcArrayExpressions[index]).Emit(false);
			}

		}

		//*******************************************************************************************
		// Scope Switches are changes of context to globals, other windows, etc.
		// Emit the appropriate op-codes for switching blocks
		//*******************************************************************************************
		public void EmitScopeSwitchesLoads()
		{
			// Walks from the end of the list. Entries inserted at the front (the sqlHandle switch
			// for a dotted reference) are therefore emitted last, just before the load that needs
			// that object.
			for (int index = mScopeList.Count - 1; index >= 0; index--)
			{
				ScopeSwitchInfo switchInfo = mScopeList[index];

				switch (switchInfo.SwitchType)
				{
					// load the pointer for the class
					case ScopeSwitchType.classThis:
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg_0, mhItem);
						break;

					// Get a reference to the parent form
					// We must assume that functions that reside in patches are associated with a form, not a grid form
					case ScopeSwitchType.parentForm:
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt,
							"instance class [SalWindowsM]AppConverters.SalCompatibility.Windows.ISalParentWindow [SalWindowsM]AppConverters.SalCompatibility.Windows.SalForm::get_ParentForm()", mhItem);
						break;

					// Switch to an instance of a form
					case ScopeSwitchType.childWindow:
						// The form is looked up at run time by its source name, pushed as a quoted
						// string.
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldstr, "\"" + switchInfo.ScopeName + "\"", mhItem);
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, 
										"object [SalWindowsM]AppConverters.SalCompatibility.Windows.SalManagedForm::GetForm(string)", mhItem);
						break;

					// Get a reference to the parent grid form
					case ScopeSwitchType.parentWindow:
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
							"instance class [SalWindowsM]AppConverters.SalCompatibility.Windows.ISalParentWindow [SalWindowsM]AppConverters.SalCompatibility.Windows.SalChildGrid::get_ParentForm()", mhItem);
						break;

					// switch to a field of a class.
					// we can assume that we are switching to a sql handle
					case ScopeSwitchType.sqlHandle:
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldfld, switchInfo.ScopeName, mhItem);
						break;
				}
			}
		}

		public void EmitStore()
		{
			switch(meConvertedRefType)
			{
				case ConvertedRefType.classfield:
				case ConvertedRefType.instanceField:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stfld, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.staticField:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stsfld, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.functionParameter: 
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Starg_S, mConvertedValue, mhItem);
					break;
						
				case ConvertedRefType.functionVariable: 
					if (mConvertedType == DataType.short_string)
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stloc_S, mConvertedValue, mhItem);
					else
						CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stloc, mConvertedValue, mhItem);
					break;

				case ConvertedRefType.staticPropertyCall:
					CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, mConvertedValue, mhItem);
					break;
				
				case ConvertedRefType.propertyCall:
					// the type of the property can differ based on the presence of the array reference in the statement
					string strPropertyDef;
					string strPArg;

					// An indexed reference stores through set_Item with the indexed type. A plain
					// one stores through set_NullableValue.
					if(mcArrayExpressions != null  &&  mcArrayExpressions.Count > 0)
					{
						strPArg = "Item";
						strPropertyDef = Parser.LongDataType(mConvertedType | DataType.indexed, "");
					}
					else
					{
						strPArg = "NullableValue";
						strPropertyDef = Parser.LongDataType(mConvertedType, "");
						// Drops the first word of the long type name, up to the first space. If
						// there is no space, IndexOf gives -1 and the whole name is kept.
						strPropertyDef = strPropertyDef.Substring(strPropertyDef.IndexOf(" ") + 1);
					}
				
					switch(mConvertedType)
					{
						case DataType.number_array:
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, 
									"instance void " + strPropertyDef + "::set_" + strPArg + "(" + 
									Parser.LongDataType(DataType.number, "") + ")", mhItem);
							break;

						case DataType.string_array:
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call, 
								"instance void " + strPropertyDef + "::set_" + strPArg + "(" + 
								Parser.LongDataType(DataType.short_string, "") + ")", mhItem);
							break;

						case DataType.short_string:
							CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt, "instance void " + strPropertyDef + "::set_" + strPArg + "(int32,!0)", mhItem);
							break;

					}
					break;

			}

		}

		/// <summary>
		/// Returns the constant's value text, or "" after logging a severe error. TRUE and FALSE
		/// resolve to "1" and "0" except for string or resource constants. Any other name must be a
		/// globalCode symbol whose data type exactly matches constType.
		/// </summary>
		public string ResolveConstant(DataType constType, SALSymbolTable st, int hItem)
		{
			ISymbol foundItem = null;
			mhItem = hItem;

			// See if our reference is a language constant
			// If so, then return the appropriate numeric constant
			if((mstrBaseText == "TRUE") || (mstrBaseText == "FALSE"))
			{
				// TRUE and FALSE are numeric, so they cannot stand for string or resource
				// constants.
				if(constType == DataType.short_string || constType == DataType.resource)
				{
					CompilationContext.ErrorEngine.Add
						(new ErrorItem(ErrorCode.CompileInvalidConstantType, ErrorSeverity.SevereError,
						mhItem, ""));
					return "";
				}
				else
				{
					if (mstrBaseText == "TRUE")
						return "1";
					else
						return "0";
				}
			}
			
			// Search for it in the symble table
			if(st.FindItem(mstrBaseText, ref foundItem) == false)
			{
				CompilationContext.ErrorEngine.Add(ErrorCode.CompileReferenceUnknown,
					ErrorSeverity.SevereError, mhItem, mstrBaseText);
				return "";
			}
				
			// Error if not a reference
			if(foundItem.SymbolType != SymbolType.globalCode)
			{
				CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidConstantRef,
					ErrorSeverity.SevereError, mhItem, foundItem.SymbolName));
				return "";
			}
	
			// Error if not the same type
			if(foundItem.DataType != constType)
			{
				CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidConstantType,
					ErrorSeverity.SevereError, mhItem, ""));
				return "";
			}
			
			// We have what we are looking for - return the resolved value
			return foundItem.GetResolvedValue(st);				

		}


		//***********************************************************************
		// given a found symbol, start analyzing the references it to generate
		// load commands

		private void AnalyzeFoundReference(ISymbol foundItem, string newReference, ArgInfoList argInfo, SALSymbolTable st)
		{
			// Define the data type we want to convert to
			mConvertedType = foundItem.DataType;
			mConvertedValue = newReference;

			// Analyze the reference
			switch(foundItem.SymbolType)
			{
				case SymbolType.localdata:
					AnalyzeFoundVariableReference(foundItem, st);
					break;

				case SymbolType.formalArg:
				case SymbolType.byRefArg:
					AnalyzeFoundParameterReference(foundItem, st);
					break;

				case SymbolType.function:
					AnalyzeFoundFunctionReference(foundItem, argInfo, st);
					break;

				case SymbolType.window:
					AnalyzeFoundWindowReference(foundItem, st);
					break;		

				case SymbolType.@class:
					AnalyzeFoundClassReference(foundItem, st);
					break;

				case SymbolType.globalCode:
					AnalyzeFoundConstantReference(foundItem, st);
					break;

			}
				
			// if we have a dot reference, the loads must be handled very carefully
			// but that is beyond v1
		}

		//***********************************************************************

		private void AnalyzeFoundConstantReference(ISymbol foundItem, SALSymbolTable st)
		{
			// See if the reference is a simple literal, system constant, or
			// a resource reference.  Set the ConvertedContant to
			// the value of the item.

			// This approach works for all constant types until resources are found...
			if(mConvertedType != DataType.resource)
			{
				meConvertedRefType = ConvertedRefType.literal;
				mConvertedValue =  foundItem.GetResolvedValue(st);
				// A currency value without a '.' is loaded as an integer literal. The decimal path
				// in EmitLoad needs a '.' to compute the scale.
				if(mConvertedType == DataType.currency)
					if (mConvertedValue.IndexOf(".") == -1)
						mConvertedType = DataType.integer;
			}
			else
			{
				//Resources are static fields on the app's globals class
				meConvertedRefType = ConvertedRefType.staticField;
				// Resources are not inlined. They load from the app's _globals class as a static
				// field, for example "<type> Ns.App_globals::resName".
				mConvertedValue = Parser.LongDataType(mConvertedType, "") + " " + st.AppNamespace + "." + st.AppName +
					"_globals::" + foundItem.SymbolName;
			}

		}

		//***********************************************************************

		// Determine the data type of a reference to a variable
		// displaying messages as needed
		private void AnalyzeFoundVariableReference(ISymbol foundItem, SALSymbolTable st)
		{
			// A variable with no parent is global and lives as a static field on the _globals
			// class.
			if(foundItem.ParentSymbol == null)
			{
				//Globals are implemented as static variables in the app class
				meConvertedRefType = ConvertedRefType.staticField;
				mConvertedValue = Parser.LongDataType(mConvertedType, "") + " " + 
					st.AppNamespace + "." + st.AppName + "_globals::" + foundItem.SymbolName;
			}
			// Parent is a function
			else if(foundItem.ParentSymbol.SymbolType == SymbolType.function)
			{
				if(mcArrayExpressions == null || mcArrayExpressions.Count == 0)
				{
					meConvertedRefType = ConvertedRefType.functionVariable;
				}
				else
				{
					meConvertedRefType = ConvertedRefType.propertyCall;
					// XOR flips the indexed flag rather than clearing it. For a type that carries
					// the flag this removes it; for one that does not, it sets it.
					mConvertedType = foundItem.DataType ^ DataType.indexed;
				}
			}
			// Parent is a window, report or form
			else if(foundItem.ParentSymbol.SymbolType ==  SymbolType.window)
			{
				//data in forms/reports/windows are all properties
				if(mcArrayExpressions == null || mcArrayExpressions.Count == 0)
				{
					meConvertedRefType = ConvertedRefType.instanceField;
				}
				else
				{
					meConvertedRefType = ConvertedRefType.propertyCall;
					mConvertedType = foundItem.DataType ^ DataType.indexed;
				}
			}
			// Parent is a class
			// This is only a single dot scenerio
			else if(foundItem.ParentSymbol.SymbolType == SymbolType.@class)
			{
				// variables in classes are all fields
				meConvertedRefType = ConvertedRefType.classfield;
			}

			// if the variable has an array reference, analyze as literal
			if(mcArrayExpressions != null)
				for(int index = 0; index < mcArrayExpressions.Count; index++)
					if(((SALExpression) mcArrayExpressions[index]).ExpressionType == SALExpression.ExpType.ExpTypeLiteral)
						((SALLiteral)((SALExpression) mcArrayExpressions[index]).Singleton).Analyze(mhItem, true);
					else
						CompilationContext.ErrorEngine.Add(ErrorCode.CompileInvalidArrayIndex, ErrorSeverity.Error, mhItem, "");
		}


		//***********************************************************************

		// Determine the data type of a reference to a function parameter
		// displaying messages as needed
		private void AnalyzeFoundParameterReference(ISymbol foundItem, SALSymbolTable st)
		{
			if(foundItem.ParentSymbol.SymbolType == SymbolType.function)
			{
				if(foundItem.SymbolType == SymbolType.formalArg)
					meConvertedRefType = ConvertedRefType.functionParameter;
				else
					meConvertedRefType = ConvertedRefType.functionByRefParameter;
			}
			else
			{
				// A parameter whose parent is not a function is reached as an instance field.
				meConvertedRefType =  ConvertedRefType.instanceField;
			}
		}


		//***********************************************************************
		// Determine the data type of a reference to a variable
		// displaying messages as needed
		private void AnalyzeFoundFunctionReference(ISymbol foundItem, ArgInfoList  argInfo, SALSymbolTable st)
		{
			if(foundItem is SALLanguageFunction)
			{
				meConvertedRefType = ConvertedRefType.globalFunction;

				//	Push our arg info down to the SALLanguageFunction helper class
				if (argInfo != null)
				{
					foundItem.LoadArgInfo(argInfo);
					if (((SALLanguageFunction)foundItem).AddFormArgs == true)
					mFcnNeedsFormArgs = true;
				}

				// "HARDCODE" is passed on unchanged as the converted value rather than being built
				// into a runtime method reference.
				if(((SALLanguageFunction) foundItem).RuntimeFunction != "HARDCODE")
				{
					SALLanguageFunction	fcn = foundItem as SALLanguageFunction;

					// The runtime library depends on the compile target. WinForm uses
					// RuntimeLibrary; every other target uses WpfRuntimeLibrary.
					string		library = 
						CompilationContext.CompileTarget == CompileTarget.WinForm ?
						fcn.RuntimeLibrary :
						fcn.WpfRuntimeLibrary;

					mConvertedValue = Parser.LongDataType(mConvertedType, "") + " [" + library + "]"  +
						fcn.RuntimeNamespace +  
						 "." + fcn.RuntimeFunction;
				}
				else
					mConvertedValue = "HARDCODE";
			}
			else if(foundItem.ParentSymbol == null)
			{
				meConvertedRefType = ConvertedRefType.globalFunction;
				// Global user functions are referenced as static members of the _globals class.
				if(argInfo != null) foundItem.LoadArgInfo(argInfo);
				mConvertedValue = Parser.LongDataType(mConvertedType, "") + " " + 
				st.AppNamespace + "." + st.AppName + "_globals::" + foundItem.SymbolName;
			}
			else
			{
				meConvertedRefType = ConvertedRefType.instancefunction;
				if(argInfo != null) foundItem.LoadArgInfo(argInfo);
			}

		}

		//***********************************************************************

		// we are always reducting references to windows to either a load of a static field
		// instance field, or a property call to a class
		private void AnalyzeFoundWindowReference(ISymbol foundItem, SALSymbolTable st)
		{
			if(foundItem.DataType == DataType.form || foundItem.DataType == DataType.frame || 
				foundItem.DataType == DataType.report)
			{
				meConvertedRefType = ConvertedRefType.template;
				mConvertedValue = foundItem.FullName;
			}
			else
			{
				meConvertedRefType = ConvertedRefType.instanceField;
			}

		}

		//***********************************************************************

		// Determine the data type of a reference to a variable
		// displaying messages as needed
		private void AnalyzeFoundClassReference(ISymbol foundItem, SALSymbolTable st)
		{
			// mConvertedValue here is the newReference text from FindReference. Only "this" is
			// supported, and any other class reference logs a severe error.
			if(mConvertedValue == "this")
			{
				meConvertedRefType = ConvertedRefType.thisself;
			}
			else
			{
				// this is probably not a single dot scenerio
				CompilationContext.ErrorEngine.Add(ErrorCode.CompileUnsupportedReference,
					ErrorSeverity.SevereError, mhItem, mstrBaseText);
			}

		}


		//*******************************************************************
		// The reference has none or maximum of single dot.  Find it and return true.
		// Add ErrorMessage and return false if not found
		private bool FindSimpleReference(ISymbol searchScope, SALSymbolTable st, ArgInfoList argInfo, int hItem, ScopeSwitchList scopeList, ref ISymbol foundItem, ref string newReference)
		{
			// First, handle the built in scenerio where our reference is a built in keyword
			if(FindAndAnalyzeBuiltInKeyWord())
				return true;


			// Get ready to search...
			// Search for the identifier in the specified search scope
			if(searchScope != null && searchScope.FindItem(mstrBaseText, ref newReference, ref foundItem, scopeList))
				return true;

			// Search for the identifier in the symbol table
			if(st.FindItem(mstrBaseText, ref foundItem))
			{
				// Let's turn our found item into something intelligent
				if(foundItem is SALLanguageFunction)
				{
					// The name was found in the global symbol table. A language function with no
					// implementation is rejected here, even though the table knows it.
					if(!((SALLanguageFunction) foundItem).Implemented)
					{
						CompilationContext.ErrorEngine.Add(ErrorCode.CompileUnsupportedSalFcn,
							ErrorSeverity.Error, mhItem, foundItem.SymbolName);
						return false;
					}
				}
				else if(foundItem.SymbolType == SymbolType.window)
				{
					// Reset our scope list with window info rather than calling a function
					scopeList.Clear();
					// A window found globally replaces every switch collected so far. A report
					// gets childReport with no name, and other windows get childWindow with the
					// source name.
					if(foundItem.DataType == DataType.report)
						scopeList.Add(ScopeSwitchType.childReport);
					else
						scopeList.Add(ScopeSwitchType.childWindow, mstrBaseText);
				}
				// Any other global symbol is returned as found, with no scope switch added.
				return true;
			}

			// We did not find the item - return as such
			CompilationContext.ErrorEngine.Add(ErrorCode.CompileReferenceUnknown,
				ErrorSeverity.SevereError, hItem, mstrBaseText);
			// Reached only when no lookup matched. The error uses the hItem argument, not mhItem.
			return false;
		}

		//*******************************************************************
		// The reference has none or maximum of single dot
		// Add ErrorMessage and return false if not found
		// First, handle the built in scenerio where our reference is a built in keyword
		private bool FindAndAnalyzeBuiltInKeyWord()
		{
			// Is the references a reference to TRUE or FALSE?  There were found in other dictionaries....
			if(mstrBaseText == "TRUE")
			{
				// TRUE and FALSE are integer literals "1" and "0". They are matched before any
				// symbol lookup.
				mConvertedType = DataType.integer;
				meConvertedRefType = ConvertedRefType.literal;
				mConvertedValue = "1";
				return true;
			}
				
			if(mstrBaseText == "FALSE")
			{
				mConvertedType = DataType.integer;
				meConvertedRefType = ConvertedRefType.literal;
				mConvertedValue = "0";
				return true;
			}

			// Is the reference a reference to the data members of the SQL Handler?
			if(mstrBaseText == "SqlDatabase")
			{
				// These connection settings convert to static setters on SqlHandle, so they are
				// only usable as store targets through EmitStore.
				mConvertedType = DataType.short_string;
				meConvertedRefType = ConvertedRefType.staticPropertyCall;
				mConvertedValue = "void [SalDatabase3]AppConverters.SalCompatibility.Database.SqlHandle::set_SqlDatabase(string)";
				return true;
			}
			if(mstrBaseText == "SqlUser")
			{
				mConvertedType = DataType.short_string;
				meConvertedRefType = ConvertedRefType.staticPropertyCall;
				mConvertedValue = "void [SalDatabase3]AppConverters.SalCompatibility.Database.SqlHandle::set_SqlUser(string)";
				return true;
			}
			if(mstrBaseText == "SqlPassword")
			{
				mConvertedType = DataType.short_string;
				meConvertedRefType = ConvertedRefType.staticPropertyCall;
				mConvertedValue = "void [SalDatabase3]AppConverters.SalCompatibility.Database.SqlHandle::set_SqlPassword(string)";
				return true;
			}


			// Is the reference a reference to NULL?
			if(mstrBaseText == "hWndNULL")
			{
				// hWndNULL and BINARY_Null become "null" literals, which EmitLoad turns into a
				// null load.
				mConvertedType = DataType.window_handle;
				meConvertedRefType = ConvertedRefType.literal;
				mConvertedValue = "null";
				return true;
			}

			// Is the reference a reference to the ribbon bar setting?
			if(mstrBaseText == "bMenuBarAsRibbonBar")
			{
				mConvertedType = DataType.boolean;
				meConvertedRefType = ConvertedRefType.staticPropertyCall;
				mConvertedValue = "void [SalWindowsM]AppConverters.SalCompatibility.Windows.SalSolution::set_MenuBarAsRibbonBar(bool)";
				return true;
			}

			// is there a binary constant
			if(mstrBaseText == "BINARY_Null")
			{
				mConvertedType = DataType.binary;
				meConvertedRefType = ConvertedRefType.literal;
				mConvertedValue = "null";
				return true;
			}

			// False means the name is not a built-in, and the symbol searches continue.
			return false;
		}

	}


}
