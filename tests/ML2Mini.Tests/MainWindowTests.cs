/*
 * Tests the main form after it is shown and its messages are pumped: its size, the ECU type list
 * and how that list draws, the buttons each type enables, the on-top box and the service link. The
 * list holds group headers, each followed by its member types. With the licence utility's features
 * all off, only the headers are available, so tests mark the types they need as available before
 * choosing them. Settings.Default.LastECUType is written before a form opens and checked after a
 * choice, because the form restores the saved type and saves the chosen one.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ML2Mini.Properties;
using Xunit;
using ComboBoxItem = ML2Mini.ML2Mini.ComboBoxItem;
using ECUType = ML2Mini.ECUHelper.ECUType;
using MainForm = ML2Mini.ML2Mini;

namespace ML2Mini.Tests
{
    /// <summary>
    /// The main window as Program.Main builds it: the type list behind the licence, the buttons of
    /// the chosen type and the links.
    /// </summary>
    public class MainWindowTests
    {
        static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            // Processes pending messages once, so the form's work on being shown has run before
            // the tests read it.
            Application.DoEvents();
            return form;
        }

        static ComboBox List(MainForm form)
        {
            return Private.Get<ComboBox>(form, "EcuTypeComboBox");
        }

        static ComboBoxItem Item(MainForm form, ECUType type)
        {
            // Skips group headers, because a header's Value is a group type and a header can share
            // its text with its first member.
            return List(form).Items.Cast<ComboBoxItem>().First(item => (ECUType)item.Value == type && !item.GroupItem);
        }

        [Fact]
        public void StartsCompactWithTheGroupedListRefusedByTheLicence()
        {
            // The form selects the saved type on opening, even though that type is unavailable.
            Settings.Default.LastECUType = (int)ECUType.M75_Repair;
            using (MainForm form = Open())
            {
                Assert.Equal(new Size(300, 165), form.Size);
                ComboBoxItem[] items = List(form).Items.Cast<ComboBoxItem>().ToArray();
                // 29 entries, of which the first is a header whose text is checked exactly as it
                // stands.
                Assert.Equal(29, items.Length);
                Assert.Equal("#9970", items[0].Text);
                Assert.All(items.Where(item => item.GroupItem), item => Assert.True(item.Available));
                // Headers stay available, while every type is unavailable.
                Assert.All(items.Where(item => !item.GroupItem), item => Assert.False(item.Available));
                // Each member follows its group header.
                for (int i = 0; i < items.Length; i++)
                    if (items[i].Parent != null)
                        Assert.Contains(items[i].Parent, items.Take(i));
                Assert.Equal(ECUType.M75_Repair, (ECUType)((ComboBoxItem)List(form).SelectedItem).Value);
                // With only an unavailable type selected, Connect stays disabled.
                Assert.False(Private.Get<Button>(form, "ConnectButton").Enabled);
                Assert.Equal("#13678", Private.Get<LinkLabel>(form, "BrowserLinkLabel").Text);
                // The connect path's check refuses the adapter's licence content as well.
                Assert.False(new ServiceAPILib.CoSenselockUtilityClass().LicenseContentIsValid(new DiscoAPILib.CoDiscoAPIClass().GetLicenseContent()));
            }
        }

        /// <summary>Dark pixels of one drawn list entry: their count, leftmost column and lightest grey.</summary>
        static (int ink, int left, int grey) Draw(MainForm form, int index)
        {
            using (Bitmap bitmap = new Bitmap(260, 20))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                ComboBox list = List(form);
                // Draws the entry at index through the form's own draw handler into a white 260 ×
                // 20 bitmap, with no state flags set.
                Private.Call(form, "ComboBoxDrawItem", list, new DrawItemEventArgs(graphics, list.Font, new Rectangle(0, 0, 260, 20), index, DrawItemState.None, Color.Black, Color.White));
                // Pixels with a red value below 200 count as ink. Grey is the lowest red value
                // among them, so a higher grey means the darkest ink is lighter.
                var dark = from x in Enumerable.Range(0, 260) from y in Enumerable.Range(0, 20)
                           let pixel = bitmap.GetPixel(x, y) where pixel.R < 200 select (x, pixel.R);
                // Min throws on an empty sequence, so an entry that draws nothing fails the test.
                return (dark.Count(), dark.Min(p => p.x), dark.Min(p => p.R));
            }
        }

        [Fact]
        public void ListDrawsHeadersBoldAndMembersIndentedGreyWhenDisabled()
        {
            using (MainForm form = Open())
            {
                // The M75 group header and its first member show the same text.
                int header = List(form).Items.IndexOf(List(form).Items.Cast<ComboBoxItem>().First(item => item.GroupItem && (ECUType)item.Value == ECUType.GROUP_M75));
                // The same member is drawn unavailable, then available, and the header is drawn
                // last.
                var disabled = Draw(form, header + 1);
                ((ComboBoxItem)List(form).Items[header + 1]).Available = true;
                var enabled = Draw(form, header + 1);
                var bold = Draw(form, header);

                // The header draws more ink and starts left of column 15, members start at column
                // 15 or later, and the unavailable member's ink is lighter.
                Assert.True(bold.ink > enabled.ink);
                Assert.True(bold.left < 15 && enabled.left >= 15);
                Assert.True(disabled.grey > enabled.grey);
            }
        }

        [Fact]
        public void ChoosingATypeEnablesItsFunctionsAndHeadersGiveWay()
        {
            using (MainForm form = Open())
            {
                Button connect = Private.Get<Button>(form, "ConnectButton"), read = Private.Get<Button>(form, "ReadButton"), write = Private.Get<Button>(form, "WriteButton");
                // Only these two types are made available; every other type stays unavailable.
                Item(form, ECUType.ME17_9_71).Available = true;
                Item(form, ECUType.M7_9_8).Available = true;

                List(form).SelectedItem = Item(form, ECUType.ME17_9_71);
                // ME17_9_71 enables all three buttons and is saved as the last type.
                Assert.True(connect.Enabled && read.Enabled && write.Enabled);
                Assert.Equal((int)ECUType.ME17_9_71, Settings.Default.LastECUType);

                List(form).SelectedItem = Item(form, ECUType.M7_9_8);
                // M7_9_8 enables connect and write but not read.
                Assert.True(connect.Enabled && !read.Enabled && write.Enabled);

                // A header or a disabled type enables nothing; closing the list on it moves on to the
                // next usable type.
                List(form).SelectedIndex = 0;
                // Index 0 is a header, so all three buttons are disabled.
                Assert.False(connect.Enabled || read.Enabled || write.Enabled);
                // Calling InvokeOnFormThread with the list as sender moves the selection forward
                // to the next usable type: from the header to ME17_9_71, and from the unavailable
                // EMS3132 to M7_9_8.
                Private.Call(form, "InvokeOnFormThread", List(form), System.EventArgs.Empty);
                Assert.Same(Item(form, ECUType.ME17_9_71), List(form).SelectedItem);

                List(form).SelectedItem = Item(form, ECUType.EMS3132);
                Private.Call(form, "InvokeOnFormThread", List(form), System.EventArgs.Empty);
                Assert.Same(Item(form, ECUType.M7_9_8), List(form).SelectedItem);

                // With no usable type the selection stays where it is.
                Item(form, ECUType.ME17_9_71).Available = false;
                Item(form, ECUType.M7_9_8).Available = false;
                List(form).SelectedIndex = 0;
                Private.Call(form, "InvokeOnFormThread", List(form), System.EventArgs.Empty);
                // With no usable type left, the selection stays at index 0.
                Assert.Equal(0, List(form).SelectedIndex);
            }
        }

        [Fact]
        public void OnTopBoxAndServiceLink()
        {
            using (MainForm form = Open())
            {
                Private.Get<CheckBox>(form, "TopMostCheckBox").Checked = true;
                // Ticking the box makes the form topmost.
                Assert.True(form.TopMost);

                // A right click opens the Service window modeless, on its log tab.
                LinkLabel service = Private.Get<LinkLabel>(form, "ServiceLinkLabel");
                // The handler is called with a right-button click on the label's first link.
                // Single then requires exactly one Service window among the open forms.
                Private.Call(form, "ServiceLinkClicked", service, new LinkLabelLinkClickedEventArgs(service.Links[0], MouseButtons.Right));
                Service window = Application.OpenForms.OfType<Service>().Single();
                Application.DoEvents();
                Assert.Equal("tabPage2", Private.Get<TabControl>(window, "tab").SelectedTab.Name);
                window.Close();
            }
        }
    }
}
