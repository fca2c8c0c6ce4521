using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FT.TradingBL
{
    public static class MsgManager
    {
        /// <summary>The text of a message code in the messages file of the MSG_FILE appSetting; an unknown code gives "".</summary>
        public static string GetMsgCodeValue(string msgCode)
        {
            // The file is read from disk on every call. A missing MSG_FILE setting or file throws.
            XDocument messages = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["MSG_FILE"]));
            // When a code appears twice, the first Message wins.
            return messages.Root.Elements("Message").Where(message => (string)message.Attribute("Code") == msgCode)
                .Select(message => message.Value).FirstOrDefault() ?? string.Empty;
        }
    }
}
