/*
 * A list panel that shows the history collection passed in and lets the user open, remove or clear
 * entries. The collection is bound as ItemsSource, and Clear and Remove cast ItemsSource back to
 * ObservableCollection<HistoryItem>, so they change the caller's list directly. Opening goes
 * through OpenSelectedItem, which raises OpenHistoryItem only when there is a subscriber and the
 * selection is a HistoryItem. The panel itself opens nothing.
 */
using Component.DocumentHistory.Data;
using Component.DocumentHistory.Events;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Component.DocumentHistory.DockPanel {
  /// <summary>
  /// Interaction logic for HistoryPanelWPF.xaml
  /// </summary>
  public partial class HistoryPanelWPF : UserControl {
    internal event OpenHistoryItemEventHandler OpenHistoryItem;

    #region Constructor

    internal HistoryPanelWPF(ObservableCollection<HistoryItem> historyItems) {
      InitializeComponent();

      _lstHistory.ItemsSource = historyItems;
    }

    #endregion


    #region Event handlers

    private void _lstHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      // Acts only when the left button is reported as pressed for this double-click.
      if (e.LeftButton == MouseButtonState.Pressed) {
        OpenSelectedItem();
      }
    }

    private void _tsClear_Click(object sender, RoutedEventArgs e) {
      ((ObservableCollection<HistoryItem>)_lstHistory.ItemsSource).Clear();
    }

    private void _tsRemove_Click(object sender, RoutedEventArgs e) {
      if (_lstHistory.SelectedItem != null) {
        HistoryItem historyItem = (HistoryItem)_lstHistory.SelectedItem;
        ((ObservableCollection<HistoryItem>)_lstHistory.ItemsSource).Remove(historyItem);
      }
    }

    private void _tsRefresh_Click(object sender, RoutedEventArgs e) {
    }

    private void _tsOpen_Click(object sender, RoutedEventArgs e) {
      OpenSelectedItem();
    }

    #endregion

    #region Private method

    private void OpenSelectedItem() {
      if (OpenHistoryItem != null && _lstHistory.SelectedItem != null) {
        var item = _lstHistory.SelectedItem as HistoryItem;
        if (item != null) {
          OpenHistoryItem(this, new OpenHistoryItemEventArgs(item));
        }
      }
    }
    
    #endregion
  }
}
