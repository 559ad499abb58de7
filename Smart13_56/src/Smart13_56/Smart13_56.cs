using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace Smart13_56
{
    public class MyListBox : ListBox
    {
        #region Private members

        private Label lbl;

        #endregion

        #region Public members

        public MyListBox(int X, int Y, int Width, int Height, int TabIndex, String Caption)
        {
            Init(X, Y, Width, Height, TabIndex);
            //Create Label
            lbl = new Label();
            lbl.Text = Caption;
            // The caption is placed 16 pixels above the list box.
            lbl.Location = new Point(X, (Y - 16));
            //Add to Controls
            this.Controls.Add(lbl);
        }

        #endregion

        #region Overriden Methods

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The caption is placed beside the box, so it belongs to the box's parent.
            if ((lbl != null) && (Parent != null))
                Parent.Controls.Add(lbl);
        }

        #endregion

        #region Private methods

        private void Init(int X, int Y, int Width, int Height, int TabIndex)
        {
            this.Size = new Size(Width, Height);
            this.Location = new Point(X, Y);
            this.TabIndex = TabIndex;
            this.ScrollAlwaysVisible = true;
        }

        #endregion
    }

    public class MyHexBox : TextBox
    {
        #region Public members

        /// <summary>
        /// Max Value of Hex Box.
        /// Set 0 if you don't wanna check anything
        /// </summary>
        public byte MaxValue;
        //Label that borns with MyHexBox
        public Label lbl;

        #endregion

        #region Private members

        bool AutoComplete = true;

        #endregion

        #region Public Methods

        public MyHexBox(int X, int Y, int MaxLength, byte MaxValue, int TabIndex)
        {
            Init(X, Y, MaxLength, MaxValue, TabIndex);
        }

        public MyHexBox(int X, int Y, int MaxLength, byte MaxValue, int TabIndex, String Caption)
        {
            Init(X, Y, MaxLength, MaxValue, TabIndex);
            //Create Label
            lbl = new Label();
            lbl.Text = Caption;
            // The caption sits 70 pixels to the left of the box, 4 pixels lower to line up with
            // its text.
            lbl.Location = new Point((X - 70), (Y + 4));
            //Add to Controls
            this.Controls.Add(lbl);
        }

        public MyHexBox(int X, int Y, int MaxLength, byte MaxValue, int TabIndex, String Caption, bool AutoComplete)
        {
            // Must be set before Init, which reads AutoComplete to decide whether to prefill
            // zeros.
            this.AutoComplete = AutoComplete;
            Init(X, Y, MaxLength, MaxValue, TabIndex);
            //Create Label
            lbl = new Label();
            lbl.Text = Caption;
            lbl.Location = new Point((X - 70), (Y + 4));
            //Add to Controls
            this.Controls.Add(lbl);
        }

        #endregion

        #region Overriden Methods

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The caption is placed beside the box, so it belongs to the box's parent.
            if ((lbl != null) && (Parent != null))
                Parent.Controls.Add(lbl);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Only hex digits and backspace (0x08) reach the text; every other key press is marked
            // handled and dropped.
            e.Handled = !(Uri.IsHexDigit(e.KeyChar)) && (e.KeyChar != 0x08);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    // Ctrl+B is caught and nothing is done with it.
                    case Keys.B:
                        break;
                    case Keys.V:
                        // Ctrl+V pastes straight from the clipboard, bypassing the key filter
                        // above, so pasted text may hold non-hex characters; OnLeave drops them.
                        base.Paste();
                        break;
                    case Keys.C:
                        Copy();
                        break;
                    case Keys.A:
                        SelectAll();
                        break;
                }
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Only the hex digits are kept, so pasted "CA FE" becomes "CAFE".
            this.Text = new String(Array.FindAll(this.Text.ToCharArray(), Uri.IsHexDigit));
            if (AutoComplete)
            {
                // Left-pads to MaxLength, so with MaxLength 4, "1F" becomes "001F".
                while (this.Text.Length < this.MaxLength)
                    this.Text = "0" + this.Text;
            }
            else
            {
                if (this.Text.Length % 2 == 1)
                {
                    // Inserts the zero before the last digit, not in front: "ABC" becomes "AB0C".
                    this.Text = this.Text.Insert(this.Text.Length - 1, "0");
                }
            }
            this.Text = this.Text.ToUpper();
            // The whole text is read as one hex number; a value above MaxValue, or an empty text,
            // becomes MaxValue: with MaxValue 0x3F, "7A" (122) becomes "3F". Zero MaxValue skips
            // the check.
            uint Value;
            if ((MaxValue > 0) && (!uint.TryParse(this.Text, NumberStyles.AllowHexSpecifier, null, out Value) || (Value > MaxValue)))
                this.Text = MaxValue.ToString("X2");
        }

        #endregion

        #region Private Methods

        private void Init(int X, int Y, int MaxLength, byte MaxValue, int TabIndex)
        {
            this.MaxValue = MaxValue;
            this.MaxLength = MaxLength;
            // Width grows 8 pixels per allowed character plus a 10 pixel margin: MaxLength 2 gives
            // 26.
            this.Size = new Size((10 + 8 * MaxLength), 20);
            this.Location = new Point(X, Y);
            this.TabIndex = TabIndex;
            if (AutoComplete)
            {
                for (int d = 0; d < MaxLength; d++)
                {
                    this.Text += "0";
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Enables a fixed set of controls once a card ID of at least four bytes is read.
    /// </summary>
    public class SearchAndSelectTXP
    {
        #region Private members

        Button SelButton;
        TextBox UIDBox;
        //Controls that will be enabled/disabled
        Control[] Controls;
        int cnt;

        #endregion

        #region Public members

        public SearchAndSelectTXP(Button SelectButton, TextBox UID, int ctrls)
        {
            this.SelButton = SelectButton;
            this.UIDBox = UID;
            this.Controls = new Control[ctrls];
        }

        public void AddControl(Control ctrl)
        {
            // Holds at most the count given to the constructor; one more call throws
            // IndexOutOfRangeException.
            Controls[cnt] = ctrl;
            cnt++;
        }

        public void SelectButtonClick(byte[] UID)
        {
            for (int d = 0; d < this.cnt; d++)
            {
                // Any ID shorter than four bytes disables every registered control.
                this.Controls[d].Enabled = (UID.GetLength(0) >= 4);
            }
        }

        public void ResetControls()
        {
            UIDBox.Text = "";
            for (int d = 0; d < cnt; d++)
            {
                Controls[d].Enabled = false;
            }
        }

        #endregion
    }
}
