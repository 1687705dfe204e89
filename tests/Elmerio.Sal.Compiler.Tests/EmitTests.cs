/*
 * Checks the IL text that statements, constant folding and type helpers produce. The main test
 * emits a function with set, call, if/else, while with break, select with case and default, and
 * return, then checks the locals, the .line directives and that each branch lands on a label; a
 * second pass checks negation and large or date literals. The other tests cover the WPF assembly
 * name, ResolveConstant and the static type rules of Parser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Elmerio.Sal.SymbolTable;
using Xunit;

namespace Elmerio.Sal.Compiler.Tests
{
    public class EmitTests
    {
        [Fact]
        public void EmitWritesAFunctionBodyWithResolvedBranches()
        {
            DemoApp app = new DemoApp();
            string il = app.Emit(() =>
            {
                Emit(app, StatementType.StateSet, "nTotal = nPrice * 2 + MAX_ITEMS", 1);
                Emit(app, StatementType.StateCall, "SalStrLength(sLabel)", 2);
                // JumpItem 5 and JumpItem2 7 name the hItems of the else and of the while after
                // the if/else.
                SALStatement ifTotal = Emit(app, StatementType.StateIf, "nTotal > 10", 3, 5, 7);
                Emit(app, StatementType.StateSet, "bOk = TRUE", 4);
                // EmitEnd closes the if's block after its body and before the else is emitted.
                ifTotal.EmitEnd();
                SALStatement otherwise = Emit(app, StatementType.StateElse, "", 5, 0, 7);
                Emit(app, StatementType.StateSet, "bOk = FALSE", 6);
                otherwise.EmitEnd();
                // The loop names 10, the select after it, and its own hItem 7; the break inside
                // also names 10.
                SALStatement loop = Emit(app, StatementType.StateWhile, "nTotal > 0", 7, 10, 7);
                Emit(app, StatementType.StateSet, "nTotal = nTotal - 1", 8);
                Emit(app, StatementType.StateBreak, "", 9, 10);
                loop.EmitEnd();
                // Built by hand because the helper sets no SelectBranchs: each entry gives the
                // hItem, value and kind of one case, and JumpItem 15 is the hItem the case's break
                // also targets.
                SALStatement select = new SALStatement { hItem = 10, JumpItem = 15 };
                select.SelectBranchs = new List<SelectCaseInfo>
                {
                    new SelectCaseInfo(11, "1", StatementType.StateCase),
                    new SelectCaseInfo(13, "", StatementType.StateDefault)
                };
                select.Parse(StatementType.StateSelect, "nTotal", new Parser(), app.Function);
                select.Analyze(app.Function, app.Table, 10);
                select.Emit(app.Function);
                Emit(app, StatementType.StateCase, "1", 11);
                Emit(app, StatementType.StateBreak, "", 12, 15);
                Emit(app, StatementType.StateDefault, "", 13);
                Emit(app, StatementType.StateSet, "bOk = FALSE", 14);
                Emit(app, StatementType.StateReturn, "nTotal", 15);
                // One more branch to the function's end-with-return label, after the return
                // statement.
                CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, EmitEngine.END_OF_FUNCTION_WITH_RETURN, 15);
            });

            Assert.Empty(CompilationContext.ErrorEngine.Items);
            Assert.Contains(".locals init ([0] valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalDecimal nTotal,", il);
            Assert.Contains("[1] bool bOk,", il);
            // After the two locals declared by DemoApp.Emit, one more int64 local is expected,
            // added during emission.
            Assert.Contains("[2] int64 SAL$0002)", il);
            for (int hItem = 1; hItem <= 15; hItem++)
            {
                // Every hItem from 1 to 15 must appear in a .line directive.
                Assert.Contains(".line " + hItem + "," + hItem + ":0,0", il);
            }

            // Maps each instruction label to its opcode; ToDictionary throws if a label repeats.
            Dictionary<string, string> lines = Regex.Matches(il, @"(IL_[0-9a-f]{4}): (\S+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // Opcode and target of each br, brtrue or beq, in text order.
            List<string[]> branches = Regex.Matches(il, @"(IL_[0-9a-f]{4}): (br|brtrue|beq) +(\S*)")
                .Select(m => new[] { m.Groups[2].Value, m.Groups[3].Value }).ToList();
            // The expected opcodes of all twelve branches, in text order.
            Assert.Equal(new[] { "brtrue", "br", "br", "brtrue", "br", "br", "beq", "br", "br", "br", "br", "br" }, branches.Select(b => b[0]));
            // Every branch target must be the label of an emitted instruction, so no branch is
            // left unresolved.
            Assert.All(branches, b => Assert.True(lines.ContainsKey(b[1]), b[1] + " is not a label"));
            // The second-to-last branch must land on ret and the last on ldc.i4.0.
            Assert.Equal("ret", lines[branches[^2][1]]);
            Assert.Equal("ldc.i4.0", lines[branches[^1][1]]);
            // A zero is expected to be loaded as int32, made into a System.Decimal and passed on
            // to a call returning a value type.
            Assert.Matches(@"ldc.i4.0\s+IL_\w+: newobj   instance void \[mscorlib\]System.Decimal::.ctor\(int32\)\s+IL_\w+: call\s+valuetype", il);

            // Added only now, to the same table the second pass analyzes against.
            app.Table.Add(new SALSymbol("REBATE", SymbolType.globalCode, DataType.currency, null) { Value = "-5000000000.5" });
            il = app.Emit(() =>
            {
                Emit(app, StatementType.StateSet, "nTotal = -nPrice * -5", 1);
                // REBATE and the literal have the same magnitude and opposite signs.
                Emit(app, StatementType.StateSet, "nTotal = REBATE + 5000000000.5", 2);
                Emit(app, StatementType.StateSet, "bOk = 2024-05-01-10.30.00.123456 = 2024-05-01", 3);
            });
            Assert.Empty(CompilationContext.ErrorEngine.Items);
            // nPrice is expected to be converted, negated with Decimal::op_UnaryNegation and
            // converted back, while -5 is loaded directly as the int64 -5.
            Assert.Matches(@"ldarg   nPrice\s+IL_\w+: call .*op_Explicit.*\s+IL_\w+: call .*Decimal::op_UnaryNegation.*\s+IL_\w+: call .*op_Implicit.*\s+IL_\w+: ldc.i8   -5", il);
            // The two operands of the REBATE statement are expected to share three leading loads
            // and differ only in the next one, ldc.i4.1 against ldc.i4.0, both followed by
            // ldc.i4.s 1.
            string bits = @"ldc.i4   0xa43b7405\s+IL_\w+: ldc.i4   0xb\s+IL_\w+: ldc.i4.0\s+IL_\w+: ";
            Assert.Matches(bits + @"ldc.i4.1\s+IL_\w+: ldc.i4.s   1\s", il);
            Assert.Matches(bits + @"ldc.i4.0\s+IL_\w+: ldc.i4.s   1\s", il);
            // A literal of the third statement is expected to be built by newobj after loads of 0
            // and 123.
            Assert.Matches(@"ldc.i4.s   0\s+IL_\w+: ldc.i4.s   123\s+IL_\w+: newobj", il);
        }

        /// <summary>
        /// Runs Parse and Analyze through DemoApp.Statement, then sets both jump targets, 0 when
        /// not given, before Emit.
        /// </summary>
        private static SALStatement Emit(DemoApp app, StatementType type, string line, int hItem, int jump = 0, int jump2 = 0)
        {
            SALStatement statement = app.Statement(type, line, hItem);
            statement.JumpItem = jump;
            statement.JumpItem2 = jump2;
            statement.Emit(app.Function);
            return statement;
        }

        [Fact]
        public void WpfTargetRenamesTheWindowsAssembly()
        {
            DemoApp app = new DemoApp();
            // The target is set after the DemoApp constructor, which sets WinForm, and put back
            // right after emitting, before any assert can throw.
            CompilationContext.CompileTarget = CompileTarget.WPF;
            string il = app.Emit(() => app.Statement(StatementType.StateSet, "sCustomer = frmOther.sName", 1).Emit(app.Function));
            CompilationContext.CompileTarget = CompileTarget.WinForm;

            // Under WPF the windows assembly reference is renamed and the WinForm name no longer
            // appears.
            Assert.Contains("object [Elmerio.Cougar.SalWindows]", il);
            Assert.DoesNotContain("[SalWindowsM]", il);
        }

        [Fact]
        public void ResolveConstantFoldsExpressions()
        {
            DemoApp app = new DemoApp();
            // MAX_ITEMS is 20, so (20 - 5) / 3 = 5.
            Assert.Equal("5", app.Expression("(MAX_ITEMS - 5) / 3").ResolveConstant(DataType.currency, app.Table, 1));
            // String constants concatenate without their quotes: 'A' || 'Orders' gives AOrders.
            Assert.Equal("AOrders", app.Expression("'A' || TITLE").ResolveConstant(DataType.String, app.Table, 2));
            // Unary minus over a group: -(20 - 5) = -15.
            Assert.Equal("-15", app.Expression("-(MAX_ITEMS - 5)").ResolveConstant(DataType.currency, app.Table, 2));
            Assert.Empty(CompilationContext.ErrorEngine.Items);

            // Failures return an empty string and report an error: a String constant where
            // currency is wanted, then division by zero.
            Assert.Equal("", app.Expression("TITLE").ResolveConstant(DataType.currency, app.Table, 3));
            Assert.Equal("", app.Expression("MAX_ITEMS / (5 - 5)").ResolveConstant(DataType.currency, app.Table, 4));
            // The two errors are expected in that order, the division by zero as SyntaxError.
            Assert.Equal(new[] { ErrorCode.CompileInvalidConstantType, ErrorCode.SyntaxError }, CompilationContext.ErrorEngine.Items.Select(i => i.Code));
        }

        [Fact]
        public void TypeRules()
        {
            Assert.Equal(DataType.Number, Parser.DatatypeToEnum("NUM"));
            Assert.Equal(DataType.String | DataType.Array, Parser.DatatypeToEnum("STRARRAY"));
            // A type name Parser does not know maps to Object.
            Assert.Equal(DataType.Object, Parser.DatatypeToEnum("Whatever"));

            Assert.Equal("bool", Parser.LongDataType(DataType.Boolean, ""));
            Assert.Equal("class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalForm", Parser.LongDataType(DataType.Form, ""));
            Assert.Equal("class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalNumericArray`1<valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalLong>",
                Parser.LongDataType(DataType.Long | DataType.Array, ""));
            Assert.Equal("class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalArray`1<string>", Parser.LongDataType(DataType.string_array, ""));
            // For object arrays the element type is the class name passed in.
            Assert.Equal("class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalArray`1<Demo.Order>", Parser.LongDataType(DataType.Object | DataType.Array, "Demo.Order"));
            Assert.Equal("Pushbutton", Parser.EnumToDatatype(DataType.PushButton));
            // Form has no name here and maps to an empty string.
            Assert.Equal("", Parser.EnumToDatatype(DataType.Form));

            Assert.True(Parser.TypeIsField(DataType.ColumnString));
            Assert.False(Parser.TypeIsField(DataType.PushButton));
            Assert.True(Parser.TypeIsNumeric(DataType.Long));
            Assert.False(Parser.TypeIsNumeric(DataType.String));
            Assert.True(Parser.TypeIsString(DataType.AlphaString));
            Assert.False(Parser.TypeIsString(DataType.Number));
            Assert.True(Parser.TypeIsWindow(DataType.Form));
            Assert.False(Parser.TypeIsWindow(DataType.PushButton));

            // Same types, Boolean from String, Number from Long, SqlStatement from String and
            // fitting window kinds are allowed; CheckBox into Window and String into Date are not.
            Assert.True(Parser.AssignmentLegal(DataType.Date, DataType.Date));
            Assert.True(Parser.AssignmentLegal(DataType.Boolean, DataType.String));
            Assert.True(Parser.AssignmentLegal(DataType.Number, DataType.Long));
            Assert.True(Parser.AssignmentLegal(DataType.SqlStatement, DataType.String));
            Assert.True(Parser.AssignmentLegal(DataType.Window, DataType.Mdi));
            Assert.False(Parser.AssignmentLegal(DataType.Window, DataType.CheckBox));
            Assert.True(Parser.AssignmentLegal(DataType.Messageable, DataType.Window));
            Assert.False(Parser.AssignmentLegal(DataType.Date, DataType.String));
        }
    }
}
