/*
 * Lets the user arrange a Bible's books into named, nested groups within categories, edited as a
 * tree while the books not yet placed are kept in a separate list. UpdateGroupEditorModel loads a
 * category's stored groups into MainModel.BibleNodes: it first fills MainModel.BibleBooksList with
 * every book of the selected Bible, then moves each book the groups name into the tree.
 * ReadGroupConfiguration writes the tree back into the category's groups before another category
 * or Bible replaces it, and when OK is pressed. Until one of those points, edits exist only in the
 * tree. CustomGroups belongs to the caller and is changed in place when categories are added or
 * removed.
 */
using System;
using System.Windows.Media.Imaging;
using Component.BibleManager.Data;
using System.Linq;
using Bible.Common;
using Component.BibleManager.DockPanel;
using System.Windows;
using System.Windows.Controls;
using Source.BibleData;
using System.Windows.Input;
using Component.BibleManager.Properties;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;


namespace Component.BibleManager.Forms
{
    public partial class BookLayoutEditor : Window
    {
        #region Members
        /// <summary>
        /// Icons shared by all nodes: the folder image marks group nodes, the book image marks book
        /// and chapter nodes.
        /// </summary>
        BitmapImage _bibleSection;
        BitmapImage _bibleBook;
        #endregion Members


        #region Properties
        public string Layout { get; set; }

        /// <summary>
        /// Gets/Sets the currently selected Bible
        /// </summary>
        public BibleInfo Bible { get; set; }

        /// <summary>
        /// Bound as DataContext and created in Window_Loaded, so every handler that touches it
        /// depends on the window having loaded first.
        /// </summary>
        LayoutEditorMainModel MainModel { get; set; }

        /// <summary>
        /// Read without a null check when the window loads and when categories change, so it must
        /// be assigned before the window is shown.
        /// </summary>
        public Collection<CustomGroupInformation> CustomGroups { get; set; }


        #endregion Properties


        #region Constructors
        public BookLayoutEditor()
        {
            InitializeComponent();
            this.Title = Properties.Resources.BookLayoutEditorWindowTitle;

            _bibleSection = CommonFunctions.GetImage(Properties.Resources.Folder16);
            _bibleBook = CommonFunctions.GetImage(Properties.Resources.Book16);
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Button states are computed only after the category combo has been filled, because both
        /// depend on its selection.
        /// </summary>
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            MainModel             = new LayoutEditorMainModel();
            this.DataContext      = MainModel;

            GetGroupCategories();
            EnableOrDisableCategoryButtons();
            EnableOrDisableGroupButtons();

            // If no list of bibles is found, the combo stays empty and Bible keeps the value the
            // caller assigned.
            Collection<BibleInfo> bibles = BibleInfo.FindAvailableBibles();
            if( bibles != null )
            {
                _cmbBibleBooks.ItemsSource = bibles;
                // When this differs from the current selection, it raises
                // _cmbBibleBooks_SelectionChanged, which loads the selected category against this
                // Bible.
                _cmbBibleBooks.SelectedItem = Bible;
            }
        }


        private void _cmbBibleBooks_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // The category is read and the current tree is saved into it before the reload.
            // UpdateGroupEditorModel clears both the tree and the book list, so skipping the save
            // would lose unsaved edits.
            CustomGroupInformation customGroupInfo = GetCurrentCategoryInformation();
            Bible = _cmbBibleBooks.SelectedItem as BibleInfo;

            if( customGroupInfo != null )
            {
                ReadGroupConfiguration( customGroupInfo.BibleManagerGroups, MainModel.BibleNodes );
                UpdateGroupEditorModel( customGroupInfo.BibleManagerGroups );
            }
        }


