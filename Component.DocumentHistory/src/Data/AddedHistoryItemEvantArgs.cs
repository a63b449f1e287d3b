/*
 * Event data carrying the HistoryItem that was just added to the history.
 */
using System;
namespace Component.DocumentHistory.Data {
  internal class AddedHistoryItemEvantArgs : EventArgs {
    internal HistoryItem NewItem { get; private set; }
    internal AddedHistoryItemEvantArgs(HistoryItem newItem) {
      NewItem = newItem;
    }
  }
}
