/*
 * Reads values one after another from a JSON-style string, moving a single index forward and never
 * back, so callers must ask for keys and values in the order they appear in the text. Keyed calls
 * use ConsumeKey to find a key. Each one then hands off to a Value overload, which reads either a
 * literal through ConsumeLiteral or a braced or bracketed structure through the Begin, Element and
 * End helpers. Those calls share _index, _builder, the held key and three flags: a sticky error,
 * whether the last value ended its list, and whether values are recorded for hashing. Once the
 * error flag is set, every later call fails at once, so a reader is of no further use after the
 * first malformed input. Hashing wraps a run of reads between StartHashing and EndHashing and
 * returns an uppercase hex SHA-256 of everything recorded in between.
 */
using System;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

//---------------------------------------------------------------------------
public class JSONReader
{
	//-----------------------------------------------------------------------
	// Public Functions
	//-----------------------------------------------------------------------
	#region Public Functions
	
	//---
	// Constructor
	//---
	public JSONReader( string data )
	{
		_data = data;
		_builder = new StringBuilder();
		_hash = new StringBuilder();
		// Reading starts at the first character with no key held, no error and recording off; no
		// code path ever moves _index backwards.
		_index = 0;
		_hasKey = false;
		_hasError = false;
		_hasTerminated = false;
		_shouldRecord = false;
	}

	//-----------------------------------------------------------------------
	// Public Hash Functions

	public void StartHashing()
	{
		// The clear is needed because EndHashing leaves its hex digest in _hash; without it, a
		// second hashing pass would fold the previous digest into the new one. Only one pass can
		// be active at a time, since there is a single buffer.
		_hash.Clear();
		_shouldRecord = true;
	}

	/// <summary>
	/// Stops recording and returns the SHA-256 of the recorded text followed by key, as 64
	/// uppercase hex characters. Recorded values are concatenated in read order with no separator.
	/// </summary>
	public string EndHashing( string key )
	{
		// The key goes last, so the same recorded values give a different digest for a different
		// key.
		_hash.Append( key );
		string result = _hash.ToString();
		// The same builder is cleared and reused to collect the hex output.
		_hash.Clear();
		_shouldRecord = false;

		using ( SHA256 algorithm = new SHA256Managed() )
		{
			foreach ( byte element in algorithm.ComputeHash( Encoding.UTF8.GetBytes( result ) ) )
			{
				// "X2" writes each of the 32 digest bytes as two uppercase hex digits, for example
				// byte 10 becomes "0A", giving a fixed 64-character result.
				_hash.Append( element.ToString( "X2" ) );
			}
			
			// The digest stays in _hash after returning, which is why StartHashing must clear it
			// before the next pass.
			return _hash.ToString();
		}
	}

	//-----------------------------------------------------------------------
	// Public Direct Value Functions

	public bool Value<T>( out T value ) where T : struct
	{
		// Generic overload for enum types, because the text goes to Enum.TryParse. Keyed and array
		// calls with a generic T also bind here, not to the int, float or bool overloads. The
		// value is reset first, so a failed read leaves default(T), not the caller's value.
		value = new T();

		if ( _hasError )
		{
			return false;
		}

		// Enum text is read unquoted, up to the next comma, whitespace, closing brace or bracket.
		// End of data before any character returns false without setting the error flag.
		if ( ! ConsumeLiteral( false ) )
		{
			return false;
		}

		// Enum.TryParse without an ignore-case flag matches member names exactly and also accepts
		// numeric text. Unknown text makes the whole reader fail.
		if ( ! Enum.TryParse< T >( _builder.ToString(), out value ) )
		{
			_hasError = true;
			return false;
		}

		if ( _shouldRecord )
		{
			// The enum is recorded by its numeric value, not its name, so renaming a member does
			// not change the hash but renumbering it does.
			_hash.Append( Convert.ToInt32( value ) );
		}
		return true;
	}

