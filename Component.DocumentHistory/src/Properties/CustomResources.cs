/*
 * A bindable wrapper that exposes one static Resources instance as LocalizedStrings with change
 * notification. Assigning to LocalizedStrings discards the value and only raises PropertyChanged,
 * so bound views read the same shared instance again.
 */
using System.ComponentModel;

namespace Component.DocumentHistory.Properties
{
	public class CustomResources : Resources, INotifyPropertyChanged
	{
		#region Field

		/// <summary>
		/// Shared by every CustomResources instance.
		/// </summary>
		private static Resources _strings = new Resources();

		#endregion

		#region Constructor

		public CustomResources()
		{
		}

		#endregion

		public Resources LocalizedStrings
		{
			get { return _strings; }
			set { OnPropertyChanged("LocalizedStrings"); }
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
