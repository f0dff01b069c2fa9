/*
 * Implements an owner-drawn button whose text, position, colours and two images come from the
 * launcher XML document. After construction, ReadXML must be called with that document to fill
 * these fields. It finds the button's own element by name unless a node is passed in, and it hides
 * the button when no element exists. The mouse enter and leave handlers swap between the normal
 * and focus colour and image, and OnPaint draws the current image stretched over the button with
 * centred text that can be shifted. Text is resolved through the shared string database and can be
 * resolved again later with UpdateLocalized.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Xml;
using System.Globalization;

namespace AutorunApp
{
    public class AutorunButton : Button
    {
        /// <summary>
        /// Element name under /Autorun/UserInterface that ReadXML looks up when it is given no
        /// node.
        /// </summary>
        public String               m_strName;
        public String               m_strArgLine;
        /// <summary>
        /// Target read by Main.button_Click for buttons built from Button elements.
        /// </summary>
        public String               m_strLink;
        public string               m_strText;

        public Image                m_kImageNormal;
        public Image                m_kImageFocus;

        /// <summary>
        /// When true, OnPaint draws only the image and skips the text.
        /// </summary>
        public Boolean              m_bImageOnly;

        public Color                ColorNormal;
        public Color                ColorFocus;

        /// <summary>
        /// Horizontal shift in pixels applied to the text rectangle; 0 keeps the text centred.
        /// </summary>
        public int                  m_textX;
    
        public AutorunButton(string strName)
        {
            m_strName   = strName;

            m_textX = 0;

            ColorNormal = System.Drawing.Color.Black;
            ColorFocus  = System.Drawing.Color.Red; 

            // Both handlers act on the sender, which here is always this button.
            MouseEnter += new System.EventHandler(this.button_Enter);
            MouseLeave += new System.EventHandler(this.button_Leave);
        }

        public void ReadXML(XmlDocument doc, XmlNode node)
        {
            // Without an explicit node the element is found by name, so "ButtonPlay" reads
            // /Autorun/UserInterface/ButtonPlay.
            if (node == null)
                node = doc.SelectSingleNode("/Autorun/UserInterface/" + m_strName);

            // font
            if (doc.SelectSingleNode("/Autorun/UserInterface/@FontName") != null &&
                doc.SelectSingleNode("/Autorun/UserInterface/@FontSize") != null)
            {
                // Font name and size are document-wide attributes, so every button gets the same
                // font, and both attributes must be present; the size is parsed with the current
                // culture.
                Font = new Font(doc.SelectSingleNode("/Autorun/UserInterface/@FontName").Value, Single.Parse(doc.SelectSingleNode("/Autorun/UserInterface/@FontSize").Value));
            }

            // colors
            if (doc.SelectSingleNode("/Autorun/UserInterface/@Color") != null)
            {
                // The value is parsed as hexadecimal ARGB: "FFFF0000" gives opaque red, while six
                // digits such as "FF0000" leave alpha at 0.
                int val = Int32.Parse(doc.SelectSingleNode("/Autorun/UserInterface/@Color").Value, NumberStyles.HexNumber);
                ColorNormal = Color.FromArgb(val);
            }
            if (doc.SelectSingleNode("/Autorun/UserInterface/@ColorFocus") != null)
            {
                int val = Int32.Parse(doc.SelectSingleNode("/Autorun/UserInterface/@ColorFocus").Value, NumberStyles.HexNumber);
                ColorFocus = Color.FromArgb(val);
            }
            
            // This only hides the button when its element is missing; Main may call Show or Hide
            // on it afterwards.
            if (node == null)
            {
                // no info for this button, hide it
                Visible = false;
            }
            else
            {
                // text
                if (node.SelectSingleNode("@Text") != null)
                {
                    m_strText = node.SelectSingleNode("@Text").Value;
                    // Resolved with the language active at this moment; Main_Load later overwrites
                    // the fixed buttons' texts and calls UpdateLocalized for the custom ones.
                    Text = Program.m_DB.GetLocalized(m_strText);
                }

                // command line for Program files
                if (node.SelectSingleNode("@ArgLine") != null)
                    m_strArgLine = node.SelectSingleNode("@ArgLine").Value;
                // Executables to launch
                if (node.SelectSingleNode("@Link") != null)
                    m_strLink = node.SelectSingleNode("@Link").Value;

                // images
                if (node.SelectSingleNode("@ImageNormal") != null)
                {
                    // Image paths are relative to ../Data from the current directory, which
                    // Program may change with its -path argument; a missing file makes
                    // Image.FromFile throw to the caller.
                    m_kImageNormal = Image.FromFile("../Data/" + node.SelectSingleNode("@ImageNormal").Value);
                }

                if (node.SelectSingleNode("@ImageFocus") != null)
                {
                    m_kImageFocus = Image.FromFile("../Data/" +  node.SelectSingleNode("@ImageFocus").Value);
                }

                // position
                if (node.SelectSingleNode("@x") != null)
                    Left = Int32.Parse(node.SelectSingleNode("@x").Value);
                if (node.SelectSingleNode("@y") != null)
                    Top = Int32.Parse(node.SelectSingleNode("@y").Value);

                if (node.SelectSingleNode("@text_x") != null)
                    m_textX = Int32.Parse(node.SelectSingleNode("@text_x").Value);    

                // Only the exact value "1" turns on image-only mode.
                if (node.SelectSingleNode("@ImageOnly") != null &&
                          node.SelectSingleNode("@ImageOnly").Value == "1")
                    m_bImageOnly = true;
            }

            // ForeColor starts at the normal colour whether or not the element existed.
            ForeColor = ColorNormal;
            if (m_kImageNormal != null)
            {
                Image = m_kImageNormal;
                // The button takes the size of the normal image, so a focus image of another size
                // is stretched to it when drawn.
                this.Height = m_kImageNormal.Height;
                this.Width = m_kImageNormal.Width;
            }
        }

        private void button_Enter(System.Object sender, System.EventArgs e)
        {
            AutorunButton btn = ((AutorunButton)sender);
            btn.ForeColor = btn.ColorFocus;
            if (btn.m_kImageFocus != null)
                btn.Image = btn.m_kImageFocus;
            // Invalidate makes OnPaint redraw with the new colour and image.
            btn.Invalidate();
        }

        private void button_Leave(System.Object sender, System.EventArgs e)
        {
            AutorunButton btn = ((AutorunButton)sender);
            btn.ForeColor = btn.ColorNormal;
            if (btn.m_kImageNormal != null)
                btn.Image = btn.m_kImageNormal;
            btn.Invalidate();
        }

        public void UpdateLocalized()
        {
            // Looks up the stored key again using the database's current language.
            Text = Program.m_DB.GetLocalized(m_strText);
        }

        // custom paint to display image & text
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base Button painting is never called, so this method alone draws the button.
            if (this.Visible)
            {
                Graphics g = e.Graphics;

                // Center the text in the button both vertically and horizontally

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                // draw the image for the button

                if (this.Image != null)
                {
                    // The image is scaled to fill the whole client area, whatever its own size.
                    g.DrawImage(this.Image, this.ClientRectangle);
                }

                // display text only when requested

                if (m_bImageOnly == false)
                {
                    // Text offset
                    Rectangle r = this.ClientRectangle;
                    // Only X moves, so the centred text shifts right by m_textX: with 20 on a
                    // 100-pixel-wide button the text centres at 70 instead of 50.
                    r.X = r.X + m_textX;

                    g.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), r, sf);
                }
            }
        }
    }
}
