using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;
using ZALLATRA;


// ObjectSerializer
// static method to serialize
namespace ZALLATRA
{
    /// <summary>
    /// class containing a serialization method
    /// </summary>
    class ObjectSerializer
    {
        /// <summary>
        /// serialization method
        /// </summary>
        /// <param name="obj">object to serialize, atm can be simple data type</param>
        /// <returns>json serialized object</returns>
        public static string SerializeObject(object obj)
        {
            // Null yields null, not the text "null"; callers in this class treat null as "omit
            // this member".
            if (obj == null)
            {
                return null;
            }


            Type t = obj.GetType();

            // String implements IEnumerable, so simple types are tested first; otherwise a string
            // would be written as an array of its characters.
            if (IsSimpleType(t))
                return SerializeSimpleObject(obj);

            // IDictionary also implements IEnumerable, so this check must come before the
            // enumerable one, or dictionaries would be written as arrays of entries instead of
            // JSON objects.
            if (typeof(IDictionary).IsAssignableFrom(t))
                return SerializeDictionary(obj as IDictionary);

            if (typeof(IEnumerable).IsAssignableFrom(t))
                return SerializeEnumerable(obj as IEnumerable);

            return SerializeComplexObject(obj);
        }

        /// <summary>
        /// check if the type has a simple mapping atm, primitive types, enums, strings
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static bool IsSimpleType(Type type)
        {
            // DateTime counts as simple so it gets a formatted string instead of a reflected
            // object of its properties.
            return
                type.IsPrimitive ||
                type.IsEnum ||
                type == typeof(string) ||
                type == typeof(decimal) ||
                //those are types that I deemed simple enough, it's arbitrary
                type == typeof(DateTime);
        }

        /// <summary>
        /// serialize a simple object: string, number, bool
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static string SerializeSimpleObject(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            if (obj is string)
                return JsonConvert.ToString((string)obj);

            //return string
            //representation of bool in json is lowercase
            if (obj is bool)
                return (bool)obj ? "true" : "false";

            //to ISO string
            //serializeinfo format: https://msdn.microsoft.com/en-us/library/az4se3k1(v=vs.110).aspx
            if (obj is DateTime)
            {
                DateTime t = (DateTime)obj;
                return "\"" + t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"";
            }

            if (obj is Enum)
                return JsonConvert.ToString(obj.ToString());

            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// method to serialize enumerables that do not implement dictionary
        /// </summary>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        static string SerializeEnumerable(IEnumerable enumerable)
        {
            if (enumerable == null)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("[");

            bool first = true;
            foreach (object entry in enumerable)
            {
                // Null elements are dropped, so a list of 1, null, 2 is written as [1,2] and
                // indexes shift.
                string serializedValue = SerializeObject(entry);

                //if null then comma would not be appended, if json is size 0 then it's still "[]"
                if (serializedValue == null)
                {
                    continue;
                }

                if (!first)
                    stringBuilder.Append(",");

                stringBuilder.Append(serializedValue);
                first = false;
            }

            stringBuilder.Append("]");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// serialize a complex object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static string SerializeComplexObject(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");

            bool first = true;

            // The config is read once per object and applies to every masked property and field
            // below.
            var rpaConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();

            //iterate trough properties
            Type t = obj.GetType();
            foreach (PropertyInfo prop
                in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(x => x.MetadataToken))
            {
                // JsonIgnore hides a member from this log only when it has no AliasLog; an aliased
                // member is still logged under its alias.
                if (prop.IsDefined(typeof(JsonIgnoreAttribute), false)
                    && !prop.IsDefined(typeof(AliasLogAttribute), false))
                {
                    continue;
                }

                if (prop.IsDefined(typeof(ObjectSerializerIgnoreAttribute), false))
                    continue;

                object val = prop.GetValue(obj);
                // Null properties are left out entirely, with no key and no comma.
                if (val != null)
                {
                    if (prop.IsDefined(typeof(MaskKeyAttribute), false))
                    {
                        // A value is shown only when a config exists and keyMask equals "No"; with
                        // no config it is always masked.
                        if (rpaConfig == null || !rpaConfig.keyMask.Equals("No") || rpaConfig.keyMask.Equals("Yes"))
                        {
                            // The mask is a string, so it is written quoted whatever the original
                            // member type was.
                            val = "*******";
                        }
                    }

                    if (!first)
                        stringBuilder.Append(",");

                    var fieldName = prop.Name;
                    if (prop.IsDefined(typeof(AliasLogAttribute), false))
                    {
                        var customAttribute = prop.GetCustomAttribute<AliasLogAttribute>();
                        fieldName = customAttribute.alias;
                    }

                    stringBuilder.Append("\"" + fieldName + "\":");
                    // The value recurses through SerializeObject, so nested objects, lists and
                    // dictionaries follow the same masking and omission rules.
                    stringBuilder.Append(SerializeObject(val));
                    first = false;
                }
            }

            //iterate trough fields
            foreach (FieldInfo field
                in t.GetFields())
            {
                object val = field.GetValue(obj);

                if (field.IsDefined(typeof(JsonIgnoreAttribute), false)
                    && !field.IsDefined(typeof(AliasLogAttribute), false))
                {
                    continue;
                }

                if (field.IsDefined(typeof(ObjectSerializerIgnoreAttribute), false))
                    continue;

                //if null then comma would not be appended, if json is size 0 then it's still "{}"
                if (val == null)
                    continue;

                if (field.IsDefined(typeof(MaskKeyAttribute), false))
                {
                    if (rpaConfig == null || !rpaConfig.keyMask.Equals("No") || rpaConfig.keyMask.Equals("Yes"))
                    {
                        val = "*******";
                    }
                }

                if (!first)
                    stringBuilder.Append(",");

                var fieldName = field.Name;
                if (field.IsDefined(typeof(AliasLogAttribute), false))
                {
                    var customAttribute = field.GetCustomAttribute<AliasLogAttribute>();
                    fieldName = customAttribute.alias;
                }

                stringBuilder.Append("\"" + fieldName + "\":");
                stringBuilder.Append(SerializeObject(val));
                first = false;
            }

            stringBuilder.Append("}");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// serialzie a dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        static string SerializeDictionary(IDictionary dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");

            bool first = true;
            foreach (var key in dictionary.Keys)
            {
                // Entries with null values are dropped, and each key is written with ToString
                // inside quotes.
                string serializedValue = SerializeObject(dictionary[key]);

                //if null then comma would not be appended, if json is size 0 then it's still "{}"
                if (serializedValue == null)
                    continue;

                if (!first)
                    stringBuilder.Append(",");

                stringBuilder.Append("\"" + key.ToString() + "\":");
                stringBuilder.Append(serializedValue);
                first = false;
            }

            stringBuilder.Append("}");

            return stringBuilder.ToString();
        }

    }
}

namespace ZALLATRA
{
    public class IDPSubtypeConstants
    {
        public const string fieldIndicate = "field_indicate";
    }
}