        private void _btnAddNode_Click( object sender, RoutedEventArgs e )
        {
            NameEditor nameEditor = new NameEditor();
            nameEditor.Owner      = this;
            nameEditor.LabelName  = Properties.Resources.BookLayoutEditorNewGroupNodeDefaultName;

            if( nameEditor.ShowDialog() == true )
            {
                // The new group goes under the selected node, or at the top level when nothing is
                // selected. Add is disabled while a book node is selected, so this button never
                // puts a group under a book.
                if( _treeLayoutDesign.SelectedItem != null )
                {
                    BibleNode tvi = _treeLayoutDesign.SelectedItem as BibleNode;
                    tvi.Children.Add( new BibleNode( null, nameEditor.LabelName, _bibleSection ) );
                }
                else
                {
                    MainModel.BibleNodes.Add( new BibleNode( null, nameEditor.LabelName, _bibleSection ) );
                }
            }

            EnableOrDisableGroupButtons();
        }

        
        private void _btnRemoveNode_Click( object sender, RoutedEventArgs e )
        {
            if( _treeLayoutDesign.SelectedItem != null )
            {
                BibleNode tvi = _treeLayoutDesign.SelectedItem as BibleNode;

                // Removing a group first sends every book inside it, at any depth, back to the
                // list of unplaced books. Nested groups stay in the subtree and are removed along
                // with it.
                if( tvi != null && tvi.VerseCode == null )
                {
                    ReturnChildrentBooks( tvi );
                }

                // A removed book node goes back to the list of unplaced books before it is
                // detached from the tree.
                if( tvi.VerseCode != null )
                {
                    MainModel.BibleBooksList.Add( tvi );
                }

                RemoveTreeNode( tvi, MainModel.BibleNodes );
                // Add appends at the end, so the list of unplaced books is sorted again to keep it
                // in order.
                MainModel.SortBibleBooksItems();
                EnableOrDisableGroupButtons();
            }
        }


        private void _btnEditNode_Click( object sender, RoutedEventArgs e )
        {
            if( _treeLayoutDesign.SelectedItem != null )
            {
                BibleNode tvi = _treeLayoutDesign.SelectedItem as BibleNode;

                // Only the label changes. The node keeps its place and its children.
                if( tvi != null )
                {
                    NameEditor nameEditor = new NameEditor();
                    nameEditor.Owner      = this;
                    nameEditor.LabelName  = tvi.Name;

                    if( nameEditor.ShowDialog() == true )
                    {
                        tvi.Name = nameEditor.LabelName;
                    }
                }
            }
        }


        private void _btnAddCategory_Click( object sender, RoutedEventArgs e )
        {
            NameEditor nameEditor  = new NameEditor();
            nameEditor.Owner       = this;
            nameEditor.LabelName   = Properties.Resources.BookLayoutEditorNewCategoryNodeDefaultName;

            if( nameEditor.ShowDialog() == true )
            {
                // The new category is tagged with the current UI language, so GetGroupCategories
                // lists it.
                string language            = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                CustomGroupInformation category = new CustomGroupInformation { GroupName = nameEditor.LabelName, LanguageFilter = language };

                CustomGroups.Add( category );
                // The combo list is rebuilt so the new entry exists before it is selected.
                // Selecting it raises _cmbCustomGroups_SelectionChanged, which loads its groups
                // (none yet) into the tree.
                GetGroupCategories();

                _cmbCustomGroups.SelectedItem = category;

                EnableOrDisableCategoryButtons();
                EnableOrDisableGroupButtons();
            }
        }


        private void _btnRemoveCategory_Click( object sender, RoutedEventArgs e )
        {
            CustomGroupInformation category = GetCurrentCategoryInformation();

            if( category != null )
            {
                // The category is dropped from the caller's collection and the combo list is
                // rebuilt. The button states then follow whatever selection remains.
                CustomGroups.Remove( category );
                GetGroupCategories();
                EnableOrDisableCategoryButtons();
                EnableOrDisableGroupButtons();
            }
        }


        private void _btnEditCategory_Click( object sender, RoutedEventArgs e )
        {
            CustomGroupInformation category = GetCurrentCategoryInformation();

            if( category != null )
            {
                NameEditor nameEditor = new NameEditor();
                nameEditor.Owner       = this;
                nameEditor.LabelName   = category.GroupName;

                if( nameEditor.ShowDialog() == true )
                {
                    // Only GroupName changes. The same object stays selected and keeps its groups.
                    category.GroupName = nameEditor.LabelName;
                }
            }
        }


        private void _cmbCustomGroups_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // The category being left gets the current tree written into its groups first. The
            // order matters because UpdateGroupEditorModel clears MainModel.BibleNodes. If nothing
            // new is selected, the tree keeps showing the old nodes.
            if( e.RemovedItems.Count > 0 )
            {
                CustomGroupInformation category = e.RemovedItems[0] as CustomGroupInformation;
                if( category != null )
                {
                    ReadGroupConfiguration( category.BibleManagerGroups, MainModel.BibleNodes );
                }
            }

