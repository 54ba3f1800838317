/*
 * Describes a form with two matching panels, one for global resources and one for local resources.
 * Each panel has a list, a search box and All, Named and Generic radio buttons. Add, Replace and
 * Remove buttons sit between the panels. A presenter reads the controls through the getters and
 * reacts to the paired Global and Local events. It drives the form through ToggleProgressBarState,
 * ToggleFormState and CloseForm.
 */
using Veltebex.AddIn.Models;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IBuildTeamView
    {
        ListView List_GlobalResources { get; }
        ListView List_LocalResources { get; }
        RadioButton RadioButton_GlobalAll { get; }
        RadioButton RadioButton_GlobalNamed { get; }
        RadioButton RadioButton_GlobalGeneric { get; }
        RadioButton RadioButton_LocalAll { get; }
        RadioButton RadioButton_LocalNamed { get; }
        RadioButton RadioButton_LocalGeneric { get; }
        TextBox TextBox_GlobalSearch { get; }
        TextBox TextBox_LocalSearch { get; }
        Button Button_Add { get; }
        Button Button_Replace { get; }
        Button Button_Remove { get; }

        // Events
        event EventHandler CheckedChanged_RadioButtonGlobalAll;
        event EventHandler CheckedChanged_RadioButtonGlobalGeneric;
        event EventHandler CheckedChanged_RadioButtonGlobalNamed;
        event EventHandler CheckedChanged_RadioButtonLocalAll;
        event EventHandler CheckedChanged_RadioButtonLocalGeneric;
        event EventHandler CheckedChanged_RadioButtonLocalNamed;
        /// <summary>
        /// Cancel, Help and Ok have click events but no Button getters, so only Add, Replace and
        /// Remove can be reached as controls.
        /// </summary>
        event EventHandler OnClick_ButtonAdd;
        event EventHandler OnClick_ButtonCancel;
        event EventHandler OnClick_ButtonHelp;
        event EventHandler OnClick_ButtonOk;
        event EventHandler OnClick_ButtonRemove;
        event EventHandler OnClick_ButtonReplace;
        /// <summary>
        /// Load is the only event typed as a parameterless Action; every other event here is a
        /// plain EventHandler.
        /// </summary>
        event Action OnLoad_BuildTeamForm;
        event EventHandler OnTextChange_TextBoxGlobalSearch;
        event EventHandler OnTextChange_TextBoxLocalSearch;
        event EventHandler SelectionChanged_ListViewGlobal;
        event EventHandler SelectionChanged_ListViewLocal;
        /// <summary>
        /// Column clicks are declared as plain EventHandler, so a handler that needs the clicked
        /// column must cast the EventArgs it receives.
        /// </summary>
        event EventHandler ColumnClick_ListViewGlobal;
        event EventHandler ColumnClick_ListViewLocal;

        void ToggleProgressBarState(LoadingInput input);
        void ToggleFormState(bool FormState);
        void CloseForm();
    }
}
