/*
 * Stand-in for the Windows GDI calls (gdi32.dll) that GDIPathRenderer makes, over cairo, fontconfig
 * and FreeType: memory DCs, fonts matched by fontconfig (a character the face lacks comes from a
 * face that fontconfig offers for it), text metrics and extents, and text outlines recorded as a
 * path between BeginPath and EndPath. Mono reaches it through SelveNor.dll.config and passes
 * strings as UTF-8, with counts in UTF-16 units.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <cairo.h>
#include <cairo-ft.h>
#include <fontconfig/fontconfig.h>
#include <ft2build.h>
#include FT_FREETYPE_H
#include FT_TRUETYPE_TABLES_H

#define PT_CLOSEFIGURE 1
#define PT_LINETO 2
#define PT_BEZIERTO 4
#define PT_MOVETO 6

typedef struct {
    int32_t lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight;
    uint8_t lfItalic, lfUnderline, lfStrikeOut, lfCharSet;
    uint8_t lfOutPrecision, lfClipPrecision, lfQuality, lfPitchAndFamily;
    char lfFaceName[32];
} LOGFONT;

typedef struct {
    int32_t tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading, tmAveCharWidth;
    int32_t tmMaxCharWidth, tmWeight, tmOverhang, tmDigitizedAspectX, tmDigitizedAspectY;
    uint8_t tmFirstChar, tmLastChar, tmDefaultChar, tmBreakChar;
    uint8_t tmItalic, tmUnderlined, tmStruckOut, tmPitchAndFamily, tmCharSet;
} TEXTMETRIC;

typedef struct { int32_t abcA; uint32_t abcB; int32_t abcC; } ABC;
typedef struct { int32_t cx, cy; } SIZE;
typedef struct { int32_t x, y; } POINT;

typedef struct {
    FcPattern *request;
    FcFontSet *faces;               /* fontconfig's faces for the request, best first */
    cairo_scaled_font_t **loaded;   /* one per face, made when first needed */
    double em;
    TEXTMETRIC tm;
} Font;

typedef struct {
    Font *font;
    int bk_mode, char_extra, in_path;
    cairo_t *cr;
    int count;
    POINT *points;
    uint8_t *types;
} DC;

static cairo_scaled_font_t *load_face(Font *f, int i)
{
    if (!f->loaded[i]) {
        FcPattern *pattern = FcFontRenderPrepare(NULL, f->request, f->faces->fonts[i]);
        cairo_font_face_t *face = cairo_ft_font_face_create_for_pattern(pattern);
        cairo_matrix_t size, identity;
        cairo_font_options_t *options = cairo_font_options_create();
        cairo_matrix_init_scale(&size, f->em, f->em);
        cairo_matrix_init_identity(&identity);
        cairo_font_options_set_hint_style(options, CAIRO_HINT_STYLE_NONE);
        cairo_font_options_set_hint_metrics(options, CAIRO_HINT_METRICS_OFF);
        f->loaded[i] = cairo_scaled_font_create(face, &size, &identity, options);
        cairo_font_options_destroy(options);
        cairo_font_face_destroy(face);
        FcPatternDestroy(pattern);
    }
    return f->loaded[i];
}

static unsigned long glyph_index(cairo_scaled_font_t *sf, uint32_t c)
{
    FT_Face face = cairo_ft_scaled_font_lock_face(sf);
    unsigned long index = face ? FT_Get_Char_Index(face, c) : 0;
    cairo_ft_scaled_font_unlock_face(sf);
    return index;
}

/* The first face that has c, with c's glyph in it; else the named face's missing glyph. */
static cairo_scaled_font_t *face_for(Font *f, uint32_t c, cairo_glyph_t *glyph, cairo_text_extents_t *ext)
{
    cairo_scaled_font_t *sf = load_face(f, 0);
    glyph->index = 0;
    for (int i = 0; i < f->faces->nfont; i++) {
        FcCharSet *charset;
        if (FcPatternGetCharSet(f->faces->fonts[i], FC_CHARSET, 0, &charset) == FcResultMatch
                && FcCharSetHasChar(charset, c) && (glyph->index = glyph_index(load_face(f, i), c)) != 0) {
            sf = f->loaded[i];
            break;
        }
    }
    glyph->x = glyph->y = 0;
    cairo_scaled_font_glyph_extents(sf, glyph, 1, ext);
    return sf;
}

/* Decodes at most count UTF-16 units' worth of the UTF-8 string s into chars; returns how many. */
static int decode(const char *s, int count, uint32_t *chars)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0, units = 0;
    while (p && *p && units < count) {
        uint32_t c = *p++;
        int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        if (more) c &= 0x3f >> more;
        for (; more && (*p & 0xc0) == 0x80; more--) c = (c << 6) | (*p++ & 0x3f);
        chars[n++] = c;
        units += c >= 0x10000 ? 2 : 1;
    }
    return n;
}

