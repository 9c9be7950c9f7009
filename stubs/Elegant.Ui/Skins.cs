// Stand-in for the Elegant.Ui ribbon control library, which no package registry serves: only the members TeltaDex calls, built on Windows Forms.
// This file: the skin registry in its plainest form, glyphs are named textures that buttons and panels draw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using WinControl = System.Windows.Forms.Control;

namespace Elegant.Ui {
    public enum ButtonState {
        Normal, Hovered, Pressed, Disabled, Checked, CheckedNormal, CheckedHovered, CheckedPressed, CheckedDisabled,
        IndeterminateHovered, NormalToChecked, CheckedToNormal, CheckedToHovered, HoveredToNormal
    }

    public class Glyph { }

    public class TextureGlyph : Glyph {
        public Image Texture { get; set; }

        public void Render(WinControl control, Graphics graphics, Rectangle bounds) {
            if (Texture == null) return;
            using (var brush = new TextureBrush(Texture, WrapMode.Tile)) graphics.FillRectangle(brush, bounds);
        }
    }

    public class SkinPaintInformation {
        public string BackgroundGlyphName { get; set; }
    }

    public class ButtonSkin {
        readonly Dictionary<ButtonState, SkinPaintInformation> _states = new Dictionary<ButtonState, SkinPaintInformation>();

        public SkinPaintInformation GetPaintInformation(ButtonState state) {
            if (!_states.TryGetValue(state, out var info)) _states[state] = info = new SkinPaintInformation();
            return info;
        }
    }

    public static class SkinManager {
        static readonly HashSet<string> Products = new HashSet<string>();
        static readonly Dictionary<string, Glyph> Glyphs = new Dictionary<string, Glyph> {
            { "PopupMenu.Normal.Background", new TextureGlyph { Texture = Solid(Color.FromArgb(250, 250, 250)) } }
        };

        static Image Solid(Color color) {
            var bitmap = new Bitmap(4, 4);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
            return bitmap;
        }

        public static bool ContainsProduct(string product) => Products.Contains(product);
        public static void AddProduct(string product) => Products.Add(product);
        public static bool TryGetGlyph(string name, out Glyph glyph) => Glyphs.TryGetValue(name, out glyph);
        public static Glyph GetGlyph(string name) => Glyphs.TryGetValue(name, out var glyph) ? glyph : null;
        public static Glyph AddNewGlyph(string product, Type glyphType, string name) => Glyphs[name] = (Glyph)Activator.CreateInstance(glyphType);

        // Every button builds its own ButtonSkin, so registering a skin type by name needs no record.
        public static void AddNewSkin(string product, Type skinType, string name) { }
    }
}
