using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ProtectorNet.WebServices.ReportsService
{
	public static class SqlCommandExtensions
	{
		/// <summary>
		/// This is an extension method that will add parameterValues to a SQLCommand by replacing {parameterName} with one parameter per
		/// value (so many values can be used in an "IN").
		/// 
		/// Each parameter will have the name @param{index} which will be accessable later for querying the data set.
		/// 
		/// </summary>
		public static void AddParametersWithValues<T>(this SqlCommand cmd, string parameterName, params T[] values)
		{
			var paramaters=new List<string>();
			// Parameter names are numbered from zero, so the values {5, 7} become @param0 and
			// @param1, and "{ids}" becomes "@param0,@param1". Calling this twice on one command
			// would add the same names again.
			for (int i=0;i<values.Count();i++)
			{
				var paramName = "@param"+i;
				cmd.Parameters.AddWithValue(paramName,values.ElementAt(i));
				paramaters.Add(paramName);
			}
			// Every occurrence of parameterName in the text is replaced. With no values the list
			// is empty, which leaves an empty "IN ()".
			cmd.CommandText = cmd.CommandText.Replace(parameterName, string.Join(",",paramaters));
		}
	}
}
