/*
 * Converts between JSON text and objects by reflection over public properties and fields. Writing
 * walks the properties and then the fields of each object, recursing through SerializeInstance:
 * System-namespace values are written as their ToString text, collections become JSON arrays, and
 * other values become nested objects. Reading parses the text with JsonMapper, creates the target
 * with Activator and fills its properties and then its fields, recursing through
 * ReflectionInstance. On both paths property keys have their first letter lowered while field keys
 * keep their exact names, so the two directions use the same keys.
 */
using System;
using UnityEngine;
using System.Reflection;
using System.Collections;

namespace LitJson
{
    public class JsonObject
    {
        /// <summary>
        /// 将 JSON 文本 转换成指定对象，请保证对象实例化后，字段都是可写的！
        /// </summary>
        public static T ReflectionObject<T>(string json)
        {
            // Keys in the JSON that match no member are ignored, and members with no key keep the
            // values their constructor gave them.
            JsonData jsonData = JsonMapper.ToObject(json);
            return (T)ReflectionInstance(typeof(T), jsonData);
        }

        /// <summary>
        /// 将 对象 转换成 JSON 文本
        /// </summary>
        public static string SerializeObject(object obj)
        {
            JsonData jsonData = new JsonData();
            // The root starts as an empty node, and SerializeInstance adds one key to it for each
            // public property and field.
            SerializeInstance(obj, jsonData);
            return jsonData.ToJson();
        }

        #region 对象到Json

        private static object ReflectionInstance(Type type, JsonData jsonData)
        {
            // Activator.CreateInstance needs a public parameterless constructor; properties are
            // filled before fields, so a field that shares a key with a lowered property name is
            // set last.
            object obj = Activator.CreateInstance(type);
            ReflectionProperty(type, jsonData, obj);
            ReflectionField(type, jsonData, obj);
            return obj;
        }

        private static void SerializeInstance(object obj, JsonData jsonData)
        {
            Type type = obj.GetType();
            // Fields are written after properties, and each one assigns a fresh node to its key,
            // so a field named like a lowered property name replaces that property's entry.
            SerializeProperty(obj, jsonData, type);
            SerializeField(obj, jsonData, type);
        }

        private static void SerializeProperty(object obj, JsonData jsonData, Type type)
        {
            foreach (PropertyInfo p in type.GetProperties())
            {
                // Only the first letter is lowered, so a property UserName is written as userName.
                string fieldName = ToFirstLower(p.Name);
                object propertyValue = p.GetValue(obj, null);
                // The namespace checks below compare exactly with "System", so int, string or
                // DateTime values count as simple and are written as text (an int 5 becomes "5",
                // true becomes "True"), while types from System.Collections.Generic or user
                // namespaces are serialized as nested objects.
                Type propertyType = p.PropertyType;

                // Each key first gets its own empty node so that Add, EnsureArray and the
                // recursive call below all write into that node.
                jsonData[fieldName] = new JsonData();

                // Collections are recognized only as arrays or by the type names IList, IList`1
                // and List`1; any other collection type, such as a dictionary, goes to the
                // nested-object branch.
                if (propertyValue == null)
                    jsonData[fieldName] = null;
                else if (propertyType.IsArray || propertyType.Name == "IList" || propertyType.Name == "IList`1"
                    || propertyType.Name == "List`1")
                {
                    // Arrays of other types are written like lists, element by element.
                    if (propertyType.IsArray && propertyType.GetElementType().Namespace == "System")
                    {
                        // Unlike the list branch, an empty array of System elements gets no
                        // EnsureArray call, so its key keeps the fresh empty node.
                        Array array = (Array)propertyValue;
                        foreach (var item in array)
                        {
                            jsonData[fieldName].Add(item);
                        }
                    }
                    else
                    {
                        IList list = (IList)propertyValue;
                        // An empty list is still made a JSON array rather than an empty node.
                        if (list.Count == 0) jsonData[fieldName].EnsureArray(); //强制将集合型转换成数组JSON
                        foreach (var item in list)
                        {
                            // Only null and elements whose type is in the System namespace are
                            // added directly; any other element is serialized as a nested object.
                            if (item == null || item.GetType().Namespace == "System")
                                jsonData[fieldName].Add(item);
                            else
                            {
                                JsonData childJson = new JsonData();
                                // Each nested element is serialized into its own node before being
                                // appended, which recurses through that element's own properties
                                // and fields.
                                SerializeInstance(item, childJson);
                                jsonData[fieldName].Add(childJson);
                            }
                        }
                    }
                }
                else if (propertyType.Namespace == "System")
                    jsonData[fieldName] = propertyValue.ToString();
                else
                    SerializeInstance(propertyValue, jsonData[fieldName]);
            }
        }

