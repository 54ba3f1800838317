/*
 * Declares a presenter for an error modal: table and visual setup, grid population, CSV text
 * generation, load handling, and click handlers. The handlers have the EventHandler shape, so they
 * fit the IErrorModalView events.
 */
using System;

namespace Veltebex.AddIn.Interfaces
{
    public interface IErrorModalPresenter
    {
        string GenerateCsvData();
        void OnClick_CancelButton(object sender, EventArgs e);
        void OnClick_ContinueButton(object sender, EventArgs e);
        void OnClick_LinkLabel(object sender, EventArgs e);
        void OnLoad_ErrorModal();
        void PopulateDataGrid();
        void SetupDataTable();
        void SetupVisualComponents();
    }
}
