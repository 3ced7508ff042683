using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

using TelvoDex.Diagnostics;

namespace TelvoDex.Utility
{
    /// <summary>
    /// Builds the XML bodies of requests and reads those of replies and events. A helper built
    /// from a root name writes: SetAttribute goes to the current node, BeginNode opens a child and
    /// makes it current, EndNode returns to its parent. A helper built from bytes reads: its node is
    /// the document's root element, and HasDoc is false when the bytes are not XML.
    /// </summary>
    public class XMLHelper
    {
        XElement _node;

        public XMLHelper(string root)
        {
            _node = new XElement(root);
        }

        public XMLHelper(byte[] data)
            : this(data, 0)
        {
        }

        /// <summary>
        /// Parses from offset to the end of data; trailing NULs are ignored.
        /// </summary>
        public XMLHelper(byte[] data, int offset)
        {
            _node = Parse(Encoding.UTF8.GetString(data, offset, Math.Max(data.Length - offset, 0)));
        }

        /// <summary>
        /// Parses the one element at offset when other data follows it (binaryFollows true).
        /// </summary>
        public XMLHelper(byte[] data, int offset, bool binaryFollows)
        {
            int length = Math.Max(data.Length - offset, 0);
            if (binaryFollows)
            {
                length = ElementLength(Encoding.GetEncoding(28591).GetString(data, offset, length));
            }

            _node = Parse(Encoding.UTF8.GetString(data, offset, length));
        }

        XMLHelper(XElement node)
        {
            _node = node;
        }

        public bool HasDoc
        {
            get { return _node != null; }
        }

        static XElement Parse(string text)
        {
            try
            {
                return XElement.Parse(text.TrimEnd('\0', ' ', '\r', '\n', '\t'));
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The number of characters up to the end of the first element in text.
        /// </summary>
        static int ElementLength(string text)
        {
            int depth = 0;
            int index = text.IndexOf('<');

            while (index >= 0 && index < text.Length)
            {
                if (string.CompareOrdinal(text, index, "<?", 0, 2) == 0 || string.CompareOrdinal(text, index, "<!", 0, 2) == 0)
                {
                    index = text.IndexOf('<', text.IndexOf('>', index) + 1);
                    continue;
                }

                int end = index + 1;
                char quote = '\0';
                while (end < text.Length && (text[end] != '>' || quote != '\0'))
                {
                    if (quote == '\0' && (text[end] == '"' || text[end] == '\''))
                        quote = text[end];
                    else if (text[end] == quote)
                        quote = '\0';
                    end++;
                }

                if (end >= text.Length)
                    return text.Length;

                if (text[index + 1] == '/')
                    depth--;
                else if (text[end - 1] != '/')
                    depth++;

                if (depth == 0)
                    return end + 1;

                index = text.IndexOf('<', end);
            }

            return text.Length;
        }

        public void SetAttribute(string name, object value)
        {
            byte[] bytes = value as byte[];
            string text = bytes != null ? Encoding.UTF8.GetString(bytes).Replace("\0", "") : Convert.ToString(value);

            _node.SetAttributeValue(name, text);
        }

        public void BeginNode(string name)
        {
            XElement child = new XElement(name);
            _node.Add(child);
            _node = child;
        }

        /// <summary>
        /// Opens a child holding every public field of obj as an attribute, as XMLHelperEx.ObjToXml
        /// writes them.
        /// </summary>
        public void BeginNode(string name, object obj)
        {
            XElement child = XMLHelperEx.ObjToXml(obj, name)._node;
            _node.Add(child);
            _node = child;
        }

        public void EndNode()
        {
            if (_node.Parent != null)
                _node = _node.Parent;
        }

        public byte[] XmlToArray()
        {
            XElement root = _node;
            while (root.Parent != null)
                root = root.Parent;

            return Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting));
        }

        public XMLHelper GetRootXml()
        {
            return _node == null ? null : new XMLHelper(_node.AncestorsAndSelf().Last());
        }

        /// <summary>
        /// The attribute's text, or "" when the node has no such attribute.
        /// </summary>
        public string GetAttribute(string name)
        {
            XAttribute attribute = _node == null ? null : _node.Attribute(name);
            return attribute == null ? "" : attribute.Value;
        }

        /// <summary>
        /// This node if it has the name, else its first descendant of that name, else null.
        /// </summary>
        public XMLHelper GetXmlByNames(string name)
        {
            XElement element = _node == null ? null : _node.DescendantsAndSelf(name).FirstOrDefault();
            return element == null ? null : new XMLHelper(element);
        }

        /// <summary>
        /// The children of this node with the name.
        /// </summary>
        public List<XMLHelper> GetXmlsByNames(string name)
        {
            if (_node == null)
                return new List<XMLHelper>();

            return _node.Elements(name).Select(item => new XMLHelper(item)).ToList();
        }

        /// <summary>
        /// All children of this node.
        /// </summary>
        public List<XMLHelper> GetAllXmls()
        {
            if (_node == null)
                return new List<XMLHelper>();

            return _node.Elements().Select(item => new XMLHelper(item)).ToList();
        }

        /// <summary>
        /// A new T whose public fields take the node's attributes of the same names. Byte-array
        /// fields take 20 hex digits when their name contains "oid", else the text, cut to the
        /// field's size; text that does not convert leaves the field as it is.
        /// </summary>
        public T XmlToObj<T>()
        {
            object obj = Activator.CreateInstance(typeof(T));
            if (_node == null)
                return (T)obj;

            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                XAttribute attribute = _node.Attribute(field.Name);
                if (attribute == null)
                    continue;

                string text = attribute.Value;
                Type type = field.FieldType;

                if (type == typeof(string))
                {
                    field.SetValue(obj, text);
                }
                else if (type == typeof(byte[]))
                {
                    byte[] array = (byte[])field.GetValue(obj);
                    if (field.Name.Contains("oid"))
                        field.SetValue(obj, text.oidArray());
                    else if (array == null)
                        field.SetValue(obj, ObjectByteArrayConverter.StringToByte(text));
                    else
                        ObjectByteArrayConverter.SetString(array, text);
                }
                else if (type.IsPrimitive)
                {
                    try
                    {
                        field.SetValue(obj, Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return (T)obj;
        }

        public void PrintDocument()
        {
            SolralixDebug.WriteLine(_node == null ? "" : _node.ToString());
        }
    }
}
