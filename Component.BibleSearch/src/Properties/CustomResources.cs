namespace Component.BibleSearch.Properties
{
	using System.ComponentModel;

	/// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
	public class CustomResources : Resources, INotifyPropertyChanged
	{
		/// <value>
		/// The localized strings.
		/// </value>
		public Resources LocalizedStrings
		{
			get
			{
				// Every instance returns the same static Resources object.
				return _strings;
			}

			set
			{
				// Raising the change for LocalizedStrings makes WPF bindings call the getter
				// again, so bound views pick up the current texts, for example after a language
				// change.
				this.OnPropertyChanged(nameof(LocalizedStrings));
			}
		}

		/// <summary>
		/// A local cached instance of the <see cref="Resources"/> class to
		/// be used when using the <see cref="Resources"/> class directly.
		/// </summary>
		private static Resources _strings = new Resources();

		/// <summary>
		/// An implementation of the <see cref="CustomResources"/> property changes.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		private void OnPropertyChanged(string propertyName)
		{
			System.Diagnostics.Debug.WriteLine("CustomResources.OnPropChanged: " + propertyName);
			// PropertyChanged is null until a view binds and subscribes.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#region INotifyPropertyChanged Members

		/// <summary>
		/// An implementation of the INotifyPropertyChanged interface.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
