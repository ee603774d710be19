// Stands in for ServiceStack v3 ServiceStack.ServiceInterface.Validation: ValidationFeature runs
// the FluentValidation validators registered in the container for each request DTO.
using System;
using System.Linq;
using System.Reflection;
using Funq;
using ServiceStack.ServiceHost;
using ServiceStack.Validation;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.WebHost.Endpoints.Extensions;
using FV = global::FluentValidation;

namespace ServiceStack.ServiceInterface.Validation
{
	public class ValidationFeature : IPlugin
	{
		public void Register(IAppHost appHost)
		{
			appHost.RequestFilters.Add((req, res, requestDto) => Validate(appHost.Container, req, res, requestDto));
		}

		/// <summary>Answers 400 with the errors (and closes the response) when the DTO's validator fails.</summary>
		public static void Validate(Container container, IHttpRequest req, IHttpResponse res, object requestDto)
		{
			var validatorType = typeof(FV.IValidator<>).MakeGenericType(requestDto.GetType());
			var validator = container.TryResolve(validatorType) as FV.IValidator;
			if (validator == null)
				return;

			var contextType = typeof(FV.ValidationContext<>).MakeGenericType(requestDto.GetType());
			var context = (FV.IValidationContext)Activator.CreateInstance(contextType, requestDto);
			var result = validator.Validate(context);
			if (result.IsValid)
				return;

			var errors = new ValidationErrorResult(result.Errors
				.Select(e => new ValidationErrorField(e.ErrorCode, e.PropertyName, e.ErrorMessage))
				.ToList());
			res.WriteToResponse(req, requestDto.CreateErrorResponse(errors));
		}
	}

	public static class ValidationExtensions
	{
		/// <summary>Registers each validator of the assemblies as IValidator of the type it validates.</summary>
		public static void RegisterValidators(this Container container, params Assembly[] assemblies)
		{
			foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
				RegisterValidator(container, type);
		}

		public static void RegisterValidator(this Container container, Type validatorType)
		{
			for (var baseType = validatorType.BaseType; baseType != null; baseType = baseType.BaseType)
			{
				if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(FV.AbstractValidator<>))
				{
					var dtoType = baseType.GetGenericArguments()[0];
					container.RegisterType(typeof(FV.IValidator<>).MakeGenericType(dtoType), validatorType);
					return;
				}
			}
		}
	}
}
