/*
 * Named string constants shared by callers so that each key is spelled only once. Because they are
 * const, each value is copied into every calling assembly at build time, so a changed value
 * reaches those callers only after they are rebuilt.
 */
namespace InternaModule
{
    public static class InternaSettingsStrings
    {
        public const string BACKGROUND = @"internaBackground";
        public const string SHOW_LAST_ON_START = @"showLastOnStart";
        public const string TABS_VISIBLE = @"internaTabsVisible";
        public const string INTERNA_FONT = @"internaTreeFont";
        public const string INTERNA_HIGHLIGHT_COLOR = @"internaHighlightColor";
        public const string INTERNA_SLIDER_WIDTH = @"internaSliderDistance";
        public const string INTERNA_ZOOM = @"internaZoomFactor";
        public const string SHOW_RYC = @"showRycInNewWindow";
        public const string PANEL_COLLAPSED = @"internaPanelCollapsed";
        public const string MARGIN = @"internaMargin";
        public const string COLOR_HIGHLIGHT = @"internaColorHighlight";
    }
}
