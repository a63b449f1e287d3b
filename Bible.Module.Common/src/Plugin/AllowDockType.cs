/*
 * Dock positions a panel may take, as bit values 1 to 16.
 */
using System.Windows;
using Bible.Module.Common.Controls;

namespace Bible.Module.Common.Plugin
{
    public enum AllowDockType { Left = 1, Right = 2, Top = 4, Bottom = 8, Center = 16, }
}
