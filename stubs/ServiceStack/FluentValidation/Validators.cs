// Stands in for ServiceStack v3 ServiceStack.FluentValidation (its bundled copy of FluentValidation):
// hands on to the served FluentValidation package under the old namespaces.
using System;
using System.Linq.Expressions;
using FV = global::FluentValidation;

namespace ServiceStack.FluentValidation
{
	public abstract class AbstractValidator<T> : FV.AbstractValidator<T>
	{
	}

	/// <summary>The rule builder extensions the validators call, forwarded to FluentValidation's.</summary>
	public static class DefaultValidatorExtensions
	{
		public static FV.IRuleBuilderOptions<T, TProperty> NotEmpty<T, TProperty>(this FV.IRuleBuilder<T, TProperty> ruleBuilder)
		{
			return FV.DefaultValidatorExtensions.NotEmpty(ruleBuilder);
		}

		public static FV.IRuleBuilderOptions<T, string> Length<T>(this FV.IRuleBuilder<T, string> ruleBuilder, int min, int max)
		{
			return FV.DefaultValidatorExtensions.Length(ruleBuilder, min, max);
		}

		public static FV.IRuleBuilderOptions<T, TProperty> Equal<T, TProperty>(this FV.IRuleBuilder<T, TProperty> ruleBuilder, Expression<Func<T, TProperty>> expression)
		{
			return FV.DefaultValidatorExtensions.Equal(ruleBuilder, expression);
		}

		public static FV.IRuleBuilderOptions<T, TProperty> WithMessage<T, TProperty>(this FV.IRuleBuilderOptions<T, TProperty> rule, string errorMessage)
		{
			return FV.DefaultValidatorOptions.WithMessage(rule, errorMessage);
		}
	}
}

namespace ServiceStack.FluentValidation.Validators
{
	/// <summary>What a custom property validator gets to check: the value of the property.</summary>
	public class PropertyValidatorContext
	{
		public PropertyValidatorContext(FV.Validators.PropertyValidatorContext context)
		{
			this.PropertyName = context.PropertyName;
			this.PropertyValue = context.PropertyValue;
			this.Instance = context.InstanceToValidate;
		}

		public string PropertyName { get; private set; }
		public object PropertyValue { get; private set; }
		public object Instance { get; private set; }
	}

	/// <summary>A custom property validator with its error message and code.</summary>
	public abstract class PropertyValidator : FV.Validators.PropertyValidator
	{
		protected PropertyValidator(string errorMessage, string errorCode)
			: base(errorMessage)
		{
			this.ErrorCode = errorCode;
		}

		protected sealed override bool IsValid(FV.Validators.PropertyValidatorContext context)
		{
			return IsValid(new PropertyValidatorContext(context));
		}

		protected abstract bool IsValid(PropertyValidatorContext context);
	}
}
