/*
 * Mend, preloaded with LD_PRELOAD, for a defect of Mono's System.Drawing on Debian 12 (libgdiplus 6.1
 * with Pango 1.50): a PrivateFontCollection's Pango font map takes its list of fonts when the collection
 * is made, before AddMemoryFont or AddFontFile add any, so measuring a font of the collection (Font.Height,
 * which every Windows Forms control that shows the font asks for) fails with FontFamilyNotFound.
 * This wraps pango_font_map_load_font: when a font map finds no font, it is told that its fontconfig
 * configuration changed, so that it reads the fonts again, and the font is looked for once more.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stddef.h>

typedef struct _PangoFontMap PangoFontMap;
typedef struct _PangoContext PangoContext;
typedef struct _PangoFont PangoFont;
typedef struct _PangoFontDescription PangoFontDescription;

PangoFont *pango_font_map_load_font(PangoFontMap *fontmap, PangoContext *context, const PangoFontDescription *desc)
{
    static PangoFont *(*load_font)(PangoFontMap *, PangoContext *, const PangoFontDescription *);
    static void (*config_changed)(PangoFontMap *);
    PangoFont *font;

    if (load_font == NULL)
    {
        load_font = (PangoFont *(*)(PangoFontMap *, PangoContext *, const PangoFontDescription *))dlsym(RTLD_NEXT, "pango_font_map_load_font");
        config_changed = (void (*)(PangoFontMap *))dlsym(RTLD_DEFAULT, "pango_fc_font_map_config_changed");
    }
    font = load_font(fontmap, context, desc);
    if (font == NULL && config_changed != NULL)
    {
        config_changed(fontmap);
        font = load_font(fontmap, context, desc);
    }
    return font;
}
