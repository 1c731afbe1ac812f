/*
 * Holds the look shared by the whole window: one DPI factor, fonts and colours created once, two
 * helpers that style buttons and grids, and three owner-drawn controls for indicator cards, tab
 * buttons and the top banner. Every pixel size goes through S, which multiplies by Scale and
 * rounds; at Scale 1.25, S(30) gives 37.5, which Math.Round takes to the even 38. The controls
 * call S in their constructors, so Scale has to be set before any of them is created, or they keep
 * 96 DPI sizes. Each control paints itself in OnPaint from its own fields and the shared fonts and
 * colours. Setters that change what is shown call Invalidate, but HeaderPanel's public fields do
 * not.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoLin
{
    /// <summary>Cores, fontes e estilos comuns da interface.</summary>
    public static class Theme
    {
        /// <summary>DPI scale, set by MainForm before any control is built.</summary>
        public static float Scale = 1f;

        /// <summary>A size in design pixels (96 DPI) scaled to the screen.</summary>
        public static int S(int px) { return (int)Math.Round(px * Scale); }

        /// <summary>
        /// Created once when the class is first used and shared by every control and grid styled
        /// here, so no control should dispose them.
        /// </summary>
        public static readonly Font Base = new Font("Segoe UI", 9f);
        public static readonly Font Bold = new Font("Segoe UI", 9f, FontStyle.Bold);
        public static readonly Font Small = new Font("Segoe UI", 8f);
        public static readonly Font Title = new Font("Segoe UI", 14f, FontStyle.Bold);
        public static readonly Font CardValue = new Font("Segoe UI", 15f, FontStyle.Bold);

        /// <summary>
        /// Palette as RGB triples; Up and Down colour the online and offline dot in HeaderPanel,
        /// and Navy800 serves as the grid header and card value colour.
        /// </summary>
        public static readonly Color BgAlt = Color.FromArgb(244, 246, 250);
        public static readonly Color RowAlt = Color.FromArgb(248, 250, 252);
        public static readonly Color Line = Color.FromArgb(218, 224, 233);
        public static readonly Color Ink = Color.FromArgb(30, 41, 59);
        public static readonly Color Muted = Color.FromArgb(100, 116, 139);
        public static readonly Color Navy700 = Color.FromArgb(33, 70, 130);
        public static readonly Color Navy800 = Color.FromArgb(22, 48, 94);
        public static readonly Color Navy900 = Color.FromArgb(13, 30, 62);
        public static readonly Color Blue600 = Color.FromArgb(37, 99, 235);
        public static readonly Color Cyan400 = Color.FromArgb(34, 180, 220);
        public static readonly Color Up = Color.FromArgb(22, 150, 80);
        public static readonly Color Warn = Color.FromArgb(217, 119, 6);
        public static readonly Color Down = Color.FromArgb(210, 40, 40);

        /// <summary>No logo image ships with the program; callers handle null.</summary>
        public static Image Logo = null;

        /// <summary>
        /// Primary buttons are filled blue with bold white text, and the others are white with navy
        /// text and a light border; AutoSize lets the width follow the text plus the scaled side
        /// padding.
        /// </summary>
        public static void StyleButton(Button b, bool primary)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.AutoSize = true;
            b.Height = S(30);
            b.Padding = new Padding(S(8), 0, S(8), 0);
            b.Margin = new Padding(S(4), S(1), S(4), S(1));
            b.Cursor = Cursors.Hand;
            b.Font = primary ? Bold : Base;
            b.BackColor = primary ? Blue600 : Color.White;
            b.ForeColor = primary ? Color.White : Navy800;
            b.FlatAppearance.BorderColor = primary ? Blue600 : Line;
        }

        public static void StyleGrid(DataGridView g)
        {
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.None;
            g.GridColor = Line;
            g.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            // Without this the header colours set below are ignored and the system header style is
            // drawn instead.
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            // Fixes the header height, so the scaled ColumnHeadersHeight below is kept rather than
            // recomputed from the header text.
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            g.ColumnHeadersHeight = S(30);
            g.ColumnHeadersDefaultCellStyle.BackColor = Navy800;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            g.ColumnHeadersDefaultCellStyle.Font = Bold;
            // RowTemplate only affects rows added after this call, so a grid should be styled
            // before it is filled.
            g.RowTemplate.Height = S(24);
            g.DefaultCellStyle.Font = Base;
            g.DefaultCellStyle.ForeColor = Ink;
            g.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            g.DefaultCellStyle.SelectionForeColor = Ink;
            g.AlternatingRowsDefaultCellStyle.BackColor = RowAlt;
        }
    }

    /// <summary>Cartão de indicador: legenda, valor grande, linha auxiliar e barra de destaque colorida.</summary>
    public sealed class StatCard : Control
    {
        /// <summary>
        /// value starts as "-", so a card shows a dash until Set is first called; sub starts empty
        /// and the accent starts as the border colour.
        /// </summary>
        string caption, value = "-", sub = "";
        Color accent = Theme.Line;

        public StatCard(string caption)
        {
            this.caption = caption;
            // All painting happens in OnPaint into one off-screen buffer, which avoids flicker;
            // ResizeRedraw repaints the whole card on resize because the text width depends on
            // Width.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Size = new Size(Theme.S(200), Theme.S(76));
            Margin = new Padding(0, 0, Theme.S(10), Theme.S(10));
        }

        public string Caption { get { return caption; } set { caption = value; Invalidate(); } }

        /// <summary>
        /// Replaces all three shown parts at once and schedules one repaint; the caption is changed
        /// separately through Caption.
        /// </summary>
        public void Set(string value, string sub, Color accent)
        {
            this.value = value;
            this.sub = sub;
            this.accent = accent;
            Invalidate();
        }

        /// <summary>
        /// Draws a 4-pixel accent bar on the left, then three text bands at design y 8, 24 and 54,
        /// in a column that starts 14 pixels in and stops 6 pixels from the right; at Scale 1 and a
        /// width of 200, the column is at x 14 with width 180.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            // Width - 1 and Height - 1 keep the right and bottom border edges inside the control,
            // because a rectangle outline covers one pixel beyond its size.
            using (var pen = new Pen(Theme.Line)) g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            using (var br = new SolidBrush(accent)) g.FillRectangle(br, 0, 0, Theme.S(4), Height);
            // EndEllipsis cuts long text with an ellipsis instead of wrapping it, and NoPrefix
            // draws an ampersand as itself rather than as a mnemonic marker.
            var flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            int x = Theme.S(14), w = Width - x - Theme.S(6);
            // The caption is drawn upper-cased with the invariant culture, and the stored caption
            // keeps its own case.
            TextRenderer.DrawText(g, caption.ToUpperInvariant(), Theme.Small, new Rectangle(x, Theme.S(8), w, Theme.S(16)), Theme.Muted, flags);
            TextRenderer.DrawText(g, value, Theme.CardValue, new Rectangle(x, Theme.S(24), w, Theme.S(30)), Theme.Navy800, flags);
            TextRenderer.DrawText(g, sub, Theme.Small, new Rectangle(x, Theme.S(54), w, Theme.S(16)), Theme.Muted, flags);
        }
    }

    /// <summary>Botão de aba da barra de navegação; o selecionado fica destacado.</summary>
    public sealed class NavButton : Control
    {
        bool selected;

        public NavButton(string title)
        {
            Text = title;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = Color.White;
            Cursor = Cursors.Hand;
            Margin = new Padding(0);
            // The width is measured once, in the bold font used when selected, plus 28 design
            // pixels, so the text fits in either state; changing Text later does not resize the
            // button.
            Size = new Size(TextRenderer.MeasureText(title, Theme.Bold).Width + Theme.S(28), Theme.S(40));
        }

        /// <summary>
        /// Invalidate repaints the button so the bold text and underline follow the new state; this
        /// button does not clear the others.
        /// </summary>
        public bool Selected { get { return selected; } set { selected = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            TextRenderer.DrawText(e.Graphics, Text, selected ? Theme.Bold : Theme.Base, ClientRectangle, selected ? Theme.Navy800 : Theme.Muted,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            // The underline bar is 3 pixels tall along the bottom and inset 8 pixels on each side;
            // at Scale 1 and width 100 it spans x 8 to 92.
            if (selected)
                using (var br = new SolidBrush(Theme.Blue600)) e.Graphics.FillRectangle(br, Theme.S(8), Height - Theme.S(3), Width - Theme.S(16), Theme.S(3));
        }
    }

    /// <summary>Faixa do topo: nome do programa e o equipamento conectado, com a marca online/offline.</summary>
    public sealed class HeaderPanel : Control
    {
        /// <summary>
        /// These are plain fields, so after changing them the caller has to call Invalidate for the
        /// banner to show the new device or state.
        /// </summary>
        public string DeviceText = "";
        public bool HasDevice, Online;

        public HeaderPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Dock = DockStyle.Top;
            Height = Theme.S(56);
            BackColor = Theme.Navy900;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int x = Theme.S(16);
            // With a logo the title moves 50 pixels right; Logo is null here, so the title starts
            // at x 16.
            if (Theme.Logo != null)
            {
                g.DrawImage(Theme.Logo, x, Theme.S(8), Theme.S(40), Theme.S(40));
                x += Theme.S(50);
            }
            TextRenderer.DrawText(g, "ObvoLin", Theme.Title, new Point(x, Theme.S(6)), Color.White);
            TextRenderer.DrawText(g, "Monitor SNMP", Theme.Small, new Point(x + Theme.S(2), Theme.S(33)), Theme.Cyan400);
            var flags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            // The right-hand area runs from x 220 to 30 pixels before the right edge, and the
            // device text or placeholder is right-aligned in it.
            var r = new Rectangle(Theme.S(220), 0, Width - Theme.S(250), Height);
            if (!HasDevice)
            {
                TextRenderer.DrawText(g, "Nenhum equipamento conectado", Theme.Base, r, Color.FromArgb(170, 190, 215), flags);
                return;
            }
            // Laid out from the right edge inward: the status word ends 24 pixels from the edge,
            // the 10-pixel dot sits 6 pixels before it, and the device text ends 14 pixels before
            // the dot. At Scale 1, width 800 and a 50-pixel word, the word starts at 726, the dot
            // spans 710 to 720 and the text ends at 696.
            string mark = Online ? "online" : "offline";
            int w = TextRenderer.MeasureText(mark, Theme.Bold).Width;
            TextRenderer.DrawText(g, DeviceText, Theme.Bold, new Rectangle(r.X, 0, r.Width - w - Theme.S(24), Height), Color.White, flags);
            int dot = Theme.S(10);
            using (var br = new SolidBrush(Online ? Theme.Up : Theme.Down))
                g.FillEllipse(br, Width - Theme.S(30) - w - dot, (Height - dot) / 2, dot, dot);
            TextRenderer.DrawText(g, mark, Theme.Bold, new Rectangle(Width - Theme.S(24) - w, 0, w, Height), Online ? Color.FromArgb(120, 230, 160) : Color.FromArgb(255, 140, 140), TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }
}
