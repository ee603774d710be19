/*
 * Encodes text as base64 as a linking action. The built function resolves Input and Encoding
 * against the context, converts the text to bytes with the chosen encoding, and returns the base64
 * of those bytes in a ConvertToBase64ActionResult. The encoding fixes the byte layout, so the same
 * text gives a different output for each choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading.Tasks;

using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
	/// <summary>
	/// An action which converts a string to base64 encoding.
	/// </summary>
	[ActionCategory( "Category_Converters" )]
	[ActionDescription( "ConvertToBase64_Name", "ConvertToBase64_Description" )]
	public class ConvertToBase64Action : ActionBase, IAction
	{
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of a convert to base 64 action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public ConvertToBase64Action( Dictionary<string, Object> parameters )
			: base( parameters )
		{
			// Defaults are set before ParseParameters is called, so anything it assigns replaces
			// them. With no encoding given, encoding uses ASCII.
			Input = new StringActionVariable();
			Encoding = new PrimitiveActionVariable<EncodingType>( EncodingType.Ascii );
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[ActionDescription( "ConvertToBase64_Input_Name", "ConvertToBase64_Input_Description" )]
		[ParameterPriority( 1, true )]
		public StringActionVariable Input { get; set; }

		[Required]
		[SupportsBinding]
		[ActionDescription( "ConvertToBase64_Encoding_Name", "ConvertToBase64_Encoding_Description" )]
		[ParameterPriority( 2, false )]
		public PrimitiveActionVariable<EncodingType> Encoding { get; set; }

		#endregion


		#region Action Meta-Properties
		public override ActionExpense Expense
		{
			get
			{
				return ActionExpense.Low;
			}
		}
		public override Boolean SupportsFail
		{
			get { return true; }
		}
		public override Boolean SupportsTimeout
		{
			get { return false; }
		}
		#endregion


		#region Action Execution
		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
		{
			return context =>
			{
				ValidateParameters( context );

				// Input.GetValue returns null when Input was never set. GetBytes then throws
				// ArgumentNullException, and because the lambda is not async the exception escapes
				// the call directly. An empty Input instead encodes to an empty string.
				string output = null;
				// Any EncodingType other than UTF32, UTF7 or UTF8, including Ascii, falls through
				// to the default branch.
				switch( Encoding.GetValue( context ) )
				{
					case EncodingType.UTF32:
						// UTF32 writes four little-endian bytes per character with no byte-order
						// mark, so "Hi" becomes 48 00 00 00 69 00 00 00 and then "SAAAAGkAAAA=".
						output = Convert.ToBase64String( System.Text.Encoding.UTF32.GetBytes( Input.GetValue( context ) ) );
						break;
					case EncodingType.UTF7:
						output = Convert.ToBase64String( System.Text.Encoding.UTF7.GetBytes( Input.GetValue( context ) ) );
						break;
					case EncodingType.UTF8:
						output = Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( Input.GetValue( context ) ) );
						break;
					default:
						// ASCII turns characters outside 0–127 into '?' before encoding, so such
						// text does not survive a round trip. "Hi" gives "SGk=".
						output = Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( Input.GetValue( context ) ) );
						break;
				}

				return Task.FromResult( ActionResult.Success( new ConvertToBase64ActionResult( output ) ) );
			};
		}
		#endregion
	}

	/// <summary>
	/// The result object of <see cref="ConvertToBase64Action"/>.
	/// </summary>
	public class ConvertToBase64ActionResult : IActionResult
	{
		/// <summary>
		/// Creates an instance of the ConvertToBase64Action result.
		/// </summary>
		/// <param name="output">The output.</param>
		public ConvertToBase64ActionResult( string output )
		{
			Output = output;
		}

		/// <summary>
		/// The parameterless constructor leaves Output null.
		/// </summary>
		public ConvertToBase64ActionResult()
		{
		}

		public string Output { get; set; }
	}
}
