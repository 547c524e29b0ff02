/*
 * Builds JSON text step by step in a StringBuilder, while a second buffer keeps a flat record of
 * the written values for a SHA-256 fingerprint. Callers open containers with BeginObject or
 * BeginArray, write values or key-value pairs, and close each container with its matching End
 * call. _depth and _first carry formatting state from one call to the next, and WriteContinuation
 * places commas and line breaks before each item. Keys and brackets never reach the hash, only
 * values, and each value is turned into a string first. StartHashing clears the record and turns
 * recording back on, and EndHashing appends a caller key, hashes the record and turns recording
 * off.
 */
using System;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;

using UnityEngine;

/// <summary>
/// Utility class for generating JSON strings.  Tries to match JSON specifications.
/// Includes sequences, dictionaries, and basic types.  Can be configured to
/// generate 'pretty' output (human readable with indenting and carriage
/// returns).
///
/// Useage:
///
/// JSONWriter json = new JSONWriter();
/// json.BeginObject("FirstObject");
///     json.KeyValue("float", 32.0f);
///     json.KeyValue("int", 42);
///     json.BeginArray("array");
///         for (int index = 0; index < 10; ++index)
///         {
///             json.Value(index);
///         }
///     json.EndArray();
/// json.EndObject();
///
/// Will produce the following
///
/// {
///   "FirstObject": {
///     "float": 32,
///     "int": 42,
///     "array": [0,1,2,3,4,5,6,7,8,9]
///   }
/// }
/// </summary>
public class JSONWriter
{
    /// <summary>
    /// Format strings for String.Format: {0} is the key and {1} the value, and {{ writes a literal
    /// brace.
    /// </summary>
    private static string _KeyObjectPrettyFmt = "\"{0}\": {{";
    private static string _KeyObjectFmt = "\"{0}\":{{";
    private static string _KeyArrayPrettyFmt = "\"{0}\": [";
    private static string _KeyArrayFmt = "\"{0}\":[";
    private static string _KeyValuePrettyFmt = "\"{0}\": {1}";
    private static string _KeyValueFmt = "\"{0}\":{1}";
    private static string _KeyStrValuePrettyFmt = "\"{0}\":\"{1}\"";
    private static string _KeyStrValueFmt = "\"{0}\":\"{1}\"";
    private static string _ValueStrFmt = "\"{0}\"";

    private StringBuilder _builder;     // Used to contruct final string
    private StringBuilder _hash;        // Used to generate hash during writing
    private int _depth;                 // Used for indenting and separators
    private int _indent;                // How much to indent
    private bool _pretty;               // Use human-readable formatting
    private bool _first;                // Used for formatting grouping element separators
    /// <summary>
    /// While true, every value write also appends to _hash. It starts true, StartHashing sets it
    /// true and EndHashing sets it false.
    /// </summary>
    private bool _shouldRecord;

    // ################################
    // Construction and Access
    // ################################

    public JSONWriter(int indent = 2, bool pretty = true)
    {
        // Recording is on from construction, so values written before any StartHashing call are
        // already part of the record.
        _builder = new StringBuilder();
        _hash = new StringBuilder();
        _depth = 0;
        _indent = indent;
        _pretty = pretty;
        _first = true;
        _shouldRecord = true;
    }

    /// <summary>
    /// Returns everything written so far. The text is only complete JSON once every Begin call has
    /// been closed by its End call.
    /// </summary>
    public override string ToString()
    {
        return _builder.ToString();
    }

    // ################################
    // Hash
    // ################################

    public void StartHashing()
    {
        // Drops any earlier record, including a hex digest left by EndHashing, so the next
        // fingerprint covers only values written after this point.
        _hash.Clear();
        _shouldRecord = true;
    }

    /// <summary>
    /// Appends key to the record, clears _hash, then refills it with the digest as uppercase hex,
    /// so the result is always 64 characters. For example, a record "421" with key "k" hashes the
    /// UTF-8 bytes of "421k". The digest stays in _hash until StartHashing clears it, and nothing
    /// more is recorded until then.
    /// </summary>
    public string EndHashing(string key)
    {
        // Add an identifier at the end of the sequence.
        _hash.Append(key);

        // Load the string before hashing
        var data = _hash.ToString();
        // Clearing here lets the same buffer be reused to build the hex string.
        _hash.Clear();

        // Stop recording...
        _shouldRecord = false;

        // Hash it
        using (var sha256 = new SHA256Managed())
        {
            // ComputeHash returns 32 bytes for SHA-256.
            foreach (byte b in sha256.ComputeHash(Encoding.UTF8.GetBytes(data)))
            {
                // X2 gives two uppercase hex digits per byte and pads with a zero, so 10 becomes
                // 0A.
                _hash.Append(b.ToString("X2"));
            }

            // Return the hash 
            return _hash.ToString();
        }
    }