        private static void SerializeField(object obj, JsonData jsonData, Type type)
        {
            foreach (FieldInfo f in type.GetFields())
            {
                // Field keys keep the exact field name, which ReflectionField relies on when
                // reading them back.
                string fieldName = f.Name;
                object fieldValue = f.GetValue(obj);
                Type fieldType = f.FieldType;

                jsonData[fieldName] = new JsonData();

                if (fieldValue == null)
                    jsonData[fieldName] = null;
                else if (fieldType.IsArray || fieldType.Name == "IList" || fieldType.Name == "IList`1"
                    || fieldType.Name == "List`1")
                {
                    if (fieldType.IsArray && fieldType.GetElementType().Namespace == "System")
                    {
                        Array array = (Array)fieldValue;
                        foreach (var item in array)
                        {
                            jsonData[fieldName].Add(item);
                        }
                    }
                    else
                    {
                        IList list = (IList)fieldValue;
                        // Same rule as for properties: an empty list produces an empty array.
                        if (list.Count == 0) jsonData[fieldName].EnsureArray(); //强制将集合型转换成数组JSON
                        foreach (var item in list)
                        {
                            // Elements follow the property rule: null and System-namespace values
                            // are added as they are, and anything else becomes a nested object.
                            if (item == null || item.GetType().Namespace == "System")
                                jsonData[fieldName].Add(item);
                            else
                            {
                                JsonData childJson = new JsonData();
                                SerializeInstance(item, childJson);
                                jsonData[fieldName].Add(childJson);
                            }
                        }
                    }
                }
                else if (fieldType.Namespace == "System")
                    jsonData[fieldName] = fieldValue.ToString();
                else
                    SerializeInstance(fieldValue, jsonData[fieldName]);
            }
        }

        #endregion

        #region Json 赋值到实例中

        private static void ReflectionProperty(Type type, JsonData jsonData, object instance)
        {
            foreach (PropertyInfo p in type.GetProperties())
            {
                // The key is lowered the same way SerializeProperty writes it, so UserName is read
                // from userName.
                string fieldName = ToFirstLower(p.Name);
                Type propertyType = p.PropertyType;
                // Lookup goes through Inst_Object, so jsonData must be a JSON object; a missing
                // key or a null value leaves the property as the constructor set it.
                if (jsonData.Inst_Object.ContainsKey(fieldName))
                {
                    JsonData childJson = jsonData[fieldName];
                    if (childJson != null)
                    {
                        // A nested JSON object becomes a new instance of the property's declared
                        // type, filled recursively.
                        if (childJson.IsObject)
                        {
                            object childInstance = ReflectionInstance(propertyType, childJson);
                            p.SetValue(instance, childInstance, null);
                        }
                        else if (childJson.IsArray)
                        {
                            // GetElementType returns an element type only for real arrays; for
                            // interface or generic collection types it returns null and the loop
                            // below supplies one.
                            Type elementType = propertyType.GetElementType();
                            if (elementType == null)
                            {
                                //兼容 IList ICollection IList<T> 等类型
                                foreach (PropertyInfo pt in propertyType.GetProperties())
                                {
                                    // The element type is taken from the first writable public
                                    // property that reflection returns for the collection type.
                                    if (pt.CanWrite)
                                    {
                                        elementType = pt.PropertyType;
                                        break;
                                    }
                                }
                            }
                            // The result is always a plain array sized to the JSON array, so the
                            // property must accept an array of that element type, as a T[] or
                            // IList<T> property does.
                            Array array = Array.CreateInstance(elementType, childJson.Count);
                            for (int i = 0; i < childJson.Count; i++)
                            {
                                object obj = null;
                                // Elements of System types are parsed as simple values, others
                                // are built as nested objects.
                                if (elementType.Namespace == "System")
                                    obj = ConvertToObject(elementType.Name, childJson[i]);
                                else
                                    obj = childJson[i] == null ? null : ReflectionInstance(elementType, childJson[i]);
                                // A null JSON element of a non-System type stays null in the
                                // array.
                                array.SetValue(obj, i);
                            }
                            p.SetValue(instance, array, null);
                        }
                        else if (propertyType.Namespace == "System")
                        {
                            // A scalar JSON value is parsed according to the property type's
                            // simple name; when the property type is outside the System namespace,
                            // the value is not assigned.
                            object obj = ConvertToObject(propertyType.Name, childJson);
                            p.SetValue(instance, obj, null);
                        }
                    }
                }
            }
        }

