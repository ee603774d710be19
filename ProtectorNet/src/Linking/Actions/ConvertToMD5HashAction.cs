/*
 * Hashes the resolved Input text with the MD5 helper on DWSpectrumV1CameraSyncronizer and returns
 * the helper's string in a ConvertToMD5HashActionResult. There is only one parameter and no
 * encoding choice, so how the text becomes bytes and how the hash is formatted are both up to that
 * helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using ProtectorNet.CameraIntegration.DWSpectrumV1;
using ProtectorNet.Linking.ActionVariables;

namespace ProtectorNet.Linking.Actions
{
	/// <summary>
	/// This action convert string to MD5 hash.
	/// </summary>
	[ActionCategory( "Category_Converters" )]
	[ActionDescription( "ConvertToMD5Hash_Name", "ConvertToMD5Hash_Description" )]
	public class ConvertToMD5HashAction : ActionBase, IAction
	{
		#region Construction and Initialization
		/// <summary>
		/// Creates a new instance of a convert to MD5 action.
		/// </summary>
		/// <param name="parameters">The parameters which supply this action's dynamic property values.</param>
		public ConvertToMD5HashAction( Dictionary<string, Object> parameters )
			: base( parameters )
		{
			// The default is set before ParseParameters is called, so anything it assigns replaces
			// the empty Input.
			Input = new StringActionVariable();
			ParseParameters( parameters );
		}
		#endregion


		#region Action Properties
		[Required]
		[SupportsBinding]
		[ActionDescription( "ConvertToMD5Hash_Input_Name", "ConvertToMD5Hash_Input_Description" )]
		[ParameterPriority( 1, true )]
		public StringActionVariable Input { get; set; }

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

				// The result is wrapped in an already completed task. Because the lambda is not
				// async, any exception from the helper is thrown from the call rather than stored
				// in the task.
				return Task.FromResult( 
						ActionResult.Success( 
							new ConvertToMD5HashActionResult( 
								DWSpectrumV1CameraSyncronizer.GetMD5Hash( Input.GetValue( context )) ) ) );
			};
		}
		#endregion
	}

	/// <summary>
	/// Carries the hash string; the parameterless constructor leaves Output null.
	/// </summary>
	public class ConvertToMD5HashActionResult : IActionResult
	{
		public ConvertToMD5HashActionResult( string output )
		{
			Output = output;
		}

		public ConvertToMD5HashActionResult()
		{
		}

		public string Output { get; set; }
	}
}
