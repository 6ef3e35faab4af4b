/*
 * Loads XML from a stream into LINQ to XML and adds extension methods that read typed attribute
 * values from an XElement. Parsing follows one path. GetAttribute fetches the raw text, and the
 * TryGet methods parse it, with numbers using invariant culture and NumberStyles.Any. The
 * Get*Attribute methods then fall back to a default (zero or false unless one is given) when the
 * attribute is missing or fails to parse. Float values are parsed as doubles and then narrowed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Prilerel
{
    public static class XmlUtils
    {
        public static XDocument Load(Stream stream)
        {
            if (stream == null) return null;
            // Setting the position rewinds to the start, so the stream must be seekable, and a
            // stream that was already read is loaded again from the beginning.
            stream.Position = 0;
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are parsed instead of rejected, and the null resolver stops external DTDs and
            // entities from being fetched.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            // XmlReader.Create does not close the caller's stream by default, so the stream stays
            // open after this reader is disposed.
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return XDocument.Load(reader);
            }
        }

        public static XElement GetRoot(Stream stream)
        {
            XDocument document = Load(stream);
            // A null stream yields a null root here instead of throwing.
            if (document == null) return null;
            return document.Root;
        }

        public static bool TryGetBool(this XElement element, string attribute, out bool value)
        {
            value = false;
            string text = element.GetAttribute(attribute);
            // bool.TryParse accepts only "true" or "false", in any case and with surrounding
            // whitespace, so "1" or "yes" fails and value is false.
            if (text == null || !bool.TryParse(text, out value)) return false;
            return true;
        }

        public static bool TryGetLong(this XElement element, string attribute, out long value)
        {
            value = 0;
            string text = element.GetAttribute(attribute);
            // With NumberStyles.Any, "1,000" parses as 1000 and "2.0" is accepted, but "2.5" or a
            // value beyond long range fails and leaves value at 0.
            if (text == null || !long.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return false;
            return true;
        }

        public static bool TryGetInt(this XElement element, string attribute, out int value)
        {
            value = 0;
            string text = element.GetAttribute(attribute);
            if (text == null || !int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return false;
            return true;
        }

        public static bool TryGetDouble(this XElement element, string attribute, out double value)
        {
            value = 0;
            string text = element.GetAttribute(attribute);
            if (text == null || !double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return false;
            return true;
        }

        public static string GetAttribute(this XElement element, string attribute)
        {
            return GetAttribute(element, attribute, null);
        }

        public static string GetAttribute(this XElement element, string attribute, string defaultValue)
        {
            // The attribute name is matched with no namespace. A missing attribute returns
            // defaultValue, but a present empty attribute returns an empty string.
            XAttribute xa = element.Attribute(attribute);
            if (xa == null) return defaultValue;
            return xa.Value;
        }

        public static bool GetBoolAttribute(this XElement element, string attribute)
        {
            return GetBoolAttribute(element, attribute, false);
        }

        public static bool GetBoolAttribute(this XElement element, string attribute, bool defaultValue)
        {
            bool value;
            if (!element.TryGetBool(attribute, out value)) return defaultValue;
            return value;
        }

        public static int GetIntAttribute(this XElement element, string attribute)
        {
            return GetIntAttribute(element, attribute, 0);
        }

        public static int GetIntAttribute(this XElement element, string attribute, int defaultValue)
        {
            int value;
            // An attribute that is present but unparsable also yields defaultValue, so callers
            // cannot tell it apart from a missing one.
            if (!element.TryGetInt(attribute, out value)) return defaultValue;
            return value;
        }

        public static long GetLongAttribute(this XElement element, string attribute)
        {
            return GetLongAttribute(element, attribute, 0L);
        }

        public static long GetLongAttribute(this XElement element, string attribute, long defaultValue)
        {
            long value;
            if (!element.TryGetLong(attribute, out value)) return defaultValue;
            return value;
        }

        public static double GetDoubleAttribute(this XElement element, string attribute)
        {
            return GetDoubleAttribute(element, attribute, 0.0);
        }

        public static double GetDoubleAttribute(this XElement element, string attribute, double defaultValue)
        {
            double value;
            if (!element.TryGetDouble(attribute, out value)) return defaultValue;
            return value;
        }

        public static float GetFloatAttribute(this XElement element, string attribute)
        {
            return GetFloatAttribute(element, attribute, 0f);
        }

        public static float GetFloatAttribute(this XElement element, string attribute, float defaultValue)
        {
            double value;
            if (!element.TryGetDouble(attribute, out value)) return defaultValue;
            // The narrowing cast rounds to the nearest float, so "0.1" comes back slightly off,
            // and values beyond float range become infinity.
            return (float)value;
        }
    }
}