            if( e.AddedItems.Count > 0 )
            {
                CustomGroupInformation category = e.AddedItems[0] as CustomGroupInformation;
                if( category != null )
                {
                    UpdateGroupEditorModel( category.BibleManagerGroups );
                }
            }
        }


        private void _treeLayoutDesign_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // Button states follow the tree selection and are refreshed after each mouse click in
            // the tree.
            EnableOrDisableGroupButtons();
        }


        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // Only the selected category needs saving here, since each other category was saved
            // when it was left. DialogResult true makes ShowDialog return true.
            CustomGroupInformation category = GetCurrentCategoryInformation();
            
            if( category != null )
            {
                ReadGroupConfiguration( category.BibleManagerGroups, MainModel.BibleNodes );
            }

            DialogResult = true;
            Close();
        }
        #endregion Events


        #region Methods
        private void GetGroupCategories()
        {
            // Languages are matched by two-letter ISO code. For example, a category tagged "de" is
            // listed only under a German UI culture, while an untagged one is always listed.
            // Categories with another tag stay in CustomGroups but are hidden from the combo.
            string cultureName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            var filtered = CustomGroups
                           .Where( g => String.IsNullOrEmpty( g.LanguageFilter ) || g.LanguageFilter.Equals( cultureName ) );
            // Where is deferred, so callers assign ItemsSource again through this method after
            // changing CustomGroups.
            if( filtered != null )
            {
                _cmbCustomGroups.ItemsSource = filtered;
            }
        }


        /// <summary>
        /// All three buttons start enabled, then the selection narrows them. With nothing selected,
        /// or a selection that is not a BibleNode, only Add is enabled. A book node (VerseCode set)
        /// allows only Remove. A group node keeps all three.
        /// </summary>
        private void EnableOrDisableGroupButtons()
        {
            _btnAddNode.IsEnabled    = true;
            _btnRemoveNode.IsEnabled = true;
            _btnEditNode.IsEnabled   = true;

            if( _treeLayoutDesign.SelectedItem != null )
            {
                BibleNode tvi = _treeLayoutDesign.SelectedItem as BibleNode;

                if( tvi == null )
                {
                    _btnRemoveNode.IsEnabled = false;
                    _btnEditNode.IsEnabled   = false;
                }
                else
                {
                    if( tvi.VerseCode != null )
                    {
                        _btnAddNode.IsEnabled  = false;
                        _btnEditNode.IsEnabled = false;
                    }
                }
            }
            else
            {
                _btnRemoveNode.IsEnabled = false;
                _btnEditNode.IsEnabled = false;
            }
        }


        private void EnableOrDisableCategoryButtons()
        {
            _btnRemoveCategory.IsEnabled = true;
            _btnEditCategory.IsEnabled   = true;

            // Removing or renaming needs a selected category, so both buttons are disabled when
            // none is selected.
            CustomGroupInformation category = GetCurrentCategoryInformation();
            if( category == null )
            {
                _btnRemoveCategory.IsEnabled = false;
                _btnEditCategory.IsEnabled   = false;
            }
        }


        /// <summary>
        /// Searches depth-first. If the node is a direct child of the given collection, it is
        /// removed there. Otherwise each child's subtree is searched from the last child back,
        /// stopping at the first subtree whose search returns true.
        /// </summary>
        private bool RemoveTreeNode( BibleNode tvi, ObservableCollection<BibleNode> observableCollection )
        {
            if( observableCollection.Contains( tvi ) )
            {
                observableCollection.Remove( tvi );
                return true;
            }
            else
            {
                // Iterate in the reverse order
                for( int i = observableCollection.Count - 1; i >= 0; i-- )
                {
                    if( RemoveTreeNode( tvi, observableCollection[i].Children ) )
                    {
                        break;
                    }
                }
                
                return false;
            }
        }


        private void ReturnChildrentBooks( BibleNode tvi )
        {
            // Iterate in the reverse order
            for( int i = tvi.Children.Count - 1; i >= 0; i-- )
            {
                if( tvi.Children[i].VerseCode != null )
                {
                    MainModel.BibleBooksList.Add( tvi.Children[i] );
                    tvi.Children.Remove( tvi.Children[i] );
                }
                else
                {
                    ReturnChildrentBooks( tvi.Children[i] );
                }
            }
        }


        private void UpdateGroupEditorModel( Collection<Group> groupToEdit )
        {
            // Both lists are rebuilt from scratch: every book of the selected Bible starts
            // unplaced. With no Bible or no books, the list stays empty, and books named by the
            // groups become placeholder nodes in AddGroupsAndItems.
            MainModel.BibleNodes.Clear();
            MainModel.BibleBooksList.Clear();

            if( Bible != null && Bible.BibleBooks != null )
            {
                foreach( BibleBook bibleBook in Bible.BibleBooks )
                {
                    MainModel.BibleBooksList.Add( new BibleNode( bibleBook, _bibleBook ) );
                }
            }

            AddGroupsAndItems( groupToEdit, MainModel.BibleNodes, MainModel.BibleBooksList );
        }


        private CustomGroupInformation GetCurrentCategoryInformation()
        {
            // Returns null when nothing is selected or the value is not a CustomGroupInformation.
            return _cmbCustomGroups.SelectedValue as CustomGroupInformation;
        }


        private void ReadGroupConfiguration( Collection<Group> collectionOfGroups, ObservableCollection<BibleNode> treeNodeCollection )
        {
            // The target is cleared first, so the stored groups become an exact copy of the tree
            // in order. Group nodes store their Name and recurse into SubItems; book and chapter
            // nodes store the text of their VerseCode.
            collectionOfGroups.Clear();

            foreach( BibleNode tvi in treeNodeCollection )
            {
                if( tvi.VerseCode == null )
                {
                    Group newGroup = new Group( tvi.Name, GroupItemType.Group );
                    collectionOfGroups.Add( newGroup );

                    ReadGroupConfiguration( newGroup.SubItems, tvi.Children );
                }
                else
                {
                    // Book codes are stored as books and chapter codes as chapters; verse codes in
                    // the tree are skipped.
                    if( tvi.VerseCode.IsBook() || tvi.VerseCode.IsChapter() )
                    {
                        Group newGroup = new Group( tvi.VerseCode.ToString(), tvi.VerseCode.IsBook() ? GroupItemType.BibleBook : GroupItemType.Chapter );
                        collectionOfGroups.Add( newGroup );
                    }
                }
            }
        }


        private void AddGroupsAndItems( Collection<Group> groups, ObservableCollection<BibleNode> treeNodeCollection, ObservableCollection<BibleNode> nodeList )
        {
            // Reverses ReadGroupConfiguration. The target collection is cleared, and nodeList
            // holds the unplaced books, shared across the recursion.
            treeNodeCollection.Clear();

            foreach( Group item in groups )
            {
                switch( item.GroupItemType )
                {
                    case GroupItemType.Group:
                    {
                        BibleNode newTVI = new BibleNode( null, item.Value, _bibleSection );
                        treeNodeCollection.Add( newTVI );

                        AddGroupsAndItems( item.SubItems, newTVI.Children, nodeList );
                        break;
                    }
                    case GroupItemType.BibleBook:
                    {
                        // A matching book is moved out of nodeList into the tree so it appears
                        // only once. A code with no match, such as a book the selected Bible lacks
                        // or one already placed, gets a new placeholder node labelled through
                        // BookLayoutEditorBookCodeText.
                        BibleNode tviChild = nodeList.FirstOrDefault( b => b.VerseCode.ToString().Equals( item.Value ) );
                        if( tviChild != null )
                        {
                            treeNodeCollection.Add( tviChild );
                            nodeList.Remove( tviChild );
                        }
                        else
                        {
                            BibleNode newTVIChild = new BibleNode( new VerseNumber( item.Value ), String.Format( Properties.Resources.BookLayoutEditorBookCodeText, item.Value ), _bibleBook );
                            treeNodeCollection.Add( newTVIChild );
                        }
                        break;
                    }
                    // A chapter entry gets a node too, so it is kept on the next save.
                    case GroupItemType.Chapter:
                        treeNodeCollection.Add( new BibleNode( new VerseNumber( item.Value ), String.Format( Properties.Resources.BookLayoutEditorBookCodeText, item.Value ), _bibleBook ) );
                        break;
                }
            }
        }
        #endregion Methods
    }
}