/* Lays out the string from (x, y) on the baseline, calling draw for each glyph; returns the width. */
static double lay_out(DC *dc, const char *s, int count, double x, double y, int draw)
{
    uint32_t *chars = malloc(sizeof(uint32_t) * (count > 0 ? count : 1));
    int n = decode(s, count, chars);
    double pen = 0;
    for (int i = 0; i < n; i++) {
        cairo_glyph_t glyph;
        cairo_text_extents_t ext;
        cairo_scaled_font_t *sf = face_for(dc->font, chars[i], &glyph, &ext);
        if (draw) {
            glyph.x = x + pen;
            glyph.y = y;
            cairo_set_scaled_font(dc->cr, sf);
            cairo_glyph_path(dc->cr, &glyph, 1);
        }
        pen += ext.x_advance + dc->char_extra;
    }
    free(chars);
    return pen;
}

void *CreateCompatibleDC(void *hdc)
{
    DC *dc = calloc(1, sizeof(DC));
    /* An unbounded surface, since cairo leaves out glyphs that fall outside a bounded one. */
    cairo_surface_t *surface = cairo_recording_surface_create(CAIRO_CONTENT_ALPHA, NULL);
    dc->bk_mode = 2;
    dc->cr = cairo_create(surface);
    cairo_surface_destroy(surface);
    return dc;
}

int DeleteDC(DC *dc)
{
    cairo_destroy(dc->cr);
    free(dc->points);
    free(dc->types);
    free(dc);
    return 1;
}

void *CreateFontIndirect(const LOGFONT *lf)
{
    Font *f = calloc(1, sizeof(Font));
    FcResult result;
    char face[33] = { 0 };
    for (int i = 0; i < 32; i++) face[i] = lf->lfFaceName[i];
    f->request = FcPatternBuild(NULL, FC_FAMILY, FcTypeString, face,
        FC_WEIGHT, FcTypeInteger, lf->lfWeight >= 600 ? FC_WEIGHT_BOLD : FC_WEIGHT_REGULAR,
        FC_SLANT, FcTypeInteger, lf->lfItalic ? FC_SLANT_ITALIC : FC_SLANT_ROMAN, (char *)0);
    FcConfigSubstitute(NULL, f->request, FcMatchPattern);
    FcDefaultSubstitute(f->request);
    f->faces = FcFontSort(NULL, f->request, FcTrue, NULL, &result);
    f->loaded = calloc(f->faces->nfont, sizeof(cairo_scaled_font_t *));

    /* A negative height is the em height; a positive one the cell height, ascent plus descent. */
    cairo_font_extents_t fe;
    f->em = abs(lf->lfHeight);
    if (lf->lfHeight > 0) {
        cairo_scaled_font_extents(load_face(f, 0), &fe);
        f->em = f->em * f->em / (fe.ascent + fe.descent);
        cairo_scaled_font_destroy(f->loaded[0]);
        f->loaded[0] = NULL;
    }
    cairo_scaled_font_t *sf = load_face(f, 0);
    cairo_scaled_font_extents(sf, &fe);

    TEXTMETRIC *tm = &f->tm;
    tm->tmAscent = (int32_t)lround(fe.ascent);
    tm->tmDescent = (int32_t)lround(fe.descent);
    tm->tmHeight = tm->tmAscent + tm->tmDescent;
    tm->tmInternalLeading = tm->tmHeight - (int32_t)lround(f->em);
    tm->tmExternalLeading = fe.height > fe.ascent + fe.descent ? (int32_t)lround(fe.height - fe.ascent - fe.descent) : 0;
    tm->tmMaxCharWidth = (int32_t)lround(fe.max_x_advance);
    tm->tmWeight = lf->lfWeight;
    tm->tmDigitizedAspectX = tm->tmDigitizedAspectY = 96;
    tm->tmFirstChar = 0x20;
    tm->tmLastChar = 0xff;
    tm->tmDefaultChar = '?';
    tm->tmBreakChar = ' ';
    tm->tmItalic = lf->lfItalic;
    tm->tmUnderlined = lf->lfUnderline;
    tm->tmStruckOut = lf->lfStrikeOut;
    tm->tmCharSet = lf->lfCharSet;
    /* The average width is the face's own (OS/2 xAvgCharWidth), else the width of 'x'. */
    FT_Face ft = cairo_ft_scaled_font_lock_face(sf);
    TT_OS2 *os2 = ft ? FT_Get_Sfnt_Table(ft, FT_SFNT_OS2) : NULL;
    if (os2 && os2->xAvgCharWidth > 0)
        tm->tmAveCharWidth = (int32_t)lround(os2->xAvgCharWidth * f->em / ft->units_per_EM);
    cairo_ft_scaled_font_unlock_face(sf);
    if (tm->tmAveCharWidth == 0) {
        cairo_glyph_t glyph;
        cairo_text_extents_t ext;
        face_for(f, 'x', &glyph, &ext);
        tm->tmAveCharWidth = (int32_t)lround(ext.x_advance);
    }
    return f;
}

