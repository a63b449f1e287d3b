/*
 * Names the four application themes: silver, black, blue and white.
 */
namespace BibleWPF.Classes
{
	public enum AppThemeType
	{
		Silver,
		Black,
		Blue,
		White,
	}
}
