// Stand-in for the FuzzNet client SDK: its serialiser, which keeps the exact types of stored values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using FuzzNetClient.MiniJSON;

namespace FuzzNetClient
{
    /// <summary>
    /// JSON through MiniJSON. Objects are written by their public fields. A value whose type differs from
    /// the declared one carries "$type" (an object of a subclass, or a long, float or other number in an
    /// object slot), so it reads back as the same type; whole numbers in object slots read back as int.
    /// </summary>
    public static class FuzzNetFullSerialiserBridge
    {
        const string TYPE_KEY = "$type";
        const string VALUE_KEY = "Value";

        static Dictionary<string, Type> s_TypesByName;

        public static string Serialise(object obj)
        {
            return Serialise(obj == null ? typeof(object) : obj.GetType(), obj);
        }

        public static string Serialise(Type type, object obj)
        {
            return Json.Serialize(ToPlain(type, obj));
        }

        public static object Deserialise(Type type, string serialised)
        {
            return FromPlain(type, Json.Deserialize(serialised));
        }

        internal static object ToPlain(Type lDeclared, object lValue)
        {
            if (lValue == null || lValue is string || lValue is bool || lValue is int || lValue is double)
            {
                return lValue;
            }
            Type lType = lValue.GetType();
            if (lType.IsEnum)
            {
                return lValue.ToString();
            }
            if (lType.IsPrimitive || lType == typeof(decimal))
            {
                if (lDeclared == lType)
                {
                    return lValue;
                }
                Dictionary<string, object> lTagged = new Dictionary<string, object>();
                lTagged[TYPE_KEY] = lType.Name;
                lTagged[VALUE_KEY] = lValue;
                return lTagged;
            }
            if (lValue is IDictionary)
            {
                Type lValueType = lType.IsGenericType ? lType.GetGenericArguments()[1] : typeof(object);
                Dictionary<string, object> lDict = new Dictionary<string, object>();
                foreach (DictionaryEntry lEntry in (IDictionary)lValue)
                {
                    lDict[lEntry.Key.ToString()] = ToPlain(lValueType, lEntry.Value);
                }
                return lDict;
            }
            if (lValue is IList)
            {
                Type lElementType = ElementType(lType);
                List<object> lList = new List<object>();
                foreach (object lItem in (IList)lValue)
                {
                    lList.Add(ToPlain(lElementType, lItem));
                }
                return lList;
            }
            Dictionary<string, object> lFields = new Dictionary<string, object>();
            if (lType != lDeclared)
            {
                lFields[TYPE_KEY] = lType.Name;
            }
            foreach (FieldInfo lField in lType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                lFields[lField.Name] = ToPlain(lField.FieldType, lField.GetValue(lValue));
            }
            return lFields;
        }

        internal static object FromPlain(Type lTarget, object lPlain)
        {
            if (lPlain == null)
            {
                return lTarget.IsValueType ? Activator.CreateInstance(lTarget) : null;
            }
            Dictionary<string, object> lDict = lPlain as Dictionary<string, object>;
            if (lDict != null && lDict.ContainsKey(TYPE_KEY))
            {
                Type lActual = FindType(lDict[TYPE_KEY] as string);
                if (lActual != null && (lActual.IsPrimitive || lActual == typeof(decimal)))
                {
                    return Convert.ChangeType(lDict[VALUE_KEY], lActual, CultureInfo.InvariantCulture);
                }
                if (lActual != null && lTarget.IsAssignableFrom(lActual))
                {
                    lTarget = lActual;
                }
            }
            if (lTarget == typeof(object))
            {
                if (lDict != null)
                {
                    return FromPlain(typeof(Dictionary<string, object>), lDict);
                }
                if (lPlain is List<object>)
                {
                    return FromPlain(typeof(List<object>), lPlain);
                }
                if (lPlain is long && (long)lPlain >= int.MinValue && (long)lPlain <= int.MaxValue)
                {
                    return (int)(long)lPlain;
                }
                return lPlain;
            }
            if (lTarget.IsEnum)
            {
                return lPlain is string ? Enum.Parse(lTarget, (string)lPlain) : Enum.ToObject(lTarget, lPlain);
            }
            if (lTarget.IsPrimitive || lTarget == typeof(string) || lTarget == typeof(decimal))
            {
                return Convert.ChangeType(lPlain, lTarget, CultureInfo.InvariantCulture);
            }
            if (lTarget.IsArray)
            {
                List<object> lItems = (List<object>)lPlain;
                Array lArray = Array.CreateInstance(lTarget.GetElementType(), lItems.Count);
                for (int i = 0; i < lItems.Count; i++)
                {
                    lArray.SetValue(FromPlain(lTarget.GetElementType(), lItems[i]), i);
                }
                return lArray;
            }
            object lObject = Activator.CreateInstance(lTarget);
            if (lObject is IList)
            {
                foreach (object lItem in (List<object>)lPlain)
                {
                    ((IList)lObject).Add(FromPlain(ElementType(lTarget), lItem));
                }
            }
            else if (lObject is IDictionary)
            {
                Type lValueType = lTarget.IsGenericType ? lTarget.GetGenericArguments()[1] : typeof(object);
                foreach (KeyValuePair<string, object> lEntry in lDict)
                {
                    ((IDictionary)lObject)[lEntry.Key] = FromPlain(lValueType, lEntry.Value);
                }
            }
            else
            {
                Populate(lObject, lDict);
            }
            return lObject;
        }

        internal static void Populate(object lObject, Dictionary<string, object> lFields)
        {
            object lValue;
            foreach (FieldInfo lField in lObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (lFields.TryGetValue(lField.Name, out lValue))
                {
                    lField.SetValue(lObject, FromPlain(lField.FieldType, lValue));
                }
            }
        }

        static Type ElementType(Type lListType)
        {
            if (lListType.IsArray)
            {
                return lListType.GetElementType();
            }
            return lListType.IsGenericType ? lListType.GetGenericArguments()[0] : typeof(object);
        }

        static Type FindType(string lName)
        {
            if (lName == null)
            {
                return null;
            }
            if (s_TypesByName == null)
            {
                s_TypesByName = new Dictionary<string, Type>();
                foreach (Type lType in typeof(FuzzNetRequest).Assembly.GetTypes())
                {
                    if (lType.Namespace != null && lType.Namespace.StartsWith("FuzzNetClient"))
                    {
                        s_TypesByName[lType.Name] = lType;
                    }
                }
            }
            Type lFound;
            if (s_TypesByName.TryGetValue(lName, out lFound))
            {
                return lFound;
            }
            return Type.GetType("System." + lName);
        }
    }
}
