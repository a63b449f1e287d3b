/*
 * Event data naming the HistoryItem the user chose to reopen from the panel.
 */
using Component.DocumentHistory.Data;
using System;
namespace Component.DocumentHistory.Events {
  internal class OpenHistoryItemEventArgs : EventArgs {
    public HistoryItem HistoryItem { get; private set; }
    public OpenHistoryItemEventArgs(HistoryItem historyItem) {
      HistoryItem = historyItem;
    }
  }
}
