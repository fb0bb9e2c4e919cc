using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// A node of the JSON value tree: an object, an array, or a string, number or bool. A node in
    /// which nothing was set becomes an object when a key is set and an array when a value is
    /// added. A JSON null is a null entry, not a node.
    /// </summary>
    public class JsonData
    {
        private Dictionary<string, JsonData> inst_object;
        // The keys of inst_object in the order in which they were first set.
        private List<string> object_keys;
        private List<JsonData> inst_array;
        private object inst_value;

        public JsonData()
        {
        }

        /// <summary>
        /// Makes a string, bool or number node.
        /// </summary>
        internal JsonData(object value)
        {
            inst_value = value;
        }

        /// <summary>
        /// The keys and values of an object node; null for any other node.
        /// </summary>
        public IDictionary<string, JsonData> Inst_Object
        {
            get { return inst_object; }
        }

        public bool IsObject
        {
            get { return inst_object != null; }
        }

        public bool IsArray
        {
            get { return inst_array != null; }
        }

        /// <summary>
        /// The number of elements of an array node.
        /// </summary>
        public int Count
        {
            get { return inst_array.Count; }
        }

        public JsonData this[string key]
        {
            get { return inst_object[key]; }
            set
            {
                EnsureObject();
                if (!inst_object.ContainsKey(key))
                    object_keys.Add(key);
                inst_object[key] = value;
            }
        }

        public JsonData this[int index]
        {
            get { return inst_array[index]; }
        }

        public static implicit operator JsonData(string data)
        {
            return new JsonData(data);
        }

        /// <summary>
        /// Appends a node, null, or a string, bool or number to an array node.
        /// </summary>
        public void Add(object value)
        {
            EnsureArray();
            inst_array.Add(value == null || value is JsonData ? (JsonData)value : new JsonData(value));
        }

        internal void EnsureObject()
        {
            if (inst_object == null)
            {
                inst_object = new Dictionary<string, JsonData>();
                object_keys = new List<string>();
            }
        }

        internal void EnsureArray()
        {
            if (inst_array == null)
                inst_array = new List<JsonData>();
        }

        /// <summary>
        /// A string, number or bool node gives its value as .NET writes it in the current culture,
        /// which is how JsonObject parses it back; an object or array node gives its JSON text.
        /// </summary>
        public override string ToString()
        {
            return inst_value != null ? inst_value.ToString() : ToJson();
        }

        /// <summary>
        /// Compact JSON text, with numbers in invariant form.
        /// </summary>
        public string ToJson()
        {
            StringBuilder writer = new StringBuilder();
            WriteJson(writer, this);
            return writer.ToString();
        }

        private static void WriteJson(StringBuilder writer, JsonData data)
        {
            if (data == null)
                writer.Append("null");
            else if (data.inst_array != null)
            {
                writer.Append('[');
                for (int i = 0; i < data.inst_array.Count; i++)
                {
                    if (i > 0) writer.Append(',');
                    WriteJson(writer, data.inst_array[i]);
                }
                writer.Append(']');
            }
            else if (data.inst_value is string)
                WriteString(writer, (string)data.inst_value);
            else if (data.inst_value is bool)
                writer.Append((bool)data.inst_value ? "true" : "false");
            else if (data.inst_value != null)
                writer.Append(Convert.ToString(data.inst_value, CultureInfo.InvariantCulture));
            else
            {
                // An object node, or a node in which nothing was set.
                writer.Append('{');
                for (int i = 0; data.object_keys != null && i < data.object_keys.Count; i++)
                {
                    if (i > 0) writer.Append(',');
                    WriteString(writer, data.object_keys[i]);
                    writer.Append(':');
                    WriteJson(writer, data.inst_object[data.object_keys[i]]);
                }
                writer.Append('}');
            }
        }

        private static void WriteString(StringBuilder writer, string text)
        {
            writer.Append('"');
            foreach (char c in text)
            {
                int escape = "\"\\\b\f\n\r\t".IndexOf(c);
                if (escape >= 0)
                    writer.Append('\\').Append("\"\\bfnrt"[escape]);
                else if (c < ' ')
                    writer.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    writer.Append(c);
            }
            writer.Append('"');
        }
    }
}
