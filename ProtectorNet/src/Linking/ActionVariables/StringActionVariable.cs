namespace ProtectorNet.Linking.ActionVariables
{
	/// <summary>
	/// Represents an action parameter that is a string value. Examples include: <c>Network Address</c>.
	/// </summary>
	public class StringActionVariable : ActionVariableBase , IActionVariable<string,string>
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of a string action parameter.
		/// </summary>
		public StringActionVariable( string val = null )
		{
			value = val;
		}
		#endregion


		#region Methods
		/// <summary>
		/// Sets the value of this string action variable.
		/// </summary>
		/// <param name="val">The value (may be an <see cref="Expressions">expression</see>).</param>
		public void SetValue( string val )
		{
			value = val;
		}
		/// <summary>
		/// Returns the value of this string action parameter, resolving any expressions.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public string GetValue( IActionContext context )
		{
			// Null or empty values are returned as they are, without attempting resolution.
			if( string.IsNullOrEmpty( value ) )
			{
				return value;
			}
			else
			{
				// Every non-empty value goes through the resolver, including fixed text. An
				// extended result is resolved one more time.
				string simpleString = GetExpressionAsString( context, value, false );
				//VXSDK change to handle extended expressions that result in another expression
				if ( IsExtendedExpression( simpleString ) )
				{
					return GetExtendedExpressionAsString( context, simpleString );
				}
				return simpleString;
			}
		}
		#endregion


		protected string value;
	}
}
