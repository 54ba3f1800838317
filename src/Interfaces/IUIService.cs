/*
 * Declares the WinForms helper contract for bookable-resource list views. It covers composing
 * bitmaps and image lists, picking item icons, handling column clicks, filtering against a cached
 * item list, and reading radio-button choices. Every member takes its ListView or controls as
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Veltebex.AddIn.Models;

namespace Veltebex.AddIn.Interfaces
{
    public interface IUIService
    {
        Bitmap BuildImage(Bitmap image1, Bitmap image2);
        void BuildImageList(ListView list);
        List<RadioButton> BuildRadioButtonList(bool Global);
        int CalculateGlobalIcon(ListView list, bool state, BookableResource.BookableResourceTypes Type);
        int CalculateLocalIcon(ListView list, BookableResourceLocal resource, bool ExistingActuals);
        void ColumnClickHandler(object sender, ColumnClickEventArgs e, ListView listView);
        Bitmap CreateSquare(int width, int height, Color color);
        void DisplayItems(ListView view, List<ListViewItem> items);
        string GetSelectedOption(List<RadioButton> options);
        void ListSelectionButtonHandler(ListView localList, ListView globalList);
        void ListSelectionItemHandler(ListViewItemSelectionChangedEventArgs RaisedEvent, ListView RaisedSender);
        /// <summary>
        /// SearchCache is passed separately from List, so the filter works from an item set that
        /// does not depend on what the list currently shows.
        /// </summary>
        void ListViewFilterHandler(ListView List, List<ListViewItem> SearchCache, string SearchText, string ResourceType);
        void RadioButtonHandler(RadioButton radioButton, string searchText, ListView list, List<ListViewItem> cache);
        void SetEnabledDisabledFormatting(ListViewItem item, bool enabled = true);
        void SetupVisualComponents(ListView view);
    }
}
