/*
 * Signature for handlers of the panel's request to reopen a chosen history entry.
 */
namespace Component.DocumentHistory.Events {
  internal delegate void OpenHistoryItemEventHandler(object sender, OpenHistoryItemEventArgs e);
}