void *SelectObject(DC *dc, Font *font)
{
    Font *old = dc->font;
    dc->font = font;
    return old;
}

int DeleteObject(Font *f)
{
    if (!f) return 0;
    for (int i = 0; i < f->faces->nfont; i++)
        if (f->loaded[i]) cairo_scaled_font_destroy(f->loaded[i]);
    free(f->loaded);
    FcFontSetDestroy(f->faces);
    FcPatternDestroy(f->request);
    free(f);
    return 1;
}

int SetBkMode(DC *dc, int mode)
{
    int old = dc->bk_mode;
    dc->bk_mode = mode;
    return old;
}

int SetTextCharacterExtra(DC *dc, int extra)
{
    int old = dc->char_extra;
    dc->char_extra = extra;
    return old;
}

int GetTextMetrics(DC *dc, TEXTMETRIC *tm)
{
    if (!dc->font) return 0;
    *tm = dc->font->tm;
    return 1;
}

int GetTextExtentPoint32(DC *dc, const char *s, int count, SIZE *size)
{
    if (!dc->font) return 0;
    size->cx = (int32_t)lround(lay_out(dc, s, count, 0, 0, 0));
    size->cy = dc->font->tm.tmHeight;
    return 1;
}

int GetCharABCWidths(DC *dc, uint32_t first, uint32_t last, ABC *abc)
{
    if (!dc->font) return 0;
    for (uint32_t c = first; c <= last; c++, abc++) {
        cairo_glyph_t glyph;
        cairo_text_extents_t ext;
        face_for(dc->font, c, &glyph, &ext);
        abc->abcA = (int32_t)lround(ext.x_bearing);
        abc->abcB = (uint32_t)lround(ext.width);
        abc->abcC = (int32_t)lround(ext.x_advance) - abc->abcA - (int32_t)abc->abcB;
    }
    return 1;
}

int BeginPath(DC *dc)
{
    cairo_new_path(dc->cr);
    dc->count = 0;
    dc->in_path = 1;
    return 1;
}

int TextOut(DC *dc, int x, int y, const char *s, int count)
{
    if (!dc->font) return 0;
    if (dc->in_path) lay_out(dc, s, count, x, y + dc->font->tm.tmAscent, 1);
    return 1;
}

static void add_point(DC *dc, double x, double y, uint8_t type)
{
    dc->points[dc->count].x = (int32_t)lround(x);
    dc->points[dc->count].y = (int32_t)lround(y);
    dc->types[dc->count++] = type;
}

int EndPath(DC *dc)
{
    cairo_path_t *path = cairo_copy_path(dc->cr);
    free(dc->points);
    free(dc->types);
    dc->points = malloc(sizeof(POINT) * (path->num_data + 1));
    dc->types = malloc(path->num_data + 1);
    dc->count = 0;
    for (int i = 0; i < path->num_data; i += path->data[i].header.length) {
        cairo_path_data_t *d = &path->data[i];
        /* A move that no line or curve follows starts no figure, and is left out. */
        int lone_move = dc->count > 0 && dc->types[dc->count - 1] == PT_MOVETO;
        if (lone_move && (d->header.type == CAIRO_PATH_MOVE_TO || d->header.type == CAIRO_PATH_CLOSE_PATH))
            dc->count--;
        switch (d->header.type) {
        case CAIRO_PATH_MOVE_TO: add_point(dc, d[1].point.x, d[1].point.y, PT_MOVETO); break;
        case CAIRO_PATH_LINE_TO: add_point(dc, d[1].point.x, d[1].point.y, PT_LINETO); break;
        case CAIRO_PATH_CURVE_TO:
            for (int j = 1; j <= 3; j++) add_point(dc, d[j].point.x, d[j].point.y, PT_BEZIERTO);
            break;
        case CAIRO_PATH_CLOSE_PATH:
            if (dc->count > 0 && !lone_move) dc->types[dc->count - 1] |= PT_CLOSEFIGURE;
            break;
        }
    }
    if (dc->count > 0 && dc->types[dc->count - 1] == PT_MOVETO) dc->count--;
    cairo_path_destroy(path);
    cairo_new_path(dc->cr);
    dc->in_path = 0;
    return 1;
}

int GetPath(DC *dc, POINT *points, uint8_t *types, int n)
{
    if (n == 0) return dc->count;
    if (n < dc->count) return -1;
    for (int i = 0; i < dc->count; i++) {
        points[i] = dc->points[i];
        types[i] = dc->types[i];
    }
    return dc->count;
}
