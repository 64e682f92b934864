/*
 * Drives the Service form through the Private reflection helpers to check what it shows and what
 * it writes to a log file. The first test opens the form with no connection control and reads its
 * private tab, labels and panel. The second loads a protocol, logs an error, and then has a
 * connected form save its log.
 */
using System.IO;
using System.Windows.Forms;
using CarAPILib;
using ServiceAPILib;
using Xunit;

namespace ML2Mini.Tests
{
    /// <summary>
    /// The Service window: the dongle's licence state and serial, and the diagnostic log.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void ShowsTheLicenceStateAndSerialOfTheDongle()
        {
            using (Service service = new Service(false, null))
            {
                service.Show();
                // Lets the newly shown form handle its pending messages before its controls are
                // read.
                Application.DoEvents();
                Assert.Equal("tabPage1", Private.Get<TabControl>(service, "tab").SelectedTab.Name);
                Assert.Equal("No license file", Private.Get<Label>(service, "lblStatus").Text);
                Assert.Equal("4D4C32000001", Private.Get<Label>(service, "lblSafeStatus").Text);
                Assert.True(Private.Get<Panel>(service, "panelModify").Enabled);
            }
        }

        [Fact]
        public void LogFileHoldsWhatWasLoggedAndTheExchangeStorage()
        {
            CarAPIUtilities.CarAPIUtilities api = new CarAPIUtilities.CarAPIUtilities();
            // The protocol must load before GetProtocol can supply the connection control that the
            // form is given.
            Assert.True(api.protocolManager.LoadProtocol("protocol"));
            IConnectionControl control = api.protocolManager.GetProtocol().GetConnectionControl();
            new CoLogHelperClass().Log(LogStringType.LOGSTRINGTYPE_ERROR, "Exception while creating script file: test");
            string path = Path.GetTempFileName();
            using (Service service = new Service(true, control))
            {
                // The log is saved while the form is still open, and the file is read only after
                // the form is disposed.
                Private.Call(service, "SaveLogFile", path);
            }
            string log = File.ReadAllText(path);
            Assert.Contains("Exception while creating script file: test", log);
            // Besides the logged text, the file must hold the device data as an exported
            // ExchangeStorage XML document.
            Assert.Contains("DeviceData: <?xml version=\"1.0\" encoding=\"utf-8\"?><ExchangeStorage", log);
        }
    }
}
