/*
 * Offers a ribbon drop-down of fixed image scale ratios, shown as percentage toggle buttons, and
 * tracks which one is chosen. The constructor builds the popup, and then LoadScales adds one
 * toggle for each entry of the scale array, tagged with that entry's index. A click writes the
 * index to SelectedScaleIndex, which raises SelectedIndexChanged, presses only the matching toggle
 * and asks the current page to update. SelectedScaleRatio reads the array at the stored index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;

namespace TeltaDex
{
    internal class ImageScaleDropDown : DropDown
    {
        /// <summary>
        /// Order matters: _selectedIndex starts at 0, so the first entry, 1 (100%), is the default.
        /// </summary>
        private readonly float[] _scalesArray = new[] { 1f, 0.75f, 0.50f, 0.25f, 0.1f };

        private PopupMenu _scales;
        private int _selectedIndex;

        public ImageScaleDropDown()
        {
            InitializeComponent();
            LoadScales();
        }

        public float SelectedScaleRatio
        {
            get { return _scalesArray[_selectedIndex]; }
        }

        public int SelectedScaleIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Out-of-range values and the current index are ignored, so no event fires and
                // nothing refreshes; for example, -1 or 5 leaves the selection unchanged.
                if (value < 0 || value >= _scalesArray.Length || value == _selectedIndex) return;
                _selectedIndex = value;
                if (SelectedIndexChanged != null) SelectedIndexChanged(this, new EventArgs());
                RefreshMenuItems();
                Global.CurrentPage.UpdatePage();
            }
        }

        public event EventHandler SelectedIndexChanged;

        private void InitializeComponent()
        {
            _scales = new PopupMenu();
            ((ISupportInitialize)(_scales)).BeginInit();
            Id = "5e5bccbf-50af-4a2f-97d7-9223856051f9";
            InformativenessFixedLevel = "Elegant.Ui.RibbonGroupButtonInformativenessLevel:LargeImageWithText";
            LargeImages.Images.Add(new ControlImage("Normal", Resources.Scale));
            Location = new Point(218, 50);
            Name = "ImageScaleDropDown";
            Popup = _scales;
            ScreenTip.Caption = Resources.ImageScaleDropDown_ImageScale;
            ScreenTip.Text = Resources.ImageScaleDropDown_ImageScaleTip;
            Size = new Size(211, 24);
            TabIndex = 5;
            Text = Resources.ImageScaleDropDown_ImageScale;
            _scales.PlacementMode = PopupPlacementMode.Bottom;
            _scales.Size = new Size(100, 100);
            ((ISupportInitialize)(_scales)).EndInit();
        }

        private void LoadScales()
        {
            for (var i = 0; i < _scalesArray.Length; i++)
            {
                var val = _scalesArray[i];
                // The label is the ratio times 100, truncated to an int, followed by the percent
                // mark resource; 0.75f gives 75 and 0.25f gives 25.
                var text = ((int)(val * 100)) + Resources.ImageScaleDropDown_PercentageMark;
                var menu = new ToggleButton
                               {
                                   Id = Helper.GenerateGuid(),
                                   Name = Name + i,
                                   Pressed = (i == _selectedIndex),
                                   Text = text
                               };
                menu.Click += delegate(object sender, EventArgs e)
                                  {
                                      // Tag holds the toggle's index in the scale array, so the
                                      // click maps straight back to a scale.
                                      SelectedScaleIndex = (int) ((ToggleButton) sender).Tag;
                                      // A click on the chosen item has switched it off; this
                                      // presses it again.
                                      RefreshMenuItems();
                                      Global.CurrentPage.UpdatePage();
                                  };
                menu.Tag = i;
                _scales.Items.Add(menu);
            }
        }

        private void RefreshMenuItems()
        {
            // The items are the ToggleButtons added by LoadScales, each holding its int index in
            // Tag.
            foreach (ToggleButton item in _scales.Items)
            {
                var id = (int) item.Tag;
                item.Pressed = (id == _selectedIndex);
            }
        }
    }
}
