/*
 * A serializable history entry that keeps the original open request, the label for the entry and
 * the document type, so the same request can be sent again later.
 */
using Bible.Common.Actions;
using System;
using System.Windows.Controls;

namespace Component.DocumentHistory.Data
{
	[Serializable]
	public class HistoryItem
	{

		#region Propetries

		public OpenDocumentEventArgs OpenItemArgs { get; set; }

		public string Name { get; set; }

		public DocumentType Type { get; set; }

		#endregion


		#region Constructor

		public HistoryItem()
		{
		}

		public HistoryItem(OpenDocumentEventArgs openItemArgs, string name, DocumentType type)
		{
			OpenItemArgs = openItemArgs;
			Name = name;
			Type = type;
		}

		#endregion


		/// <summary>
		/// Returns Name, which stays null for items made with the parameterless constructor.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
