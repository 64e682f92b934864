/*
 * Defines entries for a combo box, each holding display text, a value, a license index, a help
 * path and an optional parent item. An item counts as selectable only when it is marked available
 * and is not a group header. A small struct pairs an HTML element with an arbitrary payload.
 */
using System.Windows.Forms;
using System.Security.Cryptography;

using ECUConfiguratorLib;
using CarAPILib;
using ScriptAPILib;
using Microsoft.Win32;

namespace ML2Mini
{
    public partial class ML2Mini : System.Windows.Forms.Form
    {
        public partial class ComboBoxItem
        {
            public bool PermanentlyAvailable
            {
                get { return permanentlyAvailable; }
                set { permanentlyAvailable = value; }
            }

            public ML2Mini.ComboBoxItem Parent
            {
                get { return parent; }
                set { parent = value; }
            }

            public bool GroupItem
            {
                get { return groupItem; }
                set { groupItem = value; }
            }

            /// <summary>
            /// Every item starts unavailable, since the available argument only sets
            /// PermanentlyAvailable. Available must be set later for IsSelectable to be true, and
            /// GroupItem must also be set after construction.
            /// </summary>
            public ComboBoxItem(string text, object value, ushort licenseIndex, bool available, string helpPath, ML2Mini.ComboBoxItem parent)
            {
                Text = text;
                Value = value;
                HelpPath = helpPath;
                LicenseIndex = licenseIndex;
                Available = false;
                PermanentlyAvailable = available;
                Parent = parent;
                GroupItem = false;
            }

            /// <summary>
            /// A type that is licensed; group headers are never selectable.
            /// </summary>
            public bool IsSelectable
            {
                get { return Available && !GroupItem; }
            }

            /// <summary>
            /// Returning Text makes a combo box display the item's text.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        private struct PageEntry
        {
            public HtmlElement Response;
            public object Payload;
        }
    }
}
