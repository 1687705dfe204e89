/*
 * Builds a small symbol table by hand, reads the statement file named by the first argument, and
 * compiles each line as part of the body of frmMain.CalcTotal. Each line is sorted by its first
 * word into a comment, Set, Call or Return statement, then parsed and analyzed against CalcTotal
 * and the table. A parse failure goes to the shared error engine, with the line number as hItem.
 * If that engine holds any error, the errors are printed and the exit code is 1. Otherwise the
 * method header, the locals and each statement's IL go through an EmitEngine into a .il file
 * beside the input, which is then printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elmerio.Sal.Compiler;
using Elmerio.Sal.SymbolTable;

namespace SalCompileExample
{
    /// <summary>
    /// Compiles a file of SAL statements as the body of frmMain.CalcTotal of application Demo,
    /// and prints the IL of the method.  Plays the caller's part: it builds the symbol table
    /// and hands each statement its hItem (the line number).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SALSymbolTable st = new SALSymbolTable { AppName = "Demo", AppNamespace = "Demo" };
            // The constant keeps its value as SAL source text, and SALSymbol.GetResolvedValue
            // parses "10 * 2" only when it is asked for.
            st.Add(new SALSymbol("MAX_ITEMS", SymbolType.globalCode, DataType.currency, null) { Value = "10 * 2" });
            st.Add(new SALSymbol("TITLE", SymbolType.globalCode, DataType.String, null) { Value = "'Orders'" });
            st.Add(new SALSymbol("nOrders", SymbolType.localdata, DataType.Number, null));
            SALLanguageFunction strLength = new SALLanguageFunction("SalStrLength", DataType.Number)
            {
                Implemented = true,
                RuntimeLibrary = "SalSystem3",
                WpfRuntimeLibrary = "SalSystem3",
                RuntimeNamespace = "TorbeTix.SalCompatibility.SalSystem",
                RuntimeFunction = "SalString::Length"
            };
            // The new symbol is not kept because its constructor adds it to the children of
            // strLength. That is how LoadArgInfo later finds one string argument for SalStrLength.
            new SALSymbol("sString", SymbolType.formalArg, DataType.String, strLength);
            st.Add(strLength);
            SALSymbol form = new SALSymbol("frmMain", SymbolType.window, DataType.Form, null);
            st.Add(form);
            new SALSymbol("sCustomer", SymbolType.localdata, DataType.String, form);
            // The parameters and locals of CalcTotal are children in this order. The header
            // written by engine.Add and the AddLocalVar calls must declare the same names, types
            // and order by hand.
            SALSymbol calcTotal = new SALSymbol("CalcTotal", SymbolType.function, DataType.Number, form);
            new SALSymbol("nPrice", SymbolType.formalArg, DataType.Number, calcTotal);
            new SALSymbol("sLabel", SymbolType.byRefArg, DataType.String, calcTotal);
            new SALSymbol("nTotal", SymbolType.localdata, DataType.Number, calcTotal);
            new SALSymbol("bOk", SymbolType.localdata, DataType.Boolean, calcTotal);

            string[] lines = File.ReadAllLines(args[0]);
            List<SALStatement> body = new List<SALStatement>();
            for (int i = 0; i < lines.Length; i++)
            {
                int hItem = i + 1;
                string line = lines[i].Trim();
                // The line is trimmed first so that indentation does not leave an empty keyword.
                // For "Set nTotal = 1" the keyword is "Set".
                string keyword = line.Split(' ')[0];
                StatementType type;
                // A comment is recognised by its "!" prefix, because its first word can be "!note"
                // rather than "!".
                if (line.StartsWith("!"))
                    type = StatementType.StateComment;
                else if (keyword == "Set")
                    type = StatementType.StateSet;
                else if (keyword == "Call")
                    type = StatementType.StateCall;
                else if (keyword == "Return")
                    type = StatementType.StateReturn;
                else
                {
                    if (line != "")
                        Console.Error.WriteLine("line " + hItem + ": '" + keyword + "' is not handled by this example, skipped");
                    // A skipped line adds neither a statement nor an error, so it does not block
                    // emitting. Blank lines are skipped without a message.
                    continue;
                }

                SALStatement statement = new SALStatement { hItem = hItem };
                try
                {
                    // For a keyword statement only the text after the keyword is passed, so "Set
                    // nTotal = 1" gives " nTotal = 1". A comment is passed whole.
                    statement.Parse(type, type == StatementType.StateComment ? line : line.Substring(keyword.Length), new Parser(), calcTotal);
                    statement.Analyze(calcTotal, st, hItem);
                    body.Add(statement);
                }
                catch (SALParseException e)
                {
                    // A statement whose Parse or Analyze throws is never added to body.
                    CompilationContext.ErrorEngine.Add(e.FailureReason, e.FailureSeverity, hItem, line);
                }
            }

            // This counts every item in the shared engine, not only the ones added by the catch
            // above.
            if (CompilationContext.ErrorEngine.Items.Count > 0)
            {
                foreach (ErrorItem error in CompilationContext.ErrorEngine.Items)
                    Console.WriteLine(error);
                return 1;
            }

            // For an input "calc.sal" the output is "calc.il".
            string ilPath = Path.ChangeExtension(args[0], ".il");
            EmitEngine engine = new EmitEngine();
            engine.Open(ilPath);
            // The engine is opened and made the shared one before any statement's Emit call.
            CompilationContext.EmitEngine = engine;
            engine.Add(".method public hidebysig instance " + Parser.LongDataType(DataType.Number, "") + " CalcTotal(" +
                Parser.LongDataType(DataType.Number, "") + " nPrice, " + Parser.LongDataType(DataType.String, "") + "& sLabel) cil managed");
            engine.Add("{");
            engine.BeginMethod(DataType.Number);
            engine.AddLocalVar(DataType.Number, "nTotal");
            engine.AddLocalVar(DataType.Boolean, "bOk");
            foreach (SALStatement statement in body)
                statement.Emit(calcTotal);
            int numLines = 0;
            engine.EndMethod(ref numLines);
            engine.Add("}");
            engine.Close();

            Console.Write(File.ReadAllText(ilPath));
            return 0;
        }
    }
}
