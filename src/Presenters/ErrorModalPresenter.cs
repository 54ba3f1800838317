/*
 * Presenter for a modal that lists errors of any type T in a grid and can export them to CSV. An
 * Error<T> supplies the rows and the column descriptions. Each column names a property of T, which
 * is read by reflection for both the grid and the CSV. On load it builds a DataTable, binds it to
 * the grid, then styles the generated grid columns; styling must come last because it needs the
 * bound columns. Continue and Cancel record the chosen CloseAction on the view and then close it.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Veltebex.AddIn.Presenters
{
    public class ErrorModalPresenter<T> : IErrorModalPresenter
    {
        private readonly IErrorModalView _view;
        private readonly Error<T> _error;
        /// <summary>
        /// Filled on load: columns first, then rows, whose values must follow the column order.
        /// </summary>
        private readonly DataTable _dataTable = new DataTable();

        public ErrorModalPresenter(IErrorModalView view, Error<T> error)
        {
            _view = view;
            _error = error;

            _view.OnLoad_ErrorModal += OnLoad_ErrorModal;
            _view.OnClick_ContinueButton += OnClick_ContinueButton;
            _view.OnClick_CancelButton += OnClick_CancelButton;
            _view.OnClick_LinkLabel += OnClick_LinkLabel;
        }

        public void OnLoad_ErrorModal()
        {
            SetupDataTable();
            PopulateDataGrid();
            SetupVisualComponents();
        }

        /// <summary>
        /// One column in the table per column of the error.
        /// </summary>
        public void SetupDataTable()
        {
            foreach (ErrorColumnInfo column in _error.Columns)
            {
                // Columns without a DataType are typed string, and the caption is also stored on
                // the DataTable column.
                _dataTable.Columns.Add(column.ColumnName, column.DataType ?? typeof(string)).Caption = column.Caption;
            }
        }

        /// <summary>
        /// One row per error, read from the error's properties named by the columns.
        /// </summary>
        public void PopulateDataGrid()
        {
            foreach (T error in _error.Errors)
            {
                // Values are added in column order. A column naming no property of T yields null
                // for that cell.
                _dataTable.Rows.Add(_error.Columns.Select(column => typeof(T).GetProperty(column.ColumnName)?.GetValue(error)).ToArray());
            }
            _view.Grid_Errors.DataSource = _dataTable;
        }

        /// <summary>
        /// Captions, visibility, format and width (a share of the grid in percent, or -1 to fill) of the grid's columns.
        /// </summary>
        public void SetupVisualComponents()
        {
            foreach (ErrorColumnInfo column in _error.Columns)
            {
                DataGridViewColumn gridColumn = _view.Grid_Errors.Columns[column.ColumnName];
                // Skips columns the grid did not generate.
                if (gridColumn == null) continue;
                gridColumn.HeaderText = column.Caption;
                gridColumn.Visible = column.Visible;
                gridColumn.DefaultCellStyle.Format = column.Format;
                if (column.ColumnWidth == -1)
                    gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                else
                    gridColumn.Width = _view.Grid_Errors.Width * column.ColumnWidth / 100;
            }
        }

        /// <summary>
        /// The errors as CSV: a line of captions, then one line per error.
        /// </summary>
        public string GenerateCsvData()
        {
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", _error.Columns.Select(column => CsvValue(column.Caption))));
            foreach (T error in _error.Errors)
            {
                csv.AppendLine(string.Join(",", _error.Columns.Select(column => CsvValue(Convert.ToString(typeof(T).GetProperty(column.ColumnName)?.GetValue(error))))));
            }
            return csv.ToString();
        }

        private static string CsvValue(string value)
        {
            // Every value is quoted and inner quotes are doubled, so commas and quotes inside a
            // value don't split fields. For example, a"b becomes "a""b", and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        public void OnClick_LinkLabel(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { FileName = _error.OutputFileName, Filter = "CSV files (*.csv)|*.csv", DefaultExt = "csv" })
            {
                // Nothing is written if the dialog is cancelled; otherwise the file is saved as
                // UTF-8.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(dialog.FileName, GenerateCsvData(), Encoding.UTF8);
                }
            }
        }

        public void OnClick_ContinueButton(object sender, EventArgs e)
        {
            _view.CloseAction = CloseAction.Continue;
            _view.CloseForm(CloseAction.Continue);
        }

        public void OnClick_CancelButton(object sender, EventArgs e)
        {
            _view.CloseAction = CloseAction.Cancel;
            _view.CloseForm(CloseAction.Cancel);
        }
    }
}
