using System;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;

namespace Veltebex.AddIn.Presenters
{
    public class ErrorModalPresenter<T> : IErrorModalPresenter
    {
        public ErrorModalPresenter(IErrorModalView view, Error<T> error)
        {
        }

        public string GenerateCsvData() => throw new NotImplementedException();
        public void OnClick_CancelButton(object sender, EventArgs e) { }
        public void OnClick_ContinueButton(object sender, EventArgs e) { }
        public void OnClick_LinkLabel(object sender, EventArgs e) { }
        public void OnLoad_ErrorModal() { }
        public void PopulateDataGrid() { }
        public void SetupDataTable() { }
        public void SetupVisualComponents() { }
    }
}
