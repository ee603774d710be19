/*
 * Decodes a base64 string into text as a linking action. The constructor sets defaults for Input
 * and Encoding (ASCII) and then parses the supplied parameters. At run time the built function
 * resolves both variables against the context, decodes the base64 into bytes, turns those bytes
 * into text with the chosen encoding, and wraps the text in a ConvertFromBase64ActionResult.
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
	/// An action which converts a string from base64 encoding to ascii characters.
	/// </summary>
	[ActionCategory( "Category_Converters" )]
	[ActionDescription( "ConvertFromBase64_Name", "ConvertFromBase64_Description" )]
	public class ConvertFromBase64Action : ActionBase, IAction
	{
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of a convert from base64 action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public ConvertFromBase64Action( Dictionary<string, Object> parameters )
			: base( parameters )
		{
			// Defaults are set before ParseParameters is called, so anything it assigns replaces
			// them. With no encoding given, decoding uses ASCII.
			Input = new StringActionVariable();
			Encoding = new PrimitiveActionVariable<EncodingType>( EncodingType.Ascii );
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[ActionDescription( "ConvertFromBase64_Input_Name", "ConvertFromBase64_Input_Description" )]
		[ParameterPriority( 1, true )]
		public StringActionVariable Input { get; set; }

		[Required]
		[SupportsBinding]
		[ActionDescription( "ConvertFromBase64_Encoding_Name", "ConvertFromBase64_Encoding_Description" )]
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
				// Convert.FromBase64String throws on malformed text or a null Input. The lambda is
				// not async, so that exception is thrown from the call itself instead of being
				// carried by the returned task.
				ValidateParameters( context );

				string output = null;
				// Any EncodingType other than UTF32, UTF7 or UTF8, including Ascii, falls through
				// to the default branch.
				switch ( Encoding.GetValue( context ) )
				{
					case EncodingType.UTF32:
						output = System.Text.Encoding.UTF32.GetString( Convert.FromBase64String( Input.GetValue( context ) ) );
						break;
					case EncodingType.UTF7:
						output = System.Text.Encoding.UTF7.GetString( Convert.FromBase64String( Input.GetValue( context ) ) );
						break;
					case EncodingType.UTF8:
						output = System.Text.Encoding.UTF8.GetString( Convert.FromBase64String( Input.GetValue( context ) ) );
						break;
					default:
						// ASCII keeps bytes 0–127, so "SGk=" (bytes 0x48 0x69) gives "Hi", and any
						// byte above 127 becomes '?'.
						output = System.Text.Encoding.ASCII.GetString( Convert.FromBase64String( Input.GetValue( context ) ) );
						break;
				}

				return Task.FromResult( ActionResult.Success( new ConvertFromBase64ActionResult( output ) ) );
			};
		}
		#endregion
	}

	/// <summary>
	/// Carries the decoded text; the parameterless constructor leaves Output null.
	/// </summary>
	public class ConvertFromBase64ActionResult : IActionResult
	{
		public ConvertFromBase64ActionResult( string output )
		{
			Output = output;
		}

		public ConvertFromBase64ActionResult()
		{
		}

		public string Output { get; set; }
	}
}
