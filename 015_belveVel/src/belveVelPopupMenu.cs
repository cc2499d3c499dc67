/*
 * Builds a Windows Forms context menu, shows it at the mouse position and returns the Name of the
 * item the user clicks. AddItem, AddBreak and AddSeperator fill the menu, and a pending break from
 * AddBreak is applied to the next item only. Each item's Click handler writes its name into
 * m_SelectedChoice, which SelectChoice clears before showing the menu and reads afterwards. The
 * option-string overload parses items from text and turns the chosen name into an int.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

#pragma warning disable CS1591

namespace belveVel
{
    internal sealed class belveVelPopupMenu
    {
        private string m_SelectedChoice;
        private bool m_bBreak;      // nächster menu item mit break versehen
        private ContextMenu m_menu;

        public belveVelPopupMenu()
        {
            // One menu is filled per instance, so every new choice list needs a new
            // belveVelPopupMenu.
            m_menu = new ContextMenu();
            m_bBreak = false;
        }
        public void AddItem(string bsName, string bsText, bool bEnabled = true, bool bChecked = false, bool bDefault = false)
        {
            MenuItem item = new MenuItem
            {
                Text = bsText,
                Name = bsName,
                Enabled = bEnabled,
                Checked = bChecked,
                DefaultItem = bDefault,
                BarBreak = m_bBreak
            };
            item.Click += item_Click;
            m_menu.MenuItems.Add(item);
            m_bBreak = false;
        }
        public void AddBreak()
        {
            m_bBreak = true;
        }
        public void AddSeperator()
        {
            MenuItem item = new MenuItem { Text = "-", Enabled = false };
            m_menu.MenuItems.Add(item);
            m_bBreak = false;
        }
        public string SelectChoice(Control helper)
        {
            if (helper == null)
            {
                // Without a control, a zero-size Label serves as the anchor. The menu is then
                // placed at the mouse position translated through that label.
                helper = new Label();
                helper.Size = new Size(0, 0);
            }
            m_SelectedChoice = "";
            // The DoEvents calls around Show process pending window messages. This lets the chosen
            // item's Click run before m_SelectedChoice is read, which stays "" if nothing was
            // clicked.
            Application.DoEvents();
            m_menu.Show(helper, helper.PointToClient(Control.MousePosition));
            Application.DoEvents();
            return m_SelectedChoice;
        }
        public static int GetChoice(Control o, string bsOptions, int nReserved = 0)
        {
            // s = "Name Beschreibung[ +-][ +-]; ..... | (Break) ... -Seperatorlinie; Name Beschreibung..."
            belveVelPopupMenu menu = new belveVelPopupMenu();
            return menu.SelectChoice(bsOptions, o);
        }
        internal void item_Click(object sender, EventArgs e)
        {
            m_SelectedChoice = ((MenuItem)sender).Name.ToString();
        }
        public int SelectChoice(string bsOptions, Control o)
        {
            // Example "1 Open;2 -Save;|;3 +Auto": "Open" is enabled, "Save" is disabled, and
            // "Auto" is checked and starts a new column. Clicking it returns 3.
            foreach (string itm in bsOptions.Split(';'))
            {
                string bsChoice, bsChoiceName;
                bool bChecked, bEnabled;

                switch (itm)
                {
                    case "":
                        continue;
                    case "|":
                        AddBreak();
                        continue;
                    case "-":
                        AddSeperator();
                        continue;
                    default:
                        bsChoice = itm.Split(' ')[0];
                        // The name is the text before the first space, and the description is the
                        // rest with leading spaces removed.
                        bsChoiceName = itm.Substring(bsChoice.Length).TrimStart();
                        bEnabled = true;
                        bChecked = false;
                        break;
                }

                // Flags must lead the description and may be combined: '+' checks the item, '-'
                // disables it, so "+-X" is checked and disabled.
                while (bsChoiceName[0] == '+' || bsChoiceName[0] == '-')
                {
                    if (bsChoiceName[0] == '+')
                    {
                        bChecked = true;
                    }
                    else // (bsChoiceName[0] == '-')
                    {
                        bEnabled = false;
                    }
                    bsChoiceName = bsChoiceName.Substring(1);
                }

                AddItem(bsChoice, bsChoiceName, bEnabled, bChecked);
            }
            // The clicked name goes through StringToDouble, so no click or a name without digits
            // gives 0. A name such as "opt2" gives 2.
            return (int)Global.StringToDouble(SelectChoice(o));
        }
    }
} // namespace belveVel
