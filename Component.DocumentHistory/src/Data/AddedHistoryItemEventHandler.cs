/*
 * Delegate signature for handlers that receive a newly added history item.
 */
namespace Component.DocumentHistory.Data {
  internal delegate void AddedHistoryItemEventHandler(object sender, AddedHistoryItemEvantArgs e);
}
