/*
 * Lets a caller pick a size from width, profile and dimension values held in two dials, and keeps
 * the matching value IDs, two texts built from them and a matrix of widths and their profiles for
 * one dimension. A factory loads both dials and fills the dimension quick list.
 * EnsureItemPneuDimensionPropMatrix then builds or reuses the matrix for one dimension, and
 * SetCurrentItemPneuDimension maps chosen codes to IDs and raises ItemPneuDimensionSet. Changes
 * reach bound views through PropertyChanged on the selector and on the matrix it exposes. Matrices
 * are cached in a static dictionary shared by every selector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Components;

namespace VELVITO.Library.BELSADEX.Item
{
    public sealed class ItemPneuDimensionSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// Cache keyed by dimension code. Because it is static, a matrix built by one selector is
        /// reused by every later selector. It is created on first use in
        /// EnsureItemPneuDimensionPropMatrix.
        /// </summary>
        private static Dictionary<string, ItemPneuDimensionPropMatrix> _itemPneuDimensionPropMatrixDictionary; 

        private ItemPneuDimensionPropDial _itemPneuDimensionPropDial;
        private ItemPropValueDial _itemTyrePropValueDial;

        /// <summary>
        /// Int32.MinValue marks an unset value, and SetCurrentItemPneuDimension also stores it when
        /// a code has no dial entry.
        /// </summary>
        private int _idPropValueWidth = Int32.MinValue;
        private int _idPropValueProfile = Int32.MinValue;
        private int _idPropValueDimension = Int32.MinValue;
        
        public int IDPropValueWidth
        {
            get => _idPropValueWidth;
            set => SetProperty(ref _idPropValueWidth, value, OnIDPropValueChanged);
        }
        public int IDPropValueProfile
        {
            get => _idPropValueProfile;
            set => SetProperty(ref _idPropValueProfile, value, OnIDPropValueChanged);
        }
        public int IDPropValueDimension
        {
            get => _idPropValueDimension;
            set => SetProperty(ref _idPropValueDimension, value, OnIDPropValueChanged);
        }
        /// <summary>
        /// Joins the three entry codes with no separators and strips leading 'R' characters from
        /// the dimension code, so 205, 55 and R16 give 2055516; a missing entry adds nothing.
        /// </summary>
        public string CompactText
        {
            get
            {
                string width = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueWidth)?.Code ?? string.Empty;
                string profile = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueProfile)?.Code ?? string.Empty;
                string dimension = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueDimension)?.Code?.TrimStart('R') ?? string.Empty;
                
                return width + profile + dimension;
            }
        }
        /// <summary>
        /// Builds the readable form, so 205, 55 and R16 give "205/55 R16". The slash is dropped
        /// only when width and profile are both empty, and the space only when the dimension is
        /// empty, so width 205 alone with R16 gives "205/ R16".
        /// </summary>
        public string Dimension
        {
            get
            {
                string width = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueWidth)?.Code ?? string.Empty;
                string profile = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueProfile)?.Code ?? string.Empty;
                string dimension = _itemTyrePropValueDial.GetEntry(nameof(ItemPropValueDialEntry.ID), _idPropValueDimension)?.Code ?? string.Empty;
                string widthProfileSeparator = string.IsNullOrEmpty(width) && string.IsNullOrEmpty(profile) ? string.Empty : "/";
                string profileDimensionSeparator = string.IsNullOrEmpty(dimension) ? string.Empty : " ";
                
                return width + widthProfileSeparator + profile + profileDimensionSeparator + dimension;
            }
        }

        public ItemPneuDimensionPropMatrix CurrentItemPneuDimensionPropMatrix { get; private set; }
        
        public string[] ItemPneuDimensionQuickList { get; private set; }

        /// <summary>
        /// Both text properties depend on all three IDs, so any ID change announces them as well.
        /// </summary>
        private void OnIDPropValueChanged(int oldValue, int newValue)
        {
            OnPropertyChanged(nameof(CompactText));
            OnPropertyChanged(nameof(Dimension));
        }

        public event EventHandler<ItemPneuDimensionSetEventArgs> ItemPneuDimensionSet;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnItemPneuDimensionSet(int idPropValueWidth, int idPropValueProfile, int idPropValueDimension, string compactText, string dimension)
        {
            ItemPneuDimensionSet?.Invoke(this, new ItemPneuDimensionSetEventArgs(idPropValueWidth, idPropValueProfile, idPropValueDimension, compactText, dimension));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Assigns and notifies only when Equals reports a difference. The callback runs before the
        /// notice for the property itself, whose name the compiler fills in from the calling
        /// property.
        /// </summary>
        private void SetProperty<P>(ref P field, P value, Action<P, P> propertyChangedCallback = null, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                var oldValue = field;
                
                field = value;
                
                propertyChangedCallback?.Invoke(oldValue, value);
                
                OnPropertyChanged(propertyName);
            }
        }
        /// <summary>
        /// Construction goes through Get or GetAsync, so both dials are loaded before any member
        /// that reads them can run.
        /// </summary>
        public static ItemPneuDimensionSelector Get()
        {
            var itemPneuDimensionSelector = new ItemPneuDimensionSelector();
            
            itemPneuDimensionSelector.Init();
            
            return itemPneuDimensionSelector;
        }
        public static async Task<ItemPneuDimensionSelector> GetAsync()
        {
            var itemPneuDimensionSelector = new ItemPneuDimensionSelector();
            
            await itemPneuDimensionSelector.InitAsync();
            
            return itemPneuDimensionSelector;
        }
        
        private ItemPneuDimensionSelector() {}

        private void Init()
        {
            var itemPneuDimensionPropDial = (ItemPneuDimensionPropDial)ToolSupport.GetDial("ItemPneuDimensionPropDialX");
            var itemTyrePropValueDial = (ItemPropValueDial)ToolSupport.GetDial("ItemTyrePropValueDialX");
            
            InitCore(itemPneuDimensionPropDial, itemTyrePropValueDial);
        }
        private async Task InitAsync()
        {
            var itemPneuDimensionPropDial = (ItemPneuDimensionPropDial)await ToolSupport.GetDialAsync("ItemPneuDimensionPropDialX");
            var itemTyrePropValueDial = (ItemPropValueDial)await ToolSupport.GetDialAsync("ItemTyrePropValueDialX");
            
            InitCore(itemPneuDimensionPropDial, itemTyrePropValueDial);
        }
        /// <summary>
        /// Stores the dials and fills the quick list with those numbers from 14 to 22 whose
        /// R-prefixed form occurs among the dial's dimensions, in ascending order; dimensions R15
        /// and R17 give "15" and "17". dimensionList is deferred, so each Contains check enumerates
        /// the dial again.
        /// </summary>
        private void InitCore(ItemPneuDimensionPropDial itemPneuDimensionPropDial, ItemPropValueDial itemTyrePropValueDial)
        {
            var dimensionList = itemPneuDimensionPropDial.Select(i => i.Dimension).Distinct();
            
            _itemPneuDimensionPropDial = itemPneuDimensionPropDial;
            _itemTyrePropValueDial = itemTyrePropValueDial;
            
            ItemPneuDimensionQuickList = Enumerable.Range(14, 9).Select(i => i.ToString()).Where(i => dimensionList.Contains("R" + i)).ToArray();
        }
        /// <summary>
        /// Makes the matrix for dimension current, building it on the first request and taking it
        /// from the shared cache after that. In every case it resets the matrix's visible width
        /// list to the top widths.
        /// </summary>
        public void EnsureItemPneuDimensionPropMatrix(string dimension)
        {
            // A request for the current dimension skips the lookup and the change notice but still
            // reaches the reset at the end.
            if (dimension != CurrentItemPneuDimensionPropMatrix?.Dimension)
            {
                var itemPneuDimensionPropMatrixDictionary = _itemPneuDimensionPropMatrixDictionary ?? (_itemPneuDimensionPropMatrixDictionary = new Dictionary<string, ItemPneuDimensionPropMatrix>());
                
                if (!itemPneuDimensionPropMatrixDictionary.TryGetValue(dimension, out var itemPneuDimensionPropMatrix))
                {
                    var entries = _itemPneuDimensionPropDial.Where(i => i.Dimension == dimension).ToArray();
                    // One item per distinct width in first-seen order, each holding the profiles
                    // of all entries with that width in dial order.
                    var allWidthList = entries.Select(i => i.Width).Distinct().Select(width => new ItemPneuWidthItem(width, entries.Where(i => i.Width == width).Select(i => i.Profile).ToArray())).ToArray();
                    // Max throws when no dial entry has this dimension. The index found below
                    // belongs to the first width with the most profiles.
                    var maxProfileListLength = allWidthList.Max(i => i.ProfileList.Length);
                    var maxProfileListLengthIndex = Array.IndexOf(allWidthList, allWidthList.First(i => i.ProfileList.Length == maxProfileListLength));

                    // With more than 10 widths, takes a window of up to 10 that starts 5 before
                    // that width, or at the start when its index is 5 or less. With 15 widths and
                    // the peak at 8, skipping 3 gives indices 3 to 12; with the peak at 13,
                    // skipping 8 leaves only 7 widths. Otherwise all widths are used.
                    var topWidthList = allWidthList.Length > 10 ? allWidthList.Skip(maxProfileListLengthIndex > 5 ? maxProfileListLengthIndex - 5 : 0).Take(10).ToArray() : allWidthList;

                    itemPneuDimensionPropMatrixDictionary[dimension] = itemPneuDimensionPropMatrix = new ItemPneuDimensionPropMatrix(dimension, allWidthList, topWidthList);
                }

                CurrentItemPneuDimensionPropMatrix = itemPneuDimensionPropMatrix;

                OnPropertyChanged(nameof(CurrentItemPneuDimensionPropMatrix));
            }

            // This also runs when the matrix did not change, so any widths added by append or
            // prepend are dropped.
            CurrentItemPneuDimensionPropMatrix.UseTopWidthList();
        }
        /// <summary>
        /// Finds the width, profile and dimension entries by prop code and exact code. Each setter
        /// raises its own notices, and then the event carries the IDs and both texts as they stand
        /// after all three are set.
        /// </summary>
        public void SetCurrentItemPneuDimension(string width, string profile, string dimension)
        {
            var itemPropValueDialEntryWidth = _itemTyrePropValueDial.FirstOrDefault(i => i.PropCode == "Sirka" && i.Code == width);
            var itemPropValueDialEntryProfile = _itemTyrePropValueDial.FirstOrDefault(i => i.PropCode == "Profil" && i.Code == profile);
            var itemPropValueDialEntryDimension = _itemTyrePropValueDial.FirstOrDefault(i => i.PropCode == "RafekPneu" && i.Code == dimension);

            // A code with no entry stores Int32.MinValue, which the text properties render as
            // empty.
            IDPropValueWidth = itemPropValueDialEntryWidth?.ID ?? Int32.MinValue;
            IDPropValueProfile = itemPropValueDialEntryProfile?.ID ?? Int32.MinValue;
            IDPropValueDimension = itemPropValueDialEntryDimension?.ID ?? Int32.MinValue;
            
            OnItemPneuDimensionSet(IDPropValueWidth, IDPropValueProfile, IDPropValueDimension, CompactText, Dimension);
        }

        /// <summary>
        /// Widths and profiles for one dimension. CurrentWidthList starts as TopWidthList, a
        /// contiguous run of AllWidthList, and the append and prepend methods extend it toward
        /// either end.
        /// </summary>
        public sealed class ItemPneuDimensionPropMatrix : INotifyPropertyChanged
        {
            public string Dimension { get; private set; }
            
            public ItemPneuWidthItem[] AllWidthList { get; private set; }

            public System.Collections.ObjectModel.ObservableCollection<ItemPneuWidthItem> CurrentWidthList { get; private set; }

            public ItemPneuWidthItem[] TopWidthList { get; private set; }

            /// <summary>
            /// These compare item references at the ends of the lists. Last and First throw if
            /// AllWidthList is empty, and a null CurrentWidthList counts as able to grow.
            /// </summary>
            public bool CanAppendWidthItems => AllWidthList.Last() != CurrentWidthList?.Last();
            
            public bool CanPrependWidthItems => AllWidthList.First() != CurrentWidthList?.First();

            public bool IsRefreshing { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            
            public ItemPneuDimensionPropMatrix(string dimension, ItemPneuWidthItem[] allWidthList, ItemPneuWidthItem[] topWidthList)
            {
                Dimension = dimension;

                AllWidthList = allWidthList;
                TopWidthList = topWidthList;
            }
            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public void AppendAllWidthListItems()
            {
                // Adds every width after the current last one in AllWidthList, so afterwards the
                // list's end matches AllWidthList.
                foreach (var item in AllWidthList.Skip(Array.IndexOf(AllWidthList, CurrentWidthList.Last()) + 1).ToArray())
                {
                    CurrentWidthList.Add(item);
                }

                IsRefreshing = false;
                
                OnPropertyChanged(nameof(CanAppendWidthItems));
                OnPropertyChanged(nameof(CurrentWidthList));
                OnPropertyChanged(nameof(IsRefreshing));
            }
            
            public void PrependAllWidthListItems()
            {
                // Items before the current first one are inserted at 0, 1, 2 and so on, which
                // keeps their order from AllWidthList.
                var diffItems = AllWidthList.Take(Array.IndexOf(AllWidthList, CurrentWidthList.First())).ToArray();
                var index = 0;

                foreach (var item in diffItems)
                {
                    CurrentWidthList.Insert(index++, item);
                }

                IsRefreshing = false;
                
                OnPropertyChanged(nameof(CanPrependWidthItems));
                OnPropertyChanged(nameof(CurrentWidthList));
                OnPropertyChanged(nameof(IsRefreshing));
            }

            public void UseTopWidthList()
            {
                // A new collection replaces the old one, so views bound to the previous instance
                // rely on the CurrentWidthList notice below.
                CurrentWidthList = new System.Collections.ObjectModel.ObservableCollection<ItemPneuWidthItem>(TopWidthList);

                IsRefreshing = false;
                
                OnPropertyChanged(nameof(CanAppendWidthItems));
                OnPropertyChanged(nameof(CanPrependWidthItems));
                OnPropertyChanged(nameof(CurrentWidthList));
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        public sealed class ItemPneuWidthItem
        {
            public string Width { get; private set; }
            
            public string[] ProfileList { get; private set; }

            public ItemPneuWidthItem(string width, string[] profileList)
            {
                Width = width;
                ProfileList = profileList;
            }
        }
    }
    /// <summary>
    /// Values passed with ItemPneuDimensionSet: the three IDs, with Int32.MinValue where no entry
    /// matched, and the two texts.
    /// </summary>
    public sealed class ItemPneuDimensionSetEventArgs : EventArgs
    {
        public int IDPropValueWidth { get; private set; }
        public int IDPropValueProfile { get; private set; }
        public int IDPropValueDimension { get; private set; }
        
        public string CompactText { get; private set; }
        public string Dimension { get; private set; }
        
        public ItemPneuDimensionSetEventArgs(int idPropValueWidth, int idPropValueProfile, int idPropValueDimension, string compactText, string dimension)
        {
            IDPropValueWidth = idPropValueWidth;
            IDPropValueProfile = idPropValueProfile;
            IDPropValueDimension = idPropValueDimension;
            
            CompactText = compactText;
            Dimension = dimension;
        }
    }
}
