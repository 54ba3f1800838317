using System;
using System.Collections.Generic;
using System.Xml.Schema;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents the meta-data for columns in a DataGridView.
    /// </summary>
    public class ErrorColumnInfo
    {
        /// <summary>
        /// The name of the column in the dataset.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// The custom name of the column in the GridView.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// The format of the data.
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// The width of the column in the GridView (-1 for automatic, N for specific width).
        /// </summary>
        public int ColumnWidth { get; set; } = -1;

        /// <summary>
        /// The visibility of the column in the GridView.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// The format of the data.
        /// </summary>
        public string Format { get; set; }
    }

    /// <summary>
    /// Settings and rows for an error dialog, where T is the row type listed in the table and
    /// Columns describes which of its members appear and how. Every string defaults to a non-null
    /// value, and both lists start empty.
    /// </summary>
    public class Error<T>
    {
        /// <summary>
        /// The title of the error box.
        /// </summary>
        public string ErrorTitle { get; set; } = "Error";

        /// <summary>
        /// The text shown above the table of errors.
        /// </summary>
        public string ErrorDescription { get; set; } = String.Empty;

        /// <summary>
        /// The text shown below the table of errors.
        /// </summary>
        public string ErrorNote { get; set; } = String.Empty;

        /// <summary>
        /// The name of the form displayed when errors occur
        /// </summary>
        public string ErrorFormTitle { get; set; } = "Error";

        /// <summary>
        /// The collection of columns to determine which need to be visible.
        /// </summary>
        public List<ErrorColumnInfo> Columns { get; set; } = new List<ErrorColumnInfo>();

        /// <summary>
        /// List of errors
        /// </summary>
        public List<T> Errors { get; set; } = new List<T>();

        /// <summary>
        /// File name
        /// </summary>
        public string OutputFileName { get; set; } = String.Empty;
    }
}
