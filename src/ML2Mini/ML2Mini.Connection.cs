/*
 * Connects the form to an engine control unit through a LAUNCH device on COM1 and shows connection
 * progress in the UI. TryConnectDevice first checks the license content read from the device, then
 * picks a protocol handler for the chosen ECU type through CreateEcuHandler, opens the device
 * through carApi, configures it and calls Connect. It leaves ecuHelper, connectionControl and
 * sequenceExecutor set for later use, and Disconnect clears them and closes the device.
 * PostProgressUpdate and SetPageValue use Invoke to run UpdateConnectionView and BuildPageReport
 * on the UI thread. pageEntries holds each page's payload and display element and is shared by
 * ReleasePages, BuildPageReport and SetPageValue.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

using DiscoAPILib;
using CarAPILib;
using CarExchangeStorageLib;
using CarAPIUtilities;
using ServiceAPILib;
using EcuFlashing;
using EcuFlashing2;
using EcuProtocol;
using EcuProtocol2;
using EcuProtocol3;
using EcuReadSequences;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        private bool TryConnectDevice(ECUHelper.ECUType ecu)
        {
            var disco = new CoDiscoAPIClass();
            // The same device name and port are passed again to carApi.OpenDevice further down.
            string diagName = "LAUNCH", port = "COM1";

            // открыть канал
            if (disco.InitEx(ref diagName, ref port, DeviceOpenMode.DEVOPEN_PHYSICAL, DeviceUpdateMode.DEVUPDATE_LOAD))
            {
                byte[] data = (byte[])disco.GetLicenseContent();
                // The license content is read while the device is open, and the device is closed
                // before the check and before carApi opens the same name and port.
                disco.CloseDevice();

                var utility = new CoSenselockUtilityClass();
                // An invalid license and an exception during the check both end the attempt with a
                // message and false. An exception gets the same message as a device that could not
                // be opened.
                try
                {
                    if (!utility.LicenseContentIsValid(data))
                    {
                        MessageBox.Show("Закончилась аренда доступа!");
                        return false;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Не найден ключ защиты!");
                    return false;
                }

                Marshal.ReleaseComObject(utility);
            }
            else
            {
                MessageBox.Show("Не найден ключ защиты!");
                return false;
            }

            // The handler is created only after the license passes. An unlisted ECU type yields
            // null and stops the attempt before carApi opens any device.
            ecuHelper = CreateEcuHandler(ecu);
            if (ecuHelper == null)
            {
                MessageBox.Show("Тип блока управления не поддерживается!");
                return false;
            }

            // указать объект канала
            if (!carApi.OpenDevice(CarAPILib.DeviceType.DE_DISCO, "LAUNCH", "COM1"))
            {
                MessageBox.Show("Не установлено соединение с каналом!");
                return false;
            }

            try
            {
                // configureAPI runs before the connection control and sequence executor are taken
                // from carApi's current protocol. Sequences are prepared and the connection is
                // configured before Connect is called.
                if (!ecuHelper.configureAPI(carApi))
                {
                    MessageBox.Show("Ошибка конфигурации API!");
                    carApi.CloseDevice();
                    return false;
                }

                connectionControl = (IConnectionControl)carApi.protocolManager.GetProtocol().GetConnectionControl();
                sequenceExecutor = (CoSequenceExecutor)connectionControl.GetProtocol().GetSequenceExecutor();

                PrepareSequences();
                ConfigureConnection();

                // A failed Connect returns false with no message, closing the device as the other
                // failure paths here do.
                if (!connectionControl.Connect())
                {
                    carApi.CloseDevice();
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception from configuration, the casts, sequence setup or Connect closes
                // the device and returns false.
                MessageBox.Show("Ошибка при работе с бинарными данными контроллера!");
                carApi.CloseDevice();
                return false;
            }

            // On success the device stays open, and Disconnect closes it later.
            return true;
        }

        /// <summary>
        /// Maps each supported ECU type to its handler, and several types share one handler class.
        /// For example, the M74, M75 and Mikas types and the protected M86 types all get
        /// ProtocolSequenceHelper. Any other value returns null.
        /// </summary>
        private ECUHelper CreateEcuHandler(ECUHelper.ECUType e)
        {
            switch (e)
            {
                case ECUHelper.ECUType.ME17_9_7_VAZ:
                case ECUHelper.ECUType.ME17_9_7_UAZ_M_E3:
                case ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3:
                case ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4:
                    return new Me17WriteProtocol(e);

                case ECUHelper.ECUType.M7_9_7:
                    return new EcuWriteProtocol(e);

                case ECUHelper.ECUType.EMS3132:
                    return new ExchangeDataCodec.EcuSequenceProtocol(e);

                case ECUHelper.ECUType.M7_9_8:
                    return new EcuWriteHelper(e);

                case ECUHelper.ECUType.ME17_9_71:
                    return new EcuProtocolHandler(e);

                case ECUHelper.ECUType.M74_orCAN:
                    return new EcuDataReader(e);

                case ECUHelper.ECUType.M74_5:
                case ECUHelper.ECUType.M74_5_CAN:
                case ECUHelper.ECUType.M74_5_Repair:
                case ECUHelper.ECUType.M75:
                case ECUHelper.ECUType.M75_Repair:
                case ECUHelper.ECUType.Mikas12:
                case ECUHelper.ECUType.Mikas12_Repair:
                    return new ProtocolSequenceHelper(e);
 
                case ECUHelper.ECUType.M86_NoProtect:
                    return new EcuReadWriteProtocol(e);

                case ECUHelper.ECUType.M86_Protect:
                case ECUHelper.ECUType.M86_Protect_Repair:
                    return new ProtocolSequenceHelper(e);

                case ECUHelper.ECUType.Delphi_MR140:
                case ECUHelper.ECUType.Delphi_HV240:
                case ECUHelper.ECUType.Delphi_MR140_Repair:
                case ECUHelper.ECUType.Delphi_HV240_Repair:
                    return new DelphiHandler(e);
            }

            return null;
        }

        private bool Disconnect()
        {
            // Disconnect is requested on the protocol's current connection control. The loop then
            // blocks, polling every 10 ms, until the stored connectionControl reports
            // CS_DISCONNECTED, and it has no timeout.
            carApi.protocolManager.GetProtocol().GetConnectionControl().Disconnect();

            while (connectionControl.GetConnectionState() != ConnectionState.CS_DISCONNECTED)
                Thread.Sleep(10);

            // Sequences are stopped and cleared only after the link is down, and the fields are
            // reset before the device is closed. The method always returns true.
            StopSequences();
            ClearSequences();

            connectionControl = null;
            ecuHelper = null;
            carApi.CloseDevice();

            return true;
        }

        private void ReleasePages()
        {
            // Keys are copied to an array because writing pageEntries[type] while enumerating the
            // live key collection would throw.
            foreach (int type in pageEntries.Keys.ToArray())
            {
                PageEntry info = pageEntries[type];
                info.Response.InnerText = "-";
                info.Payload = null;
                // PageEntry is written back after the change, which keeps the new Payload even if
                // PageEntry is a value type.
                pageEntries[type] = info;
            }

            // Clears the report text that BuildPageReport writes.
            SetHtmlElementValue("");
        }

        private void BuildPageReport()
        {
            string status = "";
            foreach (PageEntry info in pageEntries.Values.ToArray())
            {
                // Pages without a payload are left out of the report.
                if (info.Payload == null)
                    continue;

                if (info.Response.Enabled)
                    info.Response.InnerHtml = "-";

                string value = info.Payload.ToString();
                // Payload text that starts with 0x is read as hex and shown with its decimal value
                // first. For example, 0x1F becomes "31 (0x1F)". Hex beyond the Int32 range makes
                // Convert.ToInt32 throw.
                if (value.IndexOf("0x") == 0)
                    value = Convert.ToInt32(value.Substring(2), 16) + " (" + value + ")";

                // Each entry goes on its own line, labelled with the response element's Id, so the
                // report starts and ends with a line break.
                status = status + "\r\n" + info.Response.Id + ": " + value;
            }

            status += "\r\n";
            SetHtmlElementValue(status);
        }

        private void SetPageValue(int type, object data, double progress)
        {
            // Returns early when the same object is already stored, so the report is not rebuilt.
            if (pageEntries[type].Payload == data)
                return;

            PageEntry info = pageEntries[type];
            info.Payload = data;
            pageEntries[type] = info;

            // Invoke runs BuildPageReport on the UI thread and blocks the calling thread until it
            // finishes.
            this.Invoke(new MethodInvoker(BuildPageReport));
        }

        private void PostProgressUpdate(ConnectionState connectionState, double progress)
        {
            // Invoke runs the view update on the UI thread and blocks the caller until it is done.
            this.Invoke(new MethodInvoker(delegate { UpdateConnectionView(connectionState, progress); }));
        }

        private void UpdateConnectionView(ConnectionState connectionState, double progress)
        {
            switch (connectionState)
            {
                case ConnectionState.CS_NOCONNECTION:
                    statusLabel.Text = "Нет связи";
                    // Losing the connection resets every page display to "-" and clears the
                    // report.
                    ReleasePages();
                    break;

                case ConnectionState.CS_HANDLEECU:
                    statusLabel.Text = "Работа с блоком управления";
                    ConnectButton.Text = "Отключиться";
                    EcuTypeComboBox.Enabled = false;

                    string error = null;
                    // If the handler rejects the connection, the device is disconnected and any
                    // error text is shown. The method then returns before the progress bar is
                    // updated.
                    if (ecuHelper != null && !ecuHelper.OnECUConnected(out error))
                    {
                        Disconnect();
                        if (!String.IsNullOrEmpty(error))
                            MessageBox.Show(error);
                        return;
                    }

                    // The exchange starts only when progress is exactly 100 in this state.
                    if (progress == 100)
                        RunExchange();
                    break;

                case ConnectionState.CS_CONNECTING:
                    statusLabel.Text = "Подключение";
                    break;

                case ConnectionState.CS_PERFEVENTS:
                    statusLabel.Text = "Выполнение событий";
                    break;

                case ConnectionState.CS_DISCONNECTION:
                    statusLabel.Text = "Разрываю соединение";
                    break;

                case ConnectionState.CS_ERROR:
                    statusLabel.Text = "Ошибка подключения";
                    break;

                case ConnectionState.CS_DISCONNECTED:
                    statusLabel.Text = "Связь отсутствует";
                    ConnectButton.Text = "Подключиться";
                    EcuTypeComboBox.Enabled = true;
                    break;
            }

            // Progress is truncated, so 99.7 shows as 99. It is set for every state except the
            // rejected-connection return above.
            progressBar.Value = (int)progress;
        }
    }
}