    // ################################
    // Object, Array
    // ################################

    public void BeginObject(string key)
    {
        // The separator comes before the indent, so the comma ends the previous line and the new
        // key starts on a fresh, indented line.
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyObjectPrettyFmt, Escape(key));
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyObjectFmt, Escape(key));
        }
        // Raising the depth and resetting _first means the first member gets no leading comma and
        // is indented one level deeper.
        _depth++;
        _first = true;
    }

    /// <summary>
    /// Closing skips WriteContinuation, so no comma goes before the brace. _first then becomes
    /// false, so the next sibling does get one. Calls must balance with Begin calls: in pretty mode
    /// an extra End drives _depth negative, and Append with a negative repeat count throws.
    /// </summary>
    public void EndObject()
    {
        if (_pretty)
        {
            // The newline comes before the depth is lowered, so the closing brace lines up with
            // its parent. With indent 2, closing a depth-2 object leaves depth 1 and two spaces
            // before the brace.
            _builder.AppendLine();
        }
        _depth--;
        _first = false;
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        _builder.Append('}');
    }

    /// <summary>
    /// Works like BeginObject(key) but opens an array. Its elements are written with the Value
    /// overloads, which take no key.
    /// </summary>
    public void BeginArray(string key)
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyArrayPrettyFmt, Escape(key));
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyArrayFmt, Escape(key));
        }
        _depth++;
        _first = true;
    }

    /// <summary>
    /// Mirrors EndObject, with a closing bracket.
    /// </summary>
    public void EndArray()
    {
        if (_pretty)
        {
            _builder.AppendLine();
        }
        _depth--;
        _first = false;
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        _builder.Append(']');
    }

    /// <summary>
    /// Opens an unnamed object, used at the top level and for array elements. A call at depth 0
    /// gets no leading newline, because WriteContinuation only breaks lines when the depth is above
    /// zero.
    /// </summary>
    public void BeginObject()
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }
        _builder.Append('{');
        _depth++;
        _first = true;
    }

    // ################################
    // Values
    // ################################

    /// <summary>
    /// Escapes a quote and a backslash with a backslash and writes a control character as \uXXXX,
    /// so a"b is written a\"b and a line break \u000A. Null gives an empty text.
    /// </summary>
    private static string Escape(string text)
    {
        var escaped = new StringBuilder();
        foreach (char c in text ?? string.Empty)
        {
            if (c == '"' || c == '\\')
                escaped.Append('\\').Append(c);
            else if (c < ' ')
                escaped.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:X4}", (int)c);
            else
                escaped.Append(c);
        }
        return escaped.ToString();
    }

    public void Value<T> (T value) where T : struct
    {
        // For any struct T, the value is written and recorded as Convert.ToInt32(value), so the
        // output is always an integer. An enum gives its underlying number, and a double 2.5 gives
        // 2 by round-half-to-even. A type without IConvertible, or a value outside int range,
        // throws.
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }

        // Create JSON value
        _builder.Append(Convert.ToInt32(value));
    }

    /// <summary>
    /// Skips the write entirely when the value equals the default, so no separator, text or hash
    /// entry is produced and the container simply lacks the item.
    /// </summary>
    public void Value<T>(T value, T default_value) where T : struct
    {
        if (value.Equals(default_value))
            return;
        Value<T>(value);
    }

    public void Value(string value)
    {
        // The string goes into the hash as is, and is escaped and wrapped in quotes in the output.
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        _builder.AppendFormat(CultureInfo.InvariantCulture, _ValueStrFmt, Escape(value));
    }

    /// <summary>
    /// Uses string equality, so a null value with a null default is skipped.
    /// </summary>
    public void Value(string value, string default_value)
    {
        if (value == default_value)
            return;
        Value(value);
    }

    public void Value(int value)
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        _builder.Append(value);
    }

    public void Value(int value, int default_value)
    {
        if (value == default_value)
            return;
        Value(value);
    }

    public void Value(uint value)
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        _builder.Append(value);
    }

    public void Value(uint value, uint default_value)
    {
        if (value == default_value)
            return;
        Value(value);
    }

    /// <summary>
    /// Support for floats.
    /// </summary>
    /// <param name="value">Value to write</param>
    public void Value(float value)
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            // The hash records the float rounded to the nearest int, so 2.4 and 2.0 add the same
            // digits. The JSON keeps the exact value, written with the invariant culture, so 32.0f
            // appears as 32.
            _hash.Append(System.Convert.ToInt32(value));
        }

        // Create JSON value
        _builder.Append(value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Mathf.Approximately treats values within a tiny tolerance as equal, so a value that differs
    /// from the default only by float rounding is left out.
    /// </summary>
    public void Value(float value, float default_value)
    {
        if (Mathf.Approximately(value, default_value))
            return;
        Value(value);
    }

    public void Value(bool value)
    {
        WriteContinuation();
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
        }

        // Record state
        if (_shouldRecord)
        {
            // Booleans are recorded as 1 or 0 but written as true or false.
            _hash.Append(System.Convert.ToInt32(value));
        }

        // Create JSON value
        _builder.Append(value ? "true" : "false");
    }

    public void Value(bool value, bool default_value)
    {
        if (value == default_value)
            return;
        Value(value);
    }

    /// <summary>
    /// Vectors become nested unnamed objects whose components go through the float KeyValue, so
    /// each component is hashed as a rounded int.
    /// </summary>
    public void Value(Vector2 value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        EndObject();
    }

    public void Value(Vector2Int value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        EndObject();
    }

    public void Value(Vector3 value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    public void Value(Vector3Int value)
    {
        BeginObject();
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    /// <summary>
    /// Components are written in w, x, y, z order, so readers must not assume x comes first.
    /// </summary>
    public void Value(Quaternion value)
    {
        BeginObject();
        KeyValue("w", value.w);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    public void Value(Color value)
    {
        BeginObject();
        KeyValue("r", value.r);
        KeyValue("g", value.g);
        KeyValue("b", value.b);
        KeyValue("a", value.a);
        EndObject();
    }

    /// <summary>
    /// If ShouldWriteJSON returns false, nothing is written, not even an empty object. Otherwise
    /// WriteJSON fills the object through this writer, so its values join the same hash record. A
    /// null value throws on the first call.
    /// </summary>
    public void Value(IJSONWriteable value)
    {
        if (!value.ShouldWriteJSON())
            return;
        BeginObject();
        value.WriteJSON(this);
        EndObject();
    }

    // ################################
    // Key - Values
    // ################################

    public void KeyValue<T>(string key, T value) where T : struct
    {
        // As in Value<T>, the value is turned into an int for both the hash and the text. It is
        // recorded before the text is formatted.
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }


        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, Escape(key), Convert.ToInt32(value));
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, Escape(key), Convert.ToInt32(value));
        }
    }

    public void KeyValue<T>(string key, T value, T default_value) where T : struct
    {
        if (value.Equals(default_value))
            return;

        KeyValue<T>(key, value);
    }


    public void KeyValue(string key, int value)
    {
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, Escape(key), value);
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, Escape(key), value);
        }
    }

    public void KeyValue(string key, int value, int default_value)
    {
        if (value == default_value)
            return;
        KeyValue(key, value);
    }

    public void KeyValue(string key, uint value)
    {
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, Escape(key), value);
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, Escape(key), value);
        }
    }

    public void KeyValue(string key, uint value, uint default_value)
    {
        if (value == default_value)
            return;
        KeyValue(key, value);
    }

    public void KeyValue(string key, string value)
    {
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(value);
        }

        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyStrValuePrettyFmt, Escape(key), Escape(value));
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyStrValueFmt, Escape(key), Escape(value));
        }
    }

    public void KeyValue(string key, string value, string default_value)
    {
        if (value == default_value)
            return;
        KeyValue(key, value);
    }

    /// <summary>
    /// AppendFormat with the invariant culture keeps the decimal point a period whatever the
    /// player's locale is, for example 0.5 and never 0,5.
    /// </summary>
    public void KeyValue(string key, float value)
    {
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }

        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, Escape(key), value);
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, Escape(key), value);
        }
    }

    public void KeyValue(string key, float value, float default_value)
    {
        if (Mathf.Approximately(value, default_value))
            return;
        KeyValue(key, value);
    }

    public void KeyValue(string key, bool value)
    {
        WriteContinuation();

        // Record state
        if (_shouldRecord)
        {
            _hash.Append(Convert.ToInt32(value));
        }

        // Create JSON value
        if (_pretty)
        {
            _builder.Append(' ', _indent * _depth);
            // The boolean text goes in as an unquoted literal, so JSON readers see a boolean and
            // not a string.
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValuePrettyFmt, Escape(key), value ? "true" : "false");
        }
        else
        {
            _builder.AppendFormat(CultureInfo.InvariantCulture, _KeyValueFmt, Escape(key), value ? "true" : "false");
        }
    }

    public void KeyValue(string key, bool value, bool default_value)
    {
        if (value == default_value)
            return;
        KeyValue(key, value);
    }

    public void KeyValue(string key, Vector2 value)
    {
        BeginObject(key);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        EndObject();
    }

    public void KeyValue(string key, Vector2Int value)
    {
        BeginObject(key);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        EndObject();
    }

    public void KeyValue(string key, Vector3 value)
    {
        BeginObject(key);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    public void KeyValue(string key, Vector3Int value)
    {
        BeginObject(key);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    public void KeyValue(string key, Quaternion value)
    {
        BeginObject(key);
        KeyValue("w", value.w);
        KeyValue("x", value.x);
        KeyValue("y", value.y);
        KeyValue("z", value.z);
        EndObject();
    }

    public void KeyValue(string key, Color value)
    {
        BeginObject(key);
        KeyValue("r", value.r);
        KeyValue("g", value.g);
        KeyValue("b", value.b);
        KeyValue("a", value.a);
        EndObject();
    }

    /// <summary>
    /// Same as Value(IJSONWriteable) with the key written before the brace. A skipped value also
    /// drops its key.
    /// </summary>
    public void KeyValue(string key, IJSONWriteable value)
    {
        if (!value.ShouldWriteJSON())
            return;
        BeginObject(key);
        value.WriteJSON(this);
        EndObject();
    }

    /// <summary>
    /// Arrays of structs become JSON arrays of integers via Value&lt;T&gt;. An empty array still
    /// writes the key with an empty pair of brackets, and a null array throws when its Length is
    /// read.
    /// </summary>
    public void KeyValue<T>(string key, T[] value) where T : struct
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value<T>(value[index]);
        }
        EndArray();
    }

    /// <summary>
    /// Elements equal to default_value are left out, so later elements move to lower positions.
    /// With default 0, {0, 5, 0, 7} is written as [5, 7].
    /// </summary>
    public void KeyValue<T>(string key, T[] value, T default_value) where T : struct
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value<T>(value[index], default_value);
        }
        EndArray();
    }

    public void KeyValue(string key, string[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, string[] value, string default_value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index], default_value);
        }
        EndArray();
    }

    public void KeyValue(string key, int[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, int[] value, int default_value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index], default_value);
        }
        EndArray();
    }

    public void KeyValue(string key, float[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, float[] value, float default_value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index], default_value);
        }
        EndArray();
    }

    public void KeyValue(string key, bool[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, bool[] value, bool default_value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index], default_value);
        }
        EndArray();
    }

    public void KeyValue(string key, Vector2[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, Vector2Int[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, Vector3[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, Vector3Int[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, Quaternion[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    public void KeyValue(string key, Color[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    /// <summary>
    /// Elements whose ShouldWriteJSON is false are skipped, which shortens the array in the same
    /// way.
    /// </summary>
    public void KeyValue(string key, IJSONWriteable[] value)
    {
        BeginArray(key);
        for (int index = 0; index < value.Length; ++index)
        {
            Value(value[index]);
        }
        EndArray();
    }

    /// <summary>
    /// Every item writer calls this first. It writes a comma before every item after the first in
    /// the current container, starts a new line in pretty mode unless at the top level, and marks
    /// the container as no longer empty. Three KeyValue calls in an object give no comma, then a
    /// comma, then a comma.
    /// </summary>
    private void WriteContinuation()
    {
        // Add a delimiter if not the first instance
        if (!_first)
        {
            _builder.Append(',');
        }

        // Depth 0 is the root of the document, so the first token never starts with a blank line.
        if (_pretty && (_depth > 0))
        {
            _builder.AppendLine();
        }
        _first = false;
    }
}
