/*
 * Checks what Analyze leaves on a parsed statement inside CalcTotal of DemoApp: the kind and
 * converted value of each reference, the emitted load of window fields, and the errors it reports.
 * Each test builds a new DemoApp, which replaces the shared ErrorEngine, so Items holds only that
 * test's errors.
 */
using System.Linq;
using Elmerio.Sal.SymbolTable;
using Xunit;

namespace Elmerio.Sal.Compiler.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void AnalyzeResolvesParametersLocalsAndConstants()
        {
            DemoApp app = new DemoApp();
            // The tree is (nPrice * 2) + MAX_ITEMS, so Operand1.Operand1 is nPrice and Operand2 is
            // the constant.
            SALStatement total = app.Statement(StatementType.StateSet, "nTotal = nPrice * 2 + MAX_ITEMS", 1);
            SALStatement label = app.Statement(StatementType.StateSet, "sLabel = 'Total: ' || sLabel", 2);

            Assert.Empty(CompilationContext.ErrorEngine.Items);
            Assert.Equal(SALReference.ConvertedRefType.functionVariable, total.StateLExpression.ConvertedReferenceType);
            Assert.Equal("nTotal", total.StateLExpression.ConvertedValue);
            SALReference price = (SALReference)total.StateExpression.Operand1.Operand1.Singleton;
            Assert.Equal(SALReference.ConvertedRefType.functionParameter, price.ConvertedReferenceType);
            SALReference maxItems = (SALReference)total.StateExpression.Operand2.Singleton;
            // MAX_ITEMS is declared currency with the value 10 * 2; analysis folds it to 20 and
            // types the result integer.
            Assert.Equal("20", maxItems.ConvertedValue);
            Assert.Equal(DataType.integer, maxItems.ConvertedType);
            // sLabel is a byRefArg of CalcTotal, so as a target it is a by-reference parameter;
            // the || result is String.
            Assert.Equal(SALReference.ConvertedRefType.functionByRefParameter, label.StateLExpression.ConvertedReferenceType);
            Assert.Equal(DataType.String, label.StateExpression.ConvertedType);
        }

        [Fact]
        public void ConstantThatUsesAnotherConstantResolvesToItsValue()
        {
            DemoApp app = new DemoApp();
            SALStatement set = app.Statement(StatementType.StateSet, "nTotal = LIMIT", 1);
            Assert.Empty(CompilationContext.ErrorEngine.Items);
            // LIMIT is MAX_ITEMS + 5, so the constant it uses resolves first: 20 + 5 = 25.
            Assert.Equal("25", ((SALReference)set.StateExpression.Singleton).ConvertedValue);
        }

        [Fact]
        public void WindowVariableIsAnInstanceFieldLoadedThroughThis()
        {
            DemoApp app = new DemoApp();
            string il = app.Emit(() => app.Statement(StatementType.StateSet, "sCustomer = sLabel", 1).Emit(app.Function));

            Assert.Empty(CompilationContext.ErrorEngine.Items);
            // sCustomer belongs to frmMain, not CalcTotal, so the test requires this to be loaded
            // before the stfld that stores into the field.
            int self = il.IndexOf(": ldarg.0");
            int store = il.IndexOf(": stfld   string frmMain::sCustomer");
            Assert.True(self > 0 && store > self, il);
        }

        [Fact]
        public void OtherWindowsVariableIsReachedThroughItsForm()
        {
            DemoApp app = new DemoApp();
            string il = app.Emit(() => app.Statement(StatementType.StateSet, "sCustomer = frmOther.sName", 1).Emit(app.Function));

            Assert.Empty(CompilationContext.ErrorEngine.Items);
            // A field of another form is loaded by pushing the form's name, getting the form
            // through GetForm, then ldfld on the result.
            Assert.Matches("ldstr   \"frmOther\"\\s+IL_\\w+: call   object \\[SalWindowsM\\][\\w.]+SalManagedForm::GetForm\\(string\\)" +
                "\\s+IL_\\w+: ldfld   string frmOther::sName", il);
        }

        [Fact]
        public void UnknownReferenceIsReportedOnce()
        {
            DemoApp app = new DemoApp();
            app.Statement(StatementType.StateIf, "nMissing", 7);

            // One unknown name yields exactly one error, carrying the statement's hItem 7 and the
            // name as its text.
            ErrorItem error = Assert.Single(CompilationContext.ErrorEngine.Items);
            Assert.Equal(ErrorCode.CompileReferenceUnknown, error.Code);
            Assert.Equal(ErrorSeverity.SevereError, error.Severity);
            Assert.Equal(7, error.hItem);
            Assert.Equal("nMissing", error.Text);
            // The resource layout gives comma-separated fields, with 14 as the numeric value of
            // CompileReferenceUnknown.
            Assert.Equal("SevereError,14,CompileReferenceUnknown,7,Unknown reference,nMissing", error.ToString());
        }

        [Fact]
        public void DefaultSeverityComesFromTheCode()
        {
            DemoApp app = new DemoApp();
            // The expected Error is the severity that the code's description gives by default.
            app.Statement(StatementType.StateSet, "..x = 1", 3);

            ErrorItem error = CompilationContext.ErrorEngine.Items[0];
            Assert.Equal(ErrorCode.CompileTempNoDoubleDot, error.Code);
            Assert.Equal(ErrorSeverity.Error, error.Severity);
            Assert.Equal(ErrorDescriptions.Lookup(ErrorCode.CompileTempNoDoubleDot).Message, error.Message);
        }

        [Fact]
        public void TypeErrorsAreReported()
        {
            DemoApp app = new DemoApp();
            // Each statement yields one error, in statement order: a string into a number, a
            // number for a string parameter, no argument for one parameter, and || with a number
            // on either side.
            app.Statement(StatementType.StateSet, "nTotal = sLabel", 1);
            app.Statement(StatementType.StateCall, "SalStrLength(nPrice)", 2);
            app.Statement(StatementType.StateCall, "SalStrLength()", 3);
            app.Statement(StatementType.StateIf, "nPrice || sLabel", 4);
            app.Statement(StatementType.StateIf, "sLabel || nPrice", 5);

            Assert.Equal(new[] { ErrorCode.CompileInvalidAssignment, ErrorCode.CompileInvalidArgType,
                ErrorCode.CompileWrongNumberOfArguments, ErrorCode.CompileInvalidConcat, ErrorCode.CompileInvalidConcat },
                CompilationContext.ErrorEngine.Items.Select(e => e.Code));
        }
    }
}
