/*
 * Categories a command strip can belong to; NotDefined (0) is CommandStrip's default.
 */
namespace Bible.Module.Common.Plugin.Commands
{
    public enum ToolGroupType
    {
        NotDefined = 0,
        Home = 1,
        View = 2,
        Tools = 3,
        Window = 4,
        Books = 5,
        Bible = 6,
        BibleTranslations = 7,
        Multimedia = 8,
        Custom = 9
    }
}
