// Stand-in for the FuzzNet client SDK: its small JSON reader and writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FuzzNetClient.MiniJSON
{
    /// <summary>
    /// Objects read as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, whole numbers as long and
    /// other numbers as double. Invalid text reads as null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            Parser lParser = new Parser(json);
            try
            {
                object lValue = lParser.ParseValue();
                lParser.SkipWhitespace();
                return lParser.AtEnd ? lValue : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder lBuilder = new StringBuilder();
            WriteValue(lBuilder, obj);
            return lBuilder.ToString();
        }

        static void WriteValue(StringBuilder lBuilder, object lValue)
        {
            if (lValue == null)
            {
                lBuilder.Append("null");
            }
            else if (lValue is string || lValue is char || lValue is Enum)
            {
                WriteString(lBuilder, lValue.ToString());
            }
            else if (lValue is bool)
            {
                lBuilder.Append((bool)lValue ? "true" : "false");
            }
            else if (lValue is IDictionary)
            {
                lBuilder.Append('{');
                bool lFirst = true;
                foreach (DictionaryEntry lEntry in (IDictionary)lValue)
                {
                    if (!lFirst)
                    {
                        lBuilder.Append(',');
                    }
                    lFirst = false;
                    WriteString(lBuilder, lEntry.Key.ToString());
                    lBuilder.Append(':');
                    WriteValue(lBuilder, lEntry.Value);
                }
                lBuilder.Append('}');
            }
            else if (lValue is IList)
            {
                lBuilder.Append('[');
                IList lList = (IList)lValue;
                for (int i = 0; i < lList.Count; i++)
                {
                    if (i > 0)
                    {
                        lBuilder.Append(',');
                    }
                    WriteValue(lBuilder, lList[i]);
                }
                lBuilder.Append(']');
            }
            else if (lValue is float || lValue is double || lValue is decimal)
            {
                string lText = Convert.ToDouble(lValue).ToString("R", CultureInfo.InvariantCulture);
                // Keeps the number a fraction when it is read back.
                if (lText.IndexOfAny(new char[] { '.', 'E', 'e', 'N', 'I' }) < 0)
                {
                    lText += ".0";
                }
                lBuilder.Append(lText);
            }
            else if (lValue is IConvertible)
            {
                lBuilder.Append(Convert.ToString(lValue, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(lBuilder, lValue.ToString());
            }
        }

        static void WriteString(StringBuilder lBuilder, string lText)
        {
            lBuilder.Append('"');
            foreach (char c in lText)
            {
                switch (c)
                {
                    case '"': lBuilder.Append("\\\""); break;
                    case '\\': lBuilder.Append("\\\\"); break;
                    case '\n': lBuilder.Append("\\n"); break;
                    case '\r': lBuilder.Append("\\r"); break;
                    case '\t': lBuilder.Append("\\t"); break;
                    case '\b': lBuilder.Append("\\b"); break;
                    case '\f': lBuilder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            lBuilder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            lBuilder.Append(c);
                        }
                        break;
                }
            }
            lBuilder.Append('"');
        }

        class Parser
        {
            string m_Json;
            int m_Index;

            public Parser(string lJson)
            {
                m_Json = lJson;
            }

            public bool AtEnd
            {
                get { return m_Index >= m_Json.Length; }
            }

            public void SkipWhitespace()
            {
                while (!AtEnd && char.IsWhiteSpace(m_Json[m_Index]))
                {
                    m_Index++;
                }
            }

            char Next()
            {
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON");
                }
                return m_Json[m_Index++];
            }

            void Expect(string lWord)
            {
                if (string.CompareOrdinal(m_Json, m_Index, lWord, 0, lWord.Length) != 0)
                {
                    throw new FormatException("Expected " + lWord);
                }
                m_Index += lWord.Length;
            }

            public object ParseValue()
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON");
                }
                char c = m_Json[m_Index];
                switch (c)
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default: return ParseNumber();
                }
            }

            Dictionary<string, object> ParseObject()
            {
                Dictionary<string, object> lResult = new Dictionary<string, object>();
                m_Index++;
                SkipWhitespace();
                if (!AtEnd && m_Json[m_Index] == '}')
                {
                    m_Index++;
                    return lResult;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (AtEnd || m_Json[m_Index] != '"')
                    {
                        throw new FormatException("Expected a key");
                    }
                    string lKey = ParseString();
                    SkipWhitespace();
                    if (Next() != ':')
                    {
                        throw new FormatException("Expected :");
                    }
                    lResult[lKey] = ParseValue();
                    SkipWhitespace();
                    char c = Next();
                    if (c == '}')
                    {
                        return lResult;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected , or }");
                    }
                }
            }

            List<object> ParseArray()
            {
                List<object> lResult = new List<object>();
                m_Index++;
                SkipWhitespace();
                if (!AtEnd && m_Json[m_Index] == ']')
                {
                    m_Index++;
                    return lResult;
                }
                while (true)
                {
                    lResult.Add(ParseValue());
                    SkipWhitespace();
                    char c = Next();
                    if (c == ']')
                    {
                        return lResult;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected , or ]");
                    }
                }
            }

            string ParseString()
            {
                StringBuilder lBuilder = new StringBuilder();
                m_Index++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return lBuilder.ToString();
                    }
                    if (c != '\\')
                    {
                        lBuilder.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case 'n': lBuilder.Append('\n'); break;
                        case 'r': lBuilder.Append('\r'); break;
                        case 't': lBuilder.Append('\t'); break;
                        case 'b': lBuilder.Append('\b'); break;
                        case 'f': lBuilder.Append('\f'); break;
                        case 'u':
                            if (m_Index + 4 > m_Json.Length)
                            {
                                throw new FormatException("Bad escape");
                            }
                            lBuilder.Append((char)int.Parse(m_Json.Substring(m_Index, 4), NumberStyles.HexNumber));
                            m_Index += 4;
                            break;
                        default: lBuilder.Append(c); break;
                    }
                }
            }

            object ParseNumber()
            {
                int lStart = m_Index;
                while (!AtEnd && "+-0123456789.eE".IndexOf(m_Json[m_Index]) >= 0)
                {
                    m_Index++;
                }
                string lText = m_Json.Substring(lStart, m_Index - lStart);
                long lLong;
                if (lText.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(lText, NumberStyles.Integer, CultureInfo.InvariantCulture, out lLong))
                {
                    return lLong;
                }
                double lDouble;
                if (double.TryParse(lText, NumberStyles.Float, CultureInfo.InvariantCulture, out lDouble))
                {
                    return lDouble;
                }
                throw new FormatException("Bad number: " + lText);
            }
        }
    }
}
