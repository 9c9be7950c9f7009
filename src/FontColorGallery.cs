/*
 * Provides a font colour button that paints a thick bar in the chosen colour along its bottom and,
 * when clicked, opens a colour grid inside the main window. The grid is added to the main window
 * once, on the first click; later clicks and window resizes only resize and show it. Picking a
 * colour hides the grid and stores the pick, and the button's colour events are forwarded to the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elegant.Ui;
using PJLControls;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace TeltaDex
{
	internal class FontColorGallery : Elegant.Ui.Button
	{
		private const int LocationAdjustmentX = 50;
		private const int LocationAdjustmentY = 50;


		private readonly ColorPanel _colorPanel = new ColorPanel();


		/// <summary>
		/// The screen round trip converts out of and back into this button's coordinates, so the
		/// result is Parent.Location moved 50 on each axis: a parent at (10, 20) gives (60, 70).
		/// </summary>
		private Point PreferredLocation
		{
			get
			{
				Point location = PointToClient(PointToScreen(Parent.Location));
				location.X += LocationAdjustmentX;
				location.Y += LocationAdjustmentY;
				return location;
			}
		}

		public Color HoveredColor {
			get { return _colorPanel.HoveredColor; }
		}

		Color _selectedColor = Color.Black;
		public Color SelectedColor
		{
			get { return _selectedColor; }
			set {
				_selectedColor = value;
				Invalidate();
			}
		}

		public FontColorGallery() : base()
		{
			InitializeColorPanel();
			LargeImages.Images.AddRange(new ControlImage[] {
				new ControlImage("Normal", Properties.Resources.FontColor)
			});
		}

		/// <summary>
		/// Draws a 12-pixel-thick bar in the selected colour 10 pixels above the bottom edge; on a
		/// 60 by 40 button it runs from (12, 30) to (48, 30).
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground(pevent);

			Rectangle clipRect = ClientRectangle;

			const int lineY = 10;
			// Centres a 36-pixel line; for a 60-pixel-wide button it starts at x = 12.
			int lineX = (clipRect.Width - 36) / 2;

			const int lineLength = 36;

			int x1 = lineX;
			int y1 = clipRect.Height - lineY;
			int x2 = lineX + lineLength;
			int y2 = y1;

			Point a = new Point(x1, y1);
			Point b = new Point(x2, y2);

			Graphics g = pevent.Graphics;

			using (Pen pen = new Pen(_selectedColor, 12))
				g.DrawLine(pen, a, b);
		}

		public event ColorChangedEventHandler SelectedColorChanged {
			add { _colorPanel.SelectedColorChanged += value; }
			remove { _colorPanel.SelectedColorChanged -= value; }
		}

		public event ColorChangedEventHandler HoveredColorChanged {
			add { _colorPanel.HoveredColorChanged += value; }
			remove { _colorPanel.HoveredColorChanged -= value; }
		}

		void InitializeColorPanel()
		{
			_colorPanel.ColorWellSize = new Size(32, 32);
			_colorPanel.ColorSortOrder = ColorSortOrder.Spectrum;
			_colorPanel.Name = "colorPanel";
			_colorPanel.TabIndex = 13;
			_colorPanel.Visible = false;

			_colorPanel.SelectedColorChanged += delegate(object sender, ColorChangedEventArgs args) {
				_colorPanel.Hide();

				_selectedColor = _colorPanel.SelectedColor;
			};

			// Global.MainWindow must already be set when the button is built, since its Resize
			// event is subscribed here.
			Global.MainWindow.Resize += delegate(object sender, EventArgs args) {
				if (_colorPanel.Visible) RefreshColorPanel();
			};

			_colorPanel.MouseClick += delegate(Object sender, MouseEventArgs args) {
				HideColorPanel();
			};
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			RefreshColorPanel();
		}

		void RefreshColorPanel()
		{
			MainForm mainForm = Global.MainWindow;

			// Only the first call, when the grid is not yet a child of the main window, places it
			// at x = 5 and 15 pixels below PreferredLocation.
			if (mainForm != null && !mainForm.Controls.Contains(_colorPanel))
			{
				_colorPanel.Location = new Point(5, PreferredLocation.Y + 15);
				mainForm.Controls.Add(_colorPanel);

				_colorPanel.ResetSelectedColor();
			}

			// For example, a 1024-pixel-wide window gives a grid 1009 pixels wide.
			_colorPanel.Size = new Size((Global.MainWindow.Width - 15), Global.MainWindow.RibbonBar.Height);

			_colorPanel.ResetSelectedColor();

			_colorPanel.Show();
			_colorPanel.BringToFront();
		}

		public void HideColorPanel()
		{
			_colorPanel.Hide();
		}
	}
}
