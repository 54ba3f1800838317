/*
 * Describes one field-mapping failure for a task, serializable under camel-case keys, and builds
 * the form model that lists such failures. GenerateErrorForModal takes an existing error result
 * and keeps its Errors and OutputFileName. It wraps them with fixed texts and five column
 * definitions.
 */
using Veltebex.AddIn.Utils;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
	[DataContractAttribute]
	public class PublishError
	{
		[DataMember(Name = "taskName")]
		public string TaskName { get; set; }

		[DataMember(Name = "msprojectField")]
		public string MSProjectField { get; set; }

		[DataMember(Name = "veltebexField")]
		public string VeltebexField { get; set; }

		[DataMember(Name = "errorDescription")]
		public string ErrorDescription { get; set; }

		[DataMember(Name = "errorDetails")]
		public string ErrorDetails { get; set; }

		public PublishError(string taskName, string msProjectField, string veltebexField, string errorDescription, string errorDetails) 
		{
			this.TaskName = taskName;
			this.MSProjectField = msProjectField;
			this.VeltebexField = veltebexField;
			this.ErrorDescription = errorDescription;
			this.ErrorDetails = errorDetails;
		}
		/// <summary>
		/// Returns a new object rather than changing the input. ErrorTitle is set to an empty
		/// string.
		/// </summary>
		public static Error<TPublishError> GenerateErrorForModal<TPublishError>(Error<TPublishError> result)
		{
			Error<TPublishError> fileDetails = new Error<TPublishError>();
			var listColumn = new List<ErrorColumnInfo>
			{
				new ErrorColumnInfo
				{
					// Each ColumnName equals a PublishError property name. The first three columns
					// get width 20, and the last two leave ColumnWidth unset.
					ColumnName = "TaskName",
					Caption = "Task Name",
					DataType = typeof(string),
					ColumnWidth = 20
				},
				new ErrorColumnInfo
				{
					ColumnName = "MSProjectField",
					Caption = "Custom Field",
					DataType = typeof(string),
					ColumnWidth = 20
				},
				new ErrorColumnInfo
				{
					ColumnName = "VeltebexField",
					Caption = "Veltebex Field",
					DataType = typeof(string),
					ColumnWidth = 20
				},
				new ErrorColumnInfo
				{
					ColumnName = "ErrorDescription",
					Caption = "Error Summary",
					DataType = typeof(string)
				},
				new ErrorColumnInfo
				{
					ColumnName = "ErrorDetails",
					Caption = "Error Details",
					DataType = typeof(string)
				}
			};
			fileDetails.ErrorTitle = string.Empty;
			// The description puts a carriage return and line feed between its two sentences.
			fileDetails.ErrorDescription = "The following custom fields can not be mapped between MS Project and Veltebex. \r\n" +
				"Please resolve the mapping and republish to Veltebex. Contact your administrator for further assistance.";
			fileDetails.ErrorNote = "Note: For more details download the file.";
			fileDetails.Errors = result.Errors;
			fileDetails.ErrorFormTitle = "Custom Field Mapping Errors";
			fileDetails.OutputFileName = result.OutputFileName;
			fileDetails.Columns = listColumn;
			return fileDetails;

		}
	}
}
