using System;

namespace ProtectorNet.Linking.ActionVariables
{
	/// <summary>
	/// Represents an action parameter that is a primitive (int, string, bool) value. Examples include: <c>Card Number</c>, <c>Lock Electric</c>.
	/// </summary>
	public class PrimitiveActionVariable<T> : ActionVariableBase, IActionVariable<T,T>
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of a primitive action variable.
		/// </summary>
		/// <param name="val">The value (supports <see cref="Expressions">expressions</see>)</param>
		public PrimitiveActionVariable( T val = default( T ) )
		{
			// A value passed here is fixed and is returned as is, without resolution.
			isExpression = false;
			value = val;
		}
		/// <summary>
		/// Creates a new instance of a string type primitive action variable.
		/// </summary>
		/// <param name="val">The value (supports <see cref="Expressions">expressions</see>)</param>
		public PrimitiveActionVariable( string val )
		{
			// Text passed here is always kept as an expression and is resolved only in GetValue.
			isExpression = true;
			expression = val;
		}
		#endregion




		#region Methods
		/// <summary>
		/// Sets the value of this primitive action parameter.
		/// </summary>
		public void SetValue( T val )
		{
			value = val;
			isExpression = false;
			expression = null;
		}
		/// <summary>
		/// Sets the value of this primitive action variable (generically typed) to an expression string.
		/// </summary>
		public new void SetValue( string val )
		{
			value = default( T );
			expression = val;
			isExpression = true;
		}
		/// <summary>
		/// Returns the value of this primitive action parameter, resolving any expressions.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public T GetValue( IActionContext context )
		{
			if( !isExpression )
			{
				return value;
			}
			else
			{
				//Convert extended expression booleans
				bool isExtendedBool = false;
				// The flag passed to the resolver is true only when T is bool and the expression
				// is an extended one.
				if ( GetType().GenericTypeArguments[0] == typeof( bool ) && IsExtendedExpression ( expression ) )
				{
					isExtendedBool = true;
				}
				string simpleString = GetExpressionAsString( context, expression, isExtendedBool );
				// Null or empty output gives default(T): 0 for int, false for bool.
				if( string.IsNullOrEmpty( simpleString ) )
					return default( T );

				//VXSDK change to handle extended expressions that result in another expression
				if ( IsExtendedExpression( simpleString ) )
				{
					simpleString = GetExtendedExpressionAsString( context, simpleString );
				}

				if( this is PrimitiveActionVariable<Boolean> )
				{
					// "true" in any case, or "1", gives true, and "0" gives false. Any other text falls through to
					// Convert, which accepts only true/false text.
					if( simpleString.ToLower() == "true" || simpleString == "1" )
						return ( T)System.Convert.ChangeType( "true", typeof( T ) );
					if( simpleString == "0" )
						return ( T)System.Convert.ChangeType( "false", typeof( T ) );
				}
				else
				{
					System.Type realType = GetType().GetGenericArguments()[0];
					if( realType.IsEnum )
					{
						// Enum names are matched case-insensitively. Numeric text is also
						// accepted, and an unknown name throws ArgumentException.
						object parsedEnum = Enum.Parse( realType, simpleString, true );
						return ( T )System.Convert.ChangeType( parsedEnum, GetType().GetGenericArguments()[0] );
					}
				}

				// The text is converted as is, so for T = string "ABC" comes back as
				// "ABC". The conversion uses the current culture.
				return ( T )System.Convert.ChangeType( simpleString, typeof( T ) );
			}
		}
		/// <summary>
		/// Returns the value as a string. Includes the actual (unparsed) expression if <see cref="Expressions">this is an expression</see>.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if( isExpression )
				return expression;
			else
				return value.ToString();
		}
		#endregion


		T value;
		bool isExpression;
		string expression;
	}
}
