using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Windows.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using static Veltebex.AddIn.Models.BookableResource;

#pragma warning disable 168

namespace Veltebex.AddIn.Services
{
    /// <summary>
    ///     Creates an instance of the UIService class.
    ///     Applies changes received matching the View's behaviours.
    /// </summary>
    public class UIService : IUIService
    {
        /// <summary>
        ///     The key for the local image of the icons collection
        /// </summary>
        public const string Local = "local";

        /// <summary>
        ///     The key for the local actuals image of the icons collection
        /// </summary>
        public const string LocalActuals = "local/actuals";

        /// <summary>
        ///     The key for the generic image of the icons collection
        /// </summary>
        public const string Generic = "generic";

        /// <summary>
        ///     The key for the generic inactive image of the icons collection
        /// </summary>
        public const string GenericInactive = "generic/inactive";

        /// <summary>
        ///     The key for the inactive image of the icons collection
        /// </summary>
        public const string Inactive = "inactive";

        /// <summary>
        ///     The key for the inactive actuals image of the icons collection
        /// </summary>
        public const string InactiveActuals = "inactive/actuals";

        /// <summary>
        ///     The key for the global actuals image of the icons collection
        /// </summary>
        public const string GlobalActuals = "global/actuals";


        /// <summary>
        ///     The default value to reset the image index assigned to a ListViewItem if the icon value does not exist
        /// </summary>
        public const int ListViewIconDefault = -1;
        #region "Fields"

        private readonly IBuildTeamView _view;

        /// <summary>
        /// Taken from a fresh ListViewItem, so that enabled items can be reset to the platform's
        /// default colours.
        /// </summary>
        public readonly System.Drawing.Color _defaultBackColour;
        public readonly System.Drawing.Color _defaultForeColour;

        /// <summary>
        /// A value of -1 means no column has been sorted yet, so the first click on any column
        /// sorts ascending.
        /// </summary>
        private int sortColumn = -1;

        #endregion

        #region "Constructor/Setup/Validation"

        /// <summary>
        ///     Creates an instance of the UIService.
        /// </summary>
        /// <param name="View"></param>
        public UIService(IBuildTeamView View)
        {
            _view = View;
            _defaultBackColour = (new ListViewItem()).BackColor;
            _defaultForeColour = (new ListViewItem()).ForeColor;
        }
        #endregion

        #region "Selection"

        /// <summary>
        ///     Applies enable/disable for the buttons depending on the current selection
        /// </summary>
        /// <param name="localList">The local list that contains selections</param>
        /// <param name="globalList">The global list that contains selections</param>
        public void ListSelectionButtonHandler(ListView localList, ListView globalList)
        {
            if (localList != null && globalList != null)
            {
                // Replace needs exactly one item selected in each list, while Add and Remove
                // accept any non-empty selection. If either list is null, the buttons are left
                // unchanged.
                _view.Button_Replace.Enabled = globalList.SelectedItems.Count == 1 && localList.SelectedItems.Count == 1;
                _view.Button_Add.Enabled = globalList.SelectedItems.Count > 0;
                _view.Button_Remove.Enabled = localList.SelectedItems.Count > 0;
            }
        }
        /// <summary>
        ///     Manages whether selection should be cancelled based on the business rules (i.e. as disabled resources cannot be selected).
        /// </summary>
        /// <param name="RaisedEvent">The ListViewItemSelectionChangedEvent</param>
        /// <param name="RaisedSender">The ListView that raised the event</param>
        public void ListSelectionItemHandler(ListViewItemSelectionChangedEventArgs RaisedEvent, ListView RaisedSender)
        {
            // A disabled resource is deselected as soon as it is selected. Every item's Tag must
            // be a BookableResource, because any other Tag makes the cast null and the check
            // throws.
            if (RaisedEvent != null && RaisedSender != null && RaisedEvent.IsSelected && !(RaisedEvent.Item.Tag as BookableResource).Enabled)
            {
                // Clearing Selected raises the selection event again with IsSelected false, and
                // the check above ignores that event.
                var index = RaisedSender.SelectedItems.IndexOf(RaisedEvent.Item);
                RaisedSender.SelectedItems[index].Selected = false;
            }
        }
        #endregion

