using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Linking.ActionVariables
{
	/// <summary>
	/// Represents an action parameter that is a dictionary of string keys with (javascribe) object values.
	/// </summary>
	public class DictionaryActionVariable : ActionVariableBase, IDictionary<string, object>
	{
		#region Properties
		/// <summary>
		/// The interface indexer reads and writes the raw stored value, so expressions are not
		/// resolved here. Reading a missing key throws KeyNotFoundException.
		/// </summary>
		object IDictionary<string, object>.this[string key]
		{
			get
			{
				return store[key];
			}
			set
			{
				store[key] = value;
			}
		}
		/// <summary>
		/// Returns the number of elements in the dictionary.
		/// </summary>
		public int Count
		{
			get { return store.Count; }
		}
		/// <summary>
		/// Indicates if this collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return ( ( ICollection<KeyValuePair<string, object>>)store ).IsReadOnly; }
		}
		/// <summary>
		/// Returns the keys in this dictionary.
		/// </summary>
		public ICollection<string> Keys
		{
			get { return store.Keys; }
		}
		ICollection<object> IDictionary<string, object>.Values
		{
			get { throw new NotImplementedException(); }
		}
		ICollection<string> IDictionary<string, object>.Keys
		{
			get { throw new NotImplementedException(); }
		}
		int ICollection<KeyValuePair<string, object>>.Count
		{
			get { throw new NotImplementedException(); }
		}
		bool ICollection<KeyValuePair<string, object>>.IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}
		#endregion


		#region Methods
		/// <summary>
		/// Returns the values in this dictionary, resolving values that are expressions.
		/// </summary>
		public ICollection<object> Values( IActionContext context )
		{
			// Each string value that is an expression is resolved against the context. If the
			// result is itself an extended expression, it is resolved one more time. Other values
			// are returned unchanged, in the dictionary's enumeration order.
			List<object> values = new List<object>();
			foreach( object obj in store.Values )
			{
				object val;
				string sval = obj as string;
				if( sval != null && IsExpression( sval ) )
				{
					var result = GetExpressionAsString( context, obj as string, false );
					if( IsExtendedExpression( result ) )
					{
						result = GetExtendedExpressionAsString( context, result );
					}
					// Converting to object returns the resolved value unchanged, so a resolved
					// entry stays a string.
					val = System.Convert.ChangeType( result, typeof( object ) );
				}
				else
					val = obj;

				values.Add( val );
			}
			return values;
		}
		void ICollection<KeyValuePair<string, object>>.Add( KeyValuePair<string, object> item )
		{
			( ( ICollection<KeyValuePair<string, object>>)store ).Add( item );
		}
		/// <summary>
		/// Adds an additional key/value pair to this dictionary
		/// </summary>
		/// <param name="key">The key. Should not already exist.</param>
		/// <param name="value">The value. May be an expression.</param>
		public void Add( string key, object value )
		{
			// A duplicate key throws ArgumentException and a null key throws
			// ArgumentNullException. An expression value is stored as text and resolved only when
			// it is read.
			store.Add( key, value );
		}
		void ICollection<KeyValuePair<string, object>>.Clear()
		{
			( ( ICollection<KeyValuePair<string, object>>)store ).Clear();
		}
		bool ICollection<KeyValuePair<string, object>>.Contains( KeyValuePair<string, object> item )
		{
			return ( ( ICollection<KeyValuePair<string, object>>)store).Contains( item );
		}
		/// <summary>
		/// Returns whether this dictionary contains the given key.
		/// </summary>
		/// <param name="key"></param>
		public bool ContainsKey( string key )
		{
			return store.ContainsKey( key );
		}
		void ICollection<KeyValuePair<string, object>>.CopyTo( KeyValuePair<string, object>[] array, int arrayIndex )
		{
			( ( ICollection<KeyValuePair<string, object>>)store).CopyTo( array, arrayIndex );
		}
		bool ICollection<KeyValuePair<string, object>>.Remove( KeyValuePair<string, object> item )
		{
			return ( ( ICollection<KeyValuePair<string, object>>)store).Remove( item );
		}
		/// <summary>
		/// Removes a key entry from this dictionary.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool Remove( string key )
		{
			return store.Remove( key );
		}

		/// <summary>
		/// Returns the value associated with the key in this dictionary, resolving the value if it is an expression.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetObject( IActionContext context, string key, out Object value )
		{
			object val;
			// Returns true for any key that is present, even when the expression resolves to null
			// or to an empty string.
			if( store.TryGetValue( key, out val ))
			{
				string sval = val as string;
				if( sval != null && IsExpression( sval ) )
				{
					var result = GetExpressionAsString( context, val as string, false );
					if( IsExtendedExpression( result ) )
					{
						result = GetExtendedExpressionAsString( context, result );
					}
					value = System.Convert.ChangeType( result, typeof( object ) );
					return true;
				}
				else
					value = val;

				return true;
			}
			value = null;
			return false;
		}
		/// <summary>
		/// Hands back the stored value without resolving it. Use TryGetObject when an expression
		/// must be evaluated.
		/// </summary>
		bool IDictionary<string, object>.TryGetValue( string key, out object value )
		{
			object val;
			if( !store.TryGetValue( key, out val ) )
			{
				value = null;
				return false;
			}
			else
			{
				value = val;
				return true;
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return store.GetEnumerator();
		}
		bool IDictionary<string, object>.ContainsKey( string key )
		{
			return store.ContainsKey( key );
		}
		void IDictionary<string, object>.Add( string key, object value )
		{
			store.Add( key, value );
		}
		bool IDictionary<string, object>.Remove( string key )
		{
			return store.Remove( key );
		}

		IEnumerator<KeyValuePair<string, object>> System.Collections.Generic.IEnumerable<KeyValuePair<string,object>>.GetEnumerator()
		{
			// Enumerates a copy of the store, so changing the dictionary during this enumeration
			// does not invalidate it. The non-generic enumerator walks the store itself.
			return store.ToDictionary( a => a.Key, a => a.Value ).GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Uses the default string comparer, so keys are case-sensitive and ordinal.
		/// </summary>
		Dictionary<string, object> store = new Dictionary<string, object>();
	}
}
