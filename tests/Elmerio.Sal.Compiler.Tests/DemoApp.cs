/*
 * Test fixture for the compiler: it resets the shared CompilationContext and builds a symbol table
 * with three constants, the SalStrLength built-in, frmMain holding sCustomer and function
 * CalcTotal, and frmOther holding sName. Statement parses and analyzes one line as a statement of
 * CalcTotal, Expression only parses, and Emit wraps generated code in a method written to a
 * temporary IL file and returns its text.
 */
using System;
using System.IO;
using Elmerio.Platform.ErrorEngine;
using Elmerio.Sal.Compiler;
using Elmerio.Sal.SymbolTable;
using Xunit;

// CompilationContext is static: the tests share it and run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elmerio.Sal.Compiler.Tests
{
    /// <summary>
    /// Plays the caller's part: a symbol table for application Demo with form frmMain and its
    /// function CalcTotal, and statements parsed and analyzed as the body of CalcTotal.
    /// </summary>
    internal class DemoApp
    {
        public SALSymbolTable Table = new SALSymbolTable { AppName = "Demo", AppNamespace = "Demo" };
        public SALSymbol Form;
        public SALSymbol Function;

        public DemoApp()
        {
            // A fresh ErrorEngine per fixture keeps earlier tests' errors out of Items.
            CompilationContext.ErrorEngine = new ErrorEngine();
            CompilationContext.CompileTarget = CompileTarget.WinForm;
            // Constant values are SAL expression text; MAX_ITEMS folds to 20 and LIMIT, which uses
            // it, to 25.
            Constant("MAX_ITEMS", DataType.currency, "10 * 2");
            Constant("LIMIT", DataType.currency, "MAX_ITEMS + 5");
            Constant("TITLE", DataType.String, "'Orders'");
            SALLanguageFunction length = new SALLanguageFunction("SalStrLength", DataType.Number)
            {
                Implemented = true, RuntimeLibrary = "SalSystem3", WpfRuntimeLibrary = "SalSystem3",
                RuntimeNamespace = "TorbeTix.SalCompatibility.SalSystem", RuntimeFunction = "SalString::Length"
            };
            // sText is made with length as parent, which gives SalStrLength its String parameter;
            // the object itself is not kept.
            new SALSymbol("sText", SymbolType.formalArg, DataType.String, length);
            Table.Add(length);
            // Only top-level symbols go into Table; CalcTotal and the variables are reached
            // through their parents.
            Form = new SALSymbol("frmMain", SymbolType.window, DataType.Form, null);
            Table.Add(Form);
            new SALSymbol("sCustomer", SymbolType.localdata, DataType.String, Form);
            Function = new SALSymbol("CalcTotal", SymbolType.function, DataType.Number, Form);
            new SALSymbol("nPrice", SymbolType.formalArg, DataType.Number, Function);
            new SALSymbol("sLabel", SymbolType.byRefArg, DataType.String, Function);
            new SALSymbol("nTotal", SymbolType.localdata, DataType.Number, Function);
            new SALSymbol("bOk", SymbolType.localdata, DataType.Boolean, Function);
            SALSymbol other = new SALSymbol("frmOther", SymbolType.window, DataType.Form, null);
            new SALSymbol("sName", SymbolType.localdata, DataType.String, other);
            Table.Add(other);
        }

        private void Constant(string name, DataType type, string value)
        {
            Table.Add(new SALSymbol(name, SymbolType.globalCode, type, null) { Value = value });
        }

        /// <summary>
        /// The same hItem is given to the statement and to Analyze, so errors found during analysis
        /// carry it.
        /// </summary>
        public SALStatement Statement(StatementType type, string line, int hItem)
        {
            SALStatement statement = new SALStatement { hItem = hItem };
            statement.Parse(type, line, new Parser(), Function);
            statement.Analyze(Function, Table, hItem);
            return statement;
        }

        /// <summary>
        /// Parses without analysis, as a plain expression rather than a set, discarding the comment
        /// and lValue outputs.
        /// </summary>
        public SALExpression Expression(string text)
        {
            string comment = "";
            SALReference lValue = null;
            return new Parser().Parse(text, false, ref comment, ref lValue);
        }

        /// <summary>
        /// Emits a Number function whose locals are nTotal and bOk; body emits its statements.
        /// Returns the IL text.
        /// </summary>
        public string Emit(Action body)
        {
            // A new GUID name keeps each call's file apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".il");
            EmitEngine engine = new EmitEngine();
            Assert.True(engine.Open(path));
            // Statements emit through CompilationContext.EmitEngine, so it must be set before body
            // runs.
            CompilationContext.EmitEngine = engine;
            engine.BeginMethod(DataType.Number);
            // Declared in this order, they become locals 0 and 1 of the written method.
            engine.AddLocalVar(DataType.Number, "nTotal");
            engine.AddLocalVar(DataType.Boolean, "bOk");
            body();
            int lines = 0;
            // The line count returned through lines is not used.
            engine.EndMethod(ref lines);
            // Closing comes before ReadAllText so the read sees what the engine wrote.
            engine.Close();
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }
    }
}