	public bool Value( out string value )
	{
		// A quoted string is read up to the next unescaped quote character, undoing the escapes
		// that JSONWriter writes.
		value = string.Empty;
		if ( _hasError )
		{
			return false;
		}

		// A missing opening quote is a hard error, because ConsumeToken is called with required
		// set.
		if ( ! ConsumeLiteral( true ) )
		{
			return false;
		}

		value = _builder.ToString();

		if ( _shouldRecord )
		{
			// Strings are recorded exactly as read, with no length or delimiter around them.
			_hash.Append( value );
		}
		return true;
	}

	public bool Value( out int value )
	{
		// Integers are written unquoted. Text outside the int range, for example 3000000000, fails
		// TryParse and sets the sticky error.
		value = 0;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeLiteral( false ) )
		{
			return false;
		}

		if ( ! int.TryParse( _builder.ToString(), out value ) )
		{
			_hasError = true;
			return false;
		}

		if ( _shouldRecord )
		{
			_hash.Append( value );
		}
		return true;
	}

	public bool Value( out uint value )
	{
		// Same flow as the int overload. A minus sign, as in "-1", or anything above uint.MaxValue
		// fails the parse and sets the error.
		value = 0;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeLiteral( false ) )
		{
			return false;
		}

		if ( ! uint.TryParse( _builder.ToString(), out value ) )
		{
			_hasError = true;
			return false;
		}

		if ( _shouldRecord )
		{
			_hash.Append( value );
		}
		return true;
	}

	public bool Value( out float value )
	{
		value = 0;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeLiteral( false ) )
		{
			return false;
		}

		// Parsing with the invariant culture means "1.5" always reads as one and a half, whatever
		// the machine locale. NumberStyles.Float also accepts exponents, so "1.5e2" reads as 150.
		if ( ! float.TryParse( _builder.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value ) )
		{
			_hasError = true;
			return false;
		}

		if ( _shouldRecord )
		{
			// Floats are recorded rounded to the nearest int: 2.4 and 2.0 both record 2, and 2.5
			// records 2 because ties round to even. A value outside the int range, or NaN, is an
			// error.
			try
			{
				_hash.Append( Convert.ToInt32( value ) );
			}
			catch ( OverflowException )
			{
				_hasError = true;
				return false;
			}
		}
		return true;
	}

	public bool Value( out bool value )
	{
		value = false;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeLiteral( false ) )
		{
			return false;
		}

		// bool.TryParse takes "true" or "false" in any letter case. The value is recorded as 1 or
		// 0.
		if ( ! bool.TryParse( _builder.ToString(), out value ) )
		{
			_hasError = true;
			return false;
		}

		if ( _shouldRecord )
		{
			_hash.Append( Convert.ToInt32( value ) );
		}
		return true;
	}

	/// <summary>
	/// Reads an object holding exactly the keys x then y, in that order, each required. The
	/// incoming value is discarded, and on failure it stays zero, because components are written
	/// only after all of them have been read.
	/// </summary>
	public bool Value( ref Vector2 value )
	{
		value = Vector2.zero;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		float x;
		// Each component goes through the keyed float path, so it is also recorded, rounded, for
		// hashing when recording is on.
		if ( ! KeyValue( "x", out x, 0, true ) )
		{
			return false;
		}
		float y;
		if ( ! KeyValue( "y", out y, 0, true ) )
		{
			return false;
		}
		value.x = x;
		value.y = y;

		// Succeeds only if the y value had no trailing comma and a closing brace follows. Any
		// extra key after y leaves a held key and makes this fail.
		return ConsumeEndObject();
	}

	/// <summary>
	/// Integer counterpart of the Vector2 reader: keys x then y, both required, parsed with the int
	/// overload.
	/// </summary>
	public bool Value( ref Vector2Int value )
	{
		value = Vector2Int.zero;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		int x;
		if ( ! KeyValue( "x", out x, 0, true ) )
		{
			return false;
		}
		int y;
		if ( ! KeyValue( "y", out y, 0, true ) )
		{
			return false;
		}
		value.x = x;
		value.y = y;

		return ConsumeEndObject();
	}

	/// <summary>
	/// Keys must appear as x, y, z. A differently ordered object fails, because a key read out of
	/// order is held and never matches later requests.
	/// </summary>
	public bool Value( ref Vector3 value )
	{
		value = Vector3.zero;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		float x;
		if ( ! KeyValue( "x", out x, 0, true ) )
		{
			return false;
		}
		float y;
		if ( ! KeyValue( "y", out y, 0, true ) )
		{
			return false;
		}
		float z;
		if ( ! KeyValue( "z", out z, 0, true ) )
		{
			return false;
		}
		value.x = x;
		value.y = y;
		value.z = z;

		return ConsumeEndObject();
	}

	/// <summary>
	/// Integer version of the Vector3 reader, with the same fixed x, y, z order.
	/// </summary>
	public bool Value( ref Vector3Int value )
	{
		value = Vector3Int.zero;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		int x;
		if ( ! KeyValue( "x", out x, 0, true ) )
		{
			return false;
		}
		int y;
		if ( ! KeyValue( "y", out y, 0, true ) )
		{
			return false;
		}
		int z;
		if ( ! KeyValue( "z", out z, 0, true ) )
		{
			return false;
		}
		value.x = x;
		value.y = y;
		value.z = z;

		return ConsumeEndObject();
	}

	/// <summary>
	/// Starts from identity, not zero, and expects the keys in the order w, x, y, z. On failure the
	/// identity rotation is left in place.
	/// </summary>
	public bool Value( ref Quaternion value )
	{
		value = Quaternion.identity;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		float w;
		if ( ! KeyValue( "w", out w, 0, true ) )
		{
			return false;
		}
		float x;
		if ( ! KeyValue( "x", out x, 0, true ) )
		{
			return false;
		}
		float y;
		if ( ! KeyValue( "y", out y, 0, true ) )
		{
			return false;
		}
		float z;
		if ( ! KeyValue( "z", out z, 0, true ) )
		{
			return false;
		}
		value.w = w;
		value.x = x;
		value.y = y;
		value.z = z;

		return ConsumeEndObject();
	}

	/// <summary>
	/// Starts from Color.clear and expects r, g, b, a, all required, as plain floats with no range
	/// check.
	/// </summary>
	public bool Value( ref Color value )
	{
		value = Color.clear;
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		float r;
		if ( ! KeyValue( "r", out r, 0, true ) )
		{
			return false;
		}
		float g;
		if ( ! KeyValue( "g", out g, 0, true ) )
		{
			return false;
		}
		float b;
		if ( ! KeyValue( "b", out b, 0, true ) )
		{
			return false;
		}
		float a;
		if ( ! KeyValue( "a", out a, 0, true ) )
		{
			return false;
		}
		value.r = r;
		value.g = g;
		value.b = b;
		value.a = a;

		return ConsumeEndObject();
	}

	/// <summary>
	/// Reads a braced object by delegating its keys to the object's own ReadJSON, which must call
	/// back into this reader in key order.
	/// </summary>
	public bool Value( IJSONReadable value )
	{
		if ( _hasError )
		{
			return false;
		}

		// Opening an object marks it terminated, so an empty "{}" can close straight away when
		// ReadJSON reads no keys.
		if ( ! ConsumeBeginObject() )
		{
			return false;
		}
		// A false from ReadJSON, such as a missing required key, is passed up without setting the
		// error flag. Later reads therefore still run from wherever the index stopped.
		if ( ! value.ReadJSON( this ) )
		{
			return false;
		}

		return ConsumeEndObject();
	}

	/// <summary>
	/// Fills a caller-allocated array in place. Because T is generic, each element goes through the
	/// enum overload. A shorter list leaves the remaining slots unchanged; a longer one is an
	/// error.
	/// </summary>
	public bool Value<T>( T[] value ) where T : struct
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		// i counts filled slots. For an array of length 3 given "[1,2]", slots 0 and 1 are written
		// and slot 2 keeps its old value.
		int i = 0;
		while ( true )
		{
			// Success means the list has ended, Missing means another element follows, and
			// Malformed means the data ran out inside the brackets.
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					// A fourth element for a three-slot array lands here and fails the whole
					// reader instead of writing past the end.
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( out value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					// The Malformed case sets the error here, because ConsumeElementArray can
					// return Malformed at end of data without setting it.
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Reads a list of quoted strings, for example ["a","b"], using the same slot-filling rules as
	/// the generic array reader.
	/// </summary>
	public bool Value( string[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( out value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// The non-generic int overload is chosen for each element here, so these are parsed as
	/// numbers, not as enum values.
	/// </summary>
	public bool Value( int[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( out value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Elements use the invariant-culture float parse and are each recorded rounded when hashing is
	/// on.
	/// </summary>
	public bool Value( float[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( out value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each element must be true or false, in any letter case.
	/// </summary>
	public bool Value( bool[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( out value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each element is a full {"x":..,"y":..} object written straight into its slot through the ref
	/// overload.
	/// </summary>
	public bool Value( Vector2[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Same as the Vector2 array reader, with integer components.
	/// </summary>
	public bool Value( Vector2Int[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each element is an object with keys x, y, z in that order.
	/// </summary>
	public bool Value( Vector3[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each element is an integer x, y, z object.
	/// </summary>
	public bool Value( Vector3Int[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// A slot is reset to identity before its object is read, so a failed element leaves identity,
	/// not the old rotation.
	/// </summary>
	public bool Value( Quaternion[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each element needs all four r, g, b, a keys.
	/// </summary>
	public bool Value( Color[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( ref value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	/// <summary>
	/// Each slot must already hold an object, because the reader calls ReadJSON on it and never
	/// creates instances.
	/// </summary>
	public bool Value( IJSONReadable[] value )
	{
		if ( _hasError )
		{
			return false;
		}

		if ( ! ConsumeBeginArray() )
		{
			return false;
		}
		int i = 0;
		while ( true )
		{
			switch ( ConsumeElementArray() )
			{
				case Result.Success:
					return ConsumeEndArray();
				case Result.Missing:
					if ( i >= value.Length )
					{
						_hasError = true;
						return false;
					}
					if ( ! Value( value[ i++ ] ) )
					{
						return false;
					}
					break;
				default:
					_hasError = true;
					return false;
			}
		}
	}

	//-----------------------------------------------------------------------
	// Public Check Key/Value Functions

	public JSONReadResult CheckKeyValue<T>( string key, out T value, T default_value ) where T : struct
	{
		// The default is returned only when the key is absent or the reader has already failed.
		// Once the key matches, Value resets the output to new T() before parsing.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		// A held key that does not match also returns Missing, leaving it held for a later
		// request.
		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	/// <summary>
	/// Valid gives true, Invalid gives false, and Missing gives true unless required is set. A
	/// missing required key returns false without setting the error flag.
	/// </summary>
	public bool KeyValue<T>( string key, out T value, T default_value, bool required = false ) where T : struct
	{
		JSONReadResult result =  CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		// For example, an absent "speed" with required left false returns true and value equals
		// default_value, so callers cannot tell a present key from an absent one by this result
		// alone.
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, out string value, string default_value )
	{
		// The string default is kept only when the key is absent. A key that matches but has a
		// malformed value leaves string.Empty instead.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, out string value, string default_value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, out int value, int default_value )
	{
		// Returns Missing with the default, Invalid after a bad parse, with value reset to 0, or
		// Valid.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, out int value, int default_value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, out uint value, uint default_value )
	{
		// Same flow as the int version, with uint parsing, so a negative number yields Invalid.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, out uint value, uint default_value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, out float value, float default_value )
	{
		// Same flow as the int version, but parsed with the invariant culture and recorded as a
		// rounded int.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, out float value, float default_value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, out bool value, bool default_value )
	{
		// Only true or false, in any letter case, give Valid.
		value = default_value;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( out value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	/// <summary>
	/// Same outcome table as the other KeyValue overloads: Invalid is false, and Missing is false
	/// only when required.
	/// </summary>
	public bool KeyValue( string key, out bool value, bool default_value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, out value, default_value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Vector2 value )
	{
		// There is no default parameter: the vector is zeroed up front, so an absent key yields
		// zero, not the caller's previous value.
		value = Vector2.zero;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Vector2 value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Vector2Int value )
	{
		// An absent key yields Vector2Int.zero.
		value = Vector2Int.zero;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Vector2Int value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Vector3 value )
	{
		// An absent key yields Vector3.zero.
		value = Vector3.zero;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Vector3 value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Vector3Int value )
	{
		// An absent key yields Vector3Int.zero.
		value = Vector3Int.zero;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Vector3Int value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Quaternion value )
	{
		// An absent rotation key yields identity, not a zero quaternion.
		value = Quaternion.identity;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Quaternion value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, ref Color value )
	{
		// An absent colour key yields Color.clear, which is transparent black.
		value = Color.clear;
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( ref value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, ref Color value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, ref value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, IJSONReadable value )
	{
		// The readable object is left untouched when the key is absent, so its own field
		// initialisers act as defaults.
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, IJSONReadable value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	/// <summary>
	/// Arrays are not cleared on Missing, so caller-set contents act as defaults for an absent key.
	/// </summary>
	public JSONReadResult CheckKeyValue<T>( string key, T[] value ) where T : struct
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// The generic array reader parses each element as an enum of type T.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue<T>( string key, T[] value, bool required = false ) where T : struct
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, string[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Strings must each be quoted inside the brackets.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, string[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, int[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Elements are parsed with the int overload, so enum names are not accepted.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, int[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, float[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Elements are parsed with the invariant culture.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, float[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, bool[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Elements must be true or false, in any letter case.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, bool[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Vector2[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is an x, y object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Vector2[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Vector2Int[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is an integer x, y object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Vector2Int[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Vector3[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is an x, y, z object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Vector3[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Vector3Int[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is an integer x, y, z object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Vector3Int[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Quaternion[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is a w, x, y, z object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Quaternion[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, Color[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Each element is an r, g, b, a object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, Color[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	public JSONReadResult CheckKeyValue( string key, IJSONReadable[] value )
	{
		if ( _hasError )
		{
			return JSONReadResult.Invalid;
		}

		Result result = ConsumeKey( key );
		if ( result == Result.Malformed )
		{
			return JSONReadResult.Invalid;
		}
		if ( result == Result.Missing )
		{
			return JSONReadResult.Missing;
		}

		// Every slot must already be filled with a readable object.
		if ( ! Value( value ) )
		{
			return JSONReadResult.Invalid;
		}
		return JSONReadResult.Valid;
	}

	public bool KeyValue( string key, IJSONReadable[] value, bool required = false )
	{
		JSONReadResult result = CheckKeyValue(key, value);
		if ( result == JSONReadResult.Invalid )
		{
			return false;
		}
		return result != JSONReadResult.Missing || ! required;
	}

	#endregion	// Public Functions

	//-----------------------------------------------------------------------
	// Private Functions
	//-----------------------------------------------------------------------
	#region Private Functions

	private enum Result
	{
		/// <summary>
		/// Success means the token or key was found and consumed. Malformed means the input is
		/// broken and the error flag is usually set. Missing means the expected item is not at the
		/// current position and nothing but whitespace was consumed.
		/// </summary>
		Success = 0,
		Malformed,
		Missing
	}

	/// <summary>
	/// Finds the next key and compares it with the one requested. A key read but not requested is
	/// kept in _key, so keys must be asked for in text order and every key in the data must
	/// eventually be requested.
	/// </summary>
	private Result ConsumeKey( string key )
	{
		if ( _hasKey )
		{
			// A held key is compared without moving the index. A match releases it and leaves the
			// index at its value; otherwise it stays held.
			if ( _key == key )
			{
				_hasKey = false;
				return Result.Success;
			}
			return Result.Missing;
		}

		Result result;
		
		// The opening quote is optional here: a closing brace or the end of data at this point
		// just means the object has no more keys, reported as Missing.
		result = ConsumeToken( _TokenQuote, false );
		if ( result != Result.Success )
		{
			return result;
		}

		_builder.Clear();
		// Key text runs to the next unescaped quote. End of data inside a key is fatal.
		while ( true )
		{
			if ( _index >= _data.Length )
			{
				_hasError = true;
				return Result.Malformed;
			}
			if ( _data[ _index ] == _TokenEscape )
			{
				if ( ! ConsumeEscape() )
				{
					return Result.Malformed;
				}
				continue;
			}
			if ( _data[ _index ] == _TokenQuote )
			{
				_index++;
				break;
			}
			_builder.Append( _data[ _index++ ] );
		}

		// A colon must follow the key, possibly after whitespace; anything else is a hard error.
		result = ConsumeToken( _TokenKeySeparator, true );
		if ( result != Result.Success )
		{
			return result;
		}

		_key = _builder.ToString();
		if ( _key == key )
		{
			return Result.Success;
		}

		// For example, a request for "speed" that reads "name" returns Missing and holds "name",
		// with the index at its value. A later request for "name" then succeeds without
		// re-reading.
		_hasKey = true;
		return Result.Missing;
	}

	/// <summary>
	/// Reads one scalar into _builder and sets _hasTerminated from what follows. A directly
	/// following comma is consumed and means more entries come. Whitespace, a closing brace or
	/// bracket, or end of data is left in place and means the list has ended.
	/// </summary>
	private bool ConsumeLiteral( bool quoted )
	{
		if ( quoted )
		{
			if ( ConsumeToken( _TokenQuote, true ) != Result.Success )
			{
				return false;
			}
		}
		else
		{
			// Unquoted literals skip leading whitespace first. End of data here returns false
			// without setting the error flag.
			if ( ConsumeWhitespace() != Result.Success )
			{
				return false;
			}
		}

		_builder.Clear();
		while ( true )
		{
			// For an unquoted literal this check comes first, so the literal must be followed by a
			// delimiter before the data ends, or the reader fails.
			if ( _index >= _data.Length )
			{
				_hasError = true;
				return false;
			}

			if ( quoted )
			{
				// Inside quotes every character up to the closing quote is taken literally,
				// including commas and braces, and an escape gives the character it stands for.
				if ( _data[ _index ] == _TokenEscape )
				{
					if ( ! ConsumeEscape() )
					{
						return false;
					}
					continue;
				}
				if ( _data[ _index ] != _TokenQuote )
				{
					_builder.Append( _data[ _index++ ] );
					continue;
				}
				_index++;
			}

			// This is reached with the index at the end only just after a closing quote that is
			// the last character of the data.
			if ( _index >= _data.Length )
			{
				_hasTerminated = true;
				break;
			}

			// Only a comma directly after the value counts as a separator. In "1 ," the space ends
			// the literal first, leaving the comma for the closing brace or bracket check to
			// reject.
			if ( _data[ _index ] == _TokenValueSeparator )
			{
				_index++;
				_hasTerminated = false;
				break;
			}
			// The delimiter is not consumed, so the enclosing ConsumeEndObject or ConsumeEndArray
			// can match the bracket itself.
			if ( char.IsWhiteSpace( _data[ _index ] )
				|| _data[ _index ] == _TokenEndObject
				|| _data[ _index ] == _TokenEndArray )
			{
				_hasTerminated = true;
				break;
			}

			// After a closing quote, any character other than a delimiter, as in "ab"c, is
			// malformed.
			if ( quoted )
			{
				_hasError = true;
				return false;
			}

			_builder.Append( _data[ _index++ ] );
		}
		return true;
	}

	/// <summary>
	/// Reads the escape at the backslash into _builder: \uXXXX gives the character of that code,
	/// any other character, such as a quote or a backslash, stands for itself. An escape cut off
	/// by the end of data, or a code that is not four hex digits, is an error.
	/// </summary>
	private bool ConsumeEscape()
	{
		_index++;
		if ( _index < _data.Length && _data[ _index ] != 'u' )
		{
			_builder.Append( _data[ _index++ ] );
			return true;
		}
		if ( _index + 4 < _data.Length
			&& ushort.TryParse( _data.Substring( _index + 1, 4 ), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort code ) )
		{
			_builder.Append( ( char )code );
			_index += 5;
			return true;
		}
		_hasError = true;
		return false;
	}

	/// <summary>
	/// Skips whitespace and consumes token if it is next. When required is set, a mismatch or end
	/// of data sets the error and returns Malformed; otherwise it returns Missing and consumes only
	/// the whitespace.
	/// </summary>
	private Result ConsumeToken( char token, bool required )
	{
		Result result = ConsumeWhitespace();
		if ( result == Result.Missing )
		{
			if ( required )
			{
				_hasError = true;
				return Result.Malformed;
			}
			return Result.Missing;
		}
		if ( result != Result.Success )
		{
			return result;
		}

		if ( _index >= _data.Length )
		{
			_hasError = true;
			return Result.Malformed;
		}
		// Only one character is checked, and it is not consumed on a mismatch.
		if ( _data[ _index ] != token )
		{
			if ( required )
			{
				_hasError = true;
				return Result.Malformed;
			}
			return Result.Missing;
		}
		_index++;
		return Result.Success;
	}

	/// <summary>
	/// Advances past whitespace as char.IsWhiteSpace defines it. It returns Missing only when the
	/// data runs out, so a Success return guarantees a character is available.
	/// </summary>
	private Result ConsumeWhitespace()
	{
		while ( true )
		{
			if ( _index >= _data.Length )
			{
				return Result.Missing;
			}
			if ( ! char.IsWhiteSpace( _data[ _index ] ) )
			{
				break;
			}
			_index++;
		}
		return Result.Success;
	}

	private bool ConsumeBeginObject()
	{
		// The opening brace is required; any other character sets the sticky error.
		if ( ConsumeToken( _TokenBeginObject, true ) != Result.Success )
		{
			return false;
		}
		// Set to true so that an object with no keys can close at once; the first key's value
		// resets it from what follows that value.
		_hasTerminated = true;
		return true;
	}
	
	/// <summary>
	/// Closes an object and then consumes an optional comma after the brace, so the enclosing list
	/// knows whether another entry follows.
	/// </summary>
	private bool ConsumeEndObject()
	{
		// A false flag means the last value ended with a comma, as in {"x":1,}. That is rejected
		// here without setting the error flag.
		if ( ! _hasTerminated )
		{
			return false;
		}

		Result result = ConsumeToken( _TokenEndObject, true );
		if ( result != Result.Success )
		{
			return false;
		}

		// The comma is optional here, and only end of data or a wrong character yields Missing.
		// Malformed cannot come from a non-required token and is checked only defensively.
		result = ConsumeToken( _TokenValueSeparator, false );
		if ( result == Result.Malformed )
		{
			return false;
		}
		// With no comma after the brace, the enclosing object or array treats this value as its
		// last.
		_hasTerminated = ( result == Result.Missing );
		return true;
	}

	private bool ConsumeBeginArray()
	{
		if ( ConsumeToken( _TokenBeginArray, true ) != Result.Success )
		{
			return false;
		}
		// False so the first ConsumeElementArray looks at the data instead of assuming the list
		// has ended.
		_hasTerminated = false;
		return true;
	}

	/// <summary>
	/// Decides whether another element follows. If the previous element had no comma after it, the
	/// list is over whatever comes next; otherwise the next non-whitespace character is checked.
	/// </summary>
	private Result ConsumeElementArray()
	{
		if ( _hasTerminated )
		{
			return Result.Success;
		}
		if ( ConsumeWhitespace() != Result.Success )
		{
			// End of data inside brackets is reported as Malformed without setting the flag here;
			// the array readers set it in their default case.
			return Result.Malformed;
		}

		if ( _index >= _data.Length )
		{
			_hasError = true;
			return Result.Malformed;
		}
		// A closing bracket right after a comma, or right after the opening bracket, ends the
		// list, so both "[]" and "[1,]" are accepted.
		if ( _data[ _index ] == _TokenEndArray )
		{
			return Result.Success;
		}
		return Result.Missing;
	}

	private bool ConsumeEndArray()
	{
		// The closing bracket is required, so "[1 2]" fails here: the space ends 1 as the last
		// element, but the next character is 2, not ].
		Result result = ConsumeToken( _TokenEndArray, true );
		if ( result != Result.Success )
		{
			return false;
		}

		result = ConsumeToken( _TokenValueSeparator, false );
		if ( result == Result.Malformed )
		{
			return false;
		}
		// As with objects, no comma after the bracket marks this array as the last entry of its
		// enclosing list.
		_hasTerminated = ( result == Result.Missing );
		return true;
	}

	#endregion	// Private Functions

	//-----------------------------------------------------------------------
	// Private Data
	//-----------------------------------------------------------------------
	#region Private Data

	private static char	_TokenBeginObject	= '{';
	/// <summary>
	/// Single-character delimiters shared by every instance; tokenising relies only on these and on
	/// char.IsWhiteSpace.
	/// </summary>
	private static char	_TokenEndObject		= '}';
	private static char	_TokenBeginArray	= '[';
	private static char	_TokenEndArray		= ']';
	private static char	_TokenQuote			= '\"';
	private static char	_TokenEscape		= '\\';
	private static char	_TokenKeySeparator	= ':';
	private static char	_TokenValueSeparator= ',';

	/// <summary>
	/// The whole input, read from _index onward.
	/// </summary>
	private string	_data;
	/// <summary>
	/// Scratch buffer refilled by each key or literal read, so its contents are valid only until
	/// the next read.
	/// </summary>
	private StringBuilder	_builder;
	/// <summary>
	/// Holds the recorded values while hashing is on, and the hex digest after EndHashing.
	/// </summary>
	private StringBuilder	_hash;
	/// <summary>
	/// The last key read that did not match a request; it has meaning only while _hasKey is true.
	/// </summary>
	private string	_key;
	/// <summary>
	/// Position of the next unread character; it only ever increases.
	/// </summary>
	private int		_index;

	/// <summary>
	/// True while _key holds a key whose value has not yet been read.
	/// </summary>
	private bool	_hasKey;
	/// <summary>
	/// Sticky failure flag: set by any malformed input and never cleared, it makes every later
	/// public call fail at once.
	/// </summary>
	private bool	_hasError;
	/// <summary>
	/// True when the last value or structure was not followed by a comma, meaning the enclosing
	/// object or array must close next.
	/// </summary>
	private bool	_hasTerminated;
	/// <summary>
	/// True between StartHashing and EndHashing; while set, each successful scalar read appends its
	/// value to _hash.
	/// </summary>
	private bool	_shouldRecord;

	#endregion	// Private Data
}
