using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Reads and writes the XML of universal log (.ulog) files.
    /// </summary>
    public static class UniversalLogFile
    {
        /// <summary>
        /// System context of messages that stand outside any context element.
        /// </summary>
        public const string DEFAULT_CONTEXT = "Default";

        /// <summary>
        /// Messages of a universal log document by system context, in file order.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static IDictionary<string, IList<UniversalLogFileBufferedMessage>> GetContextualisedMessageList(XDocument xmlDoc)
        {
            IDictionary<string, IList<UniversalLogFileBufferedMessage>> messages =
                new Dictionary<string, IList<UniversalLogFileBufferedMessage>>();

            // Descendants finds messages at any depth. Only a direct parent named "context" sets
            // the system context; any other parent gives DEFAULT_CONTEXT.
            foreach (XElement element in xmlDoc.Root.Descendants("message"))
            {
                // A context element without a name attribute gives a null key, and ContainsKey
                // then throws ArgumentNullException.
                string systemContext = element.Parent.Name == "context"
                    ? (string)element.Parent.Attribute("name")
                    : DEFAULT_CONTEXT;

                if (!messages.ContainsKey(systemContext))
                {
                    messages[systemContext] = new List<UniversalLogFileBufferedMessage>();
                }
                // Level must be the exact, case-sensitive name of a LogLevel member, or Enum.Parse
                // throws. RoundtripKind keeps a trailing "Z" timestamp as UTC.
                messages[systemContext].Add(new UniversalLogFileBufferedMessage(
                    (LogLevel)Enum.Parse(typeof(LogLevel), (string)element.Attribute("level")),
                    (string)element.Attribute("context"),
                    element.Value,
                    DateTime.Parse((string)element.Attribute("timestamp"), CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind)));
            }
            return messages;
        }

        /// <summary>
        /// Universal log document of messages by system context.
        /// </summary>
        /// <param name="messages"></param>
        /// <returns></returns>
        public static XDocument TransformToXDocument(IDictionary<string, IList<UniversalLogFileBufferedMessage>> messages)
        {
            // Every group, DEFAULT_CONTEXT included, is written as a named context element, so a
            // reread keeps the key. A null message context is written as an empty string, so a
            // reread gives "" rather than null. Timestamps use the "o" round-trip format.
            return new XDocument(new XElement("ulog",
                messages.Select(pair => new XElement("context", new XAttribute("name", pair.Key),
                    pair.Value.Select(msg => new XElement("message",
                        new XAttribute("level", msg.Level),
                        new XAttribute("context", msg.Context ?? String.Empty),
                        new XAttribute("timestamp", msg.Timestamp.ToString("o", CultureInfo.InvariantCulture)),
                        msg.Message))))));
        }
    }
} // LORVIVIO.Base.Logging.Universal namespace
