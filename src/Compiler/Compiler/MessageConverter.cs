/*
 * Loads the table of known SAL messages from an embedded XML resource. It then answers whether a
 * message name exists, whether it is handled for a given window type, and which runtime event it
 * maps to. Initialize fills the static dictionary and must run before ValidateMessage. Without it,
 * every name except the two application messages is reported as unknown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Elmerio.Sal.SymbolTable;

namespace Elmerio.Sal.Compiler
{
    public class MessageConverter
    {
        private static Dictionary<string, SalMessage> mValidMessages;

        static MessageConverter()
        {
            mValidMessages = new Dictionary<string, SalMessage>();
        }

        public static void Initialize()
        {
            using (StringReader unvalidatedXml = new StringReader(Resources.valid_sal_messages))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, any external DTD or entity that the XML references is not
                // fetched during Load.
                doc.XmlResolver = null;
                doc.Load(unvalidatedXml);

                // Each sal_message needs name and DefaultEquivEvent attributes; a later element
                // with the same name replaces the earlier one.
                foreach (XmlNode sam in doc.GetElementsByTagName("sal_message"))
                {
                    SalMessage msg = new SalMessage();
                    string name = sam.Attributes["name"].Value;
                    msg.DefaultRuntimeEvent = sam.Attributes["DefaultEquivEvent"].Value;
                    msg.SupportedWindowTypes = new List<SalMessage.SupportedWindowType>();

                    if (sam.HasChildNodes)
                    {
                        // Only the first child element is read, and each of its children gives one
                        // window type. Its enum attribute must match a DataType member name, or
                        // Enum.Parse throws; EquivEvent is optional and stays null when absent.
                        XmlNodeList supportedWindows = sam.FirstChild.ChildNodes;
                        foreach (XmlNode supportedWindow in supportedWindows)
                        {
                            string type = supportedWindow.Attributes["enum"].Value;
                            XmlAttribute eventAttr = supportedWindow.Attributes["EquivEvent"];
                            string eventName = eventAttr == null ? null : eventAttr.Value;

                            msg.SupportedWindowTypes.Add(new SalMessage.SupportedWindowType
                            {
                                WindowType = (DataType)Enum.Parse(typeof(DataType), type),
                                RuntimeEvent = eventName
                            });
                        }
                    }

                    mValidMessages[name] = msg;
                }
            }
        }

        /// <summary>
        /// The ref arguments are set only on some paths. For a known message that no listed type
        /// supports, isSupported and equivEvent keep the caller's values. For SAM_AppStartup or
        /// SAM_AppExit on an Application, equivEvent is left untouched.
        /// </summary>
        public static void ValidateMessage(string messageName, DataType controlType,
            ref bool msgExists, ref bool isSupported, ref string equivEvent)
        {
            SalMessage msg;
            if (mValidMessages.TryGetValue(messageName, out msg))
            {
                msgExists = true;
                // Any accepts every known message and maps it to the default event.
                if (controlType == DataType.Any)
                {
                    isSupported = true;
                    equivEvent = msg.DefaultRuntimeEvent;
                }
                else if (msg.SupportedWindowTypes.Count == 0)
                {
                    // all window types are supported unless explicitly indicated
                    // do not want to pass on buttons/pushbuttons/etc
                    if (DataTypeUtils.IsWindowType(controlType))
                    {
                        isSupported = true;
                        equivEvent = msg.DefaultRuntimeEvent;
                    }
                }
                else
                {
                    // List order decides the result: the first listed type that IsDescendantOf
                    // accepts for controlType supplies the event. If that type's own event is
                    // empty, the message's default event is used instead.
                    foreach (SalMessage.SupportedWindowType supportedType in msg.SupportedWindowTypes)
                    {
                        if (DataTypeUtils.IsDescendantOf(controlType, supportedType.WindowType))
                        {
                            isSupported = true;

                            // if control does not have an equiv run-time event of its own,
                            // use the message's default equiv run-time event
                            equivEvent = String.IsNullOrEmpty(supportedType.RuntimeEvent)
                                ? msg.DefaultRuntimeEvent : supportedType.RuntimeEvent;
                            break;
                        }
                    }
                }
            }
            else if (controlType == DataType.Application && (messageName == "SAM_AppStartup" || messageName == "SAM_AppExit"))
            {
                msgExists = true;
                isSupported = true;
            }
            else
            {
                msgExists = false;
                isSupported = false;
                equivEvent = "";
            }
        }
    }

    public class SalMessage
    {
        public string DefaultRuntimeEvent { get; set; }

        public IList<SupportedWindowType> SupportedWindowTypes { get; set; }

        public class SupportedWindowType
        {
            public DataType WindowType { get; set; }

            public string RuntimeEvent { get; set; }
        }
    }
}
