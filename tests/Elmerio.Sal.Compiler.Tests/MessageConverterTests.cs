/*
 * Checks how MessageConverter.ValidateMessage maps a SAM message and a data type to three results:
 * whether the message exists, whether that type supports it, and which event it becomes. The same
 * message can map to different events for different types.
 */
using Elmerio.Sal.SymbolTable;
using Xunit;

namespace Elmerio.Sal.Compiler.Tests
{
    public class MessageConverterTests
    {
        /// <summary>
        /// Packs the three ref results of ValidateMessage into one tuple so each case is a single
        /// Assert.Equal. The outputs start as false, false and null, so any other value was written
        /// by ValidateMessage.
        /// </summary>
        private static (bool exists, bool supported, string equivEvent) Validate(string message, DataType type)
        {
            bool exists = false, supported = false;
            string equivEvent = null;
            MessageConverter.ValidateMessage(message, type, ref exists, ref supported, ref equivEvent);
            return (exists, supported, equivEvent);
        }

        [Fact]
        public void ValidateMessageFollowsTheCatalog()
        {
            // Called before any ValidateMessage call, so every case below runs against whatever
            // Initialize sets up.
            MessageConverter.Initialize();

            Assert.Equal((true, true, "Window_OnCreate"), Validate("SAM_Create", DataType.Form));
            Assert.Equal((true, true, "Button_OnClick"), Validate("SAM_Click", DataType.PushButton));
            Assert.Equal((true, true, "Window_OnClick"), Validate("SAM_Click", DataType.CheckBox));
            // A message that exists but that the type does not support reports exists true and
            // supported false, and leaves the event null.
            Assert.Equal((true, false, null), Validate("SAM_Click", DataType.Form));
            Assert.Equal((true, true, "Window_OnClose"), Validate("SAM_Close", DataType.Mdi));
            Assert.Equal((true, false, null), Validate("SAM_Close", DataType.PushButton));
            Assert.Equal((true, true, "Window_OnCreate"), Validate("SAM_AppStartup", DataType.Application));
            Assert.Equal((true, true, "Window_OnValidate"), Validate("SAM_Validate", DataType.ColumnDecimal));
            Assert.Equal((true, true, "Window_OnDoubleClick"), Validate("SAM_DoubleClick", DataType.Any));
            // An unknown message clears both flags and writes an empty string as the event, unlike
            // the null left in the unsupported cases.
            Assert.Equal((false, false, ""), Validate("SAM_Unknown", DataType.Form));
        }
    }
}
