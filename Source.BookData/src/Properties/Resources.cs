/*
 * Serves localized error messages for the book data code, each property looking up its text by key
 * in the assembly's resources.
 */
using System;
using System.Text;
using System.Resources;
using System.Diagnostics.CodeAnalysis;

namespace Source.BookData.Properties
{
	///<summary>
	/// Contains all the application's string resources.
	///</summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification="Part of the application's resource class")]
	static class Resources
	{
		#region String and Fixed Variables

        /// <summary>
        /// Reads the "Source.BookData.Properties.Resources" resource set from the assembly running
        /// this code; ResourceManager.GetString returns null for a key it cannot find.
        /// </summary>
        static readonly ResourceManager ResManager = new ResourceManager("Source.BookData.Properties.Resources",
            System.Reflection.Assembly.GetExecutingAssembly());

		#endregion

        public static string CouldNotReadBookChaptersError
        {
            get { return ResManager.GetString("CouldNotReadBookChaptersError"); }
        }
        public static string CouldNotReadBookChapterSectionsError
        {
            get { return ResManager.GetString("CouldNotReadBookChapterSectionsError"); }
        }
    }
}
