using System;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Class to represent an WMI Property and mainly to cache it.
    /// </summary>
    public class WmiProperty
    {
        public string Name;

        public object Value;

        public PropertyData PropertyData;

        public WmiProperty(PropertyData propertyData)
        {
            Name = propertyData.Name;
            // Only the stored Value is sanitized; PropertyData keeps the raw WMI value, so
            // PropertyData.Value can differ from Value.
            Value = ValidateValue(propertyData.Value);

            PropertyData = propertyData;
        }

        /// <summary>
        /// Leaves Name, Value and PropertyData null, so anything built this way must set them
        /// before use.
        /// </summary>
        public WmiProperty()
        {

        }

        /// <summary>
        /// Replaces the property value with one that is stripped of invalid XML chars 
        /// per the XML 1.0 spec if and only if the value cotains invalid xml chars.
        /// </summary>
        /// <param name="value">the WMI property value</param>
        /// <returns>the sanitized property value</returns>
        private object ValidateValue(object value)
        {
            // Only a single string is checked; null, numbers and arrays, including string arrays,
            // are returned unchanged.
            string strValue = value as string;
            if (strValue != null)
            {
                try
                {
                    // Returns the same string when every char is valid, so a filtered copy is
                    // built only after an XmlException.
                    return XmlConvert.VerifyXmlChars(strValue);
                }
                catch (XmlException)
                {
                    return RemoveInvalidXmlChars(strValue.ToCharArray());
                }
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Removes any invalid XML chars from the input per the XML 1.0 spec.
        /// </summary>
        /// <param name="characters">The characters comprising the input.</param>
        /// <returns>the sanitized output</returns>
        private static string RemoveInvalidXmlChars(char[] characters)
        {
            StringBuilder stringBuiler = new StringBuilder();

            for (int i = 0; i < characters.Length; i++)
            {
                char c = characters[i];
                if (Char.IsHighSurrogate(c) && i + 1 < characters.Length && Char.IsLowSurrogate(characters[i + 1]))
                {
                    // this is a valid surrogate character pair so append it and increment i
                    stringBuiler.Append(c);
                    stringBuiler.Append(characters[++i]);
                }
                else if ((c >= 0x0 && c <= 0x8) ||
                    new int[] { 0xB, 0xC }.Contains(c) ||
                    (c >= 0xE && c <= 0x1F) ||
                    (c >= 0x7F && c <= 0x84) ||
                    (c >= 0x86 && c <= 0x9F) ||
                    (c >= 0xD800 && c <= 0xDFFF) ||
                    new int[] { 0xFFFE, 0xFFFF }.Contains(c))
                {
                    // this is an invalid XML char so skip it
                    continue;
                }
                else
                {
                    // this is valid XML char so append it
                    stringBuiler.Append(c);
                }
            }

            return stringBuiler.ToString();
        }
    }
}