        private static void ReflectionField(Type type, JsonData jsonData, object instance)
        {
            foreach (FieldInfo f in type.GetFields())
            {
                Type fieldType = f.FieldType;
                // Fields are matched by their exact name, mirroring SerializeField.
                if (jsonData.Inst_Object.ContainsKey(f.Name))
                {
                    JsonData childJson = jsonData[f.Name];
                    if (childJson != null)
                    {
                        if (childJson.IsObject)
                        {
                            // A nested object is built from the field's declared type, as for
                            // properties.
                            object childInstance = ReflectionInstance(fieldType, childJson);
                            f.SetValue(instance, childInstance);
                        }
                        else if (childJson.IsArray)
                        {
                            Type elementType = fieldType.GetElementType();
                            if (elementType == null)
                            {
                                //兼容 IList ICollection IList<T> 等类型
                                foreach (PropertyInfo p in fieldType.GetProperties())
                                {
                                    if (p.CanWrite)
                                    {
                                        elementType = p.PropertyType;
                                        break;
                                    }
                                }
                            }
                            // As with properties, the field receives a plain array, so its type
                            // must accept one.
                            Array array = Array.CreateInstance(elementType, childJson.Count);
                            for (int i = 0; i < childJson.Count; i++)
                            {
                                object obj = null;
                                if (elementType.Namespace == "System")
                                    obj = ConvertToObject(elementType.Name, childJson[i]);
                                else
                                    obj = childJson[i] == null ? null : ReflectionInstance(elementType, childJson[i]);
                                array.SetValue(obj, i);
                            }
                            f.SetValue(instance, array);
                        }
                        else if (fieldType.Namespace == "System")
                        {
                            // A scalar goes through the same name-based parsing as properties, and
                            // a non-System field type with a scalar value is skipped.
                            object obj = ConvertToObject(fieldType.Name, childJson);
                            f.SetValue(instance, obj);
                        }
                    }
                }
            }
        }

        private static object ConvertToObject(string type, object value)
        {
            // Null, an empty string or the text null all give string.Empty rather than a typed
            // default.
            if (value == null || value.ToString() == string.Empty || value.ToString() == "null")
                return string.Empty;
            string valueStr = value.ToString();
            // Only six simple type names are parsed: Int32 with "5" gives 5 and Boolean with
            // "True" gives true, which matches what serialization writes.
            if (type == "Int16") return Int16.Parse(valueStr);
            if (type == "Int32") return Int32.Parse(valueStr);
            if (type == "Int64") return Int64.Parse(valueStr);
            if (type == "Double") return Double.Parse(valueStr);
            if (type == "Single") return Single.Parse(valueStr);
            if (type == "Boolean") return Boolean.Parse(valueStr);
            // Any type name not listed above, such as String, gets the text unchanged.
            return valueStr;
        }
        #endregion

        private static string ToFirstLower(string str)
        {
            // Only the first character is lowered, so "Name" becomes "name" and "ID" becomes "iD";
            // Substring(0, 1) needs a non-empty string.
            return str.Substring(0, 1).ToLower() + str.Substring(1, str.Length - 1);
        }
    }
}