        #region "Sort"
        /// <summary>
        ///     Applies the desired foreground and background colour scheme to the ListViewItem for enabled and disabled formatting
        /// </summary>
        /// <param name="item">The item to reformat</param>
        /// <param name="enabled">Whether the item is formatted as enabled or disabled</param>
        public void SetEnabledDisabledFormatting(ListViewItem item, bool enabled = true)
        {
            if (enabled)
            {
                item.BackColor = _defaultBackColour;
                item.ForeColor = _defaultForeColour;
            }
            else
            {
                // Disabled items keep the default background and change only the text colour.
                item.BackColor = _defaultBackColour;
                item.ForeColor = Constants.ListItemDisabled_BuildTeam_ForeColor;
            }
        }


        /// <summary>
        /// Event handler for column click on the list view control
        /// </summary>
        /// <param name="sender">Sender that raised the event</param>
        /// <param name="e">Column that fired the event</param>
        /// <param name="listView">The list that raised the event</param>
        public void ColumnClickHandler(object sender, ColumnClickEventArgs e, ListView listView)
        {
            // Check if the user clicked on a different column
            if (e.Column != sortColumn)
            {
                // Set the new sort column and sort order
                sortColumn = e.Column;
                // A newly clicked column always starts ascending, and a repeat click on the same
                // column flips the direction.
                listView.Sorting = SortOrder.Ascending;
            }
            else
            {
                // Toggle the sort order
                listView.Sorting = (listView.Sorting == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            }

            // Sort the ListView items
            listView.Sort();
            listView.ListViewItemSorter = new ListViewItemComparer(e.Column, listView.Sorting);
        }


        #endregion

        #region "Filter"
        /// <summary>
        /// Filters the contents of the list view based on the search text and the resource type buttons.
        /// </summary>
        /// <param name="List">The list that contains the items</param>
        /// <param name="SearchCache">The reference cache for preserving the list of items</param>
        /// <param name="SearchText">The term being searched</param>
        /// <param name="ResourceType">The resource type filter selection (All, Named only, Generic only)</param>
        public void ListViewFilterHandler(ListView List, List<ListViewItem> SearchCache, string SearchText, string ResourceType)
        {
            // The search is case-insensitive and matches either the item text or the second
            // column, so every item needs at least two columns. For example, "ann" matches
            // "Joanna". An empty search keeps the whole cache, and a null search text throws.
            var preselected = (SearchText.Length > 0) ? SearchCache.Where(resourceItem => resourceItem.Text.ToLower().Contains(SearchText.ToLower()) || resourceItem.SubItems[1].Text.ToLower().Contains(SearchText.ToLower())).ToList() : SearchCache;

            // The cases match the radio button text exactly. Any other text, including "All" or an
            // empty string, applies no type filter.
            switch (ResourceType)
            {
                case "Named only":
                    {
                        preselected = preselected.Where(resourceItem => (resourceItem.Tag as BookableResource).Type == BookableResourceTypes.Named).ToList();
                        break;
                    }
                case "Generic only":
                    {
                        preselected = preselected.Where(resourceItem => (resourceItem.Tag as BookableResource).Type == BookableResourceTypes.Generic).ToList();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // The list is filled from SearchCache, which keeps the full set. It is cleared and
            // refilled on every call, so an earlier filter never narrows a later one.
            List.SuspendLayout();
            List.Items.Clear();
            List.Items.AddRange(preselected.ToArray());
            List.ResumeLayout();
        }

        /// <summary>
        /// Helper method to filter list view based on the radio buttons and the search text.
        /// </summary>
        /// <param name="radioButton">The radio button control</param>
        /// <param name="searchText">The search text box</param>
        /// <param name="list">Reference back to the UI ListView</param>
        /// <param name="cache">Reference back to the UI cached ListViewItem collection (not the display)</param>
        public void RadioButtonHandler(RadioButton radioButton, string searchText, ListView list, List<ListViewItem> cache)
        {
            // An unchecked button does nothing. When two buttons swap state, only the newly
            // checked one triggers a filter.
            if (radioButton != null && radioButton.Checked)
            {
                ListViewFilterHandler(list, cache, searchText, radioButton.Text);
            }
        }
        #endregion

        #region "Icons"
        /// <summary>
        /// Determines the icon to use when adding an item from the global list
        /// </summary>
        /// <param name="list">The list where the item appears</param>
        /// <param name="state">Whether the bookable resource state is enabled</param>
        /// <param name="Type">Whether the bookable resource type is generic</param>
        /// <returns>The index of the icon in the list's SmallImageList property</returns>
        public int CalculateGlobalIcon(ListView list, bool state, BookableResourceTypes Type)
        {
            // Active named resources get no icon (-1), and the other cases map to image keys.
            // IndexOfKey also returns -1 when BuildImageList has not added a key.
            if (state)
            {
                switch (Type)
                {
                    case BookableResourceTypes.Generic:
                        return list.SmallImageList.Images.IndexOfKey(Generic);
                    default:
                        return ListViewIconDefault;
                }
            }
            else
            {
                switch (Type)
                {
                    case BookableResourceTypes.Generic:
                        return list.SmallImageList.Images.IndexOfKey(GenericInactive);
                    default:
                        return list.SmallImageList.Images.IndexOfKey(Inactive);
                }
            }


        }

        /// <summary>
        /// Determines the icon to use when adding an item from the local list
        /// </summary>
        /// <param name="list">The list where the item appears</param>
        /// <param name="resource">The resource that will be wrapped in a ListViewItem</param>
        /// <param name="ExistingActuals">Whether this exists within the manifest</param>
        /// <returns>The index of the icon in the list's SmallImageList property</returns>
        public int CalculateLocalIcon(ListView list, BookableResourceLocal resource, bool ExistingActuals)
        {
            // An empty RemoteId chooses only between the two local icons, and type and state are
            // not checked.
            if (string.IsNullOrEmpty(resource.RemoteId))
            {
                if (!ExistingActuals)
                {
                    return list.SmallImageList.Images.IndexOfKey(Local);
                }
                else
                {
                    return list.SmallImageList.Images.IndexOfKey(LocalActuals);
                }

            }
            else
            {
                // With actuals, a generic resource always shows the global actuals icon whatever
                // its state. Only an inactive named resource gets the inactive actuals icon.
                if (ExistingActuals)
                {
                    if (resource.Type == BookableResourceTypes.Generic)
                    {
                        return list.SmallImageList.Images.IndexOfKey(GlobalActuals);
                    }
                    else
                    {
                        if (!resource.State)
                        {
                            return list.SmallImageList.Images.IndexOfKey(InactiveActuals);
                        }
                        else return list.SmallImageList.Images.IndexOfKey(GlobalActuals);
                    }

                }
                else
                {
                    if (resource.Type == BookableResourceTypes.Generic)
                    {
                        if (resource.State)
                        {
                            return list.SmallImageList.Images.IndexOfKey(Generic);
                        }
                        else return list.SmallImageList.Images.IndexOfKey(GenericInactive);

                    }
                    else
                    {
                        // An active named resource without actuals gets no icon (-1), the same as
                        // in CalculateGlobalIcon.
                        if (!resource.State)
                        {
                            return list.SmallImageList.Images.IndexOfKey(Inactive);
                        }
                        else return ListViewIconDefault;
                    }

                }
            }


        }



        #endregion

        #region "Current Selection"

        /// <summary>
        /// Returns the three filter buttons in All, Named, Generic order, for either the global
        /// list or the local list.
        /// </summary>
        public List<RadioButton> BuildRadioButtonList(bool Global)
        {
            return (Global) ? new List<RadioButton>() { _view.RadioButton_GlobalAll, _view.RadioButton_GlobalNamed, _view.RadioButton_GlobalGeneric } : new List<RadioButton>() { _view.RadioButton_LocalAll, _view.RadioButton_LocalNamed, _view.RadioButton_LocalGeneric };
        }

        /// <summary>
        /// Returns the text of the first checked button, or an empty string if none is checked,
        /// which ListViewFilterHandler treats as no type filter.
        /// </summary>
        public string GetSelectedOption(List<RadioButton> options)
        {
            foreach (RadioButton option in options)
            {
                if (option.Checked)
                {
                    return option.Text;
                }
            }
            return string.Empty;
        }
        #endregion

        #region "Images"

        /// <summary>
        /// Applies a solid colour on a square graphics construct with the dimensions specified
        /// </summary>
        /// <param name="width">The width of the square</param>
        /// <param name="height">The height of the square</param>
        /// <param name="color">The fill colour of the square</param>
        /// <returns>A bitmap containing the graphics that contains a solid square</returns>
        public System.Drawing.Bitmap CreateSquare(int width, int height, System.Drawing.Color color)
        {
            try
            {
                // The caller owns the returned bitmap and must dispose it.
                System.Drawing.Bitmap square = new System.Drawing.Bitmap(width, height);

                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(square))
                {
                    using (System.Drawing.Brush fillBrush = new System.Drawing.SolidBrush(color))
                    {
                        graphics.FillRectangle(fillBrush, 0, 0, width, height);
                    }
                }

                return square;
            }
            catch (Exception exception)
            {
                // The exception is logged, then rethrown with throw; so that its original stack
                // trace is kept.
                ApplicationInsights.TrackException("UIService", "CreateSquare", exception);
                throw;
            }
        }

        /// <summary>
        /// Combines two images into one image with a 2px gap between the first and second image
        /// </summary>
        /// <param name="image1">Source image 1</param>
        /// <param name="image2">Source image 2</param>
        /// <returns>A newly constructed image containing the source images</returns>
        public System.Drawing.Bitmap BuildImage(System.Drawing.Bitmap image1, System.Drawing.Bitmap image2)
        {

            try
            {
                // The width includes a 2-pixel gap: two 32×32 images give a 66×32 bitmap. The
                // height is the taller of the two images.
                int width = image1.Width + image2.Width + 2;
                int height = Math.Max(image1.Height, image2.Height);

                // The input images are not disposed here; their caller still owns them.
                System.Drawing.Bitmap combinedImage = new System.Drawing.Bitmap(width, height);

                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(combinedImage))
                {
                    graphics.DrawImage(image1, 0, 0, image1.Width, image1.Height);
                    graphics.DrawImage(image2, image1.Width + 2, 0, image2.Width, image2.Height);
                }
                return combinedImage;
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException("UIService", "BuildImage", exception);
                throw;
            }
        }

        /// <summary>
        /// Constructs the image list and binds it to the list view displaying the bookable resources
        /// </summary>
        /// <param name="list">The ListView configured for small image list</param>
        public void BuildImageList(ListView list)
        {
            try
            {
                // The white square fills an empty slot, so that every entry keeps the same
                // two-slot layout.
                System.Drawing.Bitmap white = this.CreateSquare(32, 32, System.Drawing.Color.White);

                // The 66×32 combined bitmaps are scaled to the 34×16 size set here.
                list.SmallImageList = new ImageList()
                {
                    ImageSize = new System.Drawing.Size(34, 16)
                };
                System.Drawing.Bitmap local = Properties.Resources.Local_32;
                System.Drawing.Bitmap generic = Properties.Resources.Generic_32;
                System.Drawing.Bitmap inactive = Properties.Resources.Inactive_32;
                System.Drawing.Bitmap actuals = Properties.Resources.Actuals_32;


                // These keys must match the ones looked up in CalculateGlobalIcon and
                // CalculateLocalIcon, or IndexOfKey returns -1 and the item shows no icon.
                list.SmallImageList.Images.Add(Local, this.BuildImage(local, white));
                list.SmallImageList.Images.Add(LocalActuals, this.BuildImage(local, actuals));
                list.SmallImageList.Images.Add(GlobalActuals, this.BuildImage(white, actuals));
                list.SmallImageList.Images.Add(Generic, this.BuildImage(generic, white));
                list.SmallImageList.Images.Add(GenericInactive, this.BuildImage(generic, inactive));
                list.SmallImageList.Images.Add(Inactive, this.BuildImage(inactive, white));
                list.SmallImageList.Images.Add(InactiveActuals, this.BuildImage(inactive, actuals));

                // The source bitmaps were only drawn into the combined bitmaps, so they can be
                // disposed here. The combined bitmaps stay with the ImageList.
                foreach (System.Drawing.Bitmap source in new[] { white, local, generic, inactive, actuals })
                    source.Dispose();
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException("UIService", "BuildImageList", exception);
                throw;
            }
        }
        #endregion

        #region Display
        /// <summary>
        ///     Accepts a ListView with a list of well-formatted ListViewItems to assign to the list
        /// </summary>
        /// <param name="view">The ListView to assign the items to</param>
        /// <param name="items">The double-initialised list of well-formatted items</param>
        public void DisplayItems(ListView view, List<ListViewItem> items)
        {
            // Layout is suspended so the list does not re-lay out after each added item. Items are
            // appended to any already present, and a ListViewItem that already belongs to another
            // ListView cannot be added.
            view.SuspendLayout();
            view.Items.AddRange(items.ToArray());
            view.ResumeLayout();
        }


        /// <summary>
        ///     Applies post-data changes to the view
        /// </summary>
        /// <param name="view">The list to setup after data is available</param>
        public void SetupVisualComponents(ListView view)
        {
            // Every column gets half the client width, whatever the number of columns; with a
            // 400-pixel list, each column becomes 200 wide.
            int viewWidth = view.ClientSize.Width;
            foreach (var column in view.Columns)
            {
                ((ColumnHeader)column).Width = viewWidth / 2;
            }
        }
        #endregion

    }
}
